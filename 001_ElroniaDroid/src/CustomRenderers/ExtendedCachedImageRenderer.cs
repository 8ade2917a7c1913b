/*
 * Connects this cached-image renderer's touch and generic-motion events to a GestureDetector whose
 * listener is given the current ExtendedCachedImage element. The constructor creates the listener
 * and the detector once. Each element change then points the listener at the element again and
 * rewires the two event handlers.
 */
using Elronia.CustomRenderers;
using Xamarin.Forms.Platform.Android;
using FFImageLoading.Forms.Droid;
using FFImageLoading.Forms;
using Elronia.Droid.CustomRenderers;
using Android.Views;
using Xamarin.Forms;

namespace Elronia.Droid.CustomRenderers
{
    public class ExtendedCachedImageRenderer : CachedImageRenderer
    {
        MyGestureListener _listener;
        GestureDetector _detector;

        public ExtendedCachedImageRenderer(Android.Content.Context context)
        {
            _listener = new MyGestureListener();
            _detector = new GestureDetector(_listener);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CachedImage> e)
        {
            var customControl = (ExtendedCachedImage)Element;

            base.OnElementChanged(e);


            _listener.ExtendedCachedImage = customControl as ExtendedCachedImage;

            // Detaching before attaching keeps each handler subscribed at most once across
            // repeated element changes, and leaves both detached when the new element is null.
            this.GenericMotion -= OnGenericMotion;
            this.Touch -= OnTouch;

            if (e.NewElement != null)
            {
                this.GenericMotion += OnGenericMotion;
                this.Touch += OnTouch;
            }

        }

        private void OnGenericMotion(object s, Android.Views.View.GenericMotionEventArgs a)
        {
            // Generic-motion and touch events both feed the same detector, so its gesture state
            // spans both kinds of input.
            _detector.OnTouchEvent(a.Event);
        }

        private void OnTouch(object s, Android.Views.View.TouchEventArgs a)
        {
            _detector.OnTouchEvent(a.Event);
        }
    }
}
