// Stands in for BottomBar.XamarinForms: the shared code only imports its namespace (MePage.xaml.cs) and uses nothing
// from it, so this one type is there for that `using` to compile.
namespace BottomBar.XamarinForms
{
    public class BottomBarPage : Xamarin.Forms.TabbedPage
    {
    }
}
