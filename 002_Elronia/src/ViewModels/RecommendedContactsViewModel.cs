/*
 * Requests recommended contacts over the XMPP connection and builds a bindable list of people who
 * are not yet contacts. SearchForRecommendedContacts checks connectivity, shows a loading dialog,
 * arms a 15 second one-shot timer and then sends the request with OnListReceived as callback. The
 * timer and the main-thread part of OnListReceived share _didTimeout and _didReceiveResponse, and
 * whichever runs first decides whether the list is filled or a server-error toast and NoUsersFound
 * are shown.
 */
using Acr.UserDialogs;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Elronia.Helpers;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Models.EventArgs;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
    public class RecommendedContactsViewModel : BaseViewModel
    {
        public EventHandler NoUsersFound;
        public EventHandler NetworkNotAvailable;
        public EventHandler UserListReceived;

        /// <summary>
        /// At zero, the await before the request completes at once.
        /// </summary>
        const int TIMEOUT_SPAM_PREVENTION_DELAY_SECONDS = 0;

        bool _didTimeout;
        bool _didReceiveResponse;

        ObservableCollection<RecommendedContact> _recommendedContactList;
        /// <summary>
        /// Holds the deduplicated raw reply, including entries that are later left out of
        /// RecommendedContactList.
        /// </summary>
        List<RecommendedFriendEventArgs> _recommendedContactDataList;

        public ObservableCollection<RecommendedContact> RecommendedContactList
        {
            get
            {
                return _recommendedContactList;
            }
            set
            {
                _recommendedContactList = value;
                OnPropertyChanged("RecommendedContactList");
            }
        }

        public List<RecommendedFriendEventArgs> RecommendedContactDataList
        {
            get
            {
                return _recommendedContactDataList;
            }
            set
            {
                _recommendedContactDataList = value;
                OnPropertyChanged("RecommendedContactDataList");
            }
        }        

        public RecommendedContactsViewModel()
        {            
            _recommendedContactList = new ObservableCollection<RecommendedContact>();            
        }

        public async void SearchForRecommendedContacts()
        {
            // Both flags are reset for each search before the timer is armed.
            _didTimeout = false;
            _didReceiveResponse = false;

            if (!CrossConnectivity.Current.IsConnected || App.XmppHelper.GetXMPPState() == XMPPState.Disconnected)
            {
                NetworkNotAvailable?.Invoke(this, null);
                return;
            }

            UserDialogs.Instance.ShowLoading(AppResources.Searching, MaskType.None);
            // One-shot timer, because the callback returns false. If no reply has been handled
            // within 15 seconds, it hides the dialog, shows a server-error toast with duration
            // argument 2 and raises NoUsersFound.
            Device.StartTimer(TimeSpan.FromSeconds(15), () =>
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

            await Task.Delay(TimeSpan.FromSeconds(TIMEOUT_SPAM_PREVENTION_DELAY_SECONDS));
            App.XmppHelper.GetRecommendedFriends(OnListReceived);
        }        

        private void OnListReceived(object sender, List<RecommendedFriendEventArgs> list)
        {
            try
            {
                // Keeps the first entry for each recommended Jid. The deduplicated list is stored
                // in RecommendedContactDataList on the callback's thread, before the main-thread
                // work starts.
                list = list.GroupBy(x => x.RecommendedFriendJid).Select(y => y.First()).ToList();
                RecommendedContactDataList = list;

                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        _didReceiveResponse = true;

                        // A reply that comes after the timer fired is marked as received but
                        // neither clears nor fills the list.
                        if (!_didTimeout)
                        {
                            UserDialogs.Instance.HideLoading();
                            RecommendedContactList.Clear();

                            if (list.Count == 0)
                            {
                                NoUsersFound?.Invoke(this, null);
                            }
                            else
                            {
                                // The displayed order is whatever Utils.ShuffleList returns, not
                                // the order of the server reply.
                                list = Utils.ShuffleList(list);

                                foreach (RecommendedFriendEventArgs item in list)
                                {
                                    // Null when the reported mutual friend Jid does not belong to
                                    // a local contact.
                                    ElroniaContact mutualFriend = FriendManager.Instance.ContactList.Where(x => x.BareJid == item.MutualFriendJid).FirstOrDefault();
                                    bool recomendedFriendHaveLocation = !string.IsNullOrWhiteSpace(item.RecommendedFriendLocation);

                                    // An entry is kept only if it has a local mutual contact or a
                                    // non-blank location; for example, an entry with an unknown
                                    // mutual friend and an empty location is skipped.
                                    if (mutualFriend == null && !recomendedFriendHaveLocation)
                                    {
                                        continue;
                                    }

                                    var recommendedFriend = FriendManager.Instance.ContactList.Where(x => x.BareJid == item.RecommendedFriendJid).FirstOrDefault();

                                    // People who are already in the contact list are not
                                    // recommended again.
                                    if (recommendedFriend == null)
                                    {
                                        ImageSource imageSource;

                                        if (!string.IsNullOrWhiteSpace(item.RecommendedFriendAvatarUrl))
                                        {
                                            imageSource = XmppVCardHelper.GetCachedAvatar(ChatUrlManager.Instance.TryAddElroNiaDomainToImageUrl(item.RecommendedFriendAvatarUrl));
                                        }
                                        else
                                        {
                                            imageSource = AvatarManager.Instance.DefaultAvatarImageSource;
                                        }

                                        // The list is cleared when a reply arrives, so each
                                        // search shows only its own entries.
                                        RecommendedContactList.Add(new RecommendedContact
                                        {
                                            DisplayName = item.RecommendedFriendDisplayName,
                                            AvatarUrl = item.RecommendedFriendAvatarUrl,
                                            BareJid = item.RecommendedFriendJid,
                                            IsNotElroniaUser = false,
                                            MobileNumber = item.RecommendedFriendJid.Split('@')[0],
                                            AvatarImageSource = imageSource,
                                            MutualContact = mutualFriend,
                                            Location = item.RecommendedFriendLocation,
                                        });
                                    }
                                }
                            
                                // Raised whenever the reply had entries, even if every entry was
                                // skipped, so RecommendedContactList can be empty at this point.
                                UserListReceived?.Invoke(this, null);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            }
            catch (Exception)
            {
            }
        }
    }
}
