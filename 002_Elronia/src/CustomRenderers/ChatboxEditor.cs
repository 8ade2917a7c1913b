/*
 * Extends the editor with bindable display settings, plus events for completion, height changes,
 * keyboard show and hide, and an iOS next responder. Code outside this class raises most of these
 * events by calling the public On and Invoke methods. The editor raises only NextResponderiOSSet
 * itself, from the property setter. It also asks for a new layout pass whenever its text changes.
 */
using System;
using Elronia.Extensions;
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
	public class ChatboxEditor : Editor
	{
		public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Create( nameof( ReturnType ), typeof( ReturnType ), typeof( BaseEntry ), ReturnType.Done, BindingMode.TwoWay );

		public ChatboxEditor()
		{
			// Without re-measuring on every text change, the editor would keep its first measured
			// size and would not grow or shrink as lines are added or removed.
			TextChanged += ( sender, e ) => InvalidateMeasure( );
		}

        public event EventHandler Completed;
        public event EventHandler<double> HeightChanged;
        public event EventHandler<double> KeyboardAppeared;
        public event EventHandler<double> KeyboardDisappeared;
        /// <summary>
        /// Raised only from the NextResponderiOS setter, never from a method.
        /// </summary>
        public event EventHandler NextResponderiOSSet;

        /// <summary>
        /// Untyped backing store, so callers must cast it to whatever they assigned.
        /// </summary>
        private object _nextResponderiOS;
        public object NextResponderiOS
        {
            get { return _nextResponderiOS; }
            set
            {
                _nextResponderiOS = value;
                // Assigning null clears the stored value silently, and setting a non-null value
                // raises the event each time, even when the value has not changed.
                if (value != null)
                {
                    // Handlers get null as the event args, not EventArgs.Empty.
                    NextResponderiOSSet?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// A call with no argument passes -1 to handlers, so they can tell an unspecified height
        /// apart from a real measurement.
        /// </summary>
        public void OnHeightChanged(double containerHeight = -1)
        {
            HeightChanged?.Invoke(this, containerHeight);
        }

        /// <summary>
        /// Only forwards the height it is given to subscribers, and does nothing when no one
        /// subscribes.
        /// </summary>
        public void OnKeyboardAppeared(double keyboardHeight)
        {
            KeyboardAppeared?.Invoke(this, keyboardHeight);
        }

        public void OnKeyboardDisappeared(double keyboardHeight)
        {
            KeyboardDisappeared?.Invoke(this, keyboardHeight);
        }

        public ReturnType ReturnType
		{
			get => ( ReturnType ) GetValue( ReturnTypeProperty );
			set => SetValue( ReturnTypeProperty, value );
		}

		/// <summary>
		/// The null-conditional call makes this a no-op when no handler is attached, and handlers
		/// get null args.
		/// </summary>
		public void InvokeCompleted( )
		{
			Completed?.Invoke( this, null );
		}

		#region Placeholder

		/// <summary>
		/// All of these properties bind two-way by default, so values set by a renderer or the
		/// control flow back to a bound view model.
		/// </summary>
		public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create( nameof( Placeholder ), typeof( string ), typeof( ChatboxEditor ), "", BindingMode.TwoWay );
		public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Create( nameof( PlaceholderColor ), typeof( Color ), typeof( ChatboxEditor ), Color.Default, BindingMode.TwoWay );
		/// <summary>
		/// Defaults here: one line, 500 characters, underline and border on, NoChange on, a 133.5
		/// height cap, and spannable mode off with an empty string.
		/// </summary>
		public static readonly BindableProperty MaxLinesProperty = BindableProperty.Create( nameof( MaxLines ), typeof( int ), typeof( ChatboxEditor ), 1, BindingMode.TwoWay );
		public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create( nameof( MaxLength ), typeof( int ), typeof( ChatboxEditor ), 500, BindingMode.TwoWay );
		public static readonly BindableProperty HasUnderLineProperty = BindableProperty.Create( nameof( HasUnderLine ), typeof( bool ), typeof( ChatboxEditor ), true, BindingMode.TwoWay );

		public static readonly BindableProperty HasBorderProperty = BindableProperty.Create( nameof( HasBorder ), typeof( bool ), typeof( ChatboxEditor ), true, BindingMode.TwoWay );

		public  static readonly BindableProperty NoChangeProperty = BindableProperty.Create( nameof( NoChange ), typeof( bool ), typeof( ChatboxEditor ), true, BindingMode.TwoWay );
		/// <summary>
		/// Stored as a double, so any value bound to it has to be a double; an int will not do.
		/// </summary>
		public static readonly BindableProperty MaxHeightProperty = BindableProperty.Create( nameof( MaxHeight ), typeof( double ), typeof( ChatboxEditor ), 133.5, BindingMode.TwoWay );

		public static readonly BindableProperty HasSpannableStringBuilderProperty = BindableProperty.Create( nameof( HasSpannableStringBuilder ), typeof( bool ), typeof( ChatboxEditor ), false, BindingMode.TwoWay );

		/// <summary>
		/// Defaults to string.Empty rather than null, so readers see an empty string until
		/// something is assigned.
		/// </summary>
		public static readonly BindableProperty SpannableStringProperty = BindableProperty.Create( nameof( SpannableString ), typeof( string ), typeof( ChatboxEditor ), string.Empty, BindingMode.TwoWay );


		public string Placeholder
		{
			get => PlaceholderProperty.GetValue<string>( this );
			set => SetValue( PlaceholderProperty, value );
		}

		public Color PlaceholderColor
		{
			get => PlaceholderColorProperty.GetValue<Color>( this );
			set => SetValue( PlaceholderColorProperty, value );
		}

		public int MaxLines
		{
			get => MaxLinesProperty.GetValue<int>( this );
			set => SetValue( MaxLinesProperty, value );
		}

		public int MaxLength
		{
			get => MaxLengthProperty.GetValue<int>( this );
			set => SetValue( MaxLengthProperty, value );
		}

		public bool HasUnderLine
		{
			get => ( bool ) GetValue( HasUnderLineProperty );
			set => SetValue( HasUnderLineProperty, value );
		}

		public bool HasBorder
		{
			get => HasBorderProperty.GetValue<bool>( this );
			set => SetValue( HasBorderProperty, value );
		}

		public bool NoChange
		{
			get => NoChangeProperty.GetValue<bool>( this );
			set => SetValue( NoChangeProperty, value );
		}

        public double MaxHeight
        {
            get { return (double)GetValue(MaxHeightProperty); }
            set { SetValue(MaxHeightProperty, value); }
        }

		public bool HasSpannableStringBuilder
		{
			get => ( bool  ) GetValue( HasSpannableStringBuilderProperty );
			set => SetValue( HasSpannableStringBuilderProperty, value );
		}

		public string SpannableString
		{
			get => ( string ) GetValue( SpannableStringProperty );
			set => SetValue( SpannableStringProperty, value );
		}

		#endregion
	}
}
