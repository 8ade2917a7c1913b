/*
 * Converts Xamarin.Forms text alignment into Android values: a view text alignment, or horizontal
 * or vertical gravity flags, which native views can take directly. Each of the three switches maps
 * Start, Center and End, and throws InvalidOperationException for any other value.
 */
using System;
using Android.Views;
using Xamarin.Forms;

namespace Elronia.Droid.Extensions
{
    public static class AlignmentExtensions
    {
        public static Android.Views.TextAlignment ToDroidTextAlignment(this Xamarin.Forms.TextAlignment alignment)
        {
            switch (alignment)
            {
                case Xamarin.Forms.TextAlignment.Center:
                    return Android.Views.TextAlignment.Center;

                case Xamarin.Forms.TextAlignment.End:
                    // ViewEnd and ViewStart follow the view's layout direction, so in a
                    // right-to-left layout End lands on the left.
                    return Android.Views.TextAlignment.ViewEnd;

                case Xamarin.Forms.TextAlignment.Start:
                    return Android.Views.TextAlignment.ViewStart;

                default:
                    throw new InvalidOperationException(alignment.ToString());
            }
        }

        public static GravityFlags ToDroidHorizontalGravity(this Xamarin.Forms.TextAlignment alignment)
        {
            switch (alignment)
            {
                case Xamarin.Forms.TextAlignment.Center:
                    return GravityFlags.CenterHorizontal;

                case Xamarin.Forms.TextAlignment.End:
                    // Unlike ToDroidTextAlignment, horizontal gravity uses absolute Right and
                    // Left, so Start and End do not swap in right-to-left layouts.
                    return GravityFlags.Right;

                case Xamarin.Forms.TextAlignment.Start:
                    return GravityFlags.Left;

                default:
                    throw new InvalidOperationException(alignment.ToString());
            }
        }

        public static GravityFlags ToDroidVerticalGravity(this Xamarin.Forms.TextAlignment alignment)
        {
            switch (alignment)
            {
                case Xamarin.Forms.TextAlignment.Center:
                    return GravityFlags.CenterVertical;

                case Xamarin.Forms.TextAlignment.End:
                    // On the vertical axis Start maps to Top and End maps to Bottom.
                    return GravityFlags.Bottom;

                case Xamarin.Forms.TextAlignment.Start:
                    return GravityFlags.Top;

                default:
                    throw new InvalidOperationException(alignment.ToString());
            }
        }
    }
}
