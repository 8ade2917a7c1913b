using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using Elronia.Interfaces;
using Elronia.Models;
using Elronia.Models.EventArgs;
using Elronia.Resx;
using Elronia.ViewModels;
using Xamarin.Forms;

namespace Elronia.Managers
{
    /// <summary>
    /// Group chats (MUC rooms) through the MUC calls of the XMPP helper: the members of the open
    /// group room, affiliations, removing members, leaving and deleting rooms, rejoining the
    /// rooms the user was in before, and the public people-nearby chat.
    /// </summary>
    public class GroupChatManager : BaseViewModel
    {
        /// <summary>
        /// The same limit applies to the device location and to waiting for the server's reply to a
        /// position update.
        /// </summary>
        private const int LOCATION_TIMEOUT_MILLIS = 15000;
        private const double LOCATION_ACCURACY_METERS = 100;
        private const int REJOIN_HISTORY_STANZAS = 10;

        static GroupChatManager _instance = new GroupChatManager();

        ObservableCollection<GroupChatMemberItem> _currentGroupChatMembers = new ObservableCollection<GroupChatMemberItem>();
        ChatRoom _currentChatRoom;
        bool _isChattingWithPeopleNearby;

        private GroupChatManager()
        {
            // Starts empty so the list is never null before the first load.
            InviteableContacts = new List<ElroniaContact>();
        }

        public static GroupChatManager Instance { get { return _instance; } }

        /// <summary>
        /// The group room whose chat page is open (it follows ChatManager.CurrentChatRoom).
        /// </summary>
        public ChatRoom CurrentChatRoom
        {
            get { return _currentChatRoom; }
            private set
            {
                _currentChatRoom = value;
                OnPropertyChanged(nameof(CurrentChatRoom));
            }
        }

        /// <summary>
        /// The members of the open group room: the stored ones at once, then the server's list.
        /// </summary>
        public ObservableCollection<GroupChatMemberItem> CurrentGroupChatMembers { get { return _currentGroupChatMembers; } }

        /// <summary>
        /// Contacts that use the app and are not members of the open group room yet.
        /// </summary>
        public List<ElroniaContact> InviteableContacts { get; private set; }

        public bool IsChattingWithPeopleNearby
        {
            get { return _isChattingWithPeopleNearby; }
            private set
            {
                _isChattingWithPeopleNearby = value;
                OnPropertyChanged(nameof(IsChattingWithPeopleNearby));
            }
        }

        public event EventHandler GroupMemberAffiliationChanged;
        public event EventHandler GroupMemberRemoved;


        #region Members

        public void LoadInviteableContacts()
        {
            // This uses the members loaded at this moment, so it reflects the server list only
            // after that has arrived. Contacts who are not app users are left out.
            InviteableContacts = FriendManager.Instance.ContactList
                .Where(x => !x.IsNotElroniaUser && !_currentGroupChatMembers.Any(m => m.Jid == x.BareJid))
                .ToList();
        }

        /// <summary>
        /// Makes the member an admin or a plain member of the room, on the server first.
        /// </summary>
        public void ChangeAffiliation(GroupChatMemberItem member, MucAffiliation affiliation)
        {
            if (member == null || _currentChatRoom == null)
            {
                return;
            }

            App.XmppHelper.MUC_ChangeMemberAffiliation(_currentChatRoom.FriendJidBare, member.Jid, affiliation, (s, didSucceed) =>
            {
                // The rest touches the bound member collection and raises events, so it runs on
                // the UI thread. When the server refuses, nothing changes locally.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!didSucceed)
                    {
                        DeviceControlManager.Instance.ShowToast(AppResources.Error, 2);
                        return;
                    }

                    // The local copy changes only after the server confirmed it.
                    member.Affiliation = (int)affiliation;
                    App.ElroniaDB.AddGroupChatMember(member);
                    GroupMemberAffiliationChanged?.Invoke(this, EventArgs.Empty);
                });
            });
        }

        /// <summary>
        /// Takes the member out of the room, on the server first.
        /// </summary>
        public void RemoveFromRoom(GroupChatMemberItem member)
        {
            if (member == null || _currentChatRoom == null)
            {
                return;
            }

            App.XmppHelper.MUC_RemoveFromMucRoom(_currentChatRoom.FriendJidBare, member.Jid, (s, didSucceed) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!didSucceed)
                    {
                        DeviceControlManager.Instance.ShowToast(AppResources.Error, 2);
                        return;
                    }

                    _currentGroupChatMembers.Remove(member);
                    // Members not yet stored have id 0 and have no row to delete.
                    if (member.id > 0)
                    {
                        App.ElroniaDB.DeleteGroupChatMember(member.id);
                    }
                    GroupMemberRemoved?.Invoke(this, EventArgs.Empty);
                });
            });
        }

        #endregion


        #region Rooms

        /// <summary>
        /// Leaves the room and deletes it from the phone.
        /// </summary>
        public void LeaveChatRoom(ChatRoom chatRoom)
        {
            if (chatRoom == null)
            {
                return;
            }

            // The room is deleted from the phone without waiting for the server. A refusal is only
            // logged, so the room is gone locally either way.
            App.XmppHelper.MUC_LeaveMucRoom(chatRoom.FriendJidBare, (s, didSucceed) =>
            {
                if (!didSucceed)
                {
                    LogManager.Instance.Log("GroupChatManager - LeaveChatRoom: the server did not confirm leaving " + chatRoom.FriendJidBare);
                }
            });
            Device.BeginInvokeOnMainThread(() => ChatManager.Instance.DeleteChatRoom(chatRoom));
        }

        /// <summary>
        /// Destroys the room on the server (the owner's choice) and deletes it from the phone.
        /// </summary>
        public void DeleteChatRoom(ChatRoom chatRoom)
        {
            if (chatRoom == null)
            {
                return;
            }

            // As in LeaveChatRoom, the local delete does not depend on the server's answer.
            App.XmppHelper.MUC_DeleteMucRoom(chatRoom.FriendJidBare, (s, didSucceed) =>
            {
                if (!didSucceed)
                {
                    LogManager.Instance.Log("GroupChatManager - DeleteChatRoom: the server did not destroy " + chatRoom.FriendJidBare);
                }
            });
            Device.BeginInvokeOnMainThread(() => ChatManager.Instance.DeleteChatRoom(chatRoom));
        }

        /// <summary>
        /// Asks the server for the group rooms the user was in, keeps those that are not in the
        /// chat history (or all, with includeRoomsInChatHistory) as the stored list of previous
        /// group chats, and gives at most maxRooms of them to the callback.
        /// </summary>
        public void LoadPreviousGroupChats(int maxRooms, bool includeRoomsInChatHistory, EventHandler<List<PreviousGroupChatItem>> callback)
        {
            App.XmppHelper.MUC_GetAllRooms((s, rooms) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var previousGroupChats = new List<PreviousGroupChatItem>();
                    try
                    {
                        // The stored list of previous group chats is emptied before it is rebuilt,
                        // so it mirrors only this answer. If rooms is null, the stored list ends
                        // up empty. If an exception occurs partway, the callback still gets the
                        // rooms collected up to then.
                        foreach (PreviousGroupChatItem stored in App.ElroniaDB.GetPreviousGroupChats().ToList())
                        {
                            App.ElroniaDB.DeletePreviousGroupChat(stored.Id);
                        }

                        foreach (string[] room in rooms ?? new List<string[]>())
                        {
                            string roomJid = room[0];
                            // A room counts as in the chat history if it is in the open list or
                            // stored in the database.
                            bool isInChatHistory = ChatManager.Instance.ChatRooms.Any(x => x.FriendJidBare == roomJid)
                                                   || App.ElroniaDB.GetChatRoomByJidBare(roomJid) != null;
                            if (isInChatHistory && !includeRoomsInChatHistory)
                            {
                                continue;
                            }

                            var previousGroupChat = new PreviousGroupChatItem
                            {
                                Id = 0,
                                RoomJid = roomJid,
                                RoomName = (room.Length > 1 ? room[1] : roomJid.Split('@')[0]).Split(Strings.Instance.XmppGroupInfoSeparator[0])[0],
                                RoomCreationDate = TimeStampManager.Instance.GetFormattedTime(GetRoomCreationTimeStamp(roomJid), true)
                            };
                            App.ElroniaDB.AddPreviousGroupChat(previousGroupChat);

                            // Every qualifying room is stored, but only the first maxRooms reach
                            // the callback. A maxRooms of zero or less returns an empty list while
                            // still storing all rooms.
                            if (previousGroupChats.Count < maxRooms)
                            {
                                previousGroupChats.Add(previousGroupChat);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("GroupChatManager - LoadPreviousGroupChats ERROR: " + ex.Message);
                    }

                    callback?.Invoke(this, previousGroupChats);
                });
            });
        }

        /// <summary>
        /// Joins again each previous group room that still exists, as a room of the chat history.
        /// </summary>
        public void HandleRejoinAllPreviousGroupChats(List<PreviousGroupChatItem> previousGroupChats)
        {
            foreach (PreviousGroupChatItem previousGroupChat in previousGroupChats ?? new List<PreviousGroupChatItem>())
            {
                App.XmppHelper.MUC_DoesGroupExist(previousGroupChat.RoomJid, (s, e) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // Rooms that no longer exist or are already in the chat list are
                            // skipped. This keeps the list free of duplicates, and the
                            // previous-group-chat record stays stored because the delete below is
                            // not reached.
                            if (!e.GroupExists || ChatManager.Instance.ChatRooms.Any(x => x.FriendJidBare == e.RoomJid))
                            {
                                return;
                            }

                            var chatRoom = new ChatRoom
                            {
                                id = 0,
                                IsGroupChat = true,
                                IsGroupChatOwner = e.RoomJid.Contains(App.User.JidUser),
                                RoomName = string.IsNullOrWhiteSpace(e.RoomName) ? previousGroupChat.RoomName : e.RoomName,
                                MyJidBare = App.User.JidBare,
                                FriendJidBare = e.RoomJid,
                                LatestMessage = string.Empty,
                                LatestMessageTime = string.Empty,
                                RoomImageFilePath = string.Empty,
                                RoomImageUrl = string.Empty
                            };
                            // The stored id is set before UpdateChatRoom, so the chat list holds
                            // the stored row.
                            chatRoom.id = App.ElroniaDB.AddChatRoom(chatRoom);
                            ChatManager.Instance.UpdateChatRoom(chatRoom, false, false, false);
                            // The since-date of 1970 sets no time limit, so REJOIN_HISTORY_STANZAS
                            // (10) alone decides how much history the room sends on joining.
                            App.XmppHelper.MUC_JoinMucRoom(e.RoomJid, App.User.JidUser, new DateTime(1970, 1, 1, 0, 0, 0, 0), REJOIN_HISTORY_STANZAS);

                            // A record with id 0 was never stored, so there is nothing to delete.
                            if (previousGroupChat.Id > 0)
                            {
                                App.ElroniaDB.DeletePreviousGroupChat(previousGroupChat.Id);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Instance.Log("GroupChatManager - HandleRejoinAllPreviousGroupChats ERROR: " + ex.Message);
                        }
                    });
                });
            }
        }

        #endregion


        #region People nearby

        /// <summary>
        /// Shares the phone's position with the people-nearby service and opens the public
        /// people-nearby room in the chat history. Returns whether the server took the position.
        /// </summary>
        public async Task<bool> StartChattingWithPeopleNearby()
        {
            try
            {
                // The stream is checked before the permission prompt, so the user is not asked for
                // location while offline.
                if (App.XmppHelper == null || !App.XmppHelper.IsStreamActive())
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.Error, 2);
                    return false;
                }

                if (!await PermissionManager.CheckPermission<Xamarin.Essentials.Permissions.LocationWhenInUse>(AppResources.AllowAccessLocation))
                {
                    return false;
                }

                // The last known position is reused when present. Only otherwise is the device
                // asked, with 100 m accuracy and a 15000 ms timeout.
                Position position = LocationManager.Instance.LastKnownPosition
                                    ?? await DeviceControlManager.Instance.GetGeolocationAsync(LOCATION_ACCURACY_METERS, LOCATION_TIMEOUT_MILLIS);
                if (position == null)
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.UnableToDetermineLocation, 2);
                    return false;
                }

                bool didSucceed = await UpdatePeopleNearbyLocation(position);
                if (didSucceed)
                {
                    // The position is remembered and the room opened only after the server
                    // accepted the position.
                    LocationManager.Instance.LastKnownPosition = position;
                    GetOrCreatePeopleNearbyChatRoom();
                    IsChattingWithPeopleNearby = true;
                }
                return didSucceed;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GroupChatManager - StartChattingWithPeopleNearby ERROR: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Clears the shared position; the people-nearby room stops receiving messages.
        /// </summary>
        public async Task StopChattingWithPeopleNearby()
        {
            try
            {
                // The flag is cleared first, so it is false even when the stream is down or the
                // server call fails.
                IsChattingWithPeopleNearby = false;
                if (App.XmppHelper != null && App.XmppHelper.IsStreamActive())
                {
                    // A null position clears the shared position on the server.
                    await UpdatePeopleNearbyLocation(null);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GroupChatManager - StopChattingWithPeopleNearby ERROR: " + ex.Message);
            }
        }

        #endregion


        #region Private methods

        /// <summary>
        /// ChatManager tells which room's chat page opened (or null when it closed); a group
        /// room's members, name and image are loaded.
        /// </summary>
        internal void OnCurrentChatRoomChanged(ChatRoom chatRoom)
        {
            // A null room (page closed) keeps the current room and its members. Only a non-group
            // room clears them.
            if (chatRoom != null && chatRoom.IsGroupChat)
            {
                CurrentChatRoom = chatRoom;
                LoadCurrentGroupChatMembers();
                // This callback saves any new image before it switches to the UI thread in
                // UpdateRoomNameAndImage.
                App.XmppHelper?.MUC_RequestRoomInformation(chatRoom.FriendJidBare, (s, roomName) => UpdateRoomNameAndImage(chatRoom, roomName));
            }
            else if (chatRoom != null)
            {
                CurrentChatRoom = null;
                _currentGroupChatMembers.Clear();
            }
        }

        /// <summary>
        /// The stored members at once; then the server's member list, with names and avatars
        /// from the group chat profiles, replaces them and is stored.
        /// </summary>
        void LoadCurrentGroupChatMembers()
        {
            // The room is captured here so that the answer below can be dropped if another room
            // was opened in the meantime.
            ChatRoom chatRoom = _currentChatRoom;
            _currentGroupChatMembers.Clear();
            foreach (GroupChatMemberItem member in App.ElroniaDB.GetGroupChatMembersByChatRoomId(chatRoom.id))
            {
                _currentGroupChatMembers.Add(member);
            }

            if (App.XmppHelper == null || !App.XmppHelper.IsStreamActive())
            {
                return;
            }

            App.XmppHelper.MUC_GetMucRoomMembers(chatRoom.FriendJidBare, (s, mucMembers) =>
            {
                // Profiles are requested only after the member list arrived, so both are at hand
                // together.
                App.XmppHelper.MUC_GetGroupChatProfiles(chatRoom.FriendJidBare, (s2, profiles) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // When the member list is null, the stored members stay as they are.
                            if (_currentChatRoom != chatRoom || mucMembers == null)
                            {
                                return;
                            }
                            UpdateMembers(chatRoom, mucMembers, profiles ?? new List<JidAndUsernameEventArgs>());
                        }
                        catch (Exception ex)
                        {
                            LogManager.Instance.Log("GroupChatManager - LoadCurrentGroupChatMembers ERROR: " + ex.Message);
                        }
                    });
                });
            });
        }

        void UpdateMembers(ChatRoom chatRoom, List<MucMember> mucMembers, List<JidAndUsernameEventArgs> profiles)
        {
            // Members the server no longer lists are removed from the collection and from the
            // database. ToList lets the collection change while the loop runs.
            foreach (GroupChatMemberItem stored in _currentGroupChatMembers.Where(x => !mucMembers.Any(m => m.BareJid == x.Jid)).ToList())
            {
                _currentGroupChatMembers.Remove(stored);
                if (stored.id > 0)
                {
                    App.ElroniaDB.DeleteGroupChatMember(stored.id);
                }
            }

            foreach (MucMember mucMember in mucMembers)
            {
                JidAndUsernameEventArgs profile = profiles.Where(x => x.Jid == mucMember.BareJid).FirstOrDefault();
                ElroniaContact contact = FriendManager.Instance.ContactList.Where(x => x.BareJid == mucMember.BareJid).FirstOrDefault();

                GroupChatMemberItem member = _currentGroupChatMembers.Where(x => x.Jid == mucMember.BareJid).FirstOrDefault();
                if (member == null)
                {
                    member = new GroupChatMemberItem
                    {
                        id = 0,
                        ChatRoomId = chatRoom.id,
                        GroupChatRoomJid = chatRoom.FriendJidBare,
                        Jid = mucMember.BareJid
                    };
                    _currentGroupChatMembers.Add(member);
                }

                member.Affiliation = mucMember.Affiliation;
                // The name comes from the contact's display name first, then the profile name, and
                // last the jid's local part.
                member.DisplayName = contact != null ? contact.DisplayName
                                   : (profile != null && !string.IsNullOrWhiteSpace(profile.Name) ? profile.Name : mucMember.BareJid.Split('@')[0]);
                // Avatar fields are only overwritten with non-empty values, so an earlier avatar
                // stays when the new source has none.
                if (profile != null && !string.IsNullOrWhiteSpace(profile.AvatarUrl))
                {
                    member.AvatarUrl = profile.AvatarUrl;
                }
                if (contact != null && !string.IsNullOrWhiteSpace(contact.AvatarFilePath))
                {
                    member.AvatarFilePath = contact.AvatarFilePath;
                }
                // The returned id is kept so that a later removal can delete the stored row.
                member.id = App.ElroniaDB.AddGroupChatMember(member);
            }
        }

        /// <summary>
        /// The room's name on the server is "name;image url" once its owner edited it
        /// (MUC_UpdateRoomName): the room takes both, and a new image is downloaded.
        /// </summary>
        void UpdateRoomNameAndImage(ChatRoom chatRoom, string roomName)
        {
            // "Team;img/a.jpg" gives the name "Team" and the url from the second part. A missing
            // or empty second part keeps the room's current url.
            string[] nameAndImageUrl = roomName.Split(Strings.Instance.XmppGroupInfoSeparator[0]);
            string imageUrl = nameAndImageUrl.Length > 1 && nameAndImageUrl[1] != string.Empty ? ChatUrlManager.Instance.TryAddElroNiaDomainToImageUrl(nameAndImageUrl[1]) : chatRoom.RoomImageUrl;
            // The image is saved again only when the url changed; otherwise the existing file path
            // is kept.
            string imageFilePath = imageUrl == chatRoom.RoomImageUrl ? chatRoom.RoomImageFilePath : DependencyService.Get<IImageManager>().SaveUrlImage(imageUrl);
            Device.BeginInvokeOnMainThread(() =>
            {
                chatRoom.RoomName = nameAndImageUrl[0];
                chatRoom.RoomImageUrl = imageUrl;
                chatRoom.RoomImageFilePath = imageFilePath;
                App.ElroniaDB.AddChatRoom(chatRoom);
                ChatManager.Instance.UpdateChatRoom(chatRoom, false, true, false);
            });
        }

        Task<bool> UpdatePeopleNearbyLocation(Position position)
        {
            var answer = new TaskCompletionSource<bool>();
            App.XmppHelper.UpdateMessagePeopleNearbyLocation(position, (s, didSucceed) => answer.TrySetResult(didSucceed));
            // If the server does not answer within LOCATION_TIMEOUT_MILLIS (15000 ms), the result
            // is false rather than an exception. TrySetResult means a reply that arrives after
            // that is ignored.
            return Task.WhenAny(answer.Task, Task.Delay(LOCATION_TIMEOUT_MILLIS))
                       .ContinueWith(t => answer.Task.IsCompleted && answer.Task.Result);
        }

        void GetOrCreatePeopleNearbyChatRoom()
        {
            // The room is looked up in the open chat list first, then in the database by the fixed
            // people-nearby jid. It is created only if neither has it.
            ChatRoom chatRoom = ChatManager.Instance.ChatRooms.Where(x => x.IsPeopleNearbyGroupChatRoom).FirstOrDefault()
                                ?? App.ElroniaDB.GetChatRoomByJidBare(Strings.Instance.XmppElroNiaIqMessagePeopleNearbyJid);
            if (chatRoom == null)
            {
                chatRoom = new ChatRoom
                {
                    id = 0,
                    IsPeopleNearbyGroupChatRoom = true,
                    MyJidBare = App.User.JidBare,
                    FriendJidBare = Strings.Instance.XmppElroNiaIqMessagePeopleNearbyJid,
                    RoomName = AppResources.ChatNearbyTitle,
                    LatestMessage = string.Empty,
                    LatestMessageTime = TimeStampManager.Instance.GetCurrentTimeStamp()
                };
                chatRoom.id = App.ElroniaDB.AddChatRoom(chatRoom);
            }
            ChatManager.Instance.UpdateChatRoom(chatRoom, true);
        }

        /// <summary>
        /// Room jids are "&lt;owner phone&gt;-&lt;creation ms&gt;@muc...": the part after the dash.
        /// </summary>
        static string GetRoomCreationTimeStamp(string roomJid)
        {
            // A jid "4915-1234567@muc..." gives the local part "4915-1234567" and the timestamp
            // "1234567". Without a dash the result is an empty string.
            string user = roomJid.Split('@')[0];
            int dash = user.LastIndexOf('-');
            return dash >= 0 ? user.Substring(dash + 1) : string.Empty;
        }

        #endregion
    }
}
