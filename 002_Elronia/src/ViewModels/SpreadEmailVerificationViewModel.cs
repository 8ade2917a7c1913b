using System;
using System.Linq;
using Elronia.Managers;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
    /// <summary>
    /// Verifies the user's e-mail address with the code that the chat server mailed to it; a
    /// verified address is then synced with the Spread newsletters.
    /// </summary>
    public class SpreadEmailVerificationViewModel : BaseViewModel
    {
        /// <summary>The server's codes have six digits.</summary>
        public const int VERIFICATION_CODE_LENGTH = 6;

        string _verificationEntryText = string.Empty;
        bool _isVerificationEntryEnabled = true;
        bool _isVerificationButtonEnabled;

        public string Email { get; private set; }

        public int VerificationEntryMaxLength { get { return VERIFICATION_CODE_LENGTH; } }

        public string VerificationEntryText
        {
            get { return _verificationEntryText; }
            set { _verificationEntryText = value; OnPropertyChanged(nameof(VerificationEntryText)); }
        }

        public bool IsVerificationEntryEnabled
        {
            get { return _isVerificationEntryEnabled; }
            set { _isVerificationEntryEnabled = value; OnPropertyChanged(nameof(IsVerificationEntryEnabled)); }
        }

        public bool IsVerificationButtonEnabled
        {
            get { return _isVerificationButtonEnabled; }
            set { _isVerificationButtonEnabled = value; OnPropertyChanged(nameof(IsVerificationButtonEnabled)); }
        }

        public SpreadEmailVerificationViewModel(string email)
        {
            Email = email;
        }

        /// <summary>
        /// Keeps the digits only; Verify is possible once the code has all its digits.
        /// </summary>
        public void HandleVerificationEntryTextChanged(string text)
        {
            // Non-digits are dropped and the rest is cut to six, so "12 34-5678" becomes "123456".
            string digits = new string((text ?? string.Empty).Where(char.IsDigit).ToArray());
            if (digits.Length > VERIFICATION_CODE_LENGTH)
            {
                digits = digits.Substring(0, VERIFICATION_CODE_LENGTH);
            }
            if (digits != text)
            {
                // Setting the entry's text calls this again with the clean text.
                VerificationEntryText = digits;
                return;
            }
            // Reached only once the text is already clean; IsBusy keeps Verify off while a check
            // is outstanding.
            IsVerificationButtonEnabled = digits.Length == VERIFICATION_CODE_LENGTH && !IsBusy;
        }

        public void HandleVerificationButtonClicked()
        {
            try
            {
                // A click with anything but six digits does nothing.
                if (!int.TryParse(VerificationEntryText, out int code) || VerificationEntryText.Length != VERIFICATION_CODE_LENGTH)
                {
                    return;
                }
                if (App.XmppHelper == null || !App.XmppHelper.IsStreamActive())
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.NoInternetConnection, 2);
                    return;
                }

                // Entry and button stay off until the server answers; on failure the entry is
                // cleared, so Verify stays off until six digits are typed again.
                IsBusy = true;
                IsVerificationEntryEnabled = false;
                IsVerificationButtonEnabled = false;

                App.XmppHelper.CheckSpreadEmailVerification(Email, code, (s, isVerified) =>
                {
                    // The answer is handled on the UI thread, since it changes bound properties
                    // and pops the page.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            IsBusy = false;
                            IsVerificationEntryEnabled = true;
                            if (!isVerified)
                            {
                                DeviceControlManager.Instance.ShowToast(AppResources.Error + ", " + AppResources.TryAgain, 2);
                                VerificationEntryText = string.Empty;
                                return;
                            }

                            // The stored user is marked only while its address is still the one
                            // this page verifies; otherwise the page still reports success and
                            // closes.
                            if (App.User.Email == Email)
                            {
                                App.User.IsEmailVerified = true;
                                App.ElroniaDB.AddUser(App.User);
                                EmailManager.Instance.SpreadEmailVerificationStatus = SpreadEmailStatus.Verified;
                                EmailManager.Instance.CheckSpreadEmailSyncStatus();
                            }

                            DeviceControlManager.Instance.ShowToast(AppResources.Success, 2);
                            await Application.Current.MainPage.Navigation.PopAsync();
                        }
                        catch (Exception ex)
                        {
                            LogManager.Instance.Log("SpreadEmailVerificationViewModel - verification callback ERROR: " + ex.Message);
                        }
                    });
                });
            }
            catch (Exception ex)
            {
                // Reached only when the request was not sent; the button stays off until the text
                // changes.
                IsBusy = false;
                IsVerificationEntryEnabled = true;
                LogManager.Instance.Log("SpreadEmailVerificationViewModel - HandleVerificationButtonClicked ERROR: " + ex.Message);
            }
        }
    }
}
