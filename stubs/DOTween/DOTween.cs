// Stand-in for DOTween: creates sequences and runs every live tween on the engine's frames (scaled time).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static readonly List<Tween> _tweens = new List<Tween>();

        [ModuleInitializer]
        internal static void Hook()
        {
            EngineHost.AfterUpdate += Update;
            EngineHost.OnReset += _tweens.Clear;
        }

        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        internal static T Add<T>(T t) where T : Tween
        {
            _tweens.Add(t);
            return t;
        }

        internal static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        internal static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return a + (b - a) * t;
        }

        internal static Color Lerp(Color a, Color b, float t)
        {
            return new Color(Lerp(a.r, b.r, t), Lerp(a.g, b.g, t), Lerp(a.b, b.b, t), Lerp(a.a, b.a, t));
        }

        private static void Update()
        {
            float dt = Time.deltaTime;
            foreach (Tween t in _tweens.ToArray())
            {
                if (!t._active || t._nested)
                {
                    continue;
                }
                try
                {
                    t.Goto(t._elapsed + dt);
                }
                catch (Exception e)
                {
                    t._active = false;
                    EngineHost.Report(e);
                }
            }
            _tweens.RemoveAll(t => !t._active || t._nested);
        }
    }
}
