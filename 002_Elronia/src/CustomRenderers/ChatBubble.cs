/*
 * Declares a content view that adds one two-way bindable flag, IsMyMessage, which defaults to
 * false and is read through an extension-method getter.
 */
using System.Linq.Expressions;
using Elronia.Extensions;
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
	/// <summary>
	/// Nothing in this class reads the flag; it only stores the value for bindings and for anything
	/// that inspects the view.
	/// </summary>
	public class ChatBubble : ContentView
	{
		#region IsMyMessage

		public bool IsMyMessage
		{
			get => IsMyMessageProperty.GetValue<bool>( this );
			set => SetValue( IsMyMessageProperty, value );
		}

		/// <summary>
		/// Uses the expression-based generic Create overload, so the property name comes from the
		/// lambda rather than from a string.
		/// </summary>
		public static readonly BindableProperty IsMyMessageProperty =
			 BindableProperty.Create<ChatBubble, bool>( p => p.IsMyMessage, default( bool ), BindingMode.TwoWay );

		#endregion IsMyMessage
	}
}
