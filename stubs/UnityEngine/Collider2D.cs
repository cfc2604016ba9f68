// Stand-in for the Unity engine: Collider2D, the base of the 2D colliders (world area, point test, material).
using System;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        private bool _isTrigger;
        private Vector2 _offset;
        private PhysicsMaterial2D _sharedMaterial;

        internal Collider2D()
        {
            Physics2DWorld.Add(this);
        }

        public bool isTrigger
        {
            get { return _isTrigger; }
            set { _isTrigger = value; }
        }

        public Vector2 offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        public PhysicsMaterial2D sharedMaterial
        {
            get { return _sharedMaterial; }
            set { _sharedMaterial = value; }
        }

        public Bounds bounds
        {
            get
            {
                Area area = WorldArea();
                Vector3 center = new Vector3((area.MinX + area.MaxX) * 0.5f, (area.MinY + area.MaxY) * 0.5f, transform.position.z);
                return new Bounds(center, new Vector3(area.MaxX - area.MinX, area.MaxY - area.MinY, 0f));
            }
        }

        public bool OverlapPoint(Vector2 point)
        {
            return IsSimulated() && ContainsPoint(point.x, point.y);
        }

        internal bool IsSimulated()
        {
            return this != null && enabled && gameObject != null && gameObject.activeInHierarchy;
        }

        internal Rigidbody2D AttachedBody()
        {
            return GetComponentInParent<Rigidbody2D>();
        }

        /// <summary>
        /// The box is built from position and lossyScale alone, so a rotated transform gives the
        /// same world area as an unrotated one; Unity's collider bounds follow the rotation.
        /// </summary>
        internal Area WorldArea()
        {
            Transform t = transform;
            Vector3 position = t.position;
            Vector3 scale = t.lossyScale;
            return ComputeArea(position.x, position.y, scale.x, scale.y);
        }

        internal virtual Area ComputeArea(float px, float py, float sx, float sy)
        {
            float x = px + _offset.x * sx;
            float y = py + _offset.y * sy;
            return new Area(x, y, x, y);
        }

        /// <summary>
        /// Unless a derived collider overrides this, point tests use the axis-aligned box with its
        /// edges included, whereas Unity's OverlapPoint tests the collider's actual shape.
        /// </summary>
        internal virtual bool ContainsPoint(float x, float y)
        {
            Area area = WorldArea();
            return x >= area.MinX && x <= area.MaxX && y >= area.MinY && y <= area.MaxY;
        }

        internal virtual bool OverlapsArea(Area other)
        {
            return WorldArea().Overlaps(other, 0f, true);
        }

        internal virtual bool OverlapsCircle(float x, float y, float radius)
        {
            Area area = WorldArea();
            float dx = x - Math.Clamp(x, area.MinX, area.MaxX);
            float dy = y - Math.Clamp(y, area.MinY, area.MaxY);
            return dx * dx + dy * dy <= radius * radius;
        }

        internal struct Area
        {
            public float MinX;
            public float MinY;
            public float MaxX;
            public float MaxY;

            public Area(float minX, float minY, float maxX, float maxY)
            {
                MinX = minX;
                MinY = minY;
                MaxX = maxX;
                MaxY = maxY;
            }

            public float Min(int axis)
            {
                return axis == 0 ? MinX : MinY;
            }

            public float Max(int axis)
            {
                return axis == 0 ? MaxX : MaxY;
            }

            public void Shift(float dx, float dy)
            {
                MinX += dx;
                MaxX += dx;
                MinY += dy;
                MaxY += dy;
            }

            // Overlap shrunk by margin on each side (a negative margin widens it); inclusive also counts touching edges.
            public bool Overlaps(Area other, float margin, bool inclusive)
            {
                if (inclusive)
                {
                    return MinX <= other.MaxX - margin && other.MinX <= MaxX - margin
                        && MinY <= other.MaxY - margin && other.MinY <= MaxY - margin;
                }
                return MinX < other.MaxX - margin && other.MinX < MaxX - margin
                    && MinY < other.MaxY - margin && other.MinY < MaxY - margin;
            }
        }
    }
}
