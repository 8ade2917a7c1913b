/*
 * Extends Image with four gesture events, for long press, single tap, double tap and right tap,
 * and each event carries the gesture's Point. It also stores a PlaceholderSource image and an
 * IgnoreCustomEvents flag without acting on them. Each public On... method only raises its event
 * when there are subscribers, so detecting the gesture is left to whatever code calls these
 * methods.
 */
using System;
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
    public class ExtendedImage : Image
    {
        public static readonly BindableProperty IgnoreCustomEventsProperty = BindableProperty.Create("IgnoreCustomEvents", typeof(bool), typeof(ExtendedImage), false, BindingMode.OneWay);
        public bool IgnoreCustomEvents { get { return (bool)GetValue(IgnoreCustomEventsProperty); } set { SetValue(IgnoreCustomEventsProperty, value); } }

        public event EventHandler<Point> LongPress;

        public void OnLongPress(Point point)
        {
            this.LongPress?.Invoke(this, point);
        }

        public event EventHandler<Point> SingleTap;

        public void OnSingleTap(Point point)
        {
            this.SingleTap?.Invoke(this, point);
        }

        public event EventHandler<Point> DoubleTap;

        public void OnDoubleTap(Point point)
        {
            this.DoubleTap?.Invoke(this, point);
        }

        public event EventHandler<Point> RightTap;

        public void OnRightTap(Point point)
        {
            this.RightTap?.Invoke(this, point);
        }

        /// <summary>
        /// Defaults to null, and this class never displays it; it is only held as a bindable value.
        /// </summary>
        public static readonly BindableProperty PlaceholderSourceProperty = BindableProperty.Create("PlaceholderSource", typeof(ImageSource), typeof(ExtendedImage), null, BindingMode.OneWay);
        public ImageSource PlaceholderSource { get { return (ImageSource)GetValue(PlaceholderSourceProperty); } set { SetValue(PlaceholderSourceProperty, value); } }
    }
}
