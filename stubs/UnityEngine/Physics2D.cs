// Stand-in for the Unity engine: Physics2D, gravity, the layer collision table and the overlap and line queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Answers 2D queries over Physics2DWorld.Colliders, skipping any collider that is destroyed,
    /// disabled, inactive in the hierarchy or on a layer outside the mask. The collision table
    /// starts with all 32 layers colliding with each other, and IgnoreLayerCollision clears or sets
    /// the bit in both layers' masks. The NonAlloc queries stop once the results array is full and
    /// return how many they wrote.
    /// </summary>
    public static class Physics2D
    {
        private static Vector2 _gravity = new Vector2(0f, -9.81f);
        private static readonly int[] _collisionMasks = NewCollisionTable();

        public static Vector2 gravity
        {
            get { return _gravity; }
            set { _gravity = value; }
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
            {
                _collisionMasks[layer1] &= ~(1 << layer2);
                _collisionMasks[layer2] &= ~(1 << layer1);
            }
            else
            {
                _collisionMasks[layer1] |= 1 << layer2;
                _collisionMasks[layer2] |= 1 << layer1;
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return (_collisionMasks[layer1] & (1 << layer2)) == 0;
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            foreach (Collider2D c in Candidates(layerMask))
                if (c.ContainsPoint(point.x, point.y))
                    return c;
            return null;
        }

        public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results, int layerMask)
        {
            return Fill(Candidates(layerMask), c => c.ContainsPoint(point.x, point.y), results);
        }

        public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB, int layerMask)
        {
            Collider2D.Area area = AreaOf(pointA, pointB);
            foreach (Collider2D c in Candidates(layerMask))
                if (c.OverlapsArea(area))
                    return c;
            return null;
        }

        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask)
        {
            Collider2D.Area area = AreaOf(pointA, pointB);
            List<Collider2D> found = new List<Collider2D>();
            foreach (Collider2D c in Candidates(layerMask))
                if (c.OverlapsArea(area))
                    found.Add(c);
            return found.ToArray();
        }

        public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results, int layerMask)
        {
            Collider2D.Area area = AreaOf(pointA, pointB);
            return Fill(Candidates(layerMask), c => c.OverlapsArea(area), results);
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask)
        {
            foreach (Collider2D c in Candidates(layerMask))
                if (c.OverlapsCircle(point.x, point.y, radius))
                    return c;
            return null;
        }

        // Hits sorted by distance from start; each collider's world area is what the line meets.
        public static int LinecastNonAlloc(Vector2 start, Vector2 end, RaycastHit2D[] results, int layerMask)
        {
            float dx = end.x - start.x;
            float dy = end.y - start.y;
            float length = (float)Math.Sqrt(dx * dx + dy * dy);
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Candidates(layerMask))
            {
                Collider2D.Area area = c.WorldArea();
                float t0 = 0f;
                float t1 = 1f;
                if (Slab(start.x, dx, area.MinX, area.MaxX, ref t0, ref t1) && Slab(start.y, dy, area.MinY, area.MaxY, ref t0, ref t1))
                    hits.Add(new RaycastHit2D(c, new Vector2(start.x + dx * t0, start.y + dy * t0), t0 * length, t0));
            }
            RaycastHit2D[] sorted = hits.ToArray();
            float[] keys = hits.ConvertAll(h => h.fraction).ToArray();
            Array.Sort(keys, sorted);
            int count = Math.Min(sorted.Length, results.Length);
            Array.Copy(sorted, results, count);
            return count;
        }

        internal static bool LayersCollide(int layer1, int layer2)
        {
            return !GetIgnoreLayerCollision(layer1, layer2);
        }

        private static int[] NewCollisionTable()
        {
            int[] masks = new int[32];
            for (int i = 0; i < masks.Length; i++)
                masks[i] = -1;
            return masks;
        }

        private static IEnumerable<Collider2D> Candidates(int layerMask)
        {
            List<Collider2D> colliders = Physics2DWorld.Colliders;
            for (int i = 0; i < colliders.Count; i++)
            {
                Collider2D c = colliders[i];
                if (c._destroyed || c.gameObject == null || !c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0)
                    continue;
                if (c.gameObject.activeInHierarchy)
                    yield return c;
            }
        }

        private static int Fill(IEnumerable<Collider2D> candidates, Predicate<Collider2D> test, Collider2D[] results)
        {
            int count = 0;
            foreach (Collider2D c in candidates)
            {
                if (count == results.Length)
                    break;
                if (test(c))
                    results[count++] = c;
            }
            return count;
        }

        private static Collider2D.Area AreaOf(Vector2 a, Vector2 b)
        {
            return new Collider2D.Area(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        }

        private static bool Slab(float start, float delta, float min, float max, ref float t0, ref float t1)
        {
            if (delta == 0f)
                return start >= min && start <= max;
            float a = (min - start) / delta;
            float b = (max - start) / delta;
            t0 = Math.Max(t0, Math.Min(a, b));
            t1 = Math.Min(t1, Math.Max(a, b));
            return t0 <= t1;
        }
    }
}
