using System;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
    /// <summary>
    /// Cached image with tap and long-press events carrying the touch point, the counterpart of
    /// ExtendedImage. The platform gesture listener raises them through OnSingleTap and
    /// OnLongPress.
    /// </summary>
    public class ExtendedCachedImage : CachedImage
    {
        public event EventHandler<Point> SingleTap;

        public void OnSingleTap(Point point)
        {
            this.SingleTap?.Invoke(this, point);
        }

        public event EventHandler<Point> LongPress;

        public void OnLongPress(Point point)
        {
            this.LongPress?.Invoke(this, point);
        }
    }
}
