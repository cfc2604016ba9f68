// Stand-in for the Unity engine: Bounds, an axis-aligned box from a centre and extents.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds
    {
        [SerializeField] private Vector3 _center;
        [SerializeField] private Vector3 _extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            _center = center;
            _extents = size * 0.5f;
        }

        public Vector3 center
        {
            get { return _center; }
            set { _center = value; }
        }

        /// <summary>
        /// Read-only here; Unity's Bounds also lets extents, size, min and max be set.
        /// </summary>
        public Vector3 extents
        {
            get { return _extents; }
        }

        public Vector3 size
        {
            get { return _extents * 2f; }
        }

        public Vector3 min
        {
            get { return _center - _extents; }
        }

        public Vector3 max
        {
            get { return _center + _extents; }
        }

        public bool Contains(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
        }
    }
}
