// Stand-in for DOTween: a tween of one value.
namespace DG.Tweening
{
    public abstract class Tweener : Tween
    {
        // From(): the given end value becomes the start, applied at once, and the current value the end.
        internal abstract void SetFrom();
    }
}
