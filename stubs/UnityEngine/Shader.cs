// Stand-in for the Unity engine: Shader, a named placeholder; property ids are a stable hash of the name.
namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private Shader()
        {
        }

        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }

        public static int PropertyToID(string name)
        {
            return Animator.StringToHash(name);
        }
    }
}
