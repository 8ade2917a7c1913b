/*
 * A ViewPager that lets a zoomed image pan before a swipe moves to another page.
 */
using Android.Content;
using Android.Views;
using AndroidX.ViewPager.Widget;
using Android.Util;

namespace Elronia.Droid.ImageGallery
{
	public class ZoomableViewPager : AndroidX.ViewPager.Widget.ViewPager
	{
		public ZoomableViewPager(Context context) : base(context)
		{
		}


		public ZoomableViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}


		/// <summary>
		/// Returning true keeps the swipe with the image. NativeX at or above 0 means the image's
		/// left edge is showing, so a rightward drag changes page. A right edge at or inside the
		/// screen width lets a leftward drag change page.
		/// </summary>
		protected override bool CanScroll(View v, bool checkV, int dx, int x, int y)
		{
            if (v is ZoomableImageView)
			{
				var imageView = (ZoomableImageView)v;
				var scaledWidth = imageView.Width * imageView.NativeScale;
				var pixelDelta = imageView.NativeX;
				if (pixelDelta >= 0 && dx > 0)
				{
					// Horizontal offset is at or beyond the edge; allow ViewPager to scroll:
					return false;
				}
				if (scaledWidth + pixelDelta <= App.ScreenWidthPx && dx < 0)
				{
					return false;
				}
				return true;
			}

			return base.CanScroll(v, checkV, dx, x, y);
		}
	}
}
