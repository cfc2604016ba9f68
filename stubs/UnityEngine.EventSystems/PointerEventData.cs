// Stand-in for Unity's event system: PointerEventData, with the object the pointer entered.
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public GameObject pointerEnter { get; set; }
    }
}
