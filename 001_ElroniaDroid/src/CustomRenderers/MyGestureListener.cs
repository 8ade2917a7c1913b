using System;
using Android.Views;
using Elronia.CustomRenderers;
using Elronia.Droid.ImageGallery;
using Elronia.Models.EventArgs;
using Point = Xamarin.Forms.Point;

namespace Elronia.Droid.CustomRenderers
{
    /// <summary>
    /// Passes the gestures found by a GestureDetector on to the view it is attached to: taps, double
    /// taps and long presses with the touch point, and (for a ZoomableImage) flings with their
    /// direction and the image's current zoom and pan.
    /// </summary>
    public class MyGestureListener : GestureDetector.SimpleOnGestureListener
    {
        /// <summary>
        /// Any of the three targets may be set. Each gesture goes to every one that is not null, so
        /// a listener shared by several views informs them all.
        /// </summary>
        public ZoomableImage ZoomableImage { get; set; }

        public ZoomableImageView ZoomableImageView { get; set; }

        public ExtendedCachedImage ExtendedCachedImage { get; set; }

        public override bool OnSingleTapConfirmed(MotionEvent e)
        {
            // OnSingleTapConfirmed fires only once the double-tap timeout has passed, so a double
            // tap never also counts as a single tap.
            var point = new Point(e.GetX(), e.GetY());
            ZoomableImage?.OnSingleTap(point);
            ZoomableImageView?.OnSingleTap(point);
            ExtendedCachedImage?.OnSingleTap(point);
            return true;
        }

        public override bool OnDoubleTap(MotionEvent e)
        {
            var point = new Point(e.GetX(), e.GetY());
            ZoomableImage?.OnDoubleTap(point);
            ZoomableImageView?.OnDoubleTap(point);
            return true;
        }

        /// <summary>
        /// There is no double tap here for ExtendedCachedImage; it gets only single taps and long
        /// presses.
        /// </summary>
        public override void OnLongPress(MotionEvent e)
        {
            var point = new Point(e.GetX(), e.GetY());
            ZoomableImage?.OnLongPress(point);
            ZoomableImageView?.OnLongPress(point);
            ExtendedCachedImage?.OnLongPress(point);
        }

        public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            // Only a ZoomableImage takes flings. Returning false leaves the fling unconsumed.
            if (ZoomableImage == null)
            {
                return false;
            }

            FlingDirection direction;
            // The faster axis decides the direction, and a tie counts as vertical. Positive
            // velocities point right and down in screen coordinates.
            if (Math.Abs(velocityX) > Math.Abs(velocityY))
            {
                direction = velocityX > 0 ? FlingDirection.LeftToRight : FlingDirection.RightToLeft;
            }
            else
            {
                direction = velocityY > 0 ? FlingDirection.TopToBottom : FlingDirection.BottomToTop;
            }

            ZoomableImage.OnFling(new FlingEventArgs
            {
                Direction = direction,
                ZoomScale = ZoomableImage.NativeScale,
                X = ZoomableImage.NativeX,
                Y = ZoomableImage.NativeY
            });
            return true;
        }
    }
}
