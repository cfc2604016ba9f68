// Stand-in for the Unity engine: Animator, which stores its parameters and raises the animation events its controller holds.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private static readonly List<PendingEvent> _pending = new List<PendingEvent>();

        private RuntimeAnimatorController _controller;
        private AnimatorUpdateMode _updateMode;
        [NonSerialized] private float _speed = 1f;
        [NonSerialized] private int _state;
        [NonSerialized] private Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        [NonSerialized] private Dictionary<int, int> _ints = new Dictionary<int, int>();
        [NonSerialized] private Dictionary<int, float> _floats = new Dictionary<int, float>();
        [NonSerialized] private HashSet<int> _triggers = new HashSet<int>();

        private class PendingEvent
        {
            public Animator animator;
            public AnimatorEventEntry entry;
            public float remaining;
        }

        [ModuleInitializer]
        internal static void Hook()
        {
            EngineHost.AfterUpdate += Tick;
            EngineHost.OnReset += _pending.Clear;
        }

        /// <summary>
        /// Hashes with 32-bit FNV-1a over each UTF-16 char, so the values may differ from Unity's
        /// own.
        /// </summary>
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name)
            {
                hash ^= c;
                hash *= 16777619;
            }
            return (int)hash;
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return _controller; }
            set { _controller = value; }
        }

        public AnimatorUpdateMode updateMode
        {
            get { return _updateMode; }
            set { _updateMode = value; }
        }

        public float speed
        {
            get { return _speed; }
            set { _speed = value; }
        }

        public bool isInitialized
        {
            get { return gameObject.activeInHierarchy; }
        }

        public void SetBool(string name, bool value)
        {
            SetBool(StringToHash(name), value);
        }

        /// <summary>
        /// There is no state machine: a bool only queues the events named after it, and only on a
        /// change from false or unset to true.
        /// </summary>
        public void SetBool(int id, bool value)
        {
            bool old;
            _bools.TryGetValue(id, out old);
            _bools[id] = value;
            if (value && !old)
                Raise(id);
        }

        public void SetInteger(int id, int value)
        {
            _ints[id] = value;
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(StringToHash(name), value);
        }

        public void SetFloat(int id, float value)
        {
            float old;
            _floats.TryGetValue(id, out old);
            _floats[id] = value;
            if (_controller == null)
                return;
            foreach (AnimatorEventEntry entry in _controller.events)
                if (entry.above > 0f && old < entry.above && value >= entry.above && StringToHash(entry.trigger) == id
                    && !_pending.Exists(p => p.animator == this && p.entry == entry))
                    _pending.Add(new PendingEvent { animator = this, entry = entry, remaining = entry.delay });
        }

        public void SetTrigger(string name)
        {
            SetTrigger(StringToHash(name));
        }

        /// <summary>
        /// No transition consumes the trigger; it stays set until ResetTrigger, and each call
        /// queues the matching events again.
        /// </summary>
        public void SetTrigger(int id)
        {
            _triggers.Add(id);
            Raise(id);
        }

        public void ResetTrigger(int id)
        {
            _triggers.Remove(id);
        }

        public void Play(string stateName)
        {
            Play(StringToHash(stateName), -1, 0f);
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash)
        {
            Play(stateNameHash, -1, 0f);
        }

        /// <summary>
        /// Layer and normalizedTime are ignored; only the hash is stored and its events queued.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            _state = stateNameHash;
            Raise(stateNameHash);
        }

        private void Raise(int hash)
        {
            if (_controller == null)
                return;
            foreach (AnimatorEventEntry entry in _controller.events)
                if (StringToHash(entry.trigger) == hash)
                    _pending.Add(new PendingEvent { animator = this, entry = entry, remaining = entry.delay });
        }

        private static void Tick()
        {
            foreach (PendingEvent e in _pending.ToArray())
            {
                if (e.animator == null || !e.animator.gameObject.activeInHierarchy)
                {
                    _pending.Remove(e);
                    continue;
                }
                if (!e.animator.enabled)
                    continue;
                // Events count down by scaled delta time times speed; updateMode is never read.
                e.remaining -= Time.deltaTime * e.animator._speed;
                if (e.remaining > 0f)
                    continue;
                _pending.Remove(e);
                float level;
                e.animator._floats.TryGetValue(StringToHash(e.entry.trigger), out level);
                if (e.entry.above > 0f && level < e.entry.above)
                    continue;
                e.animator.gameObject.SendMessageInternal(e.entry.method);
                if (e.entry.above > 0f)
                {
                    e.remaining = e.entry.delay;
                    _pending.Add(e);
                }
            }
        }
    }
}
