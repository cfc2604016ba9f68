// Stand-in for Particle Playground: BRUSHDETAILC, the detail level of a particle brush.
namespace ParticlePlayground
{
    public enum BRUSHDETAILC
    {
        Perfect,
        High,
        Medium,
        Low,
    }
}
