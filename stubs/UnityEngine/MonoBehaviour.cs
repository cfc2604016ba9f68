// Stand-in for the Unity engine: MonoBehaviour, with coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Queues coroutines and Invoke calls in EngineHost; a coroutine runs to its first yield at
    /// once, and Invoke fires at Time.time plus the delay.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool _awoken, _enableCalled, _started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(this, routine);
            EngineHost._coroutines.Add(co);
            co.MoveNext();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                routine.Stop();
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in EngineHost._coroutines)
                if (co._owner == this && co._routine == routine)
                    co.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in EngineHost._coroutines)
                if (co._owner == this)
                    co.Stop();
        }

        public void Invoke(string methodName, float time)
        {
            EngineHost._invokes.Add(new KeyValuePair<float, Action>(Time.time + time, () =>
            {
                if (this != null)
                    EngineHost.Call(this, EngineHost.FindMessage(GetType(), methodName, 0), new object[0]);
            }));
        }
    }
}
