// Stand-in for the Unity engine: the host-facing side (frames, input, scenes, resources, reset) that Unity
// itself has no type for, and the lifecycle messages it sends to the game's scripts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        public const float FrameTime = 1f / 60f;

        internal static List<Object> _objects = new List<Object>();
        internal static List<GameObject> _gameObjects = new List<GameObject>();
        internal static List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> _coroutines = new List<Coroutine>();
        internal static List<KeyValuePair<float, Action>> _invokes = new List<KeyValuePair<float, Action>>();
        internal static List<KeyValuePair<Object, float>> _pendingDestroy = new List<KeyValuePair<Object, float>>();
        internal static List<Action> _nextFrame = new List<Action>();
        internal static Dictionary<string, Action> _sceneBuilders = new Dictionary<string, Action>();
        internal static List<string> _loadedScenes = new List<string>();
        internal static Dictionary<string, Object> _resources = new Dictionary<string, Object>();
        internal static string _activeScene = "";
        internal static string _buildingScene;
        internal static HashSet<KeyCode> _held = new HashSet<KeyCode>(), _prevHeld = new HashSet<KeyCode>(), _latched = new HashSet<KeyCode>();
        internal static Touch[] _touches = new Touch[0];
        internal static bool _touchSupported;
        private static float _fixedAccumulator;
        private static List<MonoBehaviour> _deferredAwake;
        private static readonly Dictionary<string, MethodInfo> _messages = new Dictionary<string, MethodInfo>();

        /// <summary>Exceptions thrown by the game's scripts; the engine logs them and goes on, as Unity does.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static Vector3 mousePosition;

        /// <summary>True once the game has called Application.Quit.</summary>
        public static bool QuitRequested
        {
            get { return Application.quitRequested; }
        }

        private static readonly Dictionary<Type, int> _executionOrder = new Dictionary<Type, int>();

        internal static event Action OnReset;
        internal static event Action<Guid> JoystickConnected;
        internal static event Action BeforeUpdate;
        internal static event Action<float> FixedStep;
        internal static event Action AfterUpdate;

        internal static IEnumerable<GameObject> AllGameObjects
        {
            get { return _gameObjects.Where(g => !g._destroyed).ToArray(); }
        }

        /// <summary>A fresh engine: every object gone, time at zero, input cleared, Random seeded.</summary>
        public static void Reset(int seed = 0)
        {
            foreach (GameObject go in AllGameObjects)
                if (!go._destroyed && go.transform._parent == null)
                    DestroyNow(go);
            _objects.Clear();
            _gameObjects.Clear();
            _behaviours.Clear();
            _coroutines.Clear();
            _invokes.Clear();
            _pendingDestroy.Clear();
            _nextFrame.Clear();
            _loadedScenes.Clear();
            _activeScene = "";
            _buildingScene = null;
            _held.Clear();
            _prevHeld.Clear();
            _latched.Clear();
            _touches = new Touch[0];
            _touchSupported = false;
            _fixedAccumulator = 0f;
            Exceptions.Clear();
            Time.time = Time.unscaledTime = Time.deltaTime = Time.unscaledDeltaTime = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            Random.InitState(seed);
            if (OnReset != null)
                OnReset();
        }

        public static void RegisterScene(string name, Action build)
        {
            _sceneBuilders[name] = build;
        }

        public static void RegisterResource(string path, Object asset)
        {
            _resources[path] = asset;
        }

        public static void SetLayerName(int layer, string name)
        {
            LayerMask.layerNames[layer] = name;
        }

        /// <summary>The project's script execution order: lower orders get Awake and OnEnable first.</summary>
        public static void SetExecutionOrder(Type type, int order)
        {
            _executionOrder[type] = order;
        }

        /// <summary>A joystick with this hardware type plugs in (the input library raises its event).</summary>
        public static void ConnectJoystick(Guid hardwareTypeGuid)
        {
            if (JoystickConnected != null)
                JoystickConnected(hardwareTypeGuid);
        }

        private static int Order(MonoBehaviour mb)
        {
            int order;
            return _executionOrder.TryGetValue(mb.GetType(), out order) ? order : 0;
        }

        public static void SetKey(KeyCode key, bool held)
        {
            if (held)
            {
                _held.Add(key);
                _latched.Add(key);
            }
            else
                _held.Remove(key);
        }

        public static void SetTouches(params Touch[] touches)
        {
            _touches = touches;
            // From the first touch on, the device reports touch support (Input.touchSupported), until Reset.
            _touchSupported |= touches.Length > 0;
        }

        /// <summary>Marks a GameObject as a prefab asset: it is never active in a scene and gets no messages.</summary>
        public static GameObject Prefab(GameObject go)
        {
            go._isAsset = true;
            _gameObjects.Remove(go);
            return go;
        }

        /// <summary>Loads a scene at once, as the engine loads the first scene of the build.</summary>
        public static void LoadScene(string name)
        {
            BuildScene(name);
            if (_activeScene == "")
                _activeScene = name;
        }

        /// <summary>Sends OnApplicationQuit to every script, as the engine does when the application closes.</summary>
        public static void Quit()
        {
            foreach (GameObject go in AllGameObjects)
                go.SendMessageInternal("OnApplicationQuit");
        }

        public static void Run(float seconds)
        {
            for (int i = 0, n = Mathf.RoundToInt(seconds / FrameTime); i < n; i++)
                Step();
        }

        public static void Step()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = FrameTime;
            Time.unscaledTime += FrameTime;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;

            Input.Latch(_held, _prevHeld, _latched);
            _prevHeld = new HashSet<KeyCode>(_held);
            _latched.Clear();

            foreach (Action a in _nextFrame.ToArray())
            {
                _nextFrame.Remove(a);
                Guard(a);
            }
            if (BeforeUpdate != null)
                Guard(BeforeUpdate);

            _fixedAccumulator += Time.deltaTime;
            while (_fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                float dt = Time.deltaTime;
                // Only deltaTime switches to the fixed step here, so Time.time keeps the frame's
                // value during FixedUpdate, while in Unity it reads Time.fixedTime there.
                Time.deltaTime = Time.fixedDeltaTime;
                SendToAll("FixedUpdate", true);
                if (FixedStep != null)
                    Guard(() => FixedStep(Time.fixedDeltaTime));
                foreach (Coroutine co in _coroutines.ToArray())
                    co.Tick(true);
                Time.deltaTime = dt;
            }

            foreach (MonoBehaviour mb in Live())
            {
                if (!mb._started && mb._enableCalled && mb.isActiveAndEnabled)
                {
                    mb._started = true;
                    MethodInfo start = FindMessage(mb.GetType(), "Start", 0);
                    if (start != null && start.ReturnType == typeof(IEnumerator))
                    {
                        object r = Call(mb, start, new object[0]);
                        if (r != null)
                            mb.StartCoroutine((IEnumerator)r);
                    }
                    else
                        Call(mb, start, new object[0]);
                }
            }
            SendToAll("Update", true);

            foreach (KeyValuePair<float, Action> inv in _invokes.ToArray())
            {
                if (Time.time >= inv.Key)
                {
                    _invokes.Remove(inv);
                    Guard(inv.Value);
                }
            }
            foreach (Coroutine co in _coroutines.ToArray())
                co.Tick(false);
            _coroutines.RemoveAll(c => c._done);

            if (AfterUpdate != null)
                Guard(AfterUpdate);
            SendToAll("LateUpdate", true);

            foreach (KeyValuePair<Object, float> d in _pendingDestroy.ToArray())
            {
                if (Time.time >= d.Value)
                {
                    _pendingDestroy.Remove(d);
                    DestroyNow(d.Key);
                }
            }
            if (_objects.Count > 4096 && Time.frameCount % 600 == 0)
                _objects.RemoveAll(o => o._destroyed);
        }

        private static IEnumerable<MonoBehaviour> Live()
        {
            _behaviours.RemoveAll(b => b._destroyed);
            return _behaviours.ToArray();
        }

        /// <summary>
        /// Start, FixedUpdate, Update and LateUpdate reach scripts in the order the scripts joined
        /// the list, because SetExecutionOrder only reorders Awake and OnEnable here; Unity's
        /// script execution order also orders these calls.
        /// </summary>
        private static void SendToAll(string message, bool startedOnly)
        {
            foreach (MonoBehaviour mb in Live())
            {
                if (mb._destroyed || !mb.isActiveAndEnabled || (startedOnly && !mb._started))
                    continue;
                MethodInfo m = FindMessage(mb.GetType(), message, 0);
                if (m != null)
                    Call(mb, m, new object[0]);
            }
        }

        internal static MethodInfo FindMessage(Type type, string name, int argCount)
        {
            string key = type.FullName + "." + name + "/" + argCount;
            MethodInfo found;
            if (_messages.TryGetValue(key, out found))
                return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount);
            _messages[key] = found;
            return found;
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            if (m == null)
                return null;
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
                return null;
            }
        }

        /// <summary>
        /// Unlike Debug's Write, this skips Application.RaiseLogMessage, so log listeners never
        /// hear of an uncaught script exception; Unity reports those as LogType.Exception messages.
        /// </summary>
        internal static void Report(Exception e)
        {
            Exceptions.Add(e);
            Console.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        private static void Guard(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        /// <summary>Awake the first time, then OnEnable, for a script whose object has become active.</summary>
        internal static void Activate(MonoBehaviour mb)
        {
            if (_deferredAwake != null)
            {
                _deferredAwake.Add(mb);
                return;
            }
            if (mb._destroyed || !mb.gameObject.activeInHierarchy)
                return;
            if (!mb._awoken)
            {
                mb._awoken = true;
                Call(mb, FindMessage(mb.GetType(), "Awake", 0), new object[0]);
            }
            if (mb.enabled && !mb._enableCalled && !mb._destroyed && mb.gameObject.activeInHierarchy)
            {
                mb._enableCalled = true;
                Call(mb, FindMessage(mb.GetType(), "OnEnable", 0), new object[0]);
            }
        }

        internal static void Deactivate(MonoBehaviour mb, bool stopCoroutines)
        {
            if (stopCoroutines)
                mb.StopAllCoroutines();
            if (mb._enableCalled)
            {
                mb._enableCalled = false;
                Call(mb, FindMessage(mb.GetType(), "OnDisable", 0), new object[0]);
            }
        }

        /// <summary>Sends the activation messages down a hierarchy whose activeInHierarchy may have changed.</summary>
        internal static void HierarchyActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was == now)
                return;
            List<MonoBehaviour> scripts = new List<MonoBehaviour>();
            foreach (GameObject g in go.Descendants(true).ToArray())
            {
                if (!g.activeSelf && g != go)
                    continue;
                if (now && !g.activeInHierarchy)
                    continue;
                scripts.AddRange(g._components.OfType<MonoBehaviour>().Where(mb => !mb._destroyed));
            }
            foreach (MonoBehaviour mb in now ? scripts.OrderBy(Order).ToArray() : scripts.ToArray())
            {
                if (now)
                    Activate(mb);
                else
                    Deactivate(mb, true);
            }
        }

        /// <summary>
        /// Destroying a Transform here destroys its whole GameObject, whereas Unity refuses to
        /// destroy a Transform component and logs an error instead.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj))
                return;
            if (obj is GameObject go)
            {
                // OnDisable reaches every script of the hierarchy before any of its components is destroyed.
                foreach (GameObject g in go.Descendants(false).ToArray())
                    foreach (MonoBehaviour mb in g._components.OfType<MonoBehaviour>().ToArray())
                        Deactivate(mb, true);
                foreach (GameObject g in go.Descendants(true).Reverse().ToArray())
                {
                    foreach (Component c in g._components.ToArray())
                        DestroyComponent(c, false);
                    g._destroyed = true;
                }
                if (go.transform._parent != null)
                    go.transform._parent._children.Remove(go.transform);
                foreach (GameObject g in go.Descendants(true).ToArray())
                    g._destroyed = true;
                MarkDestroyed(go);
            }
            else if (obj is Transform)
                DestroyNow(((Transform)obj).gameObject);
            else if (obj is Component c)
            {
                DestroyComponent(c, c.gameObject.activeInHierarchy);
                c.gameObject._components.Remove(c);
            }
            else
                obj._destroyed = true;
        }

        private static void MarkDestroyed(GameObject go)
        {
            go._destroyed = true;
            foreach (Transform child in go.transform._children)
                MarkDestroyed(child.gameObject);
        }

        private static void DestroyComponent(Component c, bool active)
        {
            if (c._destroyed)
                return;
            if (c is MonoBehaviour mb)
            {
                if (active)
                    Deactivate(mb, true);
                else
                    mb.StopAllCoroutines();
                if (mb._awoken)
                    Call(mb, FindMessage(mb.GetType(), "OnDestroy", 0), new object[0]);
            }
            c._destroyed = true;
        }

        /// <summary>Builds a registered scene; Awake and OnEnable run once it is whole, in creation order.</summary>
        internal static void BuildScene(string name)
        {
            Action build;
            if (!_sceneBuilders.TryGetValue(name, out build))
                throw new ArgumentException("Scene '" + name + "' is not registered with the engine stand-in.");
            _buildingScene = name;
            try
            {
                Deferred(build);
            }
            finally
            {
                _buildingScene = null;
            }
            if (!_loadedScenes.Contains(name))
                _loadedScenes.Add(name);
        }

        /// <summary>Runs a build with Awake and OnEnable held back until it is done.</summary>
        internal static void Deferred(Action build)
        {
            List<MonoBehaviour> outer = _deferredAwake;
            _deferredAwake = new List<MonoBehaviour>();
            List<MonoBehaviour> pending = _deferredAwake;
            try
            {
                build();
            }
            finally
            {
                _deferredAwake = outer;
            }
            foreach (MonoBehaviour mb in pending.OrderBy(Order).ToArray())
                Activate(mb);
        }

        internal static void UnloadScene(string name)
        {
            foreach (GameObject g in AllGameObjects)
                if (g._scene == name && g.transform._parent == null)
                    DestroyNow(g);
            _loadedScenes.Remove(name);
        }
    }
}
