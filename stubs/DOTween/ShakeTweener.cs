// Stand-in for DOTween: a position shake around the transform's local position, fading out, ending where it began.
using UnityEngine;

namespace DG.Tweening
{
    internal sealed class ShakeTweener : Tweener
    {
        private readonly Transform _target;
        private readonly float _duration;
        private readonly Vector3 _strength;
        private readonly int _vibrato;
        private readonly float _randomness;
        private Vector3 _start;
        private Vector3[] _points;

        internal ShakeTweener(Transform target, float duration, Vector3 strength, int vibrato, float randomness)
        {
            _target = target;
            _duration = duration;
            _strength = strength;
            _vibrato = vibrato;
            _randomness = randomness;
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
        }

        internal override void Render(float time)
        {
            Startup();
            float p = time / _duration * _points.Length;
            int i = Mathf.Min((int)p, _points.Length - 1);
            Vector3 from = i == 0 ? Vector3.zero : _points[i - 1];
            _target.localPosition = _start + from + (_points[i] - from) * (p - i);
        }

        internal override void RenderEnd()
        {
            Startup();
            _target.localPosition = _start;
        }

        private void Startup()
        {
            if (_points != null)
            {
                return;
            }
            _start = _target.localPosition;
            int n = Mathf.Max(2, (int)(_vibrato * _duration));
            _points = new Vector3[n];
            float angle = Random.Range(0f, 360f);
            for (int i = 0; i < n - 1; i++)
            {
                float fade = 1f - (float)i / (n - 1);
                float rad = angle * Mathf.PI / 180f;
                _points[i] = new Vector3(Mathf.Cos(rad) * _strength.x, Mathf.Sin(rad) * _strength.y, 0f) * fade;
                angle += 180f + Random.Range(-_randomness, _randomness);
            }
            _points[n - 1] = Vector3.zero;
        }
    }
}
