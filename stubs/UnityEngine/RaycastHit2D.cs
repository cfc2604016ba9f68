// Stand-in for the Unity engine: RaycastHit2D, one result of Physics2D.LinecastNonAlloc.
namespace UnityEngine
{
    /// <summary>
    /// A hit's collider, point, distance and fraction; unlike Unity's, no normal or bool
    /// conversion.
    /// </summary>
    public struct RaycastHit2D
    {
        private Collider2D _collider;
        private Vector2 _point;
        private float _distance;
        private float _fraction;

        internal RaycastHit2D(Collider2D collider, Vector2 point, float distance, float fraction)
        {
            _collider = collider;
            _point = point;
            _distance = distance;
            _fraction = fraction;
        }

        public Collider2D collider
        {
            get { return _collider; }
        }

        public Vector2 point
        {
            get { return _point; }
        }

        public float distance
        {
            get { return _distance; }
        }

        public float fraction
        {
            get { return _fraction; }
        }
    }
}
