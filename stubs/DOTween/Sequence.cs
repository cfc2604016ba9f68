// Stand-in for DOTween: a sequence of tweens placed at positions on one timeline.
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        private readonly List<Tween> _items = new List<Tween>();
        private readonly List<float> _positions = new List<float>();
        private float _length;

        internal Sequence()
        {
        }

        internal override float Length
        {
            get { return _length; }
        }

        internal void Add(float position, Tween t)
        {
            t._nested = true;
            _items.Add(t);
            _positions.Add(position);
            if (position + t._delay + t.Length > _length)
            {
                _length = position + t._delay + t.Length;
            }
        }

        internal void Prepend(float interval)
        {
            for (int i = 0; i < _positions.Count; i++)
            {
                _positions[i] += interval;
            }
            _length += interval;
        }

        internal override bool TargetLost()
        {
            foreach (Tween t in _items)
            {
                if (t._active && t.TargetLost())
                {
                    return true;
                }
            }
            return false;
        }

        internal override void Render(float time)
        {
            for (int i = 0; i < _items.Count; i++)
            {
                if (time >= _positions[i])
                {
                    _items[i].Goto(time - _positions[i]);
                }
            }
        }

        internal override void RenderEnd()
        {
            foreach (Tween t in _items)
            {
                t.Goto(float.PositiveInfinity);
            }
        }
    }
}
