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
        // Above 0: the entry names a float parameter; raised after delay once it rises to this value, then every delay while it stays there (a looping clip's event).
        public float above;
    }
}
