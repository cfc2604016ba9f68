// Stand-in for MasterAudio and Lean Pool, which the game names only in using lines (a namespace needs a type to reach another assembly).
namespace DarkTonic.MasterAudio
{
    internal static class MasterAudioNamespace
    {
    }
}

namespace Lean.Pool
{
    internal static class LeanPoolNamespace
    {
    }
}
