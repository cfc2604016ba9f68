// Stand-in for Rewired: a joystick (none is ever attached here).
using System;

namespace Rewired
{
    public sealed class Joystick : Controller
    {
        public Guid hardwareTypeGuid { get; internal set; }
    }
}
