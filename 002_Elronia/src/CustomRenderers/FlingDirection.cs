/*
 * Names the four directions a fling gesture can travel, each along one axis.
 */
namespace Elronia.CustomRenderers
{
    public enum FlingDirection
    {
        LeftToRight,
        RightToLeft,
        TopToBottom,
        BottomToTop
    }
}
