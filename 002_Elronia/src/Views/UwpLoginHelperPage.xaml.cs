/*
 * Builds, in code, a scrollable page of three numbered login steps, each a localized instruction
 * label followed by an image loaded from a file. The text comes from AppResources, and the menu
 * and login names appear as bold spans. Any error while building the layout is caught and written
 * to the log instead of stopping page creation.
 */
using System;

using Elronia.CustomRenderers;
using Elronia.Managers;
using Elronia.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class UwpLoginHelperPage : ExtendedContentPage
    {
		public UwpLoginHelperPage()
		{
			InitializeComponent();

			// Runs after InitializeComponent, so the Content assigned in CreateLayout replaces any
			// content that call set.
			CreateLayout();
		}	

		private void CreateLayout()
		{
			try
			{				
				var stackLayout = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					Spacing = 15,
					Margin = 10
				};

				var label0 = new Label();

				label0.FormattedText = new Xamarin.Forms.FormattedString();
				// Step 1 is split into three spans so that only the menu name is bold; every span
				// uses size 20 to match the plain step 3 label.
				label0.FormattedText.Spans.Add(new Span() { Text = "1. " + AppResources.ScanQRLogin2, FontSize = 20 });
				label0.FormattedText.Spans.Add(new Span() { Text = AppResources.Menu, FontAttributes = FontAttributes.Bold, FontSize = 20 });
				label0.FormattedText.Spans.Add(new Span() { Text = AppResources.ScanQRLogin3, FontSize = 20 });
				label0.HorizontalTextAlignment = TextAlignment.Start;

				var image0 = new Image
				{
					Source = ImageSource.FromFile("images/uwp-login-helper_1.jpg")
				};

				var label1 = new Label();
				label1.FormattedText = new Xamarin.Forms.FormattedString();
				// Step 2 has two spans, and only the second, the login button name, is bold.
				label1.FormattedText.Spans.Add(new Span() { Text = "2. " + AppResources.ScanQRLogin4, FontSize = 20 });
				label1.FormattedText.Spans.Add(new Span() { Text = AppResources.LoginUWP, FontAttributes = FontAttributes.Bold, FontSize = 20 });
				label1.HorizontalTextAlignment = TextAlignment.Start;

				var image1 = new Image
				{
					Source = ImageSource.FromFile("images/uwp-login-helper_2.jpg")
				};

				var label2 = new Label()
				{
					Text = "3. " + AppResources.ScanQRLogin5,
					FontSize = 20,
					HorizontalTextAlignment = TextAlignment.Start
				};

				var image2 = new Image
				{
					Source = ImageSource.FromFile("images/uwp-login-helper_3.jpg")
				};

				stackLayout.Children.Add(label0);
				stackLayout.Children.Add(image0);
				stackLayout.Children.Add(label1);
				stackLayout.Children.Add(image1);
				stackLayout.Children.Add(label2);
				stackLayout.Children.Add(image2);

				// Lets the labels and images be scrolled when together they are taller than the
				// window.
				var scrollView = new ScrollView
				{
					Orientation = ScrollOrientation.Vertical,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					Content = stackLayout
				};

				// On iOS the root takes App.iOSNavPagePadding; elsewhere the 0 becomes a uniform
				// zero Thickness.
				var rootLayout = new ContentView
				{
					Content = scrollView,
					Padding = Device.RuntimePlatform.Equals("iOS") ? App.iOSNavPagePadding : 0
				};

				Content = rootLayout;
			}
			catch (Exception ex)
			{
				// If any step fails, Content keeps its previous value and only the exception text
				// is logged.
				LogManager.Instance.Log($"UwpLoginHelperPage - CreateLayout Error: {ex.ToString()}");
			}
		}	
    }
}
