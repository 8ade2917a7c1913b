using System;
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
    /// <summary>
    /// Button with a drawable image by name, image tint, content alignment, capitalisation,
    /// underline, elevation and shadow settings, and long-press start/end events carrying the
    /// touch point. The platform renderer raises the events through OnLongPressStart and
    /// OnLongPressEnd.
    /// </summary>
    public class ExtendedButton : Button
    {
        /// <summary>
        /// Both flags default to false. They are only stored here; nothing in this class reads
        /// them.
        /// </summary>
        public static readonly BindableProperty IgnoreCustomEventsProperty = BindableProperty.Create(nameof(IgnoreCustomEvents), typeof(bool), typeof(ExtendedButton), false);
        public bool IgnoreCustomEvents { get { return (bool)GetValue(IgnoreCustomEventsProperty); } set { SetValue(IgnoreCustomEventsProperty, value); } }

        public static readonly BindableProperty HasLongPressEventProperty = BindableProperty.Create(nameof(HasLongPressEvent), typeof(bool), typeof(ExtendedButton), false);
        public bool HasLongPressEvent { get { return (bool)GetValue(HasLongPressEventProperty); } set { SetValue(HasLongPressEventProperty, value); } }

        /// <summary>
        /// File name of the image shown on the button; the Android renderer looks up the drawable
        /// named by the part before the first dot.
        /// </summary>
        public static readonly BindableProperty CustomImageProperty = BindableProperty.Create(nameof(CustomImage), typeof(string), typeof(ExtendedButton), null);
        public string CustomImage { get { return (string)GetValue(CustomImageProperty); } set { SetValue(CustomImageProperty, value); } }

        /// <summary>
        /// Color.Default is the Xamarin.Forms "not set" value, so both tints and the shadow colour
        /// start unset.
        /// </summary>
        public static readonly BindableProperty ImageTintColorProperty = BindableProperty.Create(nameof(ImageTintColor), typeof(Color), typeof(ExtendedButton), Color.Default);
        public Color ImageTintColor { get { return (Color)GetValue(ImageTintColorProperty); } set { SetValue(ImageTintColorProperty, value); } }

        public static readonly BindableProperty DisabledImageTintColorProperty = BindableProperty.Create(nameof(DisabledImageTintColor), typeof(Color), typeof(ExtendedButton), Color.Default);
        public Color DisabledImageTintColor { get { return (Color)GetValue(DisabledImageTintColorProperty); } set { SetValue(DisabledImageTintColorProperty, value); } }

        /// <summary>
        /// Content is centred on both axes unless these are set.
        /// </summary>
        public static readonly BindableProperty HorizontalContentAlignmentProperty = BindableProperty.Create(nameof(HorizontalContentAlignment), typeof(TextAlignment), typeof(ExtendedButton), TextAlignment.Center);
        public TextAlignment HorizontalContentAlignment { get { return (TextAlignment)GetValue(HorizontalContentAlignmentProperty); } set { SetValue(HorizontalContentAlignmentProperty, value); } }

        public static readonly BindableProperty VerticalContentAlignmentProperty = BindableProperty.Create(nameof(VerticalContentAlignment), typeof(TextAlignment), typeof(ExtendedButton), TextAlignment.Center);
        public TextAlignment VerticalContentAlignment { get { return (TextAlignment)GetValue(VerticalContentAlignmentProperty); } set { SetValue(VerticalContentAlignmentProperty, value); } }

        public static readonly BindableProperty IsAllCapsProperty = BindableProperty.Create(nameof(IsAllCaps), typeof(bool), typeof(ExtendedButton), false);
        public bool IsAllCaps { get { return (bool)GetValue(IsAllCapsProperty); } set { SetValue(IsAllCapsProperty, value); } }

        public static readonly BindableProperty HasUnderlineProperty = BindableProperty.Create(nameof(HasUnderline), typeof(bool), typeof(ExtendedButton), false);
        public bool HasUnderline { get { return (bool)GetValue(HasUnderlineProperty); } set { SetValue(HasUnderlineProperty, value); } }

        /// <summary>
        /// Shadow depth in dp; 0 gives no shadow.
        /// </summary>
        public static readonly BindableProperty ElevationProperty = BindableProperty.Create(nameof(Elevation), typeof(double), typeof(ExtendedButton), 0d);
        public double Elevation { get { return (double)GetValue(ElevationProperty); } set { SetValue(ElevationProperty, value); } }

        public static readonly BindableProperty ShadowColorProperty = BindableProperty.Create(nameof(ShadowColor), typeof(Color), typeof(ExtendedButton), Color.Default);
        public Color ShadowColor { get { return (Color)GetValue(ShadowColorProperty); } set { SetValue(ShadowColorProperty, value); } }

        /// <summary>
        /// Shadow offset, opacity and radius all default to 0. With the defaults, any shadow drawn
        /// has zero opacity.
        /// </summary>
        public static readonly BindableProperty ShadowOffsetXProperty = BindableProperty.Create(nameof(ShadowOffsetX), typeof(double), typeof(ExtendedButton), 0d);
        public double ShadowOffsetX { get { return (double)GetValue(ShadowOffsetXProperty); } set { SetValue(ShadowOffsetXProperty, value); } }

        public static readonly BindableProperty ShadowOffsetYProperty = BindableProperty.Create(nameof(ShadowOffsetY), typeof(double), typeof(ExtendedButton), 0d);
        public double ShadowOffsetY { get { return (double)GetValue(ShadowOffsetYProperty); } set { SetValue(ShadowOffsetYProperty, value); } }

        public static readonly BindableProperty ShadowOpacityProperty = BindableProperty.Create(nameof(ShadowOpacity), typeof(double), typeof(ExtendedButton), 0d);
        public double ShadowOpacity { get { return (double)GetValue(ShadowOpacityProperty); } set { SetValue(ShadowOpacityProperty, value); } }

        public static readonly BindableProperty ShadowRadiusProperty = BindableProperty.Create(nameof(ShadowRadius), typeof(double), typeof(ExtendedButton), 0d);
        public double ShadowRadius { get { return (double)GetValue(ShadowRadiusProperty); } set { SetValue(ShadowRadiusProperty, value); } }

        /// <summary>
        /// Both events carry the touch point exactly as the caller supplies it. No coordinate
        /// conversion happens here.
        /// </summary>
        public event EventHandler<Point> LongPressStart;

        /// <summary>
        /// Raised where a long press begins; the point is passed through unchanged.
        /// </summary>
        public void OnLongPressStart(Point point)
        {
            // The null-conditional call makes raising with no subscribers a no-op. The event fires
            // whatever HasLongPressEvent or IgnoreCustomEvents are set to, because neither is
            // checked here.
            this.LongPressStart?.Invoke(this, point);
        }

        public event EventHandler<Point> LongPressEnd;

        /// <summary>
        /// Raised when the finger lifts after a long press.
        /// </summary>
        public void OnLongPressEnd(Point point)
        {
            // Nothing checks that a matching start was raised first, so an end can arrive without
            // a start.
            this.LongPressEnd?.Invoke(this, point);
        }
    }
}
