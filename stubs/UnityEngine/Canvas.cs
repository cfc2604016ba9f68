// Stand-in for the Unity engine: Canvas, which stores its scale factor and camera; nothing is drawn.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        private float _scaleFactor = 1f;
        private Camera _worldCamera;

        public float scaleFactor
        {
            get { return _scaleFactor; }
            set { _scaleFactor = value; }
        }

        public Camera worldCamera
        {
            get { return _worldCamera; }
            set { _worldCamera = value; }
        }
    }
}
