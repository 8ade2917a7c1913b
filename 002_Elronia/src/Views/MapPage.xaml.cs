/*
 * The content page's constructor is empty and sets nothing up.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MapPage : ContentPage
	{
		public MapPage ()
		{
		}
	}
}
