// Stand-in for the Unity engine: BoxCollider2D, a box of a given size around the offset.
using System;

namespace UnityEngine
{
    public class BoxCollider2D : Collider2D
    {
        private Vector2 _size = new Vector2(1f, 1f);

        public BoxCollider2D()
        {
        }

        public Vector2 size
        {
            get { return _size; }
            set { _size = value; }
        }

        internal override Area ComputeArea(float px, float py, float sx, float sy)
        {
            float x = px + offset.x * sx;
            float y = py + offset.y * sy;
            float halfWidth = Math.Abs(_size.x * sx) * 0.5f;
            float halfHeight = Math.Abs(_size.y * sy) * 0.5f;
            return new Area(x - halfWidth, y - halfHeight, x + halfWidth, y + halfHeight);
        }
    }
}
