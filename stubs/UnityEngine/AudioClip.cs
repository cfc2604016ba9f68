// Stand-in for the Unity engine: AudioClip, a silent placeholder with a length.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float _length;

        private AudioClip()
        {
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, _length = lengthSamples / (float)frequency };
        }

        public float length
        {
            get { return _length; }
        }
    }
}
