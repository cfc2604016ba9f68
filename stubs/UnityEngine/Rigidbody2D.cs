// Stand-in for the Unity engine: Rigidbody2D, a body that Physics2D moves on each fixed step.
using System;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        private float _mass = 1f;
        private float _gravityScale = 1f;
        private float _drag;
        private bool _isKinematic;
        private RigidbodyConstraints2D _constraints;
        private Vector2 _centerOfMass;
        private bool _hasCenterOfMass;
        [NonSerialized] private Vector2 _velocity;
        [NonSerialized] private Vector2 _force;
        [NonSerialized] private float _angularVelocity;
        [NonSerialized] private float _torque;

        public Rigidbody2D()
        {
            Physics2DWorld.Add(this);
        }

        public Vector2 velocity
        {
            get { return _velocity; }
            set { _velocity = value; }
        }

        public float angularVelocity
        {
            get { return _angularVelocity; }
            set { _angularVelocity = value; }
        }

        public float mass
        {
            get { return _mass; }
            set { _mass = value; }
        }

        public float gravityScale
        {
            get { return _gravityScale; }
            set { _gravityScale = value; }
        }

        public float drag
        {
            get { return _drag; }
            set { _drag = value; }
        }

        public bool isKinematic
        {
            get { return _isKinematic; }
            set { _isKinematic = value; }
        }

        public RigidbodyConstraints2D constraints
        {
            get { return _constraints; }
            set { _constraints = value; }
        }

        // Unless set, the centre of the colliders' world area, in local space.
        public Vector2 centerOfMass
        {
            get
            {
                if (_hasCenterOfMass)
                    return _centerOfMass;
                // Unity takes the mass-weighted centroid of the collider shapes, not the centre of
                // their joint box.
                Collider2D[] colliders = GetComponentsInChildren<Collider2D>();
                if (colliders.Length == 0)
                    return Vector2.zero;
                Collider2D.Area area = colliders[0].WorldArea();
                foreach (Collider2D c in colliders)
                {
                    Collider2D.Area a = c.WorldArea();
                    area = new Collider2D.Area(Math.Min(area.MinX, a.MinX), Math.Min(area.MinY, a.MinY), Math.Max(area.MaxX, a.MaxX), Math.Max(area.MaxY, a.MaxY));
                }
                Vector3 local = transform.InverseTransformPoint(new Vector3((area.MinX + area.MaxX) * 0.5f, (area.MinY + area.MaxY) * 0.5f, transform.position.z));
                return new Vector2(local.x, local.y);
            }
            set
            {
                _centerOfMass = value;
                _hasCenterOfMass = true;
            }
        }

        public Vector2 worldCenterOfMass
        {
            get
            {
                Vector2 c = centerOfMass;
                Vector3 p = transform.TransformPoint(new Vector3(c.x, c.y, 0f));
                return new Vector2(p.x, p.y);
            }
        }

        public void AddForce(Vector2 force, ForceMode2D forceMode = ForceMode2D.Force)
        {
            if (_isKinematic)
                return;
            if (forceMode == ForceMode2D.Impulse)
                _velocity = new Vector2(_velocity.x + force.x / _mass, _velocity.y + force.y / _mass);
            else
                _force = new Vector2(_force.x + force.x, _force.y + force.y);
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (_isKinematic)
                return;
            // Divides by mass, where Unity divides torque by the body's rotational inertia.
            if (mode == ForceMode2D.Impulse)
                _angularVelocity += torque / _mass;
            else
                _torque += torque;
        }

        /// <summary>
        /// Empty, since bodies here never sleep; in Unity it wakes a sleeping body.
        /// </summary>
        public void WakeUp()
        {
        }

        // Gravity, accumulated forces, drag and the frozen axes, applied to the velocity for one step.
        internal void Integrate(float dt, Vector2 gravity)
        {
            float damping = 1f / (1f + dt * _drag);
            float vx = (_velocity.x + (gravity.x * _gravityScale + _force.x / _mass) * dt) * damping;
            float vy = (_velocity.y + (gravity.y * _gravityScale + _force.y / _mass) * dt) * damping;
            if ((_constraints & RigidbodyConstraints2D.FreezePositionX) != 0)
                vx = 0f;
            if ((_constraints & RigidbodyConstraints2D.FreezePositionY) != 0)
                vy = 0f;
            _velocity = new Vector2(vx, vy);
            // No angular drag is applied, so spin never decays unless rotation is frozen; Unity
            // damps it by angularDrag.
            _angularVelocity = (_constraints & RigidbodyConstraints2D.FreezeRotation) != 0 ? 0f : _angularVelocity + _torque / _mass * dt;
            _force = Vector2.zero;
            _torque = 0f;
        }
    }
}
