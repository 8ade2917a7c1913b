/*
 * Holds a fling's direction, zoom scale and offset, and decides whether another image may load.
 */
using System;
using Elronia.CustomRenderers;

namespace Elronia.Models.EventArgs
{
    public class FlingEventArgs
    {
        public FlingDirection Direction { get; set; }

        public double ZoomScale { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        /// <summary>
        /// Example with ScreenWidthPx 1000 and ZoomScale 2: a right-to-left fling at X = -1000
        /// gives 2000 - 1000 = 1000 ≤ 1000, so true; at X = -500 it gives 1500, so false. A
        /// left-to-right fling is true for any X ≥ 0.
        /// </summary>
        public bool CanLoadAnotherImage {
            get {
                double trueX = Math.Abs(X);

                double scaledScreenWidth = ZoomScale * App.ScreenWidthPx;

                if (X >= 0 && Direction == FlingDirection.LeftToRight)
                {
                    return true;
                }
                else if(scaledScreenWidth - trueX <= App.ScreenWidthPx && Direction == FlingDirection.RightToLeft)
                {
                    return true;
                }

                // In all other situations, we can't load a new image because we're zoomed in on it
                return false;
            }
        }
    }
}
