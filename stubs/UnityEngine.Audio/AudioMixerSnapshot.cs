// Stand-in for the Unity engine: AudioMixerSnapshot, a named placeholder.
namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
    }
}
