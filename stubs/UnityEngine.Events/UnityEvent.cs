// Stand-in for the Unity engine: UnityEvent, run-time listeners called by Invoke (a copy starts without them).
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private UnityAction _calls;
        [NonSerialized] private UnityEvent _owner;

        public void AddListener(UnityAction call)
        {
            _calls = Calls() + call;
        }

        public void Invoke()
        {
            Calls()?.Invoke();
        }

        private UnityAction Calls()
        {
            // A cloned event carries the original's references; run-time listeners are not copied.
            if (_owner != this)
            {
                _owner = this;
                _calls = null;
            }
            return _calls;
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] private UnityAction<T0> _calls;
        [NonSerialized] private UnityEvent<T0> _owner;

        public void AddListener(UnityAction<T0> call)
        {
            _calls = Calls() + call;
        }

        public void Invoke(T0 arg0)
        {
            Calls()?.Invoke(arg0);
        }

        private UnityAction<T0> Calls()
        {
            if (_owner != this)
            {
                _owner = this;
                _calls = null;
            }
            return _calls;
        }
    }
}
