// Stand-in for the Unity engine: ContactPoint2D, a point where two colliders touch.
namespace UnityEngine
{
    public struct ContactPoint2D
    {
        private Vector2 _point;

        internal ContactPoint2D(Vector2 point)
        {
            _point = point;
        }

        public Vector2 point
        {
            get { return _point; }
        }
    }
}
