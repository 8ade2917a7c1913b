/*
 * Extends the Xamarin.Forms Entry with bindable settings for return key type, maximum length,
 * border, underline, clear button and first focus, plus a completion event that callers raise
 * themselves. Each property wraps its BindableProperty, so values from XAML, styles or bindings
 * all land in the same store, with defaults fixed in the Create calls.
 */
using System;
using Elronia.Extensions;
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
    public class BaseEntry : Entry
    {
        /// <summary>
        /// Unset entries report Done as their return type.
        /// </summary>
        public static readonly BindableProperty ReturnTypeProperty =
            BindableProperty.Create(nameof(ReturnType), typeof(ReturnType), typeof(BaseEntry), ReturnType.Done);

        /// <summary>
        /// Defaults to 30 when nothing sets it; the type is int, so bound values must be integers.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty =
            BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(BaseEntry), 30);

        /// <summary>
        /// Border and underline both default to true, while clear button and first focus default to
        /// false.
        /// </summary>
        public static readonly BindableProperty HasBorderProperty =
            BindableProperty.Create(nameof(HasBorder), typeof(bool), typeof(BaseEntry), true);

        public static readonly BindableProperty HasUnderLineProperty =
            BindableProperty.Create(nameof(HasUnderLine), typeof(bool), typeof(BaseEntry), true);

        public static readonly BindableProperty AddClearButtonProperty =
            BindableProperty.Create(nameof(AddClearButton), typeof(bool), typeof(BaseEntry), false);

        public static readonly BindableProperty FirstFocusProperty =
            BindableProperty.Create(nameof(FirstFocus), typeof(bool), typeof(BaseEntry), false);


        /// <summary>
        /// Subscribers receive this entry as sender and null event data, as passed by
        /// InvokeCompleted.
        /// </summary>
        public event EventHandler Completed;

        public ReturnType ReturnType
        {
            get => (ReturnType)GetValue(ReturnTypeProperty);
            set => SetValue(ReturnTypeProperty, value);
        }

        public int MaxLength
        {
            get => this.GetValue<int>(MaxLengthProperty);
            set => SetValue(MaxLengthProperty, value);
        }

        public bool HasBorder
        {
            get => this.GetValue<bool>(HasBorderProperty);
            set => SetValue(HasBorderProperty, value);
        }

        public bool AddClearButton
        {
            get => this.GetValue<bool>(AddClearButtonProperty);
            set => SetValue(AddClearButtonProperty, value);
        }

        public bool HasUnderLine
        {
            get => (bool)GetValue(HasUnderLineProperty);
            set => SetValue(HasUnderLineProperty, value);
        }

        public bool FirstFocus
        {
            get => this.GetValue<bool>(FirstFocusProperty);
            set => SetValue(FirstFocusProperty, value);
        }

        /// <summary>
        /// The null-conditional call means raising with no subscribers does nothing, so callers
        /// need no check.
        /// </summary>
        public void InvokeCompleted()
        {
            Completed?.Invoke(this, null);
        }
    }
}
