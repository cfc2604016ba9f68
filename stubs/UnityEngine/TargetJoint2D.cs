// Stand-in for the Unity engine: TargetJoint2D, a spring pulling a point of its Rigidbody2D toward a world target.
using System;

namespace UnityEngine
{
    public class TargetJoint2D : Behaviour
    {
        /// <summary>
        /// Fixed at Unity's defaults, whereas Unity lets frequency and dampingRatio be set and caps
        /// the pull with maxForce, which this spring lacks.
        /// </summary>
        private const float Frequency = 5f;
        private const float DampingRatio = 1f;

        private Vector2 _anchor;
        private Vector2 _target;

        public TargetJoint2D()
        {
            Physics2DWorld.Add(this);
        }

        public Vector2 anchor
        {
            get { return _anchor; }
            set { _anchor = value; }
        }

        public Vector2 target
        {
            get { return _target; }
            set { _target = value; }
        }

        // Implicit spring-damper step on the body's velocity.
        internal void Pull(float dt)
        {
            if (this == null || !enabled || !gameObject.activeInHierarchy)
                return;
            Rigidbody2D body = GetComponent<Rigidbody2D>();
            if (body == null || body.isKinematic)
                return;
            Vector3 point = transform.TransformPoint(new Vector3(_anchor.x, _anchor.y, 0f));
            float omega = 2f * MathF.PI * Frequency;
            float k = omega * omega * dt;
            float divisor = 1f + 2f * DampingRatio * omega * dt + k * dt;
            Vector2 v = body.velocity;
            body.velocity = new Vector2((v.x + k * (_target.x - point.x)) / divisor, (v.y + k * (_target.y - point.y)) / divisor);
        }
    }
}
