/*
 * Lets the user pick group chat members from their contacts, then either invites them to an
 * existing room or creates a new room and invites them there. SelectContact keeps a selected list
 * in step with the IsSelected flags in ContactList, and Next is enabled only while at least one
 * contact is chosen. Creating a room is asynchronous: CreateNewGroup sends the request, and the
 * result arrives through the MucCreated or MucCreationFailed events subscribed in the constructor.
 * The room JID, name and creation timestamp live in fields so the MucCreated handler can use the
 * values set before the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Acr.UserDialogs;
using Plugin.Connectivity;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
    public class SelectGroupMembersViewModel : BaseViewModel
    {
        /// <summary>
        /// Contacts in the order they were ticked; used for the invite call, the stored member rows
        /// and the generated room name.
        /// </summary>
        List<ElroniaContact> _selectedContactsList;
        List<InviteModelTemplate> _contactList;
        /// <summary>
        /// Backs both NextButtonEnabled and the command's can-execute check; it starts false, so
        /// Next stays disabled until a contact is picked.
        /// </summary>
        bool _nextButtonEnabled;

        public ICommand NextButtonCommand { private set; get; }
        public bool DoesGroupAlreadyExist { private set; get; }

        public bool NextButtonEnabled
        {
            get => _nextButtonEnabled;
            // Only a real change raises ChangeCanExecute and the notification. The cast needs
            // NextButtonCommand to be assigned already, which the constructor does before anything
            // sets this property.
            set
            {
                if (_nextButtonEnabled != value)
                {
                    _nextButtonEnabled = value;
                    ((Command)NextButtonCommand).ChangeCanExecute();
                    OnPropertyChanged(nameof(NextButtonEnabled));
                }
            }
        }

        public List<InviteModelTemplate> ContactList
        {
            get => _contactList;
            set
            {
                _contactList = value;
                OnPropertyChanged(nameof(ContactList));
            }
        }

        /// <summary>
        /// For an existing room these come from the constructor; for a new room CreateNewGroup and
        /// InitializeRoomName overwrite them, and OnMucCreated reads them back.
        /// </summary>
        string _roomJid = string.Empty;
        string _roomName = string.Empty;
        /// <summary>
        /// Taken once per creation attempt and reused as the room JID part, the opening message
        /// time and the room's latest message time, so all three agree.
        /// </summary>
        string _roomCreationTimeStamp = string.Empty;

        /// <summary>
        /// Only contacts that are Elronia users are listed, sorted by display name; roomJid and
        /// roomName matter only when doesGroupAlreadyExist is true, since creating a new group
        /// overwrites both.
        /// </summary>
        public SelectGroupMembersViewModel(List<ElroniaContact> contactList, bool doesGroupAlreadyExist, string roomJid, string roomName)
        {
            LogManager.Instance.Log("SelectGroupMembersViewModel - Constructor called");

            DoesGroupAlreadyExist = doesGroupAlreadyExist;
            _roomJid = roomJid;
            _roomName = roomName;
            NextButtonCommand = new Command(NextButtonClicked, () =>
            {
                return _nextButtonEnabled;
            });

            // Handlers stay attached until OnMucCreated removes them; calling AddEventHandlers
            // again would attach them twice, and each would then run twice per event.
            AddEventHandlers();

            _contactList = new List<InviteModelTemplate>();
            _selectedContactsList = new List<ElroniaContact>();

            // The list is ordered by DisplayName, and contacts flagged IsNotElroniaUser are left
            // out, so they cannot be selected.
            foreach (ElroniaContact c in contactList.OrderBy(x => x.DisplayName))
            {
                if (!c.IsNotElroniaUser)
                    _contactList.Add(new InviteModelTemplate
                    {
                        Contact = c,
                        IsSelected = false,
                    });
            }

            ContactList = _contactList;
        }

        public void AddEventHandlers()
        {
            App.XmppHelper.MucCreationFailed += OnMucCreationFailed;
            App.XmppHelper.MucCreated += OnMucCreated;
        }

        public void RemoveEventHandlers()
        {
            App.XmppHelper.MucCreationFailed -= OnMucCreationFailed;
            App.XmppHelper.MucCreated -= OnMucCreated;
        }

        /// <summary>
        /// The display flag is found by MobileNumber rather than by reference, so only the first
        /// listed contact with that number is toggled. Selecting a contact twice adds no duplicate.
        /// Any exception is only logged.
        /// </summary>
        public void SelectContact(ElroniaContact contact, bool isSelected)
        {
            try
            {
                if (isSelected)
                {
                    if (!_selectedContactsList.Contains(contact))
                        _selectedContactsList.Add(contact);

                    for (int a = 0; a < ContactList.Count; a++)
                    {
                        if (ContactList.ElementAt(a).Contact.MobileNumber.Equals(contact.MobileNumber))
                        {
                            ContactList.ElementAt(a).IsSelected = true;
                            break;
                        }
                    }
                }
                else
                {
                    _selectedContactsList.Remove(contact);

                    for (int a = 0; a < ContactList.Count; a++)
                    {
                        if (ContactList.ElementAt(a).Contact.MobileNumber.Equals(contact.MobileNumber))
                        {
                            ContactList.ElementAt(a).IsSelected = false;
                            break;
                        }
                    }
                }

                if (_selectedContactsList.Count > 0)
                    NextButtonEnabled = true;
                else
                    NextButtonEnabled = false;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("SelectGroupMembersViewModel - SelectContact ERROR: " + e.Message);
            }
        }

        /// <summary>
        /// DoesGroupAlreadyExist is fixed at construction. For a new group the name has to be built
        /// first, because CreateNewGroup passes _roomName with the request.
        /// </summary>
        private void NextButtonClicked()
        {
            if (DoesGroupAlreadyExist)
            {
                InviteSelectedUsers();
            }
            else
            {
                InitializeRoomName();
                CreateNewGroup();
            }
        }

        /// <summary>
        /// Invitees go only into the in-memory member list, with room id and JID taken from
        /// GroupChatManager's CurrentChatRoom rather than from _roomJid; no database rows are
        /// written on this path.
        /// </summary>
        private void InviteSelectedUsers()
        {
            try
            {
                if (DoesGroupAlreadyExist)
                {
                    App.XmppHelper.MUC_InviteUserToMucRoom(_selectedContactsList.ToArray(), _roomJid, _roomName);

                    foreach (ElroniaContact contact in _selectedContactsList)
                    {
                        GroupChatMemberItem g = new GroupChatMemberItem()
                        {
                            id = 0,
                            ChatRoomId = GroupChatManager.Instance.CurrentChatRoom.id,
                            GroupChatRoomJid = GroupChatManager.Instance.CurrentChatRoom.FriendJidBare,
                            DisplayName = contact.DisplayName,
                            Jid = contact.BareJid,
                            Affiliation = 2
                        };
                        GroupChatManager.Instance.CurrentGroupChatMembers.Add(g);
                    }

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.Navigation.PopAsync();
                    });
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("SelectGroupMembersViewModel - InviteSelectedUsers ERROR: " + e.Message);
            }
        }

        private void CreateNewGroup()
        {
            try
            {
                // Needs both device connectivity and an active XMPP stream; otherwise an alert is
                // shown, nothing is sent, and Next stays enabled for another try.
                if (!CrossConnectivity.Current.IsConnected || !App.XmppHelper.IsStreamActive())
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.NoInternetConnection, "OK");
                    });
                    return;
                }

                // BeginInvokeOnMainThread only queues this work, so the request below may go out
                // before the mask appears. Disabling Next stops a second request while this one is
                // pending.
                Device.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.ShowLoading(AppResources.Loading, MaskType.Black);
                    NextButtonEnabled = false;
                });

                _roomCreationTimeStamp = TimeStampManager.Instance.GetCurrentTimeStamp();
                // Example: JidUser "alice" and timestamp "T" give "alice-T@" followed by the MUC
                // domain name, so rooms from the same user differ whenever their timestamps
                // differ.
                _roomJid = App.User.JidUser + "-" + _roomCreationTimeStamp + "@" + Strings.Instance.ElroniaMucDomainName;
                App.XmppHelper.MUC_CreateMucRoom(_roomName, _roomJid, _roomCreationTimeStamp);
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("SelectGroupMembersViewModel - CreateNewGroup ERROR: " + e.Message);
            }
        }

        private void OnMucCreated(object sender, Dictionary<string, string> args)
        {
            try
            {
                string reasonSubject = string.Empty;
                // If the event has no "reason" entry, reasonSubject is null and is passed as null
                // to the invite call.
                args.TryGetValue("reason", out reasonSubject);

                RemoveEventHandlers();

                // The room is stored and the opening message sent before the invites. A null
                // result skips the member rows, but the invites still go out and the page still
                // closes.
                ChatRoom chatRoom = CreateChatRoomAndSendInitialMessage(_roomJid);
                App.XmppHelper.MUC_InviteUserToMucRoom(_selectedContactsList.ToArray(), _roomJid, reasonSubject);

                if (chatRoom != null)
                {
                    AddGroupMembersToDatabase(chatRoom);
                }

                // The error path also hides the mask and pops the page, so the loading mask from
                // CreateNewGroup is removed on both paths.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.Navigation.PopAsync();
                });
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("SelectGroupMembersViewModel - OnMucCreated ERROR: " + e.Message);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.Navigation.PopAsync();
                });
            }
        }

        private void OnMucCreationFailed(object sender, EventArgs e)
        {
            // Handlers stay attached and Next is enabled again, so a retry rebuilds the name and
            // sends a new request with a fresh timestamp and room JID.
            Device.BeginInvokeOnMainThread(async () =>
            {
                UserDialogs.Instance.HideLoading();
                NextButtonEnabled = true;
                await Application.Current.MainPage.DisplayAlert("", AppResources.CreateGroupChatError, "OK");
            });
        }

        /// <summary>
        /// Requires a room whose id was set by CreateChatRoomAndSendInitialMessage. One row is
        /// written for the current user and one for each selected contact, all with Affiliation 2.
        /// </summary>
        private void AddGroupMembersToDatabase(ChatRoom chatRoom)
        {
            // Add myself
            App.ElroniaDB.AddGroupChatMember(new GroupChatMemberItem
            {
                AvatarFilePath = App.User.AvatarFilePath,
                AvatarUrl = App.User.AvatarUrl,
                DisplayName = App.User.DisplayName,
                Jid = App.User.JidBare,
                ChatRoomId = chatRoom.id,
                GroupChatRoomJid = chatRoom.FriendJidBare,
                id = 0,
                Affiliation = 2
            });

            // Add other group members
            foreach (ElroniaContact c in _selectedContactsList)
            {
                App.ElroniaDB.AddGroupChatMember(new GroupChatMemberItem
                {
                    AvatarFilePath = c.AvatarFilePath,
                    AvatarUrl = c.AvatarUrl,
                    DisplayName = c.DisplayName,
                    Jid = c.BareJid,
                    ChatRoomId = chatRoom.id,
                    GroupChatRoomJid = chatRoom.FriendJidBare,
                    id = 0,
                    Affiliation = 2
                });
            }
        }

        /// <summary>
        /// Returns null after logging if any step throws.
        /// </summary>
        private ChatRoom CreateChatRoomAndSendInitialMessage(string roomJid)
        {
            try
            {
                // Add a chat room item to the database
                ChatRoom chatRoom = new ChatRoom
                {
                    IsGroupChat = true,
                    IsGroupChatOwner = true,
                    RoomName = _roomName,
                    MyJidBare = App.User.JidBare,
                    FriendJidBare = roomJid,
                    LatestMessage = string.Empty,
                    id = 0,
                    RoomImageFilePath = string.Empty,
                    RoomImageUrl = string.Empty
                };
                var id = App.ElroniaDB.AddChatRoom(chatRoom); // Add first in order to get chatRoom.id
                chatRoom.id = id;

                // The room's creation timestamp is used here rather than the current time, so the
                // opening message is dated to the moment the room was requested.
                ChatMessage initialMessage = new ChatMessage
                {
                    id = 0,
                    XmppMessageId = Utils.GenerateChatMessageID(),
                    Subject = Strings.Instance.XmppSubjectChat,
                    ChatRoomId = chatRoom.id,
                    ChatImageId = 0,
                    FromJidBare = App.User.JidBare,
                    ToJidBare = roomJid,
                    Message = AppResources.BeginTalking,
                    TimeStamp = _roomCreationTimeStamp,
                    MessageSent = true,
                    MessageReceived = false,
                    MessageSentWhileRecipientWasOffline = true,
                    IsGroupChatMessage = true
                };

                ChatManager.Instance.SendChatMessage(initialMessage, true, true, false);

                chatRoom.LatestMessage = initialMessage.Message;
                chatRoom.LatestMessageTime = _roomCreationTimeStamp;
                chatRoom.AddUnreadMessage();
                // Called a second time, now with the id, the latest message and the unread count
                // filled in.
                App.ElroniaDB.AddChatRoom(chatRoom);

                // Update badges
                App.TabbedPageHelper.UpdateBadgeCount(new Tuple<int, int>(0, 1));

                ChatManager.Instance.UpdateChatRoom(chatRoom, true, true, false);

                return chatRoom;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("SelectGroupMembersViewModel - CreateChatRoomAndSendInitialMessage ERROR: " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Any exception falls back to AppResources.GroupChat.
        /// </summary>
        private void InitializeRoomName()
        {
            try
            {
                StringBuilder s = new StringBuilder();
                s.Append(App.User.DisplayName);
                for (int a = 0; a < _selectedContactsList.Count; a++)
                {
                    s.Append(", ").Append(_selectedContactsList[a].DisplayName);

                    // The length is checked after each append, and ", ..." is added only if
                    // contacts remain. Example: "Anna, Benjamin" has 14 characters; adding
                    // "Christopher" makes 27, so the loop stops and gives "Anna, Benjamin,
                    // Christopher, ..." when a fourth contact exists, or no suffix when
                    // Christopher was last.
                    if (s.Length > 25)
                    {
                        if (a + 1 >= _selectedContactsList.Count)
                            break;

                        s.Append(", ...");
                        break;
                    }
                }
                _roomName = s.ToString();
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("SelectGroupMembersViewModel - InitializeRoomName ERROR: " + e.Message);
                _roomName = AppResources.GroupChat;
            }
        }
    }
}
