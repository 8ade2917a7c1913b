using Acr.UserDialogs;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Elronia.Helpers;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Models.EventArgs;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
    /// <summary>
    /// View model for people the user may know: friends of friends (recommendedfriends) and, when
    /// the user has e-mail addresses, the people of their e-mail domains (verifyemail), both asked
    /// for in one GetRecommendedUsers call. People already in the contact list are left out.
    /// </summary>
    public class FriendsAndColleaguesViewModel : BaseViewModel
    {
        public event EventHandler NoUsersFound;
        public event EventHandler UserListReceived;

        /// <summary>
        /// How long the search waits for the server before it gives up and reports no users.
        /// </summary>
        const int SEARCH_TIMEOUT_SECONDS = 15;

        bool _didTimeout;
        bool _didReceiveResponse;

        ObservableCollection<RecommendedUser> _userList;

        public FriendsAndColleaguesViewModel()
        {
            _userList = new ObservableCollection<RecommendedUser>();
        }

        public ObservableCollection<RecommendedUser> UserList
        {
            get { return _userList; }
            set
            {
                _userList = value;
                OnPropertyChanged(nameof(UserList));
            }
        }

        /// <summary>
        /// Reports the outcome through NoUsersFound (also without a connection and on a timeout)
        /// or UserListReceived.
        /// </summary>
        public void SearchForRecommendedUsers()
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected || App.XmppHelper.GetXMPPState() != XMPPState.Success)
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.NetworkUnconnected, 2);
                    NoUsersFound?.Invoke(this, null);
                    return;
                }

                _didTimeout = false;
                _didReceiveResponse = false;

                UserDialogs.Instance.ShowLoading(AppResources.Searching, MaskType.None);
                Device.StartTimer(TimeSpan.FromSeconds(SEARCH_TIMEOUT_SECONDS), () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _didTimeout = true;

                        if (!_didReceiveResponse)
                        {
                            UserDialogs.Instance.HideLoading();
                            DeviceControlManager.Instance.ShowToast(AppResources.ServerError, 2);
                            NoUsersFound?.Invoke(this, null);
                        }
                    });

                    return false;
                });

                App.XmppHelper.GetRecommendedUsers(GetUserEmails(), OnListReceived);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("FriendsAndColleaguesViewModel - SearchForRecommendedUsers ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// The domains of these addresses are searched with the user's own domain first, so the
        /// list stays empty while the user has no address of their own.
        /// </summary>
        List<string> GetUserEmails()
        {
            var emails = new List<string>();

            if (string.IsNullOrWhiteSpace(App.User.Email) || !App.User.Email.Contains("@"))
            {
                return emails;
            }

            emails.Add(App.User.Email.Trim());
            foreach (var mailBoxUser in App.ElroniaDB.GetMailBoxUsers(App.User.id))
            {
                if (!string.IsNullOrWhiteSpace(mailBoxUser.Username) && mailBoxUser.Username.Contains("@"))
                {
                    emails.Add(mailBoxUser.Username.Trim());
                }
            }

            return emails;
        }

        void OnListReceived(object sender, List<RecommendedUserEventArgs> list)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    _didReceiveResponse = true;

                    if (_didTimeout)
                    {
                        return;
                    }

                    UserDialogs.Instance.HideLoading();

                    UserList.Clear();
                    foreach (RecommendedUserEventArgs item in list)
                    {
                        if (string.IsNullOrWhiteSpace(item.RecommendedUserJid) || item.RecommendedUserJid == App.User.JidBare)
                        {
                            continue;
                        }

                        // People already in the contact list are never suggested.
                        if (FriendManager.Instance.ContactList.Any(x => x.BareJid == item.RecommendedUserJid))
                        {
                            continue;
                        }

                        UserList.Add(ToRecommendedUser(item));
                    }

                    if (UserList.Count == 0)
                    {
                        NoUsersFound?.Invoke(this, null);
                    }
                    else
                    {
                        UserListReceived?.Invoke(this, null);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("FriendsAndColleaguesViewModel - OnListReceived ERROR: " + ex.ToString());
                }
            });
        }

        /// <summary>
        /// The description under the name says why the user is suggested: the mutual friend when
        /// there is one, else the colleague's e-mail address, else the location.
        /// </summary>
        RecommendedUser ToRecommendedUser(RecommendedUserEventArgs item)
        {
            var user = new RecommendedUser
            {
                BareJid = item.RecommendedUserJid,
                MobileNumber = item.RecommendedUserJid.Split('@')[0],
                DisplayName = string.IsNullOrWhiteSpace(item.RecommendedUserDisplayName) ? item.RecommendedUserJid.Split('@')[0] : item.RecommendedUserDisplayName,
                IsNotElroniaUser = false
            };

            if (!string.IsNullOrWhiteSpace(item.RecommendedUserAvatarUrl))
            {
                user.AvatarUrl = ChatUrlManager.Instance.TryAddElroNiaDomainToImageUrl(item.RecommendedUserAvatarUrl);
                user.AvatarImageSource = XmppVCardHelper.GetCachedAvatar(user.AvatarUrl);
            }

            if (!string.IsNullOrWhiteSpace(item.RecommendedUserLocation))
            {
                user.Location = item.RecommendedUserLocation;
            }
            user.Email = item.RecommendedUserEmail;
            user.MutualContact = FriendManager.Instance.ContactList.Where(x => x.BareJid == item.MutualFriendJid).FirstOrDefault();

            return user;
        }
    }
}
