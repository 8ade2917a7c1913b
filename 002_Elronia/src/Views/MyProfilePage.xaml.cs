/*
 * Builds a profile form in code whose display name, email and bio entries and avatar image are
 * bound to a MyProfileViewModel, which also owns the save operation. The constructor chooses a
 * path: with isUWPLogin true it builds no layout and starts saving at once, otherwise CreateLayout
 * creates the controls. Pressing the next button disables every input, sets the view model busy
 * and calls SaveProfile. The view model's FinishedSavingProfile event then re-enables the inputs
 * on the main thread. The TextChanged handlers cut over-long text, and the display name handler
 * also decides whether the next button is usable.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Acr.UserDialogs;

using ZXing;
using ZXing.Common;
using ZXing.Net.Mobile.Forms;

using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Elronia.ViewModels;
using Elronia.Templates;

using Plugin.Geolocator;
using Elronia.CustomRenderers;

namespace Elronia.Views
{
    public partial class MyProfilePage : ContentPage
    {
        /// <summary>
        /// Created in the constructor; it is the page's binding context and raises
        /// FinishedSavingProfile when a save ends.
        /// </summary>
        MyProfileViewModel _myProfileViewModel;

        /// <summary>
        /// The control fields below are assigned only by CreateLayout, so they stay null on the UWP
        /// login path.
        /// </summary>
        ScrollView _scrollView;
        View _avatarImage;
        BaseEntry _displayNameEntry, _emailEntry, _bioEntry;
        ExtendedButton _nextButton;
        View _activityIndicator;

        bool _isDuringRegistration = false;
        bool _isUWPLogin = false;

        public MyProfilePage(bool isDuringRegistration, bool isUWPLogin)
        {
            InitializeComponent();

            _isDuringRegistration = isDuringRegistration;
            _isUWPLogin = isUWPLogin;

            // The handler is attached before OnLogin can call SaveProfile, so the end of an
            // immediate save is not missed.
            _myProfileViewModel = new MyProfileViewModel(isDuringRegistration, isUWPLogin);
            _myProfileViewModel.FinishedSavingProfile += OnFinishedSavingProfile;

            // The bindings created later in CreateLayout resolve their property names against this
            // view model.
            BindingContext = _myProfileViewModel;

            Title = Resx.AppResources.MyProfile;

            // The UWP login path skips the form entirely and saves right away, with no controls on
            // screen.
            if (_isUWPLogin)
            {
                OnLogin();
            }
            else
            {
                CreateLayout();
            }
        }

        public void CreateLayout()
        {
            // The resource must hold a double, or this cast throws InvalidCastException.
            double avatarSize = (double)Application.Current.Resources["LargeAvatarSize"];
            _scrollView = new ScrollView() { Orientation = ScrollOrientation.Vertical };
            StackLayout mainLayout = new StackLayout { Style = (Style)Application.Current.Resources["RegistrationPageContainer"] };
            // The avatar view gets the view model's AvatarImageSource property name, so the image
            // follows that property.
            _avatarImage = CommonTemplates.GetAvatarImage(avatarSize, LayoutOptions.Center, LayoutOptions.Center, new Thickness(4), nameof(ViewModels.MyProfileViewModel.AvatarImageSource));
            _activityIndicator = CommonTemplates.GetActivityIndicator(true);
            _displayNameEntry = new BaseEntry()
            {
                MaxLength = App.MAX_USERNAME_LENGTH,
                Keyboard = Keyboard.Plain,
                Placeholder = Resx.AppResources.MyName,
                PlaceholderColor = (Color)Application.Current.Resources["EntryPlaceholderColor"],
                FontSize = 18,
                Margin = 0,
                Text = "",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // Entry.Text binds two-way by default, so typing writes straight into the view model's
            // DisplayName.
            _displayNameEntry.SetBinding(Entry.TextProperty, nameof(MyProfileViewModel.DisplayName));
            _displayNameEntry.TextChanged += OnDisplayNameEntryTextChanged;
            _emailEntry = new BaseEntry()
            {
                MaxLength = App.MAX_EMAIL_LENGTH,
                Keyboard = Keyboard.Email,
                Placeholder = Resx.AppResources.EmailOptionalPlaceholder,
                PlaceholderColor = (Color)Application.Current.Resources["EntryPlaceholderColor"],
                FontSize = 18,
                Margin = 0,
                Text = "",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            _emailEntry.SetBinding(Entry.TextProperty, nameof(MyProfileViewModel.Email));
            _emailEntry.TextChanged += OnEmailEntryTextChanged;
            // The bio limit is fixed at 60 characters here, while the other two entries take their
            // limits from App constants.
            _bioEntry = new BaseEntry()
            {
                MaxLength = 60,
                Keyboard = Keyboard.Plain,
                Placeholder = Resx.AppResources.Bio,
                PlaceholderColor = (Color)Application.Current.Resources["EntryPlaceholderColor"],
                FontSize = 18,
                Margin = 0,
                Text = "",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            _bioEntry.SetBinding(Entry.TextProperty, nameof(MyProfileViewModel.Bio));
            _bioEntry.TextChanged += OnBioEntryTextChanged;
            // Read-only label showing the user's JID after formatting by
            // Utils.BeautifyPhoneNumber; nothing on the page edits it.
            Label customUserIdLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = Utils.BeautifyPhoneNumber(App.User.JidUser),
                TextColor = (Color)Application.Current.Resources["BrandColorMediumLight"],
                FontAttributes = FontAttributes.Bold,
                FontSize = 18
            };
            // Text is copied once from NextButtonText rather than bound, so later changes to that
            // property do not show.
            _nextButton = new ExtendedButton()
            {
                Style = (Style)Application.Current.Resources["ButtonStyle"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsEnabled = false,
                Text = _myProfileViewModel.NextButtonText
            };
            // Both this binding and the TextChanged and save handlers below write IsEnabled on the
            // button.
            _nextButton.SetBinding(IsEnabledProperty, nameof(MyProfileViewModel.IsNextButtonEnabled));
            _nextButton.Clicked += OnNextButtonClicked;

            // During registration the navigation bar is hidden and a custom title block takes the
            // avatar's place, so the avatar is neither shown nor tappable.
            if (_isDuringRegistration)
            {
                NavigationPage.SetHasNavigationBar(this, false);
                StackLayout containerLayout = CommonTemplates.GetCustomPageTitleContainer(Resx.AppResources.MyProfile);
                mainLayout.Children.Add(containerLayout);
            }
            else
            {
                // Only iOS versions older than 11 get the extra navigation page padding on the
                // scroll view.
                if (Device.RuntimePlatform == "iOS" && !DependencyService.Get<IDeviceInformation>().IsiOS11OrHigher())
                {
                    _scrollView.Padding = App.iOSNavPagePadding;
                }

                TapGestureRecognizer avatarTap = new TapGestureRecognizer();
                avatarTap.NumberOfTapsRequired = 1;
                avatarTap.Tapped += OnAvatarImageTapped;
                _avatarImage.GestureRecognizers.Add(avatarTap);
                mainLayout.Children.Add(_avatarImage);
            }

            // Children are added in this order, so the form reads top to bottom: name, email, bio,
            // user id, button, then activity indicator.
            mainLayout.Children.Add(_displayNameEntry);
            mainLayout.Children.Add(_emailEntry);
            mainLayout.Children.Add(_bioEntry);
            mainLayout.Children.Add(customUserIdLabel);
            mainLayout.Children.Add(_nextButton);
            mainLayout.Children.Add(_activityIndicator);
            _scrollView.Content = mainLayout;

            Content = _scrollView;
        }


        #region InputValidation

        /// <summary>
        /// A blank or whitespace-only name disables the button; any other name enables it once it
        /// is cut to MaxLength.
        /// </summary>
        private void OnDisplayNameEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(_displayNameEntry.Text))
                {
                    _nextButton.IsEnabled = false;
                    return;
                }

                if (_displayNameEntry.Text.Length > _displayNameEntry.MaxLength)
                {
                    // Setting Text raises TextChanged again, and that second pass finds the text
                    // within the limit, so the handler does not loop.
                    _displayNameEntry.Text = _displayNameEntry.Text.Substring(0, _displayNameEntry.MaxLength);
                }

                // Whitespace-only text has already returned above, so here the length is at least
                // 1 and the button is enabled.
                _nextButton.IsEnabled = _displayNameEntry.Text.Length > 0;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A blank email returns without touching the button, so the email never blocks saving.
        /// </summary>
        private void OnEmailEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(_emailEntry.Text)) { return; }
                
                if (_emailEntry.Text.Length > _emailEntry.MaxLength)
                {
                    _emailEntry.Text = _emailEntry.Text.Substring(0, _emailEntry.MaxLength);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A 65-character bio is cut to its first 60 characters; the nested TextChanged then sees
        /// 60 and changes nothing.
        /// </summary>
        private void OnBioEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(_bioEntry.Text)) { return; }

                if (_bioEntry.Text.Length > _bioEntry.MaxLength)
                {
                    _bioEntry.Text = _bioEntry.Text.Substring(0, _bioEntry.MaxLength);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion


        #region UserEvents

        private void OnAvatarImageTapped(object sender, EventArgs e)
        {
            _myProfileViewModel.HandleViewAvatar();
        }

        /// <summary>
        /// Every input and the avatar are disabled before saving, so nothing is edited or pressed
        /// again until OnFinishedSavingProfile re-enables them.
        /// </summary>
        private void OnNextButtonClicked(object sender, EventArgs e)
        {
            try
            {
                _nextButton.IsEnabled = false;
                _avatarImage.IsEnabled = false;
                _displayNameEntry.IsEnabled = false;
                _emailEntry.IsEnabled = false;
                _bioEntry.IsEnabled = false;
                _myProfileViewModel.IsBusy = true;
                _myProfileViewModel.SaveProfile();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("MyProfilePage - OnNextButtonClicked ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Same save start as the next button, but with no controls to disable, because this path
        /// builds no layout.
        /// </summary>
        private void OnLogin()
        {
            try
            {
                _myProfileViewModel.IsBusy = true;
                _myProfileViewModel.SaveProfile();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("MyProfilePage - OnLogin ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// The event may arrive on a background thread, so control updates are posted to the main
        /// thread.
        /// </summary>
        private void OnFinishedSavingProfile(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // The button is re-enabled whatever the name holds; the next TextChanged on
                    // the name works out its state again.
                    _nextButton.IsEnabled = true;
                    _avatarImage.IsEnabled = true;
                    _displayNameEntry.IsEnabled = true;
                    _emailEntry.IsEnabled = true;
                    _bioEntry.IsEnabled = true;
                    _myProfileViewModel.IsBusy = false;
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("MyProfilePage - OnFinishedSavingProfile ERROR: " + ex.Message);
                }
            });
        }

        #endregion
    }
}
