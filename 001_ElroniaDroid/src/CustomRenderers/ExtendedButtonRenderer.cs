/*
 * Renders ExtendedButton as a native Android button. When the element is attached, it hooks
 * long-press and touch events and applies alignment, font, padding, image, elevation and caps.
 * Later property changes re-apply only the matching setting. The touch handler records where the
 * finger went down, and the long-click handler reports a press start at that point. On release
 * after a long click, a press end is reported at the finger's position. Touch points are converted
 * from pixels to dp before reaching the element.
 */
using System;
using System.ComponentModel;

using Android.Views;
using Android.Widget;
using Elronia.CustomRenderers;
using Elronia.Droid.CustomRenderers;
using Elronia.Droid.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AColor = Android.Graphics.Color;
using Color = Xamarin.Forms.Color;
using Object = Java.Lang.Object;

[assembly: ExportRenderer(typeof(ExtendedButton), typeof(ExtendedButtonRenderer))]
namespace Elronia.Droid.CustomRenderers
{
    using Android.Graphics.Drawables;

    public class ExtendedButtonRenderer : ButtonRenderer
    {
        #region Constructors

        public ExtendedButtonRenderer(Android.Content.Context context) : base (context) { }

        #endregion

        /// <summary>
        /// Cached typed copy of Element, set before the base call in OnElementChanged and read by
        /// every handler and Update method.
        /// </summary>
        ExtendedButton element;

        /// <summary>
        /// Set by a long click and cleared on the next finger-up, so only long presses produce an
        /// OnLongPressEnd.
        /// </summary>
        bool _isLongClicked;
        /// <summary>
        /// Screen position in dp of the latest finger-down, passed to OnLongPressStart.
        /// </summary>
        Point _touchDownPoint;

        protected override void OnElementChanged(global::Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            // Element is already the new button here, so the cast happens before base setup
            // creates or reuses Control.
            element = (ExtendedButton)Element;

            base.OnElementChanged(e);

            if (Control == null || element == null)
                return;

            // Removing the handlers before adding them prevents double subscription when the same
            // native control is reused for another element.
            Control.LongClick -= HandleLongClick;
            Control.Touch -= HandleTouch;
            // With IgnoreCustomEvents set, the handlers stay detached and no long-press callbacks
            // reach the element.
            if (!element.IgnoreCustomEvents)
            {
                Control.LongClickable = true;
                Control.LongClick += HandleLongClick;
                Control.Touch += HandleTouch;
            }

            UpdateAlignment();
            UpdateFont();
            UpdatePadding();
            UpdateCustomImage();
            UpdateElevation();
            UpdateUnderline();
            UpdateCaps();
        }

        private void HandleLongClick(object sender, Android.Views.View.LongClickEventArgs e)
        {
            _isLongClicked = true;
            if (element != null)
            {
                element.OnLongPressStart(_touchDownPoint);
            }
        }

        /// <summary>
        /// Only Down and Up are acted on; Move and Cancel fall through without changing state.
        /// </summary>
        private void HandleTouch(object sender, Android.Views.View.TouchEventArgs e)
        {
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    // RawX/RawY are screen coordinates in pixels, converted to dp so the element
                    // receives Forms units.
                    _touchDownPoint = new Point(Utils.PxToDp(e.Event.RawX), Utils.PxToDp(e.Event.RawY));
                    break;
                case MotionEventActions.Up:
                    if (_isLongClicked)
                    {
                        _isLongClicked = false;
                        if (element != null)
                        {
                            element.OnLongPressEnd(new Point(Utils.PxToDp(e.Event.RawX), Utils.PxToDp(e.Event.RawY)));
                        }
                    }
                    break;
            }

            // Leaving the event unhandled lets the button's own touch processing run, which is
            // what still raises Click and LongClick.
            e.Handled = false;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Changes that arrive before the control or element exist are ignored;
            // OnElementChanged applies the current values later.
            if (Control == null || element == null)
                return;

            if (e.PropertyName == ExtendedButton.IsAllCapsProperty.PropertyName)
            {
                UpdateCaps();
            }
            else if (e.PropertyName == ExtendedButton.HorizontalContentAlignmentProperty.PropertyName || e.PropertyName == ExtendedButton.VerticalContentAlignmentProperty.PropertyName)
            {
                UpdateAlignment();
            }
            else if (e.PropertyName == ExtendedButton.FontProperty.PropertyName)
            {
                UpdateFont();
            }
            else if (e.PropertyName == ExtendedButton.PaddingProperty.PropertyName)
            {
                UpdatePadding();
            }
            else if (e.PropertyName == ExtendedButton.IsEnabledProperty.PropertyName || e.PropertyName == ExtendedButton.ImageTintColorProperty.PropertyName || e.PropertyName == ExtendedButton.DisabledImageTintColorProperty.PropertyName || e.PropertyName == ExtendedButton.CustomImageProperty.PropertyName)
            {
                UpdateCustomImage();
            }
            else if (e.PropertyName == ExtendedButton.HasUnderlineProperty.PropertyName)
            {
                UpdateUnderline();
            }
            else if (e.PropertyName == ExtendedButton.ElevationProperty.PropertyName)
            {
                UpdateElevation();
            }
        }

        void UpdateCustomImage()
        {
            // An empty or whitespace image name leaves whatever drawable the button already shows.
            if (!string.IsNullOrWhiteSpace(element.CustomImage))
            {
                SetImageSource();
            }
        }

        void UpdateUnderline()
        {
            _ = element.HasUnderline;
        }

        void UpdateCaps()
        {
            var control = Control as Android.Widget.Button;
            control.SetAllCaps(element.IsAllCaps);
        }

        void UpdateElevation()
        {
            // API level 21 is the first that supports view elevation and outline providers, so
            // older devices get no shadow.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
            {
                if (((element.Elevation > 0)))
                {
                    // The outline provider is given the corner radius so the shadow can follow the
                    // button's rounded shape.
                    this.OutlineProvider = new CustomOutlineProvider(element.CornerRadius);
                    this.Elevation = Utils.DipToPx((float) element.Elevation);
                }
                else
                {
                    this.Elevation = 0;
                }
            }
        }

        void UpdateFont()
        {
            // The font is loaded from the app assets by file name, for example FontFamily
            // "Bold.ttf" reads "fonts/Bold.ttf".
            if (!string.IsNullOrWhiteSpace(element.FontFamily))
                Control.Typeface = Android.Graphics.Typeface.CreateFromAsset(Resources.Assets, $"fonts/{element.FontFamily}");
        }

        void UpdateAlignment()
        {
            Control.Gravity = element.VerticalContentAlignment.ToDroidVerticalGravity() | element.HorizontalContentAlignment.ToDroidHorizontalGravity();
        }

        void UpdatePadding()
        {
            // Forms padding is in device-independent units; each side is converted to pixels and
            // truncated to int.
            Control.SetPadding((int)Utils.DipToPx((float)element.Padding.Left), (int)Utils.DipToPx((float)element.Padding.Top), (int)Utils.DipToPx((float)element.Padding.Right), (int)Utils.DipToPx((float)element.Padding.Bottom));
        }

        void UpdateIsTabStop()
        {
            Control.Focusable = element.IsTabStop;

            if (!element.IsTabStop)
                Control.ImeOptions = Android.Views.InputMethods.ImeAction.Send;
        }

        void SetImageSource()
        {
            try
            {
                // The extension is dropped to get the drawable resource name, for example
                // "arrow.png" looks up "arrow".
                var rId = global::Xamarin.Forms.Platform.Android.ResourceManager.GetDrawable(Context, element.CustomImage.Split('.')[0]);

                using (var drawable = GetScaleDrawable(rId, (int)element.WidthRequest, (int)element.HeightRequest))
                {
                    // Disabled buttons use DisabledImageTintColor; if the chosen colour is
                    // Color.Default the image keeps its own colours.
                    var tintColor = element.IsEnabled ? element.ImageTintColor : element.DisabledImageTintColor;
                    if (tintColor != Color.Default)
                    {
                        // SrcAtop paints the tint only over the image's non-transparent pixels,
                        // keeping its shape.
                        drawable.SetColorFilter(tintColor.ToAndroid(), Android.Graphics.PorterDuff.Mode.SrcAtop);
                    }

                    Control.SetPadding(0, 0, 0, 0);
                    // The image goes in the top compound slot, above the text, and the padding is
                    // cleared first so it sits at the edge.
                    Control.SetCompoundDrawables(null, drawable, null, null);
                }
            }
            catch (Exception ex)
            {
                // Any failure is only written to the debug output, and the button keeps its
                // previous image and padding.
                System.Diagnostics.Debug.WriteLine("Error - " + ex.Message);
            }
        }

        private Drawable GetScaleDrawable(Drawable drawable, int width, int height)
        {
            // The inner drawable of the ScaleDrawable is used, with explicit bounds set to the
            // requested size in pixels, because compound drawables are drawn using their bounds.
            Drawable drawableReal = new ScaleDrawable(drawable, GravityFlags.Top, (int)Utils.DipToPx(width), (int)Utils.DipToPx(height)).Drawable;
            drawableReal.SetBounds(0, 0, (int)Utils.DipToPx(width), (int)Utils.DipToPx(height));

            return drawableReal;
        }
    }
}
