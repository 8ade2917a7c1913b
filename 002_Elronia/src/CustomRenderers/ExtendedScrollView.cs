/*
 * Adds to ScrollView one bindable ScrollingEnabled flag, registered with a default of false, so it
 * reads false until a binding, style or code sets it.
 */
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
	public class ExtendedScrollView: ScrollView
	{
		public ExtendedScrollView() : base()
		{
		}

		public static readonly BindableProperty ScrollingEnabledProperty =
			BindableProperty.Create(propertyName: "ScrollingEnabled", returnType: typeof(bool),
			declaringType: typeof(ExtendedScrollView), defaultValue: false);

		public bool ScrollingEnabled
		{
			get => (bool)GetValue(ScrollingEnabledProperty);
			set => SetValue(ScrollingEnabledProperty, value);
		}
	}
}
