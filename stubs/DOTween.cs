// Stand-in for DOTween: the game only names the DG.Tweening namespace and calls nothing in it.
namespace DG.Tweening
{
    internal static class DOTween { }
}
