/*
 * An empty TableView subclass that adds no members or behaviour of its own.
 */
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
	public class CustomTableView : TableView
	{
		public CustomTableView( )
		{
		}
	}
}
