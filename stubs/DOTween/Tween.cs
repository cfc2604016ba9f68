// Stand-in for DOTween: the base of tweens and sequences, with timing, delay, ease and OnComplete.
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        private const float Overshoot = 1.70158f;

        internal float _delay;
        internal Ease _ease = Ease.OutQuad;
        internal AnimationCurve _easeCurve;
        internal TweenCallback _onComplete;
        internal bool _active = true;
        internal bool _nested;
        internal float _elapsed;

        // Duration without the delay.
        internal abstract float Length { get; }

        internal abstract bool TargetLost();

        // Applies the value at `time` seconds after the delay, 0 <= time < Length.
        internal abstract void Render(float time);

        // Applies the exact end value.
        internal abstract void RenderEnd();

        // Moves the tween to `time` seconds from its creation (delay included); completes it at the end.
        // A tween whose target was destroyed is killed silently.
        internal void Goto(float time)
        {
            if (!_active)
            {
                return;
            }
            if (TargetLost())
            {
                _active = false;
                return;
            }
            _elapsed = time;
            if (time < _delay)
            {
                return;
            }
            if (time - _delay >= Length)
            {
                Complete();
            }
            else
            {
                Render(time - _delay);
            }
        }

        internal void Complete()
        {
            RenderEnd();
            _active = false;
            if (_onComplete != null)
            {
                _onComplete();
            }
        }

        internal float Eased(float time)
        {
            float t = Length > 0f ? time / Length : 1f;
            if (_easeCurve != null)
            {
                return _easeCurve.Evaluate(t);
            }
            switch (_ease)
            {
                case Ease.InOutQuart:
                    return t < 0.5f ? 8f * t * t * t * t : 1f - 8f * (t - 1f) * (t - 1f) * (t - 1f) * (t - 1f);
                case Ease.InBack:
                    return t * t * ((Overshoot + 1f) * t - Overshoot);
                case Ease.OutBack:
                    t -= 1f;
                    return t * t * ((Overshoot + 1f) * t + Overshoot) + 1f;
                case Ease.OutBounce:
                    return Bounce(t);
                default:
                    return -t * (t - 2f);
            }
        }

        private static float Bounce(float t)
        {
            if (t < 1f / 2.75f)
            {
                return 7.5625f * t * t;
            }
            if (t < 2f / 2.75f)
            {
                t -= 1.5f / 2.75f;
                return 7.5625f * t * t + 0.75f;
            }
            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return 7.5625f * t * t + 0.9375f;
            }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }
}
