using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Essentials;

using Elronia.ViewModels;
using Elronia.Models;
using Elronia.Managers;
using FFImageLoading.Forms;

using Elronia.CustomRenderers;

namespace Elronia.Views 
{
    public partial class AboutPage : ContentPage
    {
        //MARK:Properties
        private Elronia.ViewModels.AboutViewModel _aboutViewModel;

        //MARK: - Constructor
        public AboutPage()
        {
            InitializeComponent();

            _aboutViewModel = new Elronia.ViewModels.AboutViewModel();
            // Every SetBinding path in CreateLayout ("Title", "ElroNiaIcon", "Version" and the
            // others) resolves against this view model. Renaming one of its properties breaks that
            // binding silently, with no error.
            BindingContext = _aboutViewModel;

            CreateLayout();
        }

        //MARK: - View Creation
        public void CreateLayout()
        {
            //Page Title
            this.SetBinding(Page.TitleProperty, "Title");

            // Padding for this root layout is set later, per platform, in the switch below.
            StackLayout mainLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 16
            };

            CachedImage elroNiaIcon = new CachedImage()
            {
                WidthRequest = 80,
                HeightRequest = 80,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // AspectFit scales the bound image to fit the 80 by 80 box without distorting it, so
            // the source can be any size.
            elroNiaIcon.SetBinding(CachedImage.SourceProperty, "ElroNiaIcon");

            // The cast to double means the "ListItemTextSize" resource must exist and hold a
            // double, or page construction throws here.
            Label versionLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = (double)Application.Current.Resources["ListItemTextSize"]
            };

            versionLabel.SetBinding(Label.TextProperty, "Version");

            ExtendedButton rateTheAppButton = new ExtendedButton()
            {
                Style = (Style)Application.Current.Resources["FlatButtonStyle"],
                Text = Resx.AppResources.RateElroNia,
                Margin = 16
            };

            // The button only asks the platform service for a rating prompt and does nothing else
            // on this page.
            rateTheAppButton.Clicked += (s, e) =>
            {
                // DependencyService.Get returns null when no platform implementation of
                // IDeviceInformation is registered, and this call then throws inside the click
                // handler.
                DependencyService.Get<Interfaces.IDeviceInformation>().RequestAppRatingReview(true);
            };

            StackLayout reasonableContainer = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // The request box is a fixed rectangle, and AspectFit keeps the bound image's
            // proportions inside it.
            CachedImage reasonableIcon = new CachedImage()
            {
                WidthRequest = 160,
                HeightRequest = 55.76,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            reasonableIcon.SetBinding(CachedImage.SourceProperty, "ReasonableIcon");

            Label reasonableLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 13
            };
            reasonableLabel.SetBinding(Label.TextProperty, "Reasonable");

            StackLayout copyrightLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Spacing = 4
            };

            var copyrightLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 11
            };

            copyrightLabel.SetBinding(Label.TextProperty, "Copyright");

            var allRightsReservedLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 11
            };

            allRightsReservedLabel.SetBinding(Label.TextProperty, "AllRightsReserved");

            // Android and iOS get the chat background and muted footer text colours from
            // Strings.Instance; any other platform keeps the default colours and instead swaps the
            // rate button to "ButtonStyle", centred.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    BackgroundColor = Color.FromHex(Strings.Instance.ChatPageBackgroundColor);

                    copyrightLabel.TextColor = Color.FromHex(Strings.Instance.SmallDetailTextColor);
                    allRightsReservedLabel.TextColor = Color.FromHex(Strings.Instance.SmallDetailTextColor);

                    // Thickness(8, 64) means 8 on the left and right and 64 on the top and bottom.
                    mainLayout.Padding = new Thickness(8, 64);
                    break;

                case Device.iOS:
                    BackgroundColor = Color.FromHex(Strings.Instance.ChatPageBackgroundColor);

                    copyrightLabel.TextColor = Color.FromHex(Strings.Instance.SmallDetailTextColor);
                    allRightsReservedLabel.TextColor = Color.FromHex(Strings.Instance.SmallDetailTextColor);

                    // iOS adds the navigation page's top inset to the usual 64, so with an inset
                    // of 20 the top padding becomes 84 while the other sides stay at 8 and 64.
                    mainLayout.Padding = new Thickness(8, (double)App.iOSNavPagePadding.Top + 64, 8, 64);


                    break;

                default:
                    mainLayout.Padding = new Thickness(8, 64);
                    rateTheAppButton.Style = (Style)Application.Current.Resources["ButtonStyle"];
                    rateTheAppButton.HorizontalOptions = LayoutOptions.Center;

                    break;
            }

            copyrightLayout.Children.Add(copyrightLabel);
            copyrightLayout.Children.Add(allRightsReservedLabel);

            // The order of these Add calls is the top-to-bottom order on screen, so the footer
            // must be added last to sit at the bottom.
            mainLayout.Children.Add(elroNiaIcon);
            mainLayout.Children.Add(versionLabel);
            mainLayout.Children.Add(rateTheAppButton);
            mainLayout.Children.Add(reasonableContainer);
            mainLayout.Children.Add(reasonableIcon);
            mainLayout.Children.Add(reasonableLabel);
            mainLayout.Children.Add(copyrightLayout);

            Content = mainLayout;
        }
    }
}
