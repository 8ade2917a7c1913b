/*
 * Shows the step where the user types the six-digit code sent to their phone, with the view model
 * holding the country code, the phone number and the IsNextButtonEnabled and IsBusy state. The
 * layout is built in code once the view model exists, and the entry's TextChanged handler keeps
 * the text to digits only and at most six characters, turning Next on only at exactly six. Next
 * sends the code through the view model and, on success, replaces the app's main page with a
 * profile page. The go-back control asks for confirmation, then replaces the main page with the
 * registration page, filled in with the same number.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Elronia.CustomRenderers;
using Elronia.Managers;
using Elronia.Resx;
using Elronia.Templates;
using Elronia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Views
{
    public partial class VerifyPinCodePage : ExtendedContentPage
    {
        #region Constants

        /// <summary>
        /// Number of digits the code must have; it is both the entry's MaxLength and the length the
        /// text handler cuts to and checks before enabling Next.
        /// </summary>
        const int PIN_CODE_LENGTH = 6;

        #endregion

        #region Private variables

        /// <summary>
        /// Created in the constructor and set as BindingContext; CreateLayout and the handlers also
        /// read it directly for the number and the button state.
        /// </summary>
        VerifyPinCodeViewModel _verifyPinCodeViewModel;

        View _activityIndicator;

        /// <summary>
        /// Kept as a field because the text handler and the Next handler both read its Text.
        /// </summary>
        BaseEntry _pinCodeEntry;

        ExtendedButton _nextButton;

        #endregion

        #region Constructors

        public VerifyPinCodePage(string countryCode, string phoneNumber)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            // CreateLayout reads CountryCode and PhoneNumber from this view model, so it has to
            // exist before the layout is built at the end of the constructor.
            _verifyPinCodeViewModel = new VerifyPinCodeViewModel(countryCode, phoneNumber);
            // The Next button's binding to IsNextButtonEnabled resolves against this view model,
            // which the page content inherits as its binding context.
            BindingContext = _verifyPinCodeViewModel;
            Title = AppResources.VerificationPageTitle;

            CreateLayout();
        }

        #endregion

        #region Private methods

        void CreateLayout()
        {
            var container = new StackLayout
            {
                Style = (Style)(Xamarin.Forms.Application.Current.Resources["RegistrationPageContainer"])
            };

            var customTitleContainer = CommonTemplates.GetCustomPageTitleContainer(AppResources.VerificationPageTitle);

            #region PinCode

            _activityIndicator = CommonTemplates.GetActivityIndicator();
            customTitleContainer.Children.Add(_activityIndicator);

            _pinCodeEntry = new BaseEntry
            {
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Keyboard = Keyboard.Telephone,
                MaxLength = PIN_CODE_LENGTH,
                FontSize = 24,
                Text = "",
                Margin = 0,
                WidthRequest = 200
            };
            // Every change to the text, including the ones the handler writes back itself, runs
            // through OnPinCodeEntryTextChanged.
            _pinCodeEntry.TextChanged += OnPinCodeEntryTextChanged;

            #endregion

            #region Next button

            _nextButton = new ExtendedButton()
            {
                Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["ButtonStyle"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsEnabled = false,
                Text = AppResources.Next
            };
            // IsEnabled = false is only the starting value; from here the binding ties it to
            // IsNextButtonEnabled, which the text handler and OnNextButtonClicked set.
            _nextButton.SetBinding(Button.IsEnabledProperty, "IsNextButtonEnabled");
            _nextButton.Clicked += OnNextButtonClicked;

            #endregion

            // Country code and number are joined as plain strings before formatting, so the user
            // sees the full number the code was sent to.
            var phoneNumber = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = Utils.BeautifyPhoneNumber(_verifyPinCodeViewModel.CountryCode + _verifyPinCodeViewModel.PhoneNumber),
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["BrandColorMediumLight"],
                FontAttributes = FontAttributes.Bold,
                FontSize = 18
            };

            #region Go Back for change activation number

            ExtendedLabel goBackLabel = null;
            ExtendedButton goBackButton = null;
            // iOS gets an underlined button wired to Clicked; every other platform gets an
            // underlined label wired to SingleTap, whose handler takes a Point. Both handlers end
            // in ShowGoBackDialog.
            if (Device.RuntimePlatform == Device.iOS)
            {
                goBackButton = new ExtendedButton
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Text = AppResources.GoBack,
                    TextColor = (Color)Xamarin.Forms.Application.Current.Resources["BrandColorDark"],
                    HasUnderline = true,
                    FontSize = 12,
                    Padding = 8
                };
                goBackButton.Clicked += OnBackButtonSingleTapped;
            }
            else
            {
                goBackLabel = new ExtendedLabel
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Text = AppResources.GoBack,
                    TextColor = (Color)Xamarin.Forms.Application.Current.Resources["BrandColorDark"],
                    HasUnderline = true,
                    FontSize = 12,
                    Padding = 8
                };
                goBackLabel.SingleTap += OnBackLabelSingleTapped;
            }

            #endregion

            var description = new Label
            {
                Text = AppResources.WaitForPinCode,
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["LightTextColor"],
                FontSize = 12
            };

            container.Children.Add(customTitleContainer);
            container.Children.Add(_pinCodeEntry);
            container.Children.Add(phoneNumber);
            container.Children.Add(description);
            container.Children.Add(_nextButton);
            // Only one of the two go-back controls exists per platform, so each case adds the one
            // built above: the label on Android and UWP, the button on iOS. Any other platform
            // gets no go-back control.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    container.Children.Add(goBackLabel);
                    break;
                case Device.iOS:
                    container.Children.Add(goBackButton);
                    break;
                case Device.UWP:
                    container.Children.Add(goBackLabel);
                    break;
            }


            // The stack sits in a vertical ScrollView so it can scroll when it is taller than the
            // visible area, such as while the keyboard is open.
            Content = new Xamarin.Forms.ScrollView()
            {
                Content = container,
                Orientation = ScrollOrientation.Vertical
            };
        }


        #endregion

        #region Override methods

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // On platforms other than iOS the entry is focused from a thread-pool task after a 300
            // ms delay, so the focus call comes after the page has had time to appear.
            if (Device.RuntimePlatform != Device.iOS)
            {
                Task.Run(async () =>
                {
                    await Task.Delay(300);
                    _pinCodeEntry.Focus();
                });
            }
            
        }

        #endregion

        #region Events

        void OnPinCodeEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Empty or whitespace text returns before the button state is touched, so
                // IsNextButtonEnabled keeps whatever value it had.
                if (string.IsNullOrWhiteSpace(_pinCodeEntry.Text))
                    return;

                //check for digits only
                var digitsOnlyText = new string(_pinCodeEntry.Text.ToCharArray().Where(x => char.IsDigit(x)).ToArray());
                // Assigning Text raises TextChanged again, so this branch only writes back the
                // filtered text and returns, and the nested call does the length check. Example:
                // typing "12a4" gives "124", which is written back; the nested call sees three
                // digits and sets Next off.
                if (digitsOnlyText != _pinCodeEntry.Text)
                {
                    _pinCodeEntry.Text = digitsOnlyText;
                    return;
                }

                var textLength = _pinCodeEntry.Text.Length;
                // Text longer than PIN_CODE_LENGTH is cut to its first six characters.
                if (textLength > PIN_CODE_LENGTH)
                {
                    _pinCodeEntry.Text = _pinCodeEntry.Text.Substring(0, PIN_CODE_LENGTH);
                }

                // Next is on only when the length equals PIN_CODE_LENGTH, e.g. 5 digits gives
                // false and 6 gives true.
                _verifyPinCodeViewModel.IsNextButtonEnabled = textLength == PIN_CODE_LENGTH;
            }
            catch (Exception)
            {

                // Any exception in the handler is caught and passed to the log manager rather than
                // propagated.
                LogManager.Instance.Log("");
            }
        }

        void OnBackButtonSingleTapped(object sender, EventArgs e)
        {
            ShowGoBackDialog();
        }

        void OnBackLabelSingleTapped(object sender, Point e)
        {
            ShowGoBackDialog();
        }

        async void ShowGoBackDialog()
        {
            try
            {
                // DisplayAlert is shown through the application's current MainPage and returns
                // true only when the user picks Confirm.
                if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", AppResources.EditPhoneNumberConfirmation, AppResources.Confirm, AppResources.Cancel))
                {
                    // Replacing MainPage with a new NavigationPage, rather than pushing onto a
                    // stack, discards this page; the registration page receives the current
                    // country code and number as its starting values.
                    var mp = new NavigationPage(new NewRegistrationPage(_verifyPinCodeViewModel.CountryCode, _verifyPinCodeViewModel.PhoneNumber)
                    {
                        Title = AppResources.RegistrationPageTitle,
                    });
                    // Only Android sets the bar colours, parsed from hex strings in
                    // Strings.Instance; iOS and UWP keep the defaults.
                    switch (Device.RuntimePlatform)
                    {
                        case Device.Android:
                            mp.BarBackgroundColor = Xamarin.Forms.Color.FromHex(Strings.Instance.NavBarColor);
                            mp.BarTextColor = Xamarin.Forms.Color.FromHex(Strings.Instance.NavBarTextColor);
                            break;
                        case Device.iOS:
                            break;
                        case Device.UWP:
                            break;
                    }
                    Xamarin.Forms.Application.Current.MainPage = mp;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"VerifyPinCodePage - OnBackLabelSingleTapped ERROR: {ex.Message}");
            }
        }

        async void OnNextButtonClicked(object sender, EventArgs e)
        {
            // The flag doubles as a guard: it is cleared before the await, so a second tap while a
            // check is running does nothing.
            if (_verifyPinCodeViewModel.IsNextButtonEnabled)
            {
                _verifyPinCodeViewModel.IsNextButtonEnabled = false;
                _verifyPinCodeViewModel.IsBusy = true;
                // VerifyPinCode reports whether to go on; true swaps the main page for a
                // NavigationPage around MyProfilePage, with the same Android-only bar colours.
                var goToPersonalInfoPage = await _verifyPinCodeViewModel.VerifyPinCode(_pinCodeEntry.Text);
                if (goToPersonalInfoPage)
                {
                    var mp = new NavigationPage(new MyProfilePage(true, false));
                    switch (Device.RuntimePlatform)
                    {
                        case Device.Android:
                            mp.BarBackgroundColor = Xamarin.Forms.Color.FromHex(Strings.Instance.NavBarColor);
                            mp.BarTextColor = Xamarin.Forms.Color.FromHex(Strings.Instance.NavBarTextColor);
                            break;
                        case Device.iOS:
                            break;
                        case Device.UWP:
                            break;
                    }
                    Xamarin.Forms.Application.Current.MainPage = mp;
                }
                // Runs on both outcomes, so after a rejected code the user can tap Next again with
                // the same text.
                _verifyPinCodeViewModel.IsNextButtonEnabled = true;
                _verifyPinCodeViewModel.IsBusy = false;
            }
        }

        #endregion
    }
}
