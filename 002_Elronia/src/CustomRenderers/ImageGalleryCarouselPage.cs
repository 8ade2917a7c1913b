/*
 * A CarouselPage whose overridable RemoveEventHandlers hook does nothing by default.
 */
using Xamarin.Forms;
using Elronia.Models;

namespace Elronia.CustomRenderers
{
	public class ImageGalleryCarouselPage : CarouselPage
	{
		public virtual void RemoveEventHandlers()
		{

		}
	}
}
