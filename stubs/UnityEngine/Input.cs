// Stand-in for the Unity engine: Input, read from what the host holds down and touches.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static HashSet<KeyCode> _held = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>();
        private static Gyroscope _gyro = new Gyroscope();

        internal static void Latch(HashSet<KeyCode> held, HashSet<KeyCode> prevHeld, HashSet<KeyCode> pressed)
        {
            _held = new HashSet<KeyCode>(held);
            _held.UnionWith(pressed);
            _down = new HashSet<KeyCode>(_held);
            _down.ExceptWith(prevHeld);
        }

        public static bool GetKey(KeyCode key)
        {
            return _held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return _down.Contains(key);
        }

        public static Vector3 mousePosition
        {
            get { return EngineHost.mousePosition; }
        }

        public static Touch[] touches
        {
            get { return EngineHost._touches; }
        }

        public static bool touchSupported
        {
            get { return EngineHost._touchSupported; }
        }

        public static Gyroscope gyro
        {
            get { return _gyro; }
        }
    }

    public class Gyroscope
    {
        /// <summary>
        /// Both values are fixed in this stub, unlike Unity, which reads them from the device's
        /// sensors.
        /// </summary>
        public Vector3 gravity
        {
            get { return new Vector3(0f, -1f, 0f); }
        }

        public Vector3 rotationRate
        {
            get { return new Vector3(0f, 0f, 0f); }
        }
    }
}
