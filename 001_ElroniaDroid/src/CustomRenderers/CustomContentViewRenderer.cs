/*
 * Registers this renderer for every Xamarin.Forms ContentView on Android; when the element changes
 * it only runs the base ViewRenderer handling, so the native view and layout come entirely from
 * the base class.
 */
using Android.Content;
using Elronia.Droid.CustomRenderers;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(ContentView), typeof(CustomContentViewRenderer))]
namespace Elronia.Droid.CustomRenderers
{
    public class CustomContentViewRenderer : ViewRenderer<ContentView, Android.Views.View>
    {
        public CustomContentViewRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(global::Xamarin.Forms.Platform.Android.ElementChangedEventArgs<ContentView> e)
        {
            base.OnElementChanged(e);

            var element = this.Element as Xamarin.Forms.View;
        }
    }
}
