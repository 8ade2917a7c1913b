/*
 * Shows a screen where the user types a colleague's email address and taps Add to hand it to
 * AddColleagueViewModel. The entry's text is two-way bound to the view model's DisplayName, and
 * the button's enabled state follows the view model's IsAddButtonEnabled. The view model therefore
 * decides when Add can be pressed. The click handler reads the entry directly, trims the text and
 * passes it on, and logs any exception instead of letting it escape.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Elronia.ViewModels;
using Elronia.Managers;
using Elronia.CustomRenderers;

namespace Elronia.Views
{
    public partial class AddColleaguePage : ContentPage
    {
        //MARK: - Properties
        AddColleagueViewModel _addColleagueViewModel;
        /// <summary>
        /// Kept as a field because OnAddButtonClicked reads its Text directly rather than going
        /// through the view model.
        /// </summary>
        BaseEntry _colleagueEmailEntry;

        //MARK: - Constructor
        public AddColleaguePage()
        {
            InitializeComponent();

            _addColleagueViewModel = new AddColleagueViewModel();
            BindingContext = _addColleagueViewModel;

            Title = Resx.AppResources.AddColleague;

            CreateLayout();
        }

        //MARK: - View Creation
        void CreateLayout()
        {
            var mainLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = 10
            };

            // MaxLength caps typing at App.MAX_USERNAME_LENGTH characters.
            _colleagueEmailEntry = new BaseEntry()
            {
                MaxLength = App.MAX_USERNAME_LENGTH,
                Keyboard = Keyboard.Plain,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 10,
                Text = "",
                FontSize = (double)Application.Current.Resources["PhoneEntryTextSize"],
                Placeholder = Resx.AppResources.EmailAddress,
                PlaceholderColor = (Color)Application.Current.Resources["EntryPlaceholderColor"]
            };

            _colleagueEmailEntry.SetBinding(Entry.TextProperty, "DisplayName", BindingMode.TwoWay);
            _colleagueEmailEntry.TextChanged += OnDisplayNameEntryTextChanged;

            var addColleagueButton = new ExtendedButton()
            {
                Style = (Style)Application.Current.Resources["ButtonStyle"],
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 10,
                IsEnabled = false,
                Text = Resx.AppResources.Add
            };

            // This binding replaces the initial IsEnabled = false with the view model's
            // IsAddButtonEnabled value and keeps the button in step as that value changes.
            addColleagueButton.SetBinding(ExtendedButton.IsEnabledProperty, "IsAddButtonEnabled");

            addColleagueButton.Clicked += OnAddButtonClicked;

            // On iOS the padding set here replaces the 10 on all sides given above.
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Screens taller than App.iOS4InchsScreenHeight get no side padding and a top
                // inset of the narrow nav bar height plus 30; shorter screens use
                // App.iOSNavPagePadding.
                if (App.ScreenHeight > App.iOS4InchsScreenHeight)
                {
                    mainLayout.Padding = new Thickness(0, App.iOSNarrowNavBarHeight + 30, 0, 0);
                }
                else
                {
                    mainLayout.Padding = App.iOSNavPagePadding;
                }
            }

            mainLayout.Children.Add(_colleagueEmailEntry);
            mainLayout.Children.Add(addColleagueButton);

            Content = mainLayout;
        }

        private void OnDisplayNameEntryTextChanged(object sender, EventArgs e)
        {
        }

        private void OnAddButtonClicked(object sender, EventArgs e)
        {
            try
            {
                string email = _colleagueEmailEntry.Text.Trim();

                _addColleagueViewModel.AddColleague(email);
            }
            catch (Exception ex)
            {
                // The exception is only logged and not rethrown, so a failed add leaves the page
                // as it was.
                LogManager.Instance.Log("AddColleaguePage - OnAddButtonClicked ERROR : " + ex.ToString());
            }
        }
    }
}
