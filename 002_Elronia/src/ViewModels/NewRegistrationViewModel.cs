using System;
using System.Threading.Tasks;
using EvriRiaAppServer;
using Elronia.Managers;
using Elronia.Models.Json;
using Elronia.Resx;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
    /// <summary>
    /// First registration step: the country code and phone number (checked by the page's
    /// PhoneNumberEntryTemplate), then a request to the app server to send an SMS code to
    /// CountryCode + PhoneNumber (the number the chat account and its JID are named after), then
    /// VerifyPinCodePage.
    /// </summary>
    public class NewRegistrationViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// A second request for the same number within this time opens the code page again
        /// without a new SMS, so the code already sent stays the valid one.
        /// </summary>
        static readonly TimeSpan SMS_RESEND_INTERVAL = TimeSpan.FromMinutes(1);

        static string _lastSmsPhone;

        string _countryCode;
        string _phoneNumber;
        bool _hasValidInput;
        bool _isNextButtonEnabled;

        #endregion

        #region Properties

        /// <summary>Digits only, without "+"; bound two-way to the template's code entry.</summary>
        public string CountryCode
        {
            get { return _countryCode; }
            set
            {
                _countryCode = value;
                OnPropertyChanged(nameof(CountryCode));
            }
        }

        /// <summary>The national number; bound two-way to the template's number entry.</summary>
        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set
            {
                _phoneNumber = value;
                OnPropertyChanged(nameof(PhoneNumber));
            }
        }

        public bool IsNextButtonEnabled
        {
            get { return _isNextButtonEnabled; }
            set
            {
                _isNextButtonEnabled = value;
                OnPropertyChanged(nameof(IsNextButtonEnabled));
            }
        }

        public string NextButtonText { get { return AppResources.Next; } }

        public string ScanQRButtonText { get { return AppResources.LoginUWP; } }

        /// <summary>The number the SMS goes to and the account is named after, e.g. 85212345678.</summary>
        public string FullPhoneNumber { get { return (CountryCode ?? string.Empty) + (PhoneNumber ?? string.Empty); } }

        #endregion

        #region Constructors

        public NewRegistrationViewModel()
        {
        }

        /// <summary>Prefilled when the user comes back from VerifyPinCodePage to edit the number.</summary>
        public NewRegistrationViewModel(string countryCode, string phoneNumber)
        {
            _countryCode = countryCode;
            _phoneNumber = phoneNumber;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// The template reports whether the code and the number form a valid pair (the number has
        /// the length the country's numbers have).
        /// </summary>
        public void OnHasValidInputChanged(object sender, bool hasValidInput)
        {
            _hasValidInput = hasValidInput;
            IsNextButtonEnabled = hasValidInput && !IsBusy;
        }

        public async void OnNextButtonClicked(object sender, EventArgs e)
        {
            if (!_hasValidInput || IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                IsNextButtonEnabled = false;

                if (await SendSmsCode())
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new Views.VerifyPinCodePage(CountryCode, PhoneNumber));
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("NewRegistrationViewModel - OnNextButtonClicked ERROR: " + ex.Message);
            }
            finally
            {
                IsBusy = false;
                IsNextButtonEnabled = _hasValidInput;
            }
        }

        /// <summary>The desktop (UWP) signs in by scanning a QR code shown on a signed-in phone.</summary>
        public void OnScanQRButtonClicked(object sender, EventArgs e)
        {
            try
            {
                var navigationPage = new NavigationPage(new Views.ScanQRLoginPage_UWP());
                if (Device.RuntimePlatform != Device.iOS)
                {
                    navigationPage.BarBackgroundColor = Color.FromHex(Strings.Instance.NavBarColor);
                    navigationPage.BarTextColor = Color.FromHex(Strings.Instance.NavBarTextColor);
                }
                Application.Current.MainPage = navigationPage;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("NewRegistrationViewModel - OnScanQRButtonClicked ERROR: " + ex.Message);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Asks the app server to send the SMS code. True when the server sent it (or sent one to
        /// this number less than a minute ago); otherwise the user is told and false is returned.
        /// </summary>
        public async Task<bool> SendSmsCode()
        {
            try
            {
                string phone = FullPhoneNumber;
                if (phone == _lastSmsPhone && DateTime.UtcNow - DeviceControlManager.Instance.LastVerificationSmsSendTime < SMS_RESEND_INTERVAL)
                {
                    return true;
                }

                var api = new ElroniaAPI();
                string body = "{\"sms\":" + JsonConvert.SerializeObject(new SendSms { apikey = Strings.Instance.ElroNiaApiKey, phone = phone }) + "}";
                string response = await api.CallFunction("SendSmsCode", body, 15);
                if (response == api.Error)
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.NoInternetConnection, 2);
                    return false;
                }

                SendSmsCode_Result result = JsonConvert.DeserializeObject<SendSmsCode_Result>(response);
                if (result != null && result.SendSmsCodeResult == "1")
                {
                    _lastSmsPhone = phone;
                    DeviceControlManager.Instance.LastVerificationSmsSendTime = DateTime.UtcNow;
                    return true;
                }

                LogManager.Instance.Log("NewRegistrationViewModel - SendSmsCode: not sent, reply " + response);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("NewRegistrationViewModel - SendSmsCode ERROR: " + ex.Message);
            }

            DeviceControlManager.Instance.ShowToast(AppResources.UnableToSendSMS, 2);
            return false;
        }

        #endregion
    }
}
