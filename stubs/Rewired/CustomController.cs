// Stand-in for Rewired: a custom controller whose axis and button values the code sets.
namespace Rewired
{
    public sealed class CustomController : Controller
    {
        internal readonly float[] _axes;
        internal readonly bool[] _buttons;

        internal CustomController(string tag, int axisCount, int buttonCount)
        {
            _type = ControllerType.Custom;
            _tag = tag;
            name = hardwareName = hardwareIdentifier = tag;
            _axes = new float[axisCount];
            _buttons = new bool[buttonCount];
        }

        public void SetAxisValue(int index, float value)
        {
            _axes[index] = value;
        }

        public void SetButtonValue(int index, bool value)
        {
            _buttons[index] = value;
        }
    }
}
