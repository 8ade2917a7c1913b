using System;
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
    /// <summary>
    /// Frame with tap, right-tap and long-press events carrying the touch point, plus border,
    /// outline, elevation, shadow, gradient, background image, hover cursor and maximum height
    /// settings. Events are raised from outside through OnSingleTap, OnRightTap and OnLongPress.
    /// </summary>
    public class ExtendedFrame : Frame
    {
        public static readonly BindableProperty IgnoreCustomEventsProperty = BindableProperty.Create(nameof(IgnoreCustomEvents), typeof(bool), typeof(ExtendedFrame), false);
        public bool IgnoreCustomEvents { get { return (bool)GetValue(IgnoreCustomEventsProperty); } set { SetValue(IgnoreCustomEventsProperty, value); } }

        public static readonly BindableProperty ShowRippleOnTapProperty = BindableProperty.Create(nameof(ShowRippleOnTap), typeof(bool), typeof(ExtendedFrame), false);
        public bool ShowRippleOnTap { get { return (bool)GetValue(ShowRippleOnTapProperty); } set { SetValue(ShowRippleOnTapProperty, value); } }

        public static readonly BindableProperty BorderRadiusProperty = BindableProperty.Create(nameof(BorderRadius), typeof(int), typeof(ExtendedFrame), 0);
        public int BorderRadius { get { return (int)GetValue(BorderRadiusProperty); } set { SetValue(BorderRadiusProperty, value); } }

        public static readonly BindableProperty BorderRadiusUWPProperty = BindableProperty.Create(nameof(BorderRadiusUWP), typeof(int), typeof(ExtendedFrame), 0);
        public int BorderRadiusUWP { get { return (int)GetValue(BorderRadiusUWPProperty); } set { SetValue(BorderRadiusUWPProperty, value); } }

        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(int), typeof(ExtendedFrame), 0);
        public int BorderWidth { get { return (int)GetValue(BorderWidthProperty); } set { SetValue(BorderWidthProperty, value); } }

        /// <summary>
        /// This defaults to 1, while the other widths and radii of this class default to 0.
        /// </summary>
        public static readonly BindableProperty OutlineThicknessProperty = BindableProperty.Create(nameof(OutlineThickness), typeof(double), typeof(ExtendedFrame), 1d);
        public double OutlineThickness { get { return (double)GetValue(OutlineThicknessProperty); } set { SetValue(OutlineThicknessProperty, value); } }

        public static readonly BindableProperty ElevationProperty = BindableProperty.Create(nameof(Elevation), typeof(double), typeof(ExtendedFrame), 0d);
        public double Elevation { get { return (double)GetValue(ElevationProperty); } set { SetValue(ElevationProperty, value); } }

        /// <summary>
        /// Color.Default is the Forms value for "not set", so no shadow color is chosen until one
        /// is assigned.
        /// </summary>
        public static readonly BindableProperty ShadowColorProperty = BindableProperty.Create(nameof(ShadowColor), typeof(Color), typeof(ExtendedFrame), Color.Default);
        public Color ShadowColor { get { return (Color)GetValue(ShadowColorProperty); } set { SetValue(ShadowColorProperty, value); } }

        public static readonly BindableProperty BackgroundGradientColorProperty = BindableProperty.Create(nameof(BackgroundGradientColor), typeof(Color), typeof(ExtendedFrame), Color.Default);
        public Color BackgroundGradientColor { get { return (Color)GetValue(BackgroundGradientColorProperty); } set { SetValue(BackgroundGradientColorProperty, value); } }

        /// <summary>
        /// The default is the enum's zero member.
        /// </summary>
        public static readonly BindableProperty BackgroundGradientDirectionProperty = BindableProperty.Create(nameof(BackgroundGradientDirection), typeof(GradientDirection), typeof(ExtendedFrame), default(GradientDirection));
        public GradientDirection BackgroundGradientDirection { get { return (GradientDirection)GetValue(BackgroundGradientDirectionProperty); } set { SetValue(BackgroundGradientDirectionProperty, value); } }

        /// <summary>
        /// Image drawn as the frame's background, cropped to the frame's size.
        /// </summary>
        public static readonly BindableProperty BackgroundImageProperty = BindableProperty.Create(nameof(BackgroundImage), typeof(ImageSource), typeof(ExtendedFrame), null);
        public ImageSource BackgroundImage { get { return (ImageSource)GetValue(BackgroundImageProperty); } set { SetValue(BackgroundImageProperty, value); } }

        public static readonly BindableProperty HoverCursorProperty = BindableProperty.Create(nameof(HoverCursor), typeof(Cursor), typeof(ExtendedFrame), Cursor.Default);
        public Cursor HoverCursor { get { return (Cursor)GetValue(HoverCursorProperty); } set { SetValue(HoverCursorProperty, value); } }

        /// <summary>
        /// Upper bound for the frame's height; -1 means none.
        /// </summary>
        public static readonly BindableProperty MaxHeightProperty = BindableProperty.Create(nameof(MaxHeight), typeof(double), typeof(ExtendedFrame), -1d);
        public double MaxHeight { get { return (double)GetValue(MaxHeightProperty); } set { SetValue(MaxHeightProperty, value); } }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var size = base.OnMeasure(widthConstraint, heightConstraint);
            // Any negative MaxHeight, including the default -1, turns the cap off. A request at or
            // below the cap is returned exactly as the base Frame measured it.
            if (MaxHeight < 0 || size.Request.Height <= MaxHeight)
                return size;

            // Only the height is capped and the measured width is kept. The minimum height is
            // clamped too, so it never exceeds the capped request. For example, a request of 500
            // with a minimum of 80 and a MaxHeight of 300 gives 300 with minimum 80, and a minimum
            // of 400 would also become 300.
            return new SizeRequest(new Size(size.Request.Width, MaxHeight), new Size(size.Minimum.Width, Math.Min(size.Minimum.Height, MaxHeight)));
        }

        public event EventHandler<Point> SingleTap;

        /// <summary>
        /// Invoked from outside; the point is passed through to handlers unchanged.
        /// </summary>
        public void OnSingleTap(Point point)
        {
            // With no handler attached the call does nothing. Handlers get the frame as sender and
            // the point unchanged.
            this.SingleTap?.Invoke(this, point);
        }

        public event EventHandler<Point> LongPress;

        public void OnLongPress(Point point)
        {
            // As with OnSingleTap, no handler means no effect, and the point is passed through as
            // given.
            this.LongPress?.Invoke(this, point);
        }

        public event EventHandler<Point> RightTap;

        /// <summary>
        /// Right-taps have their own event, so SingleTap handlers never see them.
        /// </summary>
        public void OnRightTap(Point point)
        {
            this.RightTap?.Invoke(this, point);
        }
    }
}
