// Stand-in for DOTween: the UI Text fade and colour tweens.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this Text target, float endValue, float duration)
        {
            return DOTween.Add(new ValueTweener<float>(target, () => target.color.a, a =>
            {
                Color c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration, DOTween.Lerp));
        }

        public static Tweener DOColor(this Text target, Color endValue, float duration)
        {
            return DOTween.Add(new ValueTweener<Color>(target, () => target.color, c => target.color = c, endValue, duration, DOTween.Lerp));
        }
    }
}
