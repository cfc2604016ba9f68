// Stand-in for the Unity engine: Gradient, colours blended linearly between colour keys.
using System;

namespace UnityEngine
{
    [Serializable]
    public class Gradient
    {
        [SerializeField] private GradientColorKey[] _colorKeys =
        {
            new GradientColorKey(Color.white, 0f),
            new GradientColorKey(Color.white, 1f)
        };

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])_colorKeys.Clone(); }
            set
            {
                _colorKeys = (GradientColorKey[])value.Clone();
                Array.Sort(_colorKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public Color Evaluate(float time)
        {
            GradientColorKey[] k = _colorKeys;
            Color c;
            if (time <= k[0].time)
                c = k[0].color;
            else if (time >= k[k.Length - 1].time)
                c = k[k.Length - 1].color;
            else
            {
                int i = 0;
                while (time >= k[i + 1].time)
                    i++;
                c = Color.Lerp(k[i].color, k[i + 1].color, (time - k[i].time) / (k[i + 1].time - k[i].time));
            }
            // Alpha is always 1 because this stub keeps no alpha keys, unlike Unity's Gradient,
            // which blends alpha from its alphaKeys.
            c.a = 1f;
            return c;
        }
    }
}
