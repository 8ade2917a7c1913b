using Xamarin.Forms;
using Elronia.Models;
using Elronia.Models.Enums;

namespace Elronia.CustomRenderers
{
	public class ImageGalleryCarouselPage : CarouselPage
	{
		/// <summary>
		/// Empty here; subclasses override it to detach their own handlers.
		/// </summary>
		public virtual void RemoveEventHandlers()
		{

		}
	}
}
