/*
 * Renders DLToolkit TagEntry controls as Android entries whose native control has a transparent
 * background.
 */
using System;
using Android.Content;
using Elronia.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(DLToolkit.Forms.Controls.TagEntry), typeof(TagEntryRenderer))]
namespace Elronia.Droid.CustomRenderers
{
    public class TagEntryRenderer : EntryRenderer
    {
        /// <summary>
        /// Used for registration with dependency service
        /// </summary>
        public static void Init()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            try
            {
                // The cast fails for any element that is not a TagEntry; the empty catch then
                // skips the background change and reports nothing.
                var entry = (global::DLToolkit.Forms.Controls.TagEntry)this.Element;

                Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
			catch (Exception)
			{
		    }
        }
        /// <summary>
        /// Each constructor body is empty and none passes its arguments to a base constructor, so
        /// the parameterless base constructor runs in every case.
        /// </summary>
        public TagEntryRenderer() { }

        public TagEntryRenderer(Context context) { }

        public TagEntryRenderer(Context context, Android.Util.IAttributeSet attrs) { }

        public TagEntryRenderer(Context context, Android.Util.IAttributeSet attrs, int defStyle) { }

        public TagEntryRenderer(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }
    }
}
