// Stand-in for the Unity engine: coroutines and the yield instructions.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal float _seconds;

        public WaitForSecondsRealtime(float time)
        {
            _seconds = time;
        }
    }

    public class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
        internal bool _done;
        private int _frame;
        private float _until;
        private bool _realtime;
        private object _wait;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _routine = routine;
        }

        internal void Stop()
        {
            _done = true;
        }

        internal void MoveNext()
        {
            _frame = Time.frameCount;
            bool more;
            try
            {
                more = _routine.MoveNext();
            }
            catch (Exception e)
            {
                EngineHost.Report(e);
                more = false;
            }
            if (!more)
            {
                _done = true;
                return;
            }
            _wait = _routine.Current;
            if (_wait is WaitForSeconds ws)
            {
                _until = Time.time + ws._seconds;
                _realtime = false;
            }
            else if (_wait is WaitForSecondsRealtime wr)
            {
                _until = Time.unscaledTime + wr._seconds;
                _realtime = true;
            }
        }

        /// <summary>Resumes the routine when what it waits for has come; fixed tells the fixed-step pass.</summary>
        internal void Tick(bool fixedStep)
        {
            if (_done)
                return;
            if (_owner == null || !_owner.gameObject.activeInHierarchy)
            {
                _done = true;
                return;
            }
            if (_wait is WaitForFixedUpdate)
            {
                if (fixedStep)
                    MoveNext();
                return;
            }
            if (fixedStep)
                return;
            if (_wait is Coroutine child)
            {
                if (child._done)
                    MoveNext();
                return;
            }
            if (_wait is WaitForSeconds || _wait is WaitForSecondsRealtime)
            {
                if ((_realtime ? Time.unscaledTime : Time.time) >= _until)
                    MoveNext();
                return;
            }
            // Any other yielded value, null included, resumes the routine on the next frame; Unity
            // holds some values, such as an AsyncOperation, until they complete.
            if (_frame < Time.frameCount)
                MoveNext();
        }
    }
}
