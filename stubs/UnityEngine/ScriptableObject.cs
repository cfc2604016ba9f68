// Stand-in for the Unity engine: ScriptableObject, a data asset.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Creates the object, fills defaults, then calls Awake and OnEnable.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            Cloner.FillDefaults(so);
            EngineHost.Call(so, EngineHost.FindMessage(type, "Awake", 0), new object[0]);
            EngineHost.Call(so, EngineHost.FindMessage(type, "OnEnable", 0), new object[0]);
            return so;
        }
    }
}
