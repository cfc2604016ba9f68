// Stand-in for Unity UI: Slider, which stores its value.
namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        private float _value;

        public float value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
