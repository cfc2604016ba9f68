// Stand-in for the Unity engine: the 2D physics world behind Physics2D (registered colliders, bodies and joints; the fixed step that moves bodies and sends trigger and collision messages).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Physics2DWorld
    {
        private const float Skin = 0.001f;
        private const float ContactDistance = 0.01f;
        private const float MaxCorrection = 0.2f;
        private const float BounceThreshold = 1f;
        private const float DefaultFriction = 0.4f;

        internal static readonly List<Collider2D> Colliders = new List<Collider2D>();
        private static readonly List<Rigidbody2D> _bodies = new List<Rigidbody2D>();
        private static readonly List<TargetJoint2D> _joints = new List<TargetJoint2D>();
        private static HashSet<Pair> _triggerPairs = new HashSet<Pair>();
        private static HashSet<Pair> _collisionPairs = new HashSet<Pair>();

        // The colliders of the current step and, for each, whether it takes part, its world area and its body.
        private static Collider2D[] _cols = new Collider2D[0];
        private static bool[] _live = new bool[0];
        private static Collider2D.Area[] _areas = new Collider2D.Area[0];
        private static Rigidbody2D[] _owners = new Rigidbody2D[0];

        [ModuleInitializer]
        internal static void Initialize()
        {
            EngineHost.FixedStep += Step;
            EngineHost.OnReset += Clear;
        }

        internal static void Add(Collider2D collider)
        {
            Colliders.Add(collider);
        }

        internal static void Add(Rigidbody2D body)
        {
            _bodies.Add(body);
        }

        internal static void Add(TargetJoint2D joint)
        {
            _joints.Add(joint);
        }

        private static void Clear()
        {
            Colliders.Clear();
            _bodies.Clear();
            _joints.Clear();
            _triggerPairs = new HashSet<Pair>();
            _collisionPairs = new HashSet<Pair>();
        }

        private static void Step(float dt)
        {
            Colliders.RemoveAll(c => c._destroyed);
            _bodies.RemoveAll(b => b._destroyed);
            _joints.RemoveAll(j => j._destroyed);
            int n = Colliders.Count;
            _cols = Colliders.ToArray();
            _live = new bool[n];
            _areas = new Collider2D.Area[n];
            _owners = new Rigidbody2D[n];
            for (int i = 0; i < n; i++)
            {
                _live[i] = _cols[i].IsSimulated();
                if (_live[i])
                {
                    _areas[i] = _cols[i].WorldArea();
                    _owners[i] = _cols[i].AttachedBody();
                }
            }
            foreach (TargetJoint2D joint in _joints.ToArray())
                joint.Pull(dt);
            foreach (Rigidbody2D body in _bodies.ToArray())
            {
                // Kinematic bodies are skipped, so they never move by their velocity here. In
                // Unity a kinematic Rigidbody2D still moves at its set velocity and ignores forces
                // and contacts.
                if (!body._destroyed && body.gameObject != null && !body.isKinematic && body.gameObject.activeInHierarchy)
                    Move(body, dt);
            }
            SendContacts();
        }

        // Moves along x, then y, each stopped at the first obstacle, then pushes out of what still overlaps.
        private static void Move(Rigidbody2D body, float dt)
        {
            body.Integrate(dt, Physics2D.gravity);
            Vector2 v = body.velocity;
            List<int> attached = new List<int>();
            List<int> solid = new List<int>();
            for (int i = 0; i < _cols.Length; i++)
            {
                if (!_live[i] || !ReferenceEquals(_owners[i], body))
                    continue;
                attached.Add(i);
                if (!_cols[i].isTrigger)
                    solid.Add(i);
            }
            // Every solid collider meets obstacles as its axis-aligned world area, whatever its
            // shape or rotation. Unity's 2D physics resolves the collider shapes themselves.
            float dx = Sweep(body, solid, 0, v.x * dt, ref v);
            Shift(attached, dx, 0f);
            float dy = Sweep(body, solid, 1, v.y * dt, ref v);
            Shift(attached, 0f, dy);
            foreach (int i in solid)
            {
                for (int j = 0; j < _cols.Length; j++)
                {
                    if (!IsObstacle(body, i, j) || !_areas[i].Overlaps(_areas[j], Skin, false))
                        continue;
                    Collider2D.Area a = _areas[i];
                    Collider2D.Area b = _areas[j];
                    float up = b.MaxY - a.MinY;
                    float down = a.MaxY - b.MinY;
                    float left = a.MaxX - b.MinX;
                    float right = b.MaxX - a.MinX;
                    float least = Math.Min(Math.Min(up, down), Math.Min(left, right));
                    float px = 0f;
                    float py = 0f;
                    if (least == up)
                    {
                        py = Math.Min(up, MaxCorrection);
                        v.y = Math.Max(v.y, 0f);
                    }
                    else if (least == down)
                    {
                        py = -Math.Min(down, MaxCorrection);
                        v.y = Math.Min(v.y, 0f);
                    }
                    else if (least == left)
                    {
                        px = -Math.Min(left, MaxCorrection);
                        v.x = Math.Min(v.x, 0f);
                    }
                    else
                    {
                        px = Math.Min(right, MaxCorrection);
                        v.x = Math.Max(v.x, 0f);
                    }
                    // Only this body's colliders are shifted, so a collider of another body is met
                    // as fixed. Unity's solver would also push a dynamic body that is hit.
                    Shift(attached, px, py);
                    dx += px;
                    dy += py;
                }
            }
            body.velocity = v;
            if (dx != 0f || dy != 0f)
            {
                Transform t = body.transform;
                Vector3 p = t.position;
                t.position = new Vector3(p.x + dx, p.y + dy, p.z);
            }
        }

        // The part of a move along one axis that is free; a stop changes the velocity by bounce and friction.
        private static float Sweep(Rigidbody2D body, List<int> solid, int axis, float delta, ref Vector2 v)
        {
            if (delta == 0f)
                return 0f;
            int other = 1 - axis;
            int hitOwn = -1;
            int hitOther = -1;
            foreach (int i in solid)
            {
                for (int j = 0; j < _cols.Length; j++)
                {
                    if (!IsObstacle(body, i, j))
                        continue;
                    Collider2D.Area a = _areas[i];
                    Collider2D.Area b = _areas[j];
                    if (a.Overlaps(b, Skin, false) || a.Min(other) >= b.Max(other) - Skin || b.Min(other) >= a.Max(other) - Skin)
                        continue;
                    if (delta > 0f && a.Max(axis) <= b.Min(axis) + Skin && a.Max(axis) + delta > b.Min(axis))
                    {
                        delta = Math.Max(0f, b.Min(axis) - a.Max(axis));
                        hitOwn = i;
                        hitOther = j;
                    }
                    else if (delta < 0f && a.Min(axis) >= b.Max(axis) - Skin && a.Min(axis) + delta < b.Max(axis))
                    {
                        delta = Math.Min(0f, b.Max(axis) - a.Min(axis));
                        hitOwn = i;
                        hitOther = j;
                    }
                }
            }
            if (hitOwn >= 0)
            {
                float normal = axis == 0 ? v.x : v.y;
                float tangent = axis == 0 ? v.y : v.x;
                float bounce = Math.Max(Bounciness(_cols[hitOwn]), Bounciness(_cols[hitOther]));
                float after = Math.Abs(normal) >= BounceThreshold ? -normal * bounce : 0f;
                float limit = (float)Math.Sqrt(Friction(_cols[hitOwn]) * Friction(_cols[hitOther])) * Math.Abs(normal - after);
                tangent = tangent > 0f ? Math.Max(0f, tangent - limit) : Math.Min(0f, tangent + limit);
                v = axis == 0 ? new Vector2(after, tangent) : new Vector2(tangent, after);
            }
            return delta;
        }

        private static bool IsObstacle(Rigidbody2D body, int own, int j)
        {
            return _live[j] && !_cols[j].isTrigger && !ReferenceEquals(_owners[j], body)
                && Physics2D.LayersCollide(_cols[own].gameObject.layer, _cols[j].gameObject.layer);
        }

        private static void Shift(List<int> indices, float dx, float dy)
        {
            if (dx == 0f && dy == 0f)
                return;
            foreach (int i in indices)
                _areas[i].Shift(dx, dy);
        }

        private static float Friction(Collider2D c)
        {
            return c.sharedMaterial != null ? c.sharedMaterial.friction : DefaultFriction;
        }

        private static float Bounciness(Collider2D c)
        {
            return c.sharedMaterial != null ? c.sharedMaterial.bounciness : 0f;
        }

        private static bool IsDynamic(Rigidbody2D body)
        {
            return !(body is null) && !body.isKinematic;
        }

        // Trigger pairs overlap; solid pairs with a dynamic body touch. Messages go out after every pair is known.
        private static void SendContacts()
        {
            HashSet<Pair> triggers = new HashSet<Pair>();
            HashSet<Pair> collisions = new HashSet<Pair>();
            List<Message> messages = new List<Message>();
            for (int i = 0; i < _cols.Length; i++)
            {
                if (!_live[i])
                    continue;
                Collider2D a = _cols[i];
                Rigidbody2D ra = _owners[i];
                for (int j = i + 1; j < _cols.Length; j++)
                {
                    Rigidbody2D rb = _owners[j];
                    if (!_live[j] || (ra is null && rb is null) || ReferenceEquals(ra, rb))
                        continue;
                    Collider2D b = _cols[j];
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (trigger && !_areas[i].Overlaps(_areas[j], 0f, false))
                        continue;
                    if (!trigger && (!IsDynamic(ra) && !IsDynamic(rb) || !_areas[i].Overlaps(_areas[j], -ContactDistance, true)))
                        continue;
                    if (!Physics2D.LayersCollide(a.gameObject.layer, b.gameObject.layer))
                        continue;
                    Pair pair = new Pair(a, b);
                    if (trigger)
                    {
                        triggers.Add(pair);
                        string method = _triggerPairs.Contains(pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                        AddMessages(messages, method, a, ra, b);
                        AddMessages(messages, method, b, rb, a);
                    }
                    else
                    {
                        collisions.Add(pair);
                        string method = _collisionPairs.Contains(pair) ? "OnCollisionStay2D" : "OnCollisionEnter2D";
                        Collider2D.Area x = _areas[i];
                        Collider2D.Area y = _areas[j];
                        Vector2 point = new Vector2((Math.Max(x.MinX, y.MinX) + Math.Min(x.MaxX, y.MaxX)) * 0.5f,
                            (Math.Max(x.MinY, y.MinY) + Math.Min(x.MaxY, y.MaxY)) * 0.5f);
                        // Only one contact is made, at the centre of where the two world areas
                        // meet. Unity reports the real contact points of the shapes, up to two per
                        // pair.
                        ContactPoint2D[] contacts = { new ContactPoint2D(point) };
                        AddMessages(messages, method, a, ra, new Collision2D(b, rb, contacts));
                        AddMessages(messages, method, b, rb, new Collision2D(a, ra, contacts));
                    }
                }
            }
            // No OnCollisionExit2D is ever sent here, though Unity sends it when two colliders
            // stop touching. A trigger pair with a collider that is no longer simulated gets no
            // exit message either, while Unity sends one by default when a collider is disabled.
            foreach (Pair pair in _triggerPairs)
            {
                if (triggers.Contains(pair) || !pair.A.IsSimulated() || !pair.B.IsSimulated())
                    continue;
                AddMessages(messages, "OnTriggerExit2D", pair.A, pair.A.AttachedBody(), pair.B);
                AddMessages(messages, "OnTriggerExit2D", pair.B, pair.B.AttachedBody(), pair.A);
            }
            _triggerPairs = triggers;
            _collisionPairs = collisions;
            foreach (Message m in messages)
            {
                if (m.Target.activeInHierarchy)
                    m.Target.SendMessageInternal(m.Method, new object[] { m.Argument });
            }
        }

        // To the collider's object and, when it differs, to its body's object.
        private static void AddMessages(List<Message> messages, string method, Collider2D self, Rigidbody2D body, object argument)
        {
            messages.Add(new Message(self.gameObject, method, argument));
            if (!(body is null) && !ReferenceEquals(body.gameObject, self.gameObject))
                messages.Add(new Message(body.gameObject, method, argument));
        }

        private readonly struct Message
        {
            public readonly GameObject Target;
            public readonly string Method;
            public readonly object Argument;

            public Message(GameObject target, string method, object argument)
            {
                Target = target;
                Method = method;
                Argument = argument;
            }
        }

        private readonly struct Pair : IEquatable<Pair>
        {
            public readonly Collider2D A;
            public readonly Collider2D B;

            public Pair(Collider2D a, Collider2D b)
            {
                A = a;
                B = b;
            }

            public bool Equals(Pair other)
            {
                return ReferenceEquals(A, other.A) && ReferenceEquals(B, other.B);
            }

            public override bool Equals(object obj)
            {
                return obj is Pair other && Equals(other);
            }

            public override int GetHashCode()
            {
                return A.GetInstanceID() * 397 ^ B.GetInstanceID();
            }
        }
    }
}
