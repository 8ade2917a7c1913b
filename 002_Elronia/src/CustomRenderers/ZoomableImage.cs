using System;
using Elronia.Models.EventArgs;
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
    public class ZoomableImage : Xamarin.Forms.Image
    {

        public event EventHandler<Point> LongPress;
        public event EventHandler<Point> SingleTap;
        public event EventHandler<Point> DoubleTap;
        public event EventHandler<Point> RightTap;
        public event EventHandler<FlingEventArgs> Fling;

        public void OnLongPress(Point point)
        {
            LongPress?.Invoke(this, point);
        }

        public void OnSingleTap(Point point)
        {
            SingleTap?.Invoke(this, point);
        }

        public void OnDoubleTap(Point point)
        {
            DoubleTap?.Invoke(this, point);
        }

        public void OnRightTap(Point point)
        {
            RightTap?.Invoke(this, point);
        }

        public void OnFling(FlingEventArgs e)
        {
            Fling?.Invoke(this, e);
        }



        #region NativeX bindable property

        public double NativeX
        {
            get => (double)GetValue(NativeXProperty);
            set => SetValue(NativeXProperty, value);
        }

        public static readonly BindableProperty NativeXProperty = BindableProperty.Create(propertyName: nameof(NativeX), returnType: typeof(double), declaringType: typeof(ZoomableImage), defaultValue: default(double), defaultBindingMode: BindingMode.OneWay);

        #endregion

        #region NativeY bindable property

        public double NativeY
        {
            get => (double)GetValue(NativeYProperty);
            set => SetValue(NativeYProperty, value);
        }

        public static readonly BindableProperty NativeYProperty = BindableProperty.Create(propertyName: nameof(NativeY), returnType: typeof(double), declaringType: typeof(ZoomableImage), defaultValue: default(double), defaultBindingMode: BindingMode.OneWay);

        #endregion

        #region NativeScale bindable property

        public double NativeScale
        {
            get => (double)GetValue(NativeScaleProperty);
            set => SetValue(NativeScaleProperty, value);
        }

        public static readonly BindableProperty NativeScaleProperty = BindableProperty.Create(propertyName: nameof(NativeScale), returnType: typeof(double), declaringType: typeof(ZoomableImage), defaultValue: default(double), defaultBindingMode: BindingMode.OneWay);

        #endregion
    }
}
