// Stand-in for the Unity engine: Light, which stores its intensity and range.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        private float _intensity = 1f;
        private float _range = 10f;

        public float intensity
        {
            get { return _intensity; }
            set { _intensity = value; }
        }

        public float range
        {
            get { return _range; }
            set { _range = value; }
        }
    }
}
