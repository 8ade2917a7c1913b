using System;
using System.Threading.Tasks;
using EvriRiaAppServer;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Models.Json;
using Elronia.Resx;
using Newtonsoft.Json;

namespace Elronia.ViewModels
{
    /// <summary>
    /// Second registration step: checks the SMS code with the app server and, when it is right,
    /// stores the user with the (DES-encrypted) password the server answers. With that password
    /// the user counts as verified (VerificationHelper) and the chat connection can start.
    /// </summary>
    public class VerifyPinCodeViewModel : BaseViewModel
    {
        #region Fields

        bool _isNextButtonEnabled;

        #endregion

        #region Properties

        public string CountryCode { get; private set; }

        /// <summary>The national number, without the country code.</summary>
        public string PhoneNumber { get; private set; }

        /// <summary>The number the account is named after (its JID user), e.g. 85212345678.</summary>
        public string FullPhoneNumber { get { return (CountryCode ?? string.Empty) + (PhoneNumber ?? string.Empty); } }

        public bool IsNextButtonEnabled
        {
            get { return _isNextButtonEnabled; }
            set
            {
                _isNextButtonEnabled = value;
                OnPropertyChanged(nameof(IsNextButtonEnabled));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// NewRegistrationViewModel passes the country code and the national number.
        /// VerificationHelper passes the stored user's country code and JID user, which already
        /// begins with that code; it is taken off so that both callers give the same number.
        /// </summary>
        public VerifyPinCodeViewModel(string countryCode, string phoneNumber)
        {
            CountryCode = countryCode ?? string.Empty;
            PhoneNumber = phoneNumber ?? string.Empty;

            if (App.User != null && CountryCode.Length > 0 && PhoneNumber == App.User.JidUser && PhoneNumber.StartsWith(CountryCode))
            {
                PhoneNumber = PhoneNumber.Substring(CountryCode.Length);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// True when the server accepted the code and the user is stored; otherwise the user is
        /// told why and false is returned.
        /// </summary>
        public async Task<bool> VerifyPinCode(string pinCode)
        {
            try
            {
                var api = new ElroniaAPI();
                string phone = FullPhoneNumber;
                string body = "{\"active\":" + JsonConvert.SerializeObject(new Active { apikey = Strings.Instance.ElroNiaApiKey, phone = phone, smscode = pinCode }) + "}";
                string response = await api.CallFunction("CheckCode", body, 15);
                if (response == api.Error)
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.NoInternetConnection, 2);
                    return false;
                }

                CheckCode_Result result = JsonConvert.DeserializeObject<CheckCode_Result>(response);
                CheckCode_Result2 checkCodeResult = JsonConvert.DeserializeObject<CheckCode_Result2>(result.ToString());

                if (checkCodeResult == null || checkCodeResult.errcode != "1" || string.IsNullOrWhiteSpace(checkCodeResult.password))
                {
                    LogManager.Instance.Log("VerifyPinCodeViewModel - VerifyPinCode: code refused for " + phone);
                    DeviceControlManager.Instance.ShowToast(AppResources.Error + ", " + AppResources.TryAgain, 2);
                    return false;
                }

                StoreUser(checkCodeResult);
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("VerifyPinCodeViewModel - VerifyPinCode ERROR: " + ex.Message);
                DeviceControlManager.Instance.ShowToast(AppResources.Error, 2);
            }

            return false;
        }

        /// <summary>
        /// A user that is already stored (verifying again) keeps its row and profile; a new one
        /// gets the server's e-mail address.
        /// </summary>
        void StoreUser(CheckCode_Result2 checkCodeResult)
        {
            string jidUser = string.IsNullOrWhiteSpace(checkCodeResult.phone) ? FullPhoneNumber : checkCodeResult.phone;

            User user = App.User ?? new User();
            user.CountryCode = CountryCode;
            user.JidUser = jidUser;
            user.JidBare = String.Format("{0}@{1}", jidUser, Strings.Instance.ElroniaDomainName);
            user.Password = checkCodeResult.password;
            if (string.IsNullOrWhiteSpace(user.Email) && !string.IsNullOrWhiteSpace(checkCodeResult.mail))
            {
                user.Email = checkCodeResult.mail;
            }

            App.ElroniaDB.AddUser(user);
            App.User = user;
        }

        #endregion
    }
}
