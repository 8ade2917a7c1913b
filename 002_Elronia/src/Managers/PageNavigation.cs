/*
 * Tells whether a page was pushed onto or popped off the navigation stack.
 */
namespace Elronia.Managers
{
    public enum PageNavigation
    {
        Pushed,

        Popped,
    }
}
