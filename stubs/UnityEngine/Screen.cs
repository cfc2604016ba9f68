// Stand-in for the Unity engine: Screen, a 1920x1080 full-screen display at 96 dpi.
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width
        {
            get { return 1920; }
        }

        public static int height
        {
            get { return 1080; }
        }

        public static float dpi
        {
            get { return 96f; }
        }

        public static bool fullScreen { get; set; } = true;

        [ModuleInitializer]
        internal static void Hook()
        {
            EngineHost.OnReset += () => fullScreen = true;
        }
    }
}
