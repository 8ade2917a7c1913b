/*
 * Builds a success confirmation screen in code rather than from XAML. The constructor creates the
 * view model, binds it and copies its title, then CreateLayout replaces the page content with a
 * vertical stack. The stack holds a platform-specific image, a centered message label, a confirm
 * button and a bottom spacer. Pressing confirm pops the top page from the application's main
 * navigation stack.
 */
using System;
using Elronia.CustomRenderers;
using Elronia.Interfaces;
using Elronia.Resx;
using Elronia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginSuccessPage : ExtendedContentPage
    {
        private LoginSuccessViewModel _loginSuccessViewModel;

        public LoginSuccessPage()
        {
            _loginSuccessViewModel = new LoginSuccessViewModel();

            InitializeComponent();
            BindingContext = _loginSuccessViewModel;
            // Plain assignment with no binding, so later changes to the view model's Title do not
            // reach the page.
            Title = _loginSuccessViewModel.Title;

            CreateLayout();
        }

        private void CreateLayout()
        {
            var mainStack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            StackLayout imageStack;
            StackLayout forSpaceStack;

            // On platforms other than Android and iOS no image is added, and the stack keeps its
            // FillAndExpand vertical options.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    // This empty stack, 50 units high, pushes the 125x125 Android image down from
                    // the top edge.
                    imageStack = new StackLayout()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 50
                    };

                    mainStack.Children.Add(imageStack);

                    mainStack.Children.Add(new ExtendedImage
                    {
                        Margin = 0,
                        WidthRequest = 125,
                        HeightRequest = 125,
                        IgnoreCustomEvents = true,
                        Source = ImageSource.FromFile("QRLoginSuccess.png")
                    });
                    break;
                case Device.iOS:
                    mainStack.Children.Add(new ExtendedImage
                    {
                        Margin = 0,
                        WidthRequest = 200,
                        HeightRequest = 200,
                        IgnoreCustomEvents = true,
                        Source = ImageSource.FromFile("images/QRLoginSuccess.png")
                    });

                    // Only iOS changes the stack's vertical options, which affects where the stack
                    // sits inside the page.
                    mainStack.VerticalOptions = LayoutOptions.EndAndExpand;
                    break;
            }

            var label = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 23,
                Text = AppResources.UWPLoginSuccess
            };

            // The style is looked up by key in the application resources, so the key must be
            // defined there.
            var button = new ExtendedButton { Text = AppResources.Confirm, Style = (Style)Application.Current.Resources["ButtonStyle"], HorizontalOptions = LayoutOptions.FillAndExpand };
            button.Clicked += OnConfirmClickedAsync;

            mainStack.Children.Add(label);
            mainStack.Children.Add(button);

            // The spacer is added last and is 300 units high, so it stays below the button and
            // lifts the content above it.
            forSpaceStack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 300
            };

            mainStack.Children.Add(forSpaceStack);

            Content = mainStack;
        }

        async void OnConfirmClickedAsync(object sender, EventArgs e)
        {
            // Pops from Application.Current.MainPage's navigation, not from this page's own
            // Navigation property.
            await Application.Current.MainPage.Navigation.PopAsync();
        }
    }
}
