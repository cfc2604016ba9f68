// Stand-in for the Unity engine: one animation event of a placeholder controller (trigger or state name, delay, method).
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimatorEventEntry
    {
        public string trigger;
        public float delay;
        public string method;
    }
}
