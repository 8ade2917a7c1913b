/*
 * Adds a single-tap event and an IgnoreCustomEvents flag to ContentView. OnSingleTap raises
 * SingleTap with empty EventArgs, and the flag is only stored here for other code to check.
 */
using System;
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
    public class ExtendedContentView : ContentView
    {
        public static readonly BindableProperty IgnoreCustomEventsProperty = BindableProperty.Create("IgnoreCustomEvents", typeof(bool), typeof(ExtendedContentView), false, BindingMode.OneWay);
        public bool IgnoreCustomEvents { get { return (bool)GetValue(IgnoreCustomEventsProperty); } set { SetValue(IgnoreCustomEventsProperty, value); } }

        public event EventHandler SingleTap;

        public void OnSingleTap()
        {
            this.SingleTap?.Invoke(this, new EventArgs());
        }
    }
}
