// Stand-in for the Unity engine: AnimationCurve, Hermite evaluation between keys, clamped outside them.
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] _keys;

        public AnimationCurve() : this(new Keyframe[0])
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            _keys = (Keyframe[])keys.Clone();
            Array.Sort(_keys, (a, b) => a.time.CompareTo(b.time));
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            // When both times are equal, this stub gives two flat keys, whereas Unity returns a
            // one-key curve.
            float tangent = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public int length
        {
            get { return _keys.Length; }
        }

        public int MoveKey(int index, Keyframe key)
        {
            // Unity keeps the old key's time when a key already sits at the new time; here both
            // keys stay.
            _keys[index] = key;
            Array.Sort(_keys, (a, b) => a.time.CompareTo(b.time));
            return Array.IndexOf(_keys, key);
        }

        public float Evaluate(float time)
        {
            int n = _keys.Length;
            if (n == 0)
                return 0f;
            if (time <= _keys[0].time)
                return _keys[0].value;
            if (time >= _keys[n - 1].time)
                return _keys[n - 1].value;
            int i = 0;
            while (time >= _keys[i + 1].time)
                i++;
            Keyframe k0 = _keys[i], k1 = _keys[i + 1];
            float dt = k1.time - k0.time;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
                return k0.value;
            float s = (time - k0.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * m0 + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * m1;
        }
    }
}
