// Stand-in for DOTween: a tween of a value read and written through a getter and a setter.
using System;

namespace DG.Tweening
{
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly UnityEngine.Object _target;
        private readonly Func<T> _getter;
        private readonly Action<T> _setter;
        private readonly Func<T, T, float, T> _lerp;
        private readonly float _duration;
        private T _start;
        private T _end;
        private bool _started;

        internal ValueTweener(UnityEngine.Object target, Func<T> getter, Action<T> setter, T end, float duration, Func<T, T, float, T> lerp)
        {
            _target = target;
            _getter = getter;
            _setter = setter;
            _end = end;
            _duration = duration;
            _lerp = lerp;
        }

        internal override float Length
        {
            get { return _duration; }
        }

        internal override bool TargetLost()
        {
            return _target == null;
        }

        internal override void SetFrom()
        {
            _start = _end;
            _end = _getter();
            _started = true;
            _setter(_start);
        }

        internal override void Render(float time)
        {
            Startup();
            _setter(_lerp(_start, _end, Eased(time)));
        }

        internal override void RenderEnd()
        {
            Startup();
            _setter(_end);
        }

        private void Startup()
        {
            if (!_started)
            {
                _started = true;
                _start = _getter();
            }
        }
    }
}
