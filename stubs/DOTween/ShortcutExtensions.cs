// Stand-in for DOTween: the Transform tweens (move, local move, scale, rotate, shake).
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.position, v => target.position = v, endValue, duration);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.position.y, y =>
            {
                Vector3 p = target.position;
                p.y = y;
                target.position = p;
            }, endValue, duration);
        }

        public static Tweener DOMoveZ(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.position.z, z =>
            {
                Vector3 p = target.position;
                p.z = z;
                target.position = p;
            }, endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.localPosition.x, x =>
            {
                Vector3 p = target.localPosition;
                p.x = x;
                target.localPosition = p;
            }, endValue, duration);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.localPosition.y, y =>
            {
                Vector3 p = target.localPosition;
                p.y = y;
                target.localPosition = p;
            }, endValue, duration);
        }

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.localPosition.z, z =>
            {
                Vector3 p = target.localPosition;
                p.z = z;
                target.localPosition = p;
            }, endValue, duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.localScale.x, x =>
            {
                Vector3 s = target.localScale;
                s.x = x;
                target.localScale = s;
            }, endValue, duration);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.localScale.y, y =>
            {
                Vector3 s = target.localScale;
                s.y = y;
                target.localScale = s;
            }, endValue, duration);
        }

        /// <summary>
        /// DOTween's DORotate also takes a RotateMode argument that defaults to Fast; this stub has
        /// no such argument and always turns each axis the short way round, up to 180 degrees, much
        /// as Fast does.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Add(new ValueTweener<Vector3>(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration,
                (a, b, t) => a + new Vector3(DeltaAngle(a.x, b.x), DeltaAngle(a.y, b.y), DeltaAngle(a.z, b.z)) * t));
        }

        /// <summary>
        /// Unlike DOTween, where vibrato defaults to 10 and randomness to 90 and there are further
        /// snapping and fadeOut options, this stub needs all four arguments and has no way to turn
        /// the fade off: the shake always fades out.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato, float randomness)
        {
            return DOTween.Add(new ShakeTweener(target, duration, strength, vibrato, randomness));
        }

        private static Tweener Axis(Transform target, System.Func<float> getter, System.Action<float> setter, float endValue, float duration)
        {
            return DOTween.Add(new ValueTweener<float>(target, getter, setter, endValue, duration, DOTween.Lerp));
        }

        private static Tweener Vector(Transform target, System.Func<Vector3> getter, System.Action<Vector3> setter, Vector3 endValue, float duration)
        {
            return DOTween.Add(new ValueTweener<Vector3>(target, getter, setter, endValue, duration, DOTween.Lerp));
        }

        private static float DeltaAngle(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f)
            {
                d -= 360f;
            }
            else if (d < -180f)
            {
                d += 360f;
            }
            return d;
        }
    }
}
