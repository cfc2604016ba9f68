// Stand-in for Rewired: the kinds of controller.
namespace Rewired
{
    public enum ControllerType
    {
        Keyboard = 0,
        Joystick = 2,
        Custom = 20
    }
}
