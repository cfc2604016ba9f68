// Stand-in for the Unity engine: Resources, serving the assets the project registers with the engine host.
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            Object asset;
            if (!EngineHost._resources.TryGetValue(path, out asset) || asset == null)
                return null;
            return Fit<T>(asset);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = path.TrimEnd('/') + "/";
            return EngineHost._resources.Where(r => r.Key.StartsWith(folder) || r.Key == path)
                .Select(r => Fit<T>(r.Value)).Where(a => a != null).ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            EngineHost._objects.RemoveAll(o => o._destroyed);
            return EngineHost._objects.OfType<T>().ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Finished at once and frees nothing; in Unity the operation runs over later frames
            // and unloads unreferenced assets.
            return new AsyncOperation { done = true };
        }

        private static T Fit<T>(Object asset) where T : Object
        {
            if (asset is T t)
                return t;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(typeof(T)))
                return go.GetComponent<T>();
            return null;
        }
    }
}
