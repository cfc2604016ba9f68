// Stand-in for Particle Playground: Vector3AnimationCurveC, a curve per axis (only x is used).
using System;
using UnityEngine;

namespace ParticlePlayground
{
    [Serializable]
    public class Vector3AnimationCurveC
    {
        public AnimationCurve x = new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(1f, 0f, 0f, 0f));
    }
}
