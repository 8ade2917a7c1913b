using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
    public class MessageTip : ExtendedLabel
    {
        
        #region ShadowColor bindable property

        public Color ShadowColor
        {
            get => (Color)GetValue(ShadowColorProperty);
            set => SetValue(ShadowColorProperty, value);
        }

        public static readonly BindableProperty ShadowColorProperty = BindableProperty.Create(propertyName: nameof(ShadowColor), returnType: typeof(Color), declaringType: typeof(MessageTip), defaultValue: Color.Default, defaultBindingMode: BindingMode.OneWay);

        #endregion
        
        #region ShadowOffsetX bindable property

        public double ShadowOffsetX
        {
            get => (double)GetValue(ShadowOffsetXProperty);
            set => SetValue(ShadowOffsetXProperty, value);
        }

        public static readonly BindableProperty ShadowOffsetXProperty = BindableProperty.Create(propertyName: nameof(ShadowOffsetX), returnType: typeof(double), declaringType: typeof(MessageTip), defaultValue: default(double), defaultBindingMode: BindingMode.OneWay);

        #endregion
        
        #region ShadowOffsetY bindable property

        public double ShadowOffsetY
        {
            get => (double)GetValue(ShadowOffsetYProperty);
            set => SetValue(ShadowOffsetYProperty, value);
        }

        public static readonly BindableProperty ShadowOffsetYProperty = BindableProperty.Create(propertyName: nameof(ShadowOffsetY), returnType: typeof(double), declaringType: typeof(MessageTip), defaultValue: default(double), defaultBindingMode: BindingMode.OneWay);

        #endregion
        
        #region ShadowRadius bindable property

        public double ShadowRadius
        {
            get => (double)GetValue(ShadowRadiusProperty);
            set => SetValue(ShadowRadiusProperty, value);
        }

        public static readonly BindableProperty ShadowRadiusProperty = BindableProperty.Create(propertyName: nameof(ShadowRadius), returnType: typeof(double), declaringType: typeof(MessageTip), defaultValue: default(double), defaultBindingMode: BindingMode.OneWay);

        #endregion
        
        #region ShadowOpacity bindable property

        public double ShadowOpacity
        {
            get => (double)GetValue(ShadowOpacityProperty);
            set => SetValue(ShadowOpacityProperty, value);
        }

        public static readonly BindableProperty ShadowOpacityProperty = BindableProperty.Create(propertyName: nameof(ShadowOpacity), returnType: typeof(double), declaringType: typeof(MessageTip), defaultValue: default(double), defaultBindingMode: BindingMode.OneWay);

        #endregion

    }
}
