/*
 * A ScrollView with a bindable ShowScrollbars flag that defaults to true, plus a NewImageLoaded
 * event that callers fire through LoadNewImage.
 */
using System;
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
	public class ImageContainerScrollView : ScrollView
	{
		public static readonly BindableProperty ShowScrollbarsProperty =
			BindableProperty.Create(propertyName: "ShowScrollbars", returnType: typeof(bool),
			declaringType: typeof(ImageContainerScrollView), defaultValue: true);

		public bool ShowScrollbars
		{
			get => (bool)GetValue(ShowScrollbarsProperty);
			set => SetValue(ShowScrollbarsProperty, value);
		}

		public event EventHandler NewImageLoaded;

		/// <summary>
		/// Handlers receive this view as sender and null args.
		/// </summary>
		public void LoadNewImage()
		{
			NewImageLoaded?.Invoke(this, null);
		}
	}
}
