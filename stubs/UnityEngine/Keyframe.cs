// Stand-in for the Unity engine: Keyframe, one key of an AnimationCurve.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        [SerializeField] private float _time;
        [SerializeField] private float _value;
        [SerializeField] private float _inTangent;
        [SerializeField] private float _outTangent;

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            _time = time;
            _value = value;
            _inTangent = inTangent;
            _outTangent = outTangent;
        }

        /// <summary>
        /// These are read-only here, unlike Unity's Keyframe, where time, value and both tangents
        /// can be set.
        /// </summary>
        public float time
        {
            get { return _time; }
        }

        public float value
        {
            get { return _value; }
        }

        public float inTangent
        {
            get { return _inTangent; }
        }

        public float outTangent
        {
            get { return _outTangent; }
        }
    }
}
