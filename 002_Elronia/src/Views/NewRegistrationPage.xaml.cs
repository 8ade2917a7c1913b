/*
 * Builds the phone number registration form and hands its input and button events to a
 * NewRegistrationViewModel. When both a country code and a phone number are passed in, the view
 * model starts with them. Otherwise the country picker is preset from the device's region code.
 * The next button's state and text are bound to the view model, which also handles its clicks. On
 * UWP a QR scan button is added as well. Errors in the constructor or layout are logged and not
 * rethrown, so a failure can leave the page with no content.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Elronia.CustomRenderers;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Templates;
using Elronia.ViewModels;

namespace Elronia.Views
{
    public partial class NewRegistrationPage : ExtendedContentPage
    {
        NewRegistrationViewModel _newRegistrationViewModel;

        /// <summary>
        /// Both values must be non-null to use the prefilled view model; if only one is supplied,
        /// both are ignored.
        /// </summary>
        public NewRegistrationPage(string countryCode = null, string phoneNumber = null)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            try
            {
                if (countryCode == null || phoneNumber == null)
                {
                    _newRegistrationViewModel = new NewRegistrationViewModel();
                }
                else
                {
                    _newRegistrationViewModel = new NewRegistrationViewModel(countryCode, phoneNumber);
                }
                BindingContext = _newRegistrationViewModel;

                Title = Resx.AppResources.RegistrationPageTitle;
                CreateLayout();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("NewRegistrationPage - Constructor ERROR: " + ex.Message);
            }
        }

        private void CreateLayout()
        {
            try
            {
                StackLayout mainLayout = new StackLayout { Style = (Style)Application.Current.Resources["RegistrationPageContainer"] };
                StackLayout containerLayout = CommonTemplates.GetCustomPageTitleContainer(Resx.AppResources.RegistrationPageTitle);
                // The activity indicator sits inside the title block rather than in the main
                // layout.
                View activityIndicator = CommonTemplates.GetActivityIndicator(true);
                containerLayout.Children.Add(activityIndicator);
                PhoneNumberEntryTemplate phoneEntryTemplate = new PhoneNumberEntryTemplate();
                // The template reports changes in input validity directly to the view model's
                // handler.
                phoneEntryTemplate.HasValidInputChanged += _newRegistrationViewModel.OnHasValidInputChanged;

                // With no country code from the view model, the picker label comes from the
                // device's country setting.
                if (String.IsNullOrWhiteSpace(_newRegistrationViewModel.CountryCode))
                {
                    // Default
                    phoneEntryTemplate.CountryPicker.LabelText = phoneEntryTemplate.CountryCodeHelper.CountryList[1];

                    // Each listed platform makes the same ILocalize call; any other platform
                    // leaves the code null, so the default case applies.
                    string osCountryCode = null;
                    switch (Device.RuntimePlatform)
                    {
                        case "Android":
                            osCountryCode = DependencyService.Get<ILocalize>().GetCountryCode();
                            break;
                        case "iOS":
                            osCountryCode = DependencyService.Get<ILocalize>().GetCountryCode();
                            break;
                        case "UWP":
                            osCountryCode = DependencyService.Get<ILocalize>().GetCountryCode();
                            break;
                    }

                    // Auto Set Country Code from Mobile Setting by country
                    switch (osCountryCode)
                    {
                        case "CN":
                            phoneEntryTemplate.CountryPicker.LabelText = phoneEntryTemplate.CountryCodeHelper.CountryList[0];
                            break;
                        case "HK":
                            phoneEntryTemplate.CountryPicker.LabelText = phoneEntryTemplate.CountryCodeHelper.CountryList[1];
                            break;
                        case "TW":
                            phoneEntryTemplate.CountryPicker.LabelText = phoneEntryTemplate.CountryCodeHelper.CountryList[2];
                            break;
                        case "UK":
                            phoneEntryTemplate.CountryPicker.LabelText = phoneEntryTemplate.CountryCodeHelper.CountryList[3];
                            break;
                        case "US":
                            phoneEntryTemplate.CountryPicker.LabelText = phoneEntryTemplate.CountryCodeHelper.CountryList[4];
                            break;
                        default:
                            // Default
                            phoneEntryTemplate.CountryPicker.LabelText = phoneEntryTemplate.CountryCodeHelper.CountryList[1];
                            break;
                    }
                }
                else
                {
                    // The stored code is parsed as an integer, so "852" becomes 852, while a value
                    // such as "+852" throws FormatException, which the outer catch logs before any
                    // content is set.
                    phoneEntryTemplate.CountryPicker.LabelText = phoneEntryTemplate.CountryCodeHelper.GetCountryNameFromCode(int.Parse(_newRegistrationViewModel.CountryCode));
                }

                // Starts disabled until the IsNextButtonEnabled binding supplies a value; its text
                // and click handling also come from the view model.
                ExtendedButton nextButton = new ExtendedButton()
                {
                    Style = (Style)Application.Current.Resources["ButtonStyle"],
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    IsEnabled = false
                };
                nextButton.SetBinding(Button.IsEnabledProperty, nameof(NewRegistrationViewModel.IsNextButtonEnabled));
                nextButton.SetBinding(Button.TextProperty, nameof(NewRegistrationViewModel.NextButtonText));
                nextButton.Clicked += _newRegistrationViewModel.OnNextButtonClicked;

                Label weMessageSMS = new Label()
                {
                    Text = Resx.AppResources.WeWillSendSMS,
                    TextColor = (Color)Application.Current.Resources["LightTextColor"],
                    FontSize = 12
                };

                mainLayout.Children.Add(containerLayout);
                mainLayout.Children.Add(phoneEntryTemplate.CountryPickerAreaLayout);
                mainLayout.Children.Add(phoneEntryTemplate.PhoneAreaLayout);
                mainLayout.Children.Add(weMessageSMS);
                mainLayout.Children.Add(nextButton);
                // The QR scan button exists only on UWP and takes its text and click handling from
                // the view model.
                if (Device.RuntimePlatform == "UWP")
                {
                    ExtendedButton scanQRButton = new ExtendedButton()
                    {
                        Style = (Style)Application.Current.Resources["ButtonStyle"],
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    scanQRButton.SetBinding(Button.TextProperty, nameof(NewRegistrationViewModel.ScanQRButtonText));
                    scanQRButton.Clicked += _newRegistrationViewModel.OnScanQRButtonClicked;
                    mainLayout.Children.Add(scanQRButton);
                }
                // The form is wrapped in a vertical ScrollView so it can still be reached when it
                // is taller than the screen.
                Content = new ScrollView { Content = mainLayout, Orientation = ScrollOrientation.Vertical };
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("NewRegistrationPage - CreateLayout ERROR: " + ex.Message);
            }
        }
    }
}
