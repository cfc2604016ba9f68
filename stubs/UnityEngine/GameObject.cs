// Stand-in for the Unity engine: GameObject, with active flags, tags, layers and the component lookups.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> _components = new List<Component>();
        [NonSerialized] internal Transform _transform;
        [NonSerialized] internal string _scene;
        [NonSerialized] internal bool _isAsset;
        [NonSerialized] private bool _activeSelf = true;
        [NonSerialized] private string _tag = "Untagged";
        [NonSerialized] public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            _scene = EngineHost._buildingScene ?? EngineHost._activeScene;
            EngineHost._gameObjects.Add(this);
            _transform = new Transform();
            Attach(_transform);
        }

        public Transform transform
        {
            get { return _transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public string tag
        {
            get { return _tag; }
            // Any string is stored here, unlike Unity, which throws a UnityException when the tag
            // is not defined in the project's tag list.
            set { _tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return _tag == tag;
        }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        /// <summary>True when this object and all its parents are active (whatever the scene or asset state).</summary>
        internal bool ActiveChain
        {
            get { return _activeSelf && (_transform._parent == null || _transform._parent.gameObject.ActiveChain); }
        }

        internal bool IsAsset
        {
            get { return _transform.root.gameObject._isAsset; }
        }

        public bool activeInHierarchy
        {
            get { return !_destroyed && ActiveChain && !IsAsset; }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
                return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            EngineHost.HierarchyActiveChanged(this, was);
        }

        internal void Attach(Component c)
        {
            c._gameObject = this;
            _components.Add(c);
            if (c is MonoBehaviour mb)
                EngineHost._behaviours.Add(mb);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!req.m_Type0.IsAbstract && GetComponent(req.m_Type0) == null)
                    AddComponent(req.m_Type0);
            Component c = (Component)Activator.CreateInstance(type, true);
            if (c is Transform t)
            {
                _transform.ReplaceWith(t);
                return t;
            }
            Attach(c);
            if (EngineHost._buildingScene != null || IsAsset)
                Cloner.FillDefaults(c);
            if (c is MonoBehaviour mb && activeInHierarchy)
                EngineHost.Activate(mb);
            return c;
        }

        internal IEnumerable<Component> Alive
        {
            get { return _components.Where(c => !c._destroyed); }
        }

        public T GetComponent<T>()
        {
            foreach (Component c in Alive)
                if (c is T t)
                    return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            return Alive.FirstOrDefault(type.IsInstanceOfType);
        }

        public T[] GetComponents<T>()
        {
            return Alive.OfType<T>().ToArray();
        }

        internal IEnumerable<GameObject> Descendants(bool includeInactive)
        {
            if (!includeInactive && !ActiveChain)
                yield break;
            yield return this;
            foreach (Transform child in _transform._children.ToArray())
                foreach (GameObject g in child.gameObject.Descendants(includeInactive))
                    yield return g;
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>(false).FirstOrDefault();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return Descendants(includeInactive).SelectMany(g => g.Alive).OfType<T>().ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return Descendants(includeInactive).SelectMany(g => g.Alive).Where(type.IsInstanceOfType).ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = _transform; t != null; t = t._parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in EngineHost.AllGameObjects)
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1])
                    continue;
                Transform t = go._transform;
                int i = parts.Length - 1;
                while (i > 0 && t._parent != null && t._parent.name == parts[i - 1])
                {
                    t = t._parent;
                    i--;
                }
                if (i == 0 && (!name.StartsWith("/") || t._parent == null))
                    return go;
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that is not defined gives an empty array here, so FindGameObjectWithTag and
            // FindWithTag give null, unlike Unity, which throws a UnityException.
            return EngineHost.AllGameObjects.Where(g => g.activeInHierarchy && g._tag == tag).ToArray();
        }

        internal void SendMessageInternal(string method, params object[] args)
        {
            foreach (Component c in _components.ToArray())
            {
                if (c._destroyed || !(c is MonoBehaviour))
                    continue;
                MethodInfo m = EngineHost.FindMessage(c.GetType(), method, args.Length);
                if (m != null)
                    EngineHost.Call(c, m, args);
            }
        }
    }
}
