/*
 * Declares one hook that adjusts a page's toolbar placement on UWP.
 */
using Xamarin.Forms;

namespace Elronia.Interfaces
{
    public interface ISpecificPlatformFixes
    {
        void FixUwpToolbarPlacement(Page page);
    }
}
