/*
 * A plain view with two-way bindable Color and IsRunning properties. Color starts as Color.Default
 * and IsRunning starts as false. Nothing here draws anything or acts on a change.
 */
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
	public class CustomActivityIndicator : View
	{
		public static readonly BindableProperty ColorProperty = BindableProperty.Create( nameof( Color ), typeof( Color ), typeof( CustomActivityIndicator ), Color.Default, BindingMode.TwoWay );
		public static readonly BindableProperty IsRunningProperty = BindableProperty.Create( nameof( IsRunning ), typeof( bool ), typeof( CustomActivityIndicator ), false, BindingMode.TwoWay );

		public Color Color
		{
			get => ( Color ) GetValue( ColorProperty );
			set => SetValue( ColorProperty, value );
		}

		public bool IsRunning
		{
			get => ( bool ) GetValue( IsRunningProperty );
			set => SetValue( IsRunningProperty, value );
		}
	}
}
