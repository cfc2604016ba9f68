// Stand-in for the Unity engine: Assert, the assertion switch.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static bool raiseExceptions = true;
    }
}
