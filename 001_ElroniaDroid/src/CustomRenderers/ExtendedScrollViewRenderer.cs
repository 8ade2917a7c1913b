/*
 * Lets an ExtendedScrollView switch scrolling off. While its ScrollingEnabled is false, the native
 * scroll view neither intercepts touches from its children nor handles them itself; otherwise both
 * calls fall through to the base scroll view.
 */
using Android.Content;
using Android.Views;
using Elronia.CustomRenderers;
using Elronia.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ExtendedScrollView), typeof(ExtendedScrollViewRenderer))]
namespace Elronia.Droid.CustomRenderers
{
    public class ExtendedScrollViewRenderer : ScrollViewRenderer
    {
        public ExtendedScrollViewRenderer(Context context) : base(context)
        {
           
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            // Returning false here leaves the touch stream with the child views, so controls
            // inside the content still receive taps.
            if (this.Element is ExtendedScrollView scrollView && !scrollView.ScrollingEnabled)
            {
                return false;
            }

            return base.OnInterceptTouchEvent(ev);
        }

        public override bool OnTouchEvent(MotionEvent ev)
        {
            if (this.Element is ExtendedScrollView scrollView && !scrollView.ScrollingEnabled)
            {
                return false;
            }

            return base.OnTouchEvent(ev);
        }
    }
}
