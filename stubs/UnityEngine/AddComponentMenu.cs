// Stand-in for the Unity engine: AddComponentMenu, places a component in the editor's menu.
using System;

namespace UnityEngine
{
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }
}
