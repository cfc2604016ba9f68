// Stand-in for the Unity engine: AudioListener, which hears nothing.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
    }
}
