using System.ComponentModel;
using Elronia.CustomRenderers;
using Elronia.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ExtendedScrollView), typeof(ExtendedScrollViewRenderer))]
namespace Elronia.Droid.CustomRenderers
{
    public class ExtendedScrollViewRenderer : ViewRenderer<ExtendedScrollView, ExtendedScrollViewRenderer>
    {
        public ExtendedScrollViewRenderer()
        {
           
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ExtendedScrollView> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null || this.Element == null)
            {
                return;
            }

            var control = new ExtendedScrollViewRenderer();
            control.VerticalScrollBarEnabled = true;
            control.HorizontalScrollBarEnabled = true;
            SetNativeControl(control);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (this.Element == null || this.Control == null)
            {
                return;
            }

            if (e.PropertyName == ExtendedScrollView.ScrollingEnabledProperty.PropertyName)
            {
                Control.VerticalScrollBarEnabled = Element.ScrollingEnabled;
                Control.HorizontalScrollBarEnabled = Element.ScrollingEnabled;
            }
        }

        
    }
}
