// Stand-in for the Unity engine: RectTransform, a Transform with a size and a pivot.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        private Vector2 _sizeDelta;
        private Vector2 _pivot = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta
        {
            get { return _sizeDelta; }
            set { _sizeDelta = value; }
        }

        public Vector2 pivot
        {
            get { return _pivot; }
            set { _pivot = value; }
        }

        public Rect rect
        {
            get { return new Rect(-_pivot.x * _sizeDelta.x, -_pivot.y * _sizeDelta.y, _sizeDelta.x, _sizeDelta.y); }
        }
    }
}
