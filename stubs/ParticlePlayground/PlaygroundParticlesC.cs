// Stand-in for Particle Playground: PlaygroundParticlesC, a particle system that stores its settings; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace ParticlePlayground
{
    public class PlaygroundParticlesC : MonoBehaviour
    {
        public bool emit = true;
        public bool loop = true;
        public int particleCount;
        public int particleMask;
        public Vector3 sourceScatterMin;
        public Vector3 sourceScatterMax;
        public Vector3AnimationCurveC lifetimeVelocity = new Vector3AnimationCurveC();
        public List<ManipulatorObjectC> manipulators = new List<ManipulatorObjectC>();

        public void Emit(bool setEmission)
        {
            emit = setEmission;
        }

        public void RefreshScatter()
        {
        }
    }
}
