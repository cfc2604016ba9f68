// Stand-in for the Unity engine: PolygonCollider2D, closed paths of local points around the offset.
using System;

namespace UnityEngine
{
    public class PolygonCollider2D : Collider2D
    {
        private Vector2[][] _paths = new Vector2[0][];

        public PolygonCollider2D()
        {
        }

        public Vector2[] GetPath(int index)
        {
            return (Vector2[])_paths[index].Clone();
        }

        public void SetPath(int index, Vector2[] points)
        {
            Vector2[][] paths = new Vector2[Math.Max(_paths.Length, index + 1)][];
            for (int i = 0; i < paths.Length; i++)
                paths[i] = i < _paths.Length ? _paths[i] : new Vector2[0];
            paths[index] = (Vector2[])points.Clone();
            _paths = paths;
        }

        internal override Area ComputeArea(float px, float py, float sx, float sy)
        {
            Area area = base.ComputeArea(px, py, sx, sy);
            bool first = true;
            foreach (Vector2[] path in _paths)
            {
                foreach (Vector2 p in path)
                {
                    // Points are placed from position and lossyScale alone, here and in
                    // ContainsPoint, so the transform's rotation is ignored. Unity places the path
                    // through the full transform, rotation included.
                    float x = px + (offset.x + p.x) * sx;
                    float y = py + (offset.y + p.y) * sy;
                    if (first)
                        area = new Area(x, y, x, y);
                    first = false;
                    area.MinX = Math.Min(area.MinX, x);
                    area.MinY = Math.Min(area.MinY, y);
                    area.MaxX = Math.Max(area.MaxX, x);
                    area.MaxY = Math.Max(area.MaxY, y);
                }
            }
            return area;
        }

        internal override bool ContainsPoint(float x, float y)
        {
            Vector3 position = transform.position;
            Vector3 scale = transform.lossyScale;
            bool inside = false;
            foreach (Vector2[] path in _paths)
            {
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                {
                    float xi = position.x + (offset.x + path[i].x) * scale.x, yi = position.y + (offset.y + path[i].y) * scale.y;
                    float xj = position.x + (offset.x + path[j].x) * scale.x, yj = position.y + (offset.y + path[j].y) * scale.y;
                    if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi)
                        inside = !inside;
                }
            }
            return inside;
        }
    }
}
