// Stand-in for DOTween: the callback delegate of OnComplete.
namespace DG.Tweening
{
    public delegate void TweenCallback();
}
