using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
    public class NoTapListView : Xamarin.Forms.ListView
    {
    }
}
