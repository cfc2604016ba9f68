// Stand-in for the Unity engine: CircleCollider2D, a circle of a given radius around the offset.
using System;

namespace UnityEngine
{
    public class CircleCollider2D : Collider2D
    {
        private float _radius = 0.5f;

        public CircleCollider2D()
        {
        }

        public float radius
        {
            get { return _radius; }
            set { _radius = value; }
        }

        internal override Area ComputeArea(float px, float py, float sx, float sy)
        {
            float x = px + offset.x * sx;
            float y = py + offset.y * sy;
            float r = _radius * Math.Max(Math.Abs(sx), Math.Abs(sy));
            return new Area(x - r, y - r, x + r, y + r);
        }

        internal override bool ContainsPoint(float x, float y)
        {
            return OverlapsCircle(x, y, 0f);
        }

        internal override bool OverlapsArea(Area other)
        {
            Area area = WorldArea();
            float cx = (area.MinX + area.MaxX) * 0.5f;
            float cy = (area.MinY + area.MaxY) * 0.5f;
            float dx = cx - Math.Clamp(cx, other.MinX, other.MaxX);
            float dy = cy - Math.Clamp(cy, other.MinY, other.MaxY);
            float r = (area.MaxX - area.MinX) * 0.5f;
            return dx * dx + dy * dy <= r * r;
        }

        internal override bool OverlapsCircle(float x, float y, float radius)
        {
            Area area = WorldArea();
            float dx = x - (area.MinX + area.MaxX) * 0.5f;
            float dy = y - (area.MinY + area.MaxY) * 0.5f;
            float r = (area.MaxX - area.MinX) * 0.5f + radius;
            return dx * dx + dy * dy <= r * r;
        }
    }
}
