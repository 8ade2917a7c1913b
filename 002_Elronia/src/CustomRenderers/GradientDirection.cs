/*
 * Gives the four directions a gradient can run, plus None when no direction is set.
 */
namespace Elronia.CustomRenderers
{
    public enum GradientDirection
    {
        None,
        LeftToRight,
        RightToLeft,
        TopToBottom,
        BottomToTop
    }
}
