using System;
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
    /// <summary>
    /// Label with tap and long-press events carrying the touch point, plus text-shadow, underline,
    /// capitalisation, fake-bold, selectable and highlighted-search-text settings. Events are
    /// raised from outside through OnSingleTap and OnLongPress.
    /// </summary>
    public class ExtendedLabel : Label
    {
        public static readonly BindableProperty IgnoreCustomEventsProperty = BindableProperty.Create(nameof(IgnoreCustomEvents), typeof(bool), typeof(ExtendedLabel), false);
        public bool IgnoreCustomEvents { get { return (bool)GetValue(IgnoreCustomEventsProperty); } set { SetValue(IgnoreCustomEventsProperty, value); } }

        public static readonly BindableProperty IsAllCapsProperty = BindableProperty.Create(nameof(IsAllCaps), typeof(bool), typeof(ExtendedLabel), false);
        public bool IsAllCaps { get { return (bool)GetValue(IsAllCapsProperty); } set { SetValue(IsAllCapsProperty, value); } }

        public static readonly BindableProperty UseFakeBoldTextProperty = BindableProperty.Create(nameof(UseFakeBoldText), typeof(bool), typeof(ExtendedLabel), false);
        public bool UseFakeBoldText { get { return (bool)GetValue(UseFakeBoldTextProperty); } set { SetValue(UseFakeBoldTextProperty, value); } }

        public static readonly BindableProperty HasTextShadowProperty = BindableProperty.Create(nameof(HasTextShadow), typeof(bool), typeof(ExtendedLabel), false);
        public bool HasTextShadow { get { return (bool)GetValue(HasTextShadowProperty); } set { SetValue(HasTextShadowProperty, value); } }

        public static readonly BindableProperty HasUnderlineProperty = BindableProperty.Create(nameof(HasUnderline), typeof(bool), typeof(ExtendedLabel), false);
        public bool HasUnderline { get { return (bool)GetValue(HasUnderlineProperty); } set { SetValue(HasUnderlineProperty, value); } }

        public static readonly BindableProperty IsSelectableProperty = BindableProperty.Create(nameof(IsSelectable), typeof(bool), typeof(ExtendedLabel), false);
        public bool IsSelectable { get { return (bool)GetValue(IsSelectableProperty); } set { SetValue(IsSelectableProperty, value); } }

        /// <summary>
        /// This defaults to -1, which is below any real width.
        /// </summary>
        public static readonly BindableProperty UWPMaxWidthProperty = BindableProperty.Create(nameof(UWPMaxWidth), typeof(double), typeof(ExtendedLabel), -1d);
        public double UWPMaxWidth { get { return (double)GetValue(UWPMaxWidthProperty); } set { SetValue(UWPMaxWidthProperty, value); } }

        /// <summary>
        /// With HasSpannableStringBuilder set, the occurrences of SpannableString in the text are
        /// shown highlighted.
        /// </summary>
        public static readonly BindableProperty HasSpannableStringBuilderProperty = BindableProperty.Create(nameof(HasSpannableStringBuilder), typeof(bool), typeof(ExtendedLabel), false);
        /// <summary>
        /// This flag and SpannableString are separate properties; changing one does not reset the
        /// other.
        /// </summary>
        public bool HasSpannableStringBuilder { get { return (bool)GetValue(HasSpannableStringBuilderProperty); } set { SetValue(HasSpannableStringBuilderProperty, value); } }

        /// <summary>
        /// This defaults to string.Empty, not null, so a reader gets a string unless null is set
        /// explicitly.
        /// </summary>
        public static readonly BindableProperty SpannableStringProperty = BindableProperty.Create(nameof(SpannableString), typeof(string), typeof(ExtendedLabel), string.Empty);
        public string SpannableString { get { return (string)GetValue(SpannableStringProperty); } set { SetValue(SpannableStringProperty, value); } }

        public event EventHandler<Point> SingleTap;

        /// <summary>
        /// Invoked from outside; the point is passed through to handlers unchanged.
        /// </summary>
        public void OnSingleTap(Point point)
        {
            // With no handler attached the call does nothing. Handlers get the label as sender and
            // the point unchanged.
            this.SingleTap?.Invoke(this, point);
        }

        public event EventHandler<Point> LongPress;

        public void OnLongPress(Point point)
        {
            // The event is raised only through this method and never by the label itself.
            this.LongPress?.Invoke(this, point);
        }
    }
}
