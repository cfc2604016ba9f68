// Stand-in for the Unity engine: Cursor, which stores whether it is shown.
namespace UnityEngine
{
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
