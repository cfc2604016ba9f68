// Stand-in for the Unity engine: SceneManager, loading the scenes the project registers with the engine host.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        public string name { get; internal set; }

        public bool isLoaded
        {
            get { return name != null && EngineHost._loadedScenes.Contains(name); }
        }
    }

    public static class SceneManager
    {
        public static Scene GetSceneByName(string name)
        {
            return new Scene { name = EngineHost._loadedScenes.Contains(name) ? name : null };
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
                return false;
            EngineHost._activeScene = scene.name;
            return true;
        }

        /// <summary>The scene is built at the start of the next frame; then the operation is done.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            EngineHost._nextFrame.Add(() =>
            {
                if (mode == LoadSceneMode.Single)
                    foreach (string loaded in EngineHost._loadedScenes.ToArray())
                        EngineHost.UnloadScene(loaded);
                EngineHost.LoadScene(sceneName);
                op.done = true;
            });
            return op;
        }

        public static bool UnloadScene(string sceneName)
        {
            if (!EngineHost._loadedScenes.Contains(sceneName))
                return false;
            EngineHost.UnloadScene(sceneName);
            return true;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            // Always hands back an operation and unloads on the next frame, even for a scene that
            // is not loaded; Unity returns null for an invalid scene.
            AsyncOperation op = new AsyncOperation();
            EngineHost._nextFrame.Add(() =>
            {
                EngineHost.UnloadScene(sceneName);
                op.done = true;
            });
            return op;
        }
    }
}
