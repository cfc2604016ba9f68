// Stand-in for Rewired: the keyboard controller, reading the engine's keys.
using UnityEngine;

namespace Rewired
{
    public sealed class Keyboard : Controller
    {
        internal Keyboard()
        {
            _type = ControllerType.Keyboard;
            name = hardwareName = "Keyboard";
            hardwareIdentifier = "Keyboard";
        }

        public bool GetKey(KeyCode keyCode)
        {
            return Input.GetKey(keyCode);
        }

        public bool GetKeyDown(KeyCode keyCode)
        {
            return Input.GetKeyDown(keyCode);
        }
    }
}
