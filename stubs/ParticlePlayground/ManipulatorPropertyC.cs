// Stand-in for Particle Playground: ManipulatorPropertyC, which stores the velocity it applies.
using System;
using UnityEngine;

namespace ParticlePlayground
{
    [Serializable]
    public class ManipulatorPropertyC
    {
        public Vector3 velocity;
    }
}
