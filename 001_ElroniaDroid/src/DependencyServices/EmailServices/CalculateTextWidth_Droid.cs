/*
 * Measures how wide a string draws with a new TextView's paint and returns the bounding-box width
 * divided by the system scaled density.
 */
using Android.Content.Res;
using Android.Graphics;
using Xamarin.Forms;
using Elronia.Interfaces.EmailInterfaces;
using Rect = Android.Graphics.Rect;

[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.EmailServices.CalculateTextWidth_Droid))]
namespace Elronia.Droid.DependencyServices.EmailServices
{
    public class CalculateTextWidth_Droid : ICalculateTextWidth
    {
        public double CalculateWidth(string text)
        {
            Rect bounds = new Rect();
            var label = new Android.Widget.TextView(Forms.Context);
            label.Paint.GetTextBounds(text, 0, text.Length, bounds);

            // For example, 60 pixels at a scaled density of 2.0 gives 30.
            return bounds.Width() / Resources.System.DisplayMetrics.ScaledDensity;
        }
    }
}
