using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using EvriRiaAppServer;
using Newtonsoft.Json;
using Elronia.Models;
using Elronia.Models.Json;
using Elronia.Resx;
using Elronia.ViewModels;
using Xamarin.Forms;

namespace Elronia.Managers
{
    /// <summary>
    /// The contact list: the contacts stored in the database and those of the phone book, sorted
    /// by name. Which contacts use the app is asked through the XMPP helper; adding and deleting
    /// also tells the app's server, and invitations go out as SMS through it.
    /// </summary>
    public class FriendManager : BaseViewModel
    {
        #region Private Constants

        /// <summary>
        /// The server answers the app-user check for at most 200 contacts at a time.
        /// </summary>
        private const int MAX_CONTACTS_PER_USER_CHECK = 200;

        public const int ADD_CONTACT_ERROR = -1;
        public const int ADD_CONTACT_INVALID_NUMBER = -2;
        public const int ADD_CONTACT_ALREADY_ADDED = -3;

        #endregion

        static FriendManager _instance = new FriendManager();

        ObservableCollection<ElroniaContact> _contactList = new ObservableCollection<ElroniaContact>();
        bool _isContactListRefreshing;
        bool _isLoadingContactList;
        int _contactCount;

        private FriendManager()
        {
            InviteContactCommand = new Command((mobileNumber) => InviteContactToElroNia(mobileNumber as string),
                (mobileNumber) => ContactList.Any(x => x.MobileNumber == mobileNumber as string && x.HasNotBeenInvited));
        }

        public static FriendManager Instance { get { return _instance; } }

        /// <summary>
        /// Whether the list was loaded (with the phone book) since the app started.
        /// </summary>
        public static bool DidLoadContactListAtLeastOnce { get; private set; }

        public ObservableCollection<ElroniaContact> ContactList
        {
            get { return _contactList; }
            private set
            {
                _contactList = value;
                OnPropertyChanged(nameof(ContactList));
            }
        }

        public bool IsContactListRefreshing
        {
            get { return _isContactListRefreshing; }
            set
            {
                _isContactListRefreshing = value;
                OnPropertyChanged(nameof(IsContactListRefreshing));
            }
        }

        public int ContactCount
        {
            get { return _contactCount; }
            set
            {
                _contactCount = value;
                OnPropertyChanged(nameof(ContactCount));
                OnPropertyChanged(nameof(ContactCountLabel));
            }
        }

        public string ContactCountLabel
        {
            get { return _contactCount.ToString(); }
        }

        /// <summary>
        /// The invite button of a contact row; its parameter is the contact's mobile number. It can
        /// run while the contact has not been invited: the button takes its enabled state from that.
        /// </summary>
        public Command InviteContactCommand { get; private set; }

        /// <summary>
        /// The list was loaded; the invite page lists the contacts that do not use the app.
        /// </summary>
        public event EventHandler OnLoadedContactListForInvitePage;


        #region Loading

        /// <summary>
        /// Shows the stored contacts at once, then adds the phone book's new numbers and asks the
        /// server which contacts use the app (all of them on a refresh, else the ones never
        /// asked and the app users, for their current names). On the first load the reason for
        /// reading the phone book is shown.
        /// </summary>
        public void LoadContactList(bool isFirstLoad, bool isRefresh)
        {
            if (_isLoadingContactList)
            {
                return;
            }
            _isLoadingContactList = true;
            IsContactListRefreshing = isRefresh;

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    UpdateAndSortContactList(App.ElroniaDB.GetContacts());

                    List<ElroniaContact> phoneBookContacts = await DeviceControlManager.Instance.ReadContactsFromDevice(isFirstLoad);
                    AddPhoneBookContacts(phoneBookContacts);

                    List<ElroniaContact> contactsToCheck = ContactList
                        .Where(x => x.BareJid != App.User.JidBare && (isRefresh || !x.HasAlreadyPerformedElroNiaUserCheck || x.IsElroNiaUser))
                        .ToList();
                    await CheckForElroNiaUsers(contactsToCheck);

                    UpdateAndSortContactList(ContactList);
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("FriendManager - LoadContactList ERROR: " + ex.ToString());
                }

                DidLoadContactListAtLeastOnce = true;
                _isLoadingContactList = false;
                IsContactListRefreshing = false;
                OnLoadedContactListForInvitePage?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Makes the given contacts the list, one per number, sorted by name. With
        /// shouldSaveToDatabase each contact is stored too.
        /// </summary>
        public void UpdateAndSortContactList(IEnumerable<ElroniaContact> contacts, bool shouldSaveToDatabase = false)
        {
            try
            {
                List<ElroniaContact> sortedContacts = contacts
                    .Where(x => x != null)
                    .GroupBy(x => x.MobileNumber ?? x.BareJid)
                    .Select(x => x.First())
                    .OrderBy(x => string.IsNullOrWhiteSpace(x.DisplayName) ? x.MobileNumber : x.DisplayName, StringComparer.CurrentCultureIgnoreCase)
                    .ToList();

                if (shouldSaveToDatabase)
                {
                    foreach (ElroniaContact contact in sortedContacts)
                    {
                        contact.id = SaveContact(contact);
                    }
                }

                // Presence is kept on the listed contacts only: the ones read again keep it.
                sortedContacts.ForEach(x => x.IsOnline |= ContactList.Any(c => c.IsOnline && c.BareJid == x.BareJid));
                ContactList = new ObservableCollection<ElroniaContact>(sortedContacts);
                ContactCount = sortedContacts.Count;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("FriendManager - UpdateAndSortContactList ERROR: " + ex.Message);
            }
        }

        public void ClearContactList()
        {
            ContactList = new ObservableCollection<ElroniaContact>();
            ContactCount = 0;
            DidLoadContactListAtLeastOnce = false;
        }

        /// <summary>
        /// Deletes the stored contacts whose number lacks the country code (an old bug stored the
        /// phone book's numbers as they were); the phone book brings them back with it.
        /// </summary>
        public void RemoveContactsWithoutCountryCode()
        {
            foreach (ElroniaContact contact in App.ElroniaDB.GetContacts(true).ToList())
            {
                if (string.IsNullOrWhiteSpace(contact.MobileNumber) || Utils.TryToAddCountryCode(contact.MobileNumber) != contact.MobileNumber)
                {
                    App.ElroniaDB.DeleteElroniaContact(contact.id);
                    var listedContact = ContactList.Where(x => x.id == contact.id).FirstOrDefault();
                    if (listedContact != null)
                    {
                        ContactList.Remove(listedContact);
                    }
                }
            }
            ContactCount = ContactList.Count;
        }

        public IEnumerable<ElroniaContact> GetNonElroNiaUsers()
        {
            return ContactList.Where(x => x.IsNotElroniaUser).ToList();
        }

        #endregion


        #region Adding, deleting, checking

        /// <summary>
        /// Adds a contact by phone number (the country code is added when it is missing) and
        /// tells the app's server. With shouldCheckIfElroNiaUser the server is asked whether the
        /// number uses the app; an app user is subscribed to with shouldSubscribe. Returns the
        /// contact's id, or ADD_CONTACT_INVALID_NUMBER, ADD_CONTACT_ALREADY_ADDED or
        /// ADD_CONTACT_ERROR.
        /// </summary>
        public int AddContact(string phoneNumber, string displayName, string alias, bool shouldCheckIfElroNiaUser, bool shouldSubscribe, string email, bool isNotElroniaUser)
        {
            try
            {
                string mobileNumber = new string((phoneNumber ?? string.Empty).Where(char.IsDigit).ToArray());
                if (mobileNumber.Length < 7)
                {
                    return ADD_CONTACT_INVALID_NUMBER;
                }
                mobileNumber = Utils.TryToAddCountryCode(mobileNumber);

                if (App.User != null && mobileNumber == App.User.JidUser)
                {
                    return ADD_CONTACT_INVALID_NUMBER;
                }

                if (ContactList.Any(x => x.MobileNumber == mobileNumber) || App.ElroniaDB.GetContactByPhone(mobileNumber) != null)
                {
                    return ADD_CONTACT_ALREADY_ADDED;
                }

                var contact = new ElroniaContact
                {
                    id = 0,
                    MobileNumber = mobileNumber,
                    BareJid = mobileNumber + "@" + Strings.Instance.ElroniaDomainName,
                    DisplayName = string.IsNullOrWhiteSpace(displayName) ? mobileNumber : displayName,
                    Alias = alias ?? string.Empty,
                    Email = email ?? string.Empty,
                    ContactBookEmail = email ?? string.Empty,
                    IsNotElroniaUser = isNotElroniaUser,
                    HasNotBeenInvited = true,
                    HasAlreadyPerformedElroNiaUserCheck = !isNotElroniaUser
                };

                int id = SaveContact(contact);
                if (id <= 0)
                {
                    return ADD_CONTACT_ERROR;
                }
                contact.id = id;

                ContactList.Add(contact);
                UpdateAndSortContactList(ContactList);

                Task.Run(async () =>
                {
                    try
                    {
                        var result = await new ElroniaAPI().AddFriends(new[] { mobileNumber });
                        if (result != null && result.code == 1)
                        {
                            contact.IsSavedToApiServer = true;
                            SaveContact(contact);
                        }

                        bool isElroNiaUser = !contact.IsNotElroniaUser;
                        if (shouldCheckIfElroNiaUser)
                        {
                            isElroNiaUser = await IsElroNiaUser(contact);
                        }

                        if (isElroNiaUser && shouldSubscribe)
                        {
                            SubscribeTo(contact);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("FriendManager - AddContact (server) ERROR: " + ex.Message);
                    }
                });

                return id;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("FriendManager - AddContact ERROR: " + ex.ToString());
            }
            return ADD_CONTACT_ERROR;
        }

        public void ShowAddContactResultMessage(int result)
        {
            if (result > 0)
            {
                DeviceControlManager.Instance.ShowToast(AppResources.SuccessfullyAddedFriend, 2);
            }
            else if (result == ADD_CONTACT_INVALID_NUMBER)
            {
                DeviceControlManager.Instance.ShowToast(AppResources.InputValidPhone, 2);
            }
            else if (result == ADD_CONTACT_ERROR)
            {
                DeviceControlManager.Instance.ShowToast(AppResources.Error, 2);
            }
        }

        /// <summary>
        /// Removes the contact from the database and the list, ends the roster subscription and
        /// tells the app's server.
        /// </summary>
        public void DeleteContact(ElroniaContact contact)
        {
            if (contact == null)
            {
                return;
            }

            ElroniaContact storedContact = contact.id > 0 ? contact : App.ElroniaDB.GetContactByPhone(contact.MobileNumber);
            if (storedContact != null)
            {
                App.ElroniaDB.DeleteElroniaContact(storedContact.id);
            }

            var listedContact = ContactList.Where(x => x.MobileNumber == contact.MobileNumber).FirstOrDefault();
            if (listedContact != null)
            {
                ContactList.Remove(listedContact);
            }
            ContactCount = ContactList.Count;

            if (!contact.IsNotElroniaUser && App.XmppHelper != null)
            {
                App.XmppHelper.UnsubscribeFromJid(contact.BareJid);
            }

            Task.Run(async () =>
            {
                var result = await new ElroniaAPI().DeleteFriends(new[] { contact.MobileNumber });
                if (result == null || result.code != 1)
                {
                    LogManager.Instance.Log("FriendManager - DeleteContact: the server did not delete " + contact.MobileNumber);
                }
            });
        }

        /// <summary>
        /// A contact for a one-to-one room whose person is not in the list (to show the profile
        /// and add them). Null for a group or official room.
        /// </summary>
        public ElroniaContact CreateContactFromChatRoom(ChatRoom chatRoom)
        {
            if (chatRoom == null || chatRoom.IsGroupChat || chatRoom.Type != ChatRoomType.Normal || string.IsNullOrWhiteSpace(chatRoom.FriendJidBare))
            {
                return null;
            }

            return ContactList.Where(x => x.BareJid == chatRoom.FriendJidBare).FirstOrDefault() ?? new ElroniaContact
            {
                id = 0,
                BareJid = chatRoom.FriendJidBare,
                MobileNumber = chatRoom.FriendJidUser,
                DisplayName = string.IsNullOrWhiteSpace(chatRoom.RoomName) ? chatRoom.FriendJidUser : chatRoom.RoomName,
                Alias = chatRoom.AliasName,
                AvatarUrl = chatRoom.RoomImageUrl,
                AvatarFilePath = chatRoom.RoomImageFilePath,
                LastAvatarSaveTimeStampUtc = chatRoom.LastAvatarSaveTimeStampUtc,
                IsNotElroniaUser = false,
                HasAlreadyPerformedElroNiaUserCheck = true
            };
        }

        /// <summary>
        /// Asks the server whether the contact uses the app; an app user is marked and stored.
        /// False when the server does not answer.
        /// </summary>
        public async Task<bool> IsElroNiaUser(ElroniaContact contact)
        {
            if (contact == null)
            {
                return false;
            }

            List<string> elroNiaUserJids = await AskWhichAreElroNiaUsers(new List<ElroniaContact> { contact });
            if (elroNiaUserJids == null)
            {
                return false;
            }

            bool isElroNiaUser = elroNiaUserJids.Contains(contact.BareJid);
            MarkElroNiaUserCheck(contact, isElroNiaUser);
            return isElroNiaUser;
        }

        #endregion


        #region Invitations

        public void InviteContactToElroNia(string mobileNumber)
        {
            var contact = ContactList.Where(x => x.MobileNumber == mobileNumber).FirstOrDefault();
            InviteContactsToElroNia(new List<ElroniaContact> { contact ?? new ElroniaContact { MobileNumber = mobileNumber, DisplayName = mobileNumber } });
        }

        /// <summary>
        /// Sends each contact an SMS invitation through the app's server; the invited ones are
        /// marked so they are not invited twice.
        /// </summary>
        public void InviteContactsToElroNia(List<ElroniaContact> contacts)
        {
            List<ElroniaContact> contactsToInvite = (contacts ?? new List<ElroniaContact>())
                .Where(x => x != null && !string.IsNullOrWhiteSpace(x.MobileNumber)).ToList();
            if (contactsToInvite.Count == 0)
            {
                return;
            }

            Task.Run(async () =>
            {
                try
                {
                    var invitation = new smsinvitation
                    {
                        apikey = Strings.Instance.ElroNiaApiKey,
                        myphone = App.User.JidUser,
                        myname = App.User.DisplayName,
                        userarr = contactsToInvite.Select(x => new localuser { nickname = x.DisplayName, phone = x.MobileNumber }).ToArray(),
                        language = Utils.GetCurrentLanguageSimple()
                    };
                    string response = await new ElroniaAPI().CallFunction("SendInvitationSMS", "{\"invitation\":" + JsonConvert.SerializeObject(invitation) + "}");

                    // A failed call gives no JSON, and the parse error ends in the catch below.
                    var sendResult = JsonConvert.DeserializeObject<SendInvitationSMS_Result>(response);
                    smsinvitationresult result = sendResult?.SendInvitationSMSResult == null ? null
                        : JsonConvert.DeserializeObject<smsinvitationresult>(sendResult.SendInvitationSMSResult.ToString());

                    if (result == null || result.responsecode != 1)
                    {
                        DeviceControlManager.Instance.ShowToast(AppResources.UnableToSendSMS, 2);
                        return;
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        foreach (ElroniaContact contact in contactsToInvite)
                        {
                            contact.HasNotBeenInvited = false;
                            if (contact.id > 0)
                            {
                                SaveContact(contact);
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("FriendManager - InviteContactsToElroNia ERROR: " + ex.Message);
                    DeviceControlManager.Instance.ShowToast(AppResources.UnableToSendSMS, 2);
                }
            });
        }

        #endregion


        #region Private methods

        int SaveContact(ElroniaContact contact)
        {
            return App.ElroniaDB.AddElroniaContact(contact);
        }

        /// <summary>
        /// Adds the phone book's numbers that are not in the list yet, with the country code.
        /// </summary>
        void AddPhoneBookContacts(List<ElroniaContact> phoneBookContacts)
        {
            if (phoneBookContacts == null)
            {
                return;
            }

            foreach (ElroniaContact phoneBookContact in phoneBookContacts)
            {
                if (string.IsNullOrWhiteSpace(phoneBookContact.MobileNumber) || phoneBookContact.MobileNumber.Length < 7)
                {
                    continue;
                }

                string mobileNumber = Utils.TryToAddCountryCode(phoneBookContact.MobileNumber);
                if (mobileNumber == App.User.JidUser)
                {
                    continue;
                }

                ElroniaContact listedContact = ContactList.Where(x => x.MobileNumber == mobileNumber).FirstOrDefault();
                if (listedContact != null)
                {
                    // The phone book's name is kept as the alias of a contact that has its own name.
                    if (string.IsNullOrWhiteSpace(listedContact.Alias) && !string.IsNullOrWhiteSpace(phoneBookContact.DisplayName)
                        && phoneBookContact.DisplayName != listedContact.DisplayName)
                    {
                        listedContact.Alias = phoneBookContact.DisplayName;
                        SaveContact(listedContact);
                    }
                    continue;
                }

                phoneBookContact.id = 0;
                phoneBookContact.MobileNumber = mobileNumber;
                phoneBookContact.BareJid = mobileNumber + "@" + Strings.Instance.ElroniaDomainName;
                phoneBookContact.IsNotElroniaUser = true;
                phoneBookContact.HasNotBeenInvited = true;
                phoneBookContact.id = SaveContact(phoneBookContact);
                if (phoneBookContact.id > 0)
                {
                    ContactList.Add(phoneBookContact);
                }
            }
        }

        /// <summary>
        /// Asks in batches which of the contacts use the app, then marks each contact.
        /// </summary>
        async Task CheckForElroNiaUsers(List<ElroniaContact> contacts)
        {
            for (int index = 0; index < contacts.Count; index += MAX_CONTACTS_PER_USER_CHECK)
            {
                List<ElroniaContact> batch = contacts.Skip(index).Take(MAX_CONTACTS_PER_USER_CHECK).ToList();
                List<string> elroNiaUserJids = await AskWhichAreElroNiaUsers(batch);
                if (elroNiaUserJids == null)
                {
                    return; // not connected, or no answer: asked again on the next load
                }

                foreach (ElroniaContact contact in batch)
                {
                    bool isElroNiaUser = elroNiaUserJids.Contains(contact.BareJid);
                    bool becameElroNiaUser = isElroNiaUser && contact.IsNotElroniaUser;
                    MarkElroNiaUserCheck(contact, isElroNiaUser);
                    if (becameElroNiaUser)
                    {
                        SubscribeTo(contact);
                    }
                }
            }
        }

        /// <summary>
        /// The jids among the contacts that belong to app users, or null without an answer. The
        /// app API answers with no chat connection, and each user's contact takes the user's
        /// current name.
        /// </summary>
        async Task<List<string>> AskWhichAreElroNiaUsers(List<ElroniaContact> contacts)
        {
            if (contacts.Count == 0)
            {
                return new List<string>();
            }

            FriendsResult answer = await new ElroniaAPI().CheckForElroNiaUsers(contacts.Select(x => x.MobileNumber).ToArray());
            if (answer?.friends == null || answer.code != 1)
            {
                return null;
            }

            foreach (PhoneAndNickname user in answer.friends.Where(x => !string.IsNullOrWhiteSpace(x.nickname)))
            {
                foreach (ElroniaContact contact in contacts.Where(x => x.MobileNumber == user.phone && x.DisplayName != user.nickname))
                {
                    // The contact's chat takes the new name too, as a vCard's new name does.
                    contact.DisplayName = user.nickname;
                    ChatRoom chatRoom = ChatManager.Instance.ChatRooms.Where(x => x.FriendJidBare == contact.BareJid).FirstOrDefault();
                    if (chatRoom != null)
                    {
                        chatRoom.RoomName = user.nickname;
                        App.ElroniaDB.AddChatRoom(chatRoom);
                    }
                }
            }
            return answer.friends.Select(x => x.phone + "@" + Strings.Instance.ElroniaDomainName).ToList();
        }

        void MarkElroNiaUserCheck(ElroniaContact contact, bool isElroNiaUser)
        {
            contact.IsNotElroniaUser = !isElroNiaUser;
            contact.HasAlreadyPerformedElroNiaUserCheck = true;
            if (contact.id > 0)
            {
                SaveContact(contact);
            }
        }

        void SubscribeTo(ElroniaContact contact)
        {
            if (App.XmppHelper == null || contact.HasAlreadySentSubscriptionRequest || App.XmppHelper.GetXMPPState() != XMPPState.Connected)
            {
                return; // not connected: the roster's load subscribes to the app users
            }

            App.XmppHelper.SubscribeToJid(contact.BareJid);
            App.XmppHelper.RequestVCard(contact.BareJid);
            contact.HasAlreadySentSubscriptionRequest = true;
            if (contact.id > 0)
            {
                SaveContact(contact);
            }
        }

        #endregion
    }
}
