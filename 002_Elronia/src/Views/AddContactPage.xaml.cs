/*
 * Builds a contact-adding form in code: a phone area supplied by the view model's
 * PhoneEntryTemplate, a display-name entry two-way bound to DisplayName, and an add button whose
 * enabled state is bound to IsAddButtonEnabled. The template's HasValidInputChanged event keeps
 * _isPhoneValid current. The click handler checks that flag and the name before calling AddContact
 * on the view model. The integer AddContact returns decides whether the page pops and the contact
 * info page opens, and FriendManager turns it into the result message.
 */
using System;
using Elronia.Views;
using Elronia.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Elronia.Managers;
using Elronia.CustomRenderers;
using Elronia.Resx;
using Elronia.Helpers;

namespace Elronia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddContactPage : ContentPage
    {
        AddContactViewModel _addContactViewModel { get; set; }

        ScrollView _scrollView { get; set; }
        BaseEntry _displayNameEntry { get; set; }
        ExtendedButton _addButton { get; set; }
        /// <summary>
        /// Starts false, so a click is rejected with the phone toast until the phone template
        /// raises HasValidInputChanged with true.
        /// </summary>
        bool _isPhoneValid { get; set; } = false;

        public AddContactPage ()
        {
            InitializeComponent ();

            _addContactViewModel = new AddContactViewModel();
            // The template's layouts are placed into this page by CreateLayout, and their validity
            // reaches the page only through this event.
            _addContactViewModel.PhoneEntryTemplate.HasValidInputChanged += OnHasValidInputChanged;
            BindingContext = _addContactViewModel;
            Title = AppResources.AddFriend;

            CreateLayout();
        }

        void CreateLayout ()
        {
            _scrollView = new ScrollView { Orientation = ScrollOrientation.Vertical };
            StackLayout container = new StackLayout { Style = (Style)Application.Current.Resources["RegistrationPageContainer"] };

            #region iPhone SE Fix
            // On iOS screens at most 568 units tall, the scroll view gets top padding equal to the
            // navigation bar height plus 12.
            if (Device.RuntimePlatform == Device.iOS && App.ScreenHeight <= 568) _scrollView.Padding = new Thickness(0, App.iOSNavBarHeight + 12, 0, 0);
            #endregion

            #region Display Name     
            _displayNameEntry = new BaseEntry
            {
                Keyboard = Keyboard.Plain,
                MaxLength = App.MAX_USERNAME_LENGTH,
                Placeholder = AppResources.Name,
                PlaceholderColor = (Color)Application.Current.Resources["EntryPlaceholderColor"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = (double)Application.Current.Resources["PhoneEntryTextSize"],
                Text = "",
                VerticalOptions = LayoutOptions.Center
            };
            _displayNameEntry.SetBinding(BaseEntry.TextProperty, "DisplayName", mode: BindingMode.TwoWay);
            _displayNameEntry.TextChanged += OnDisplayNameEntryTextChanged;
            #endregion

            #region Button
            _addButton = new ExtendedButton
            {
                Style = (Style)Application.Current.Resources["ButtonStyle"],
                Text = AppResources.Add,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsEnabled = false
            };
            // The IsEnabled = false above holds only until the binding applies. From then on,
            // IsAddButtonEnabled drives the button, and OnAddButtonClicked clears and restores it
            // around AddContact.
            _addButton.SetBinding(Button.IsEnabledProperty, "IsAddButtonEnabled");
            _addButton.Clicked += OnAddButtonClicked;
            #endregion

            #region Packing Layout
            container.Children.Add(_addContactViewModel.PhoneEntryTemplate.CountryPickerAreaLayout);
            container.Children.Add(_addContactViewModel.PhoneEntryTemplate.PhoneAreaLayout);
            container.Children.Add(_displayNameEntry);
            container.Children.Add(_addButton);

            _scrollView.Content = container;
            Content = _scrollView;
            #endregion
        }

        #region Event Handlers (View)
        void OnHasValidInputChanged(object sender, bool e) {
            _isPhoneValid = e;
            HandleIsAddButtonEnabled();
        }

        void OnDisplayNameEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {

                // Cuts text that exceeds MaxLength: with MaxLength 20, 25 pasted characters keep
                // the first 20. Setting Text raises TextChanged again, and that second pass finds
                // the length within range. Through the two-way binding, the shortened text also
                // reaches DisplayName.
                if (_displayNameEntry.Text.Length > _displayNameEntry.MaxLength)
                {
                    _displayNameEntry.Text = _displayNameEntry.Text.Substring(0, _displayNameEntry.MaxLength);
                }
                
                HandleIsAddButtonEnabled();
            }
            catch (Exception ex) { }
        }

        void HandleIsAddButtonEnabled()
        {
            try
            {
                bool isDisplayNameValid = (string.IsNullOrWhiteSpace(_addContactViewModel.DisplayName)) ? false : _addContactViewModel.DisplayName.Length > 0 ? true : false;
            }
            catch (Exception ex) { }
        }

        async void OnAddButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Null, empty or whitespace-only names count as invalid, so "   " gives false and
                // "Ann" gives true.
                bool isDisplayNameValid = (string.IsNullOrWhiteSpace(_addContactViewModel.DisplayName)) ? false : _addContactViewModel.DisplayName.Length > 0 ? true : false;

                // The phone is checked first, so when both inputs are bad only the phone toast is
                // shown.
                if (!_isPhoneValid)
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.InputValidPhone, 2);
                    return;
                }
                if (!isDisplayNameValid)
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.InputValidName, 2);
                    return;
                }

                // The button is disabled and IsBusy set before the synchronous AddContact call,
                // and both are restored after it for every result that returns normally. An
                // exception skips the restore and goes straight to the catch.
                _addContactViewModel.IsAddButtonEnabled = false;
                _addContactViewModel.IsBusy = true;

                int result = _addContactViewModel.AddContact();
                // Any non-negative result counts as success: close this page, then open the contact
                // (the result message below shows the toast).
                if (result >= 0)
                {
                    await Application.Current.MainPage.Navigation.PopAsync();
                    _addContactViewModel.ShowContactInfoPage();
                }
                
                _addContactViewModel.IsAddButtonEnabled = true;
                _addContactViewModel.IsBusy = false;

                // -3 gets the same pop and contact info page as a success, but returns before the
                // result message is shown.
                if (result == -3)
                {
                    await Application.Current.MainPage.Navigation.PopAsync();
                    _addContactViewModel.ShowContactInfoPage();
                    return;
                }

                // Reached for every result except -3: for non-negative results after the page has
                // been popped, for other negative ones with this page still open.
                FriendManager.Instance.ShowAddContactResultMessage(result);
            }
            catch (Exception ex)
            {
                // Any exception, including one from navigation, is logged with its message and
                // reported by a toast carrying the code ACP-OABC.
                LogManager.Instance.Log("AddContactPage - OnAddButtonClicked ERROR: " + ex.Message);
                DeviceControlManager.Instance.ShowToast(AppResources.Error + ": ACP-OABC", 2);
            }
        }
        #endregion
    }
}
