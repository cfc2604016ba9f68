// Stand-in for Rewired: the base of the control mapper's UI element components.
using UnityEngine;

namespace Rewired.UI.ControlMapper
{
    public class UIElementInfo : MonoBehaviour
    {
    }
}
