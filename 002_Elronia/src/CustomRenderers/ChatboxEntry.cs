/*
 * Adds a two-way bindable return-key type to an entry, plus a Completed event that code outside
 * the entry raises by calling InvokeCompleted with null event args.
 */
using System;
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
	public class ChatboxEntry : Entry
	{
		public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Create( nameof( ReturnType ), typeof( ReturnType ), typeof( BaseEntry ), ReturnType.Done, BindingMode.TwoWay );

		public ReturnType ReturnType
		{
			get => ( ReturnType ) GetValue( ReturnTypeProperty );
			set => SetValue( ReturnTypeProperty, value );
		}

		public void InvokeCompleted( )
		{
			// The explicit null check skips the call when there are no subscribers, which avoids a
			// NullReferenceException.
			if ( Completed != null )
				Completed( this, null );
		}

		public event EventHandler Completed;
	}
}
