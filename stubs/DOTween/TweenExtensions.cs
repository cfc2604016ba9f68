// Stand-in for DOTween: Kill (without completing, or completing and firing OnComplete) and Duration.
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t._active)
            {
                return;
            }
            if (complete && !t.TargetLost())
            {
                t.Complete();
            }
            t._active = false;
        }

        public static float Duration(this Tween t)
        {
            return t.Length;
        }
    }
}
