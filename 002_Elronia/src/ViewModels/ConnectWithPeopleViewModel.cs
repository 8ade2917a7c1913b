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
    /// View model for the people who share an e-mail domain with the user: the domains of the
    /// user's own address and of the mailboxes signed in on this phone are sent to the server
    /// (verifyemail), which lists the users of those domains. The owner of a domain can also take
    /// a former colleague off it.
    /// </summary>
    public class ConnectWithPeopleViewModel : BaseViewModel
    {
        public event EventHandler NoUsersFound;
        public event EventHandler NoEmailsFound;
        public event EventHandler NetworkNotAvailable;
        public event EventHandler UserListReceived;

        /// <summary>
        /// How long the search waits for the server before it gives up and reports no users.
        /// </summary>
        const int SEARCH_TIMEOUT_SECONDS = 15;

        bool _didTimeout;
        bool _didReceiveResponse;
        bool _isDomainOwner;

        ObservableCollection<ElroniaContact> _peopleList;
        List<JidAndUsernameEventArgs> _jidAndUsernameList;

        public ConnectWithPeopleViewModel()
        {
            _peopleList = new ObservableCollection<ElroniaContact>();
            _jidAndUsernameList = new List<JidAndUsernameEventArgs>();

            RemoveExCollegueCommand = new Command((args) =>
            {
                RemoveExColleague(args as string);
            });
        }

        public ObservableCollection<ElroniaContact> PeopleList
        {
            get { return _peopleList; }
            set
            {
                _peopleList = value;
                OnPropertyChanged(nameof(PeopleList));
            }
        }

        /// <summary>
        /// The users as the server sent them, with their avatar URLs.
        /// </summary>
        public List<JidAndUsernameEventArgs> JidAndUsernameList
        {
            get { return _jidAndUsernameList; }
            set
            {
                _jidAndUsernameList = value;
                OnPropertyChanged(nameof(JidAndUsernameList));
            }
        }

        /// <summary>
        /// Set when the server says that the user owns the searched domain.
        /// </summary>
        public bool IsDomainOwner
        {
            get { return _isDomainOwner; }
            set
            {
                _isDomainOwner = value;
                OnPropertyChanged(nameof(IsDomainOwner));
            }
        }

        public string DeleteItemText
        {
            get { return AppResources.Delete; }
        }

        /// <summary>
        /// Takes the e-mail address of the row.
        /// </summary>
        public Command RemoveExCollegueCommand { get; private set; }

        /// <summary>
        /// Reports the outcome through exactly one of the events: NetworkNotAvailable, NoEmailsFound,
        /// NoUsersFound (also on a timeout) or UserListReceived.
        /// </summary>
        public void SearchForPeople()
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected || App.XmppHelper.GetXMPPState() != XMPPState.Success)
                {
                    NetworkNotAvailable?.Invoke(this, null);
                    return;
                }

                List<string> emails = GetUserEmails();
                if (emails.Count == 0)
                {
                    NoEmailsFound?.Invoke(this, null);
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

                App.XmppHelper.GetUsersByEmailDomains(emails, OnListReceived);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ConnectWithPeopleViewModel - SearchForPeople ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// The user's own address and the addresses of the mailboxes signed in on this phone,
        /// without blanks or repeats (compared case-insensitively).
        /// </summary>
        List<string> GetUserEmails()
        {
            var emails = new List<string>();

            if (!string.IsNullOrWhiteSpace(App.User.Email))
            {
                emails.Add(App.User.Email.Trim());
            }

            foreach (var mailBoxUser in App.ElroniaDB.GetMailBoxUsers(App.User.id))
            {
                if (!string.IsNullOrWhiteSpace(mailBoxUser.Username))
                {
                    emails.Add(mailBoxUser.Username.Trim());
                }
            }

            return emails.Where(x => x.Contains("@")).GroupBy(x => x.ToLower()).Select(x => x.First()).ToList();
        }

        void OnListReceived(object sender, List<JidAndUsernameEventArgs> list)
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

                    JidAndUsernameList = list;

                    // A new search shows only what this answer holds.
                    PeopleList.Clear();
                    foreach (JidAndUsernameEventArgs user in list)
                    {
                        PeopleList.Add(ToContact(user));
                    }

                    if (PeopleList.Count == 0)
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
                    LogManager.Instance.Log("ConnectWithPeopleViewModel - OnListReceived ERROR: " + ex.ToString());
                }
            });
        }

        /// <summary>
        /// A user the server listed, as the contact that the list and the contact page show. The
        /// avatar comes from the server's URL, or else from the user's entry in the contact list.
        /// </summary>
        ElroniaContact ToContact(JidAndUsernameEventArgs user)
        {
            var contact = new ElroniaContact
            {
                BareJid = user.Jid,
                MobileNumber = user.Jid.Split('@')[0],
                DisplayName = user.Name,
                Email = user.Email,
                IsNotElroniaUser = false
            };

            if (!string.IsNullOrWhiteSpace(user.AvatarUrl))
            {
                contact.AvatarUrl = ChatUrlManager.Instance.TryAddElroNiaDomainToImageUrl(user.AvatarUrl);
                contact.AvatarImageSource = XmppVCardHelper.GetCachedAvatar(contact.AvatarUrl);
            }
            else
            {
                ElroniaContact savedContact = FriendManager.Instance.ContactList.Where(x => x.BareJid == user.Jid).FirstOrDefault();
                if (savedContact != null)
                {
                    contact.AvatarImageSource = savedContact.AvatarImageSource;
                }
            }

            return contact;
        }

        /// <summary>
        /// After the owner confirms, asks the server to unverify the address; the row goes only
        /// when the server agrees.
        /// </summary>
        void RemoveExColleague(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    bool didTapYes = await Application.Current.MainPage.DisplayAlert(email, AppResources.RemoveColleagueConfirmation, AppResources.Delete, AppResources.Cancel);
                    if (!didTapYes)
                    {
                        return;
                    }

                    App.XmppHelper.SetUserEmailVerificationStatus(email, false, (s, success) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (success)
                            {
                                foreach (var contact in PeopleList.Where(x => string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase)).ToList())
                                {
                                    PeopleList.Remove(contact);
                                }
                                JidAndUsernameList.RemoveAll(x => string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase));
                            }
                            else
                            {
                                DeviceControlManager.Instance.ShowToast(AppResources.ServerError, 2);
                            }
                        });
                    });
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("ConnectWithPeopleViewModel - RemoveExColleague ERROR: " + ex.ToString());
                }
            });
        }
    }
}
