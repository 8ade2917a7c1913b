using System;
using Plugin.Connectivity;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
    /// <summary>
    /// View model for the page where the owner of an e-mail domain adds a colleague: the server
    /// (verifyemail) marks the colleague's address as verified, so its owner is listed among the
    /// people of the domain.
    /// </summary>
    public class AddColleagueViewModel : BaseViewModel
    {
        string _displayName = string.Empty;
        bool _isAddButtonEnabled;

        /// <summary>
        /// The address typed in the entry. The Add button is enabled only while it is a valid
        /// e-mail address.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                OnPropertyChanged(nameof(DisplayName));
                IsAddButtonEnabled = !IsBusy && EmailManager.Instance.IsEmailValid((value ?? string.Empty).Trim());
            }
        }

        public bool IsAddButtonEnabled
        {
            get { return _isAddButtonEnabled; }
            set
            {
                _isAddButtonEnabled = value;
                OnPropertyChanged(nameof(IsAddButtonEnabled));
            }
        }

        /// <summary>
        /// Asks the server to verify the address as a colleague's. On success the page is closed;
        /// on failure it stays open with the address, so the user can try again.
        /// </summary>
        public void AddColleague(string email)
        {
            try
            {
                if (IsBusy)
                {
                    return;
                }

                if (!EmailManager.Instance.IsEmailValid(email))
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.InvalidEmailAddress, 2);
                    return;
                }

                if (!CrossConnectivity.Current.IsConnected || App.XmppHelper.GetXMPPState() != XMPPState.Success)
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.NetworkUnconnected, 2);
                    return;
                }

                IsBusy = true;
                IsAddButtonEnabled = false;

                App.XmppHelper.SetUserEmailVerificationStatus(email, true, (s, success) =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            IsBusy = false;

                            if (success)
                            {
                                DeviceControlManager.Instance.ShowToast(AppResources.ColleagueAdded, 2);
                                await Application.Current.MainPage.Navigation.PopAsync();
                            }
                            else
                            {
                                IsAddButtonEnabled = true;
                                DeviceControlManager.Instance.ShowToast(AppResources.ServerError, 2);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Instance.Log("AddColleagueViewModel - AddColleague callback ERROR: " + ex.ToString());
                        }
                    });
                });
            }
            catch (Exception ex)
            {
                IsBusy = false;
                IsAddButtonEnabled = true;
                LogManager.Instance.Log("AddColleagueViewModel - AddColleague ERROR: " + ex.ToString());
            }
        }
    }
}
