using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
    /// <summary>
    /// Navigation page whose platform renderer shows the current page's subtitle, a search box
    /// for pages that ask for one, and a progress bar while the chat connection is being made.
    /// </summary>
    public class CustomNavigationPage : NavigationPage
    {
        public CustomNavigationPage(Page root) : base(root)
        {
        }
    }
}
