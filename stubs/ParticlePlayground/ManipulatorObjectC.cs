// Stand-in for Particle Playground: ManipulatorObjectC, a manipulator with its property.
using System;

namespace ParticlePlayground
{
    [Serializable]
    public class ManipulatorObjectC
    {
        public ManipulatorPropertyC property = new ManipulatorPropertyC();
    }
}
