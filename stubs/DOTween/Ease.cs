// Stand-in for DOTween: the ease curves the code picks (OutQuad is DOTween's default).
namespace DG.Tweening
{
    public enum Ease
    {
        OutQuad,
        InOutQuart,
        InBack,
        OutBack,
        OutBounce
    }
}
