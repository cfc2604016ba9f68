// Stand-in for the Unity engine: Application, a playing desktop build with a persistent data folder.
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static bool quitRequested;

        public static bool isPlaying
        {
            get { return true; }
        }

        public static SystemLanguage systemLanguage
        {
            // Always English, whatever the operating system's language, unlike Unity.
            get { return SystemLanguage.English; }
        }

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Directory.GetCurrentDirectory(), "persistent");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void Quit()
        {
            // Only sets quitRequested; nothing here stops the player.
            quitRequested = true;
        }

        internal static void RaiseLogMessage(string message, LogType type)
        {
            LogCallback handlers = logMessageReceived;
            if (handlers == null)
                return;
            foreach (LogCallback handler in handlers.GetInvocationList())
            {
                try
                {
                    // The stack trace is always passed empty.
                    handler(message, "", type);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception: " + e);
                }
            }
        }

        [ModuleInitializer]
        internal static void Init()
        {
            EngineHost.OnReset += () => quitRequested = false;
        }
    }
}
