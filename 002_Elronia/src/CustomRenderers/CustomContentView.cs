/*
 * An empty ContentView subclass that adds no members or behaviour of its own.
 */
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
	public class CustomContentView : ContentView
	{
		public CustomContentView( )
		{
		}
	}
}
