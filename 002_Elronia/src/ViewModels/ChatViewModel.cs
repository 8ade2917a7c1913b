using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Elronia.Helpers;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Models.EventArgs;
using Elronia.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
    /// <summary>
    /// The open chat room of ChatPage: its messages, oldest at the top, as the rows of the chat
    /// list (older pages come from the database, then from the server's archive), what is done to
    /// a message (delete, copy, save) and the extras of the chat keyboard (photos, camera, file,
    /// video, location). The room's title and the line under it follow the room and ChatManager.
    /// </summary>
    public class ChatViewModel : BaseViewModel
    {
        #region Constants

        /// <summary>
        /// Messages shown when the chat opens, and added each time the list reaches its top.
        /// </summary>
        public const int MESSAGES_PER_PAGE = 20;

        /// <summary>
        /// Most pictures picked from the gallery at once.
        /// </summary>
        public const int MAX_PHOTOS_TO_SEND = 9;

        #endregion

        #region Fields

        /// <summary>
        /// Rows of other types can sit among the message rows. Code that looks for messages filters
        /// on Type and a non-null Message.
        /// </summary>
        readonly ObservableCollection<ChatItemTemplate> _chatItemCollection = new ObservableCollection<ChatItemTemplate>();
        readonly ChatMessageListHelper _messageListHelper = new ChatMessageListHelper();
        readonly AudioManager _audioManager = new AudioManager();

        /// <summary>
        /// Stops LoadChat from subscribing a second time when it runs again.
        /// </summary>
        bool _areEventsAttached;
        bool _isMediaLoadingOrPlaying;
        string _title;
        string _subtitle;

        #endregion

        #region Properties

        public ChatRoom ChatRoom { get; private set; }

        /// <summary>
        /// The contact of a one-to-one room, or null when the other user is not a contact (the
        /// page then shows the "not a friend" row).
        /// </summary>
        public ElroniaContact ChatRoomContact
        {
            get
            {
                // Group and People nearby rooms have no single contact.
                if (ChatRoom == null || ChatRoom.IsGroupChat || ChatRoom.IsPeopleNearbyGroupChatRoom)
                {
                    return null;
                }
                // The in-memory list is matched on BareJid first. The database lookup by the JID's
                // user part runs only when that finds nothing.
                return FriendManager.Instance.ContactList.Where(x => x.BareJid == ChatRoom.FriendJidBare).FirstOrDefault()
                       ?? App.ElroniaDB.GetContactByPhone(ChatRoom.FriendJidUser);
            }
        }

        public ObservableCollection<ChatItemTemplate> ChatItemCollection { get { return _chatItemCollection; } }

        public ChatMessageListHelper MessageListHelper { get { return _messageListHelper; } }

        public AudioManager AudioManager { get { return _audioManager; } }

        public GroupChatManager GroupChatManagerReference { get { return GroupChatManager.Instance; } }

        public ReturnType ReturnKey { get { return ChatManager.Instance.ReturnKey; } }

        public bool IsMediaLoadingOrPlaying
        {
            get { return _isMediaLoadingOrPlaying; }
            set
            {
                _isMediaLoadingOrPlaying = value;
                OnPropertyChanged(nameof(IsMediaLoadingOrPlaying));
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string Subtitle
        {
            get { return _subtitle; }
            set
            {
                _subtitle = value;
                OnPropertyChanged(nameof(Subtitle));
            }
        }

        #endregion

        #region Constructors

        public ChatViewModel(ChatRoom chatRoom)
        {
            ChatRoom = chatRoom;
            _title = GetRoomTitle();
            // A single space is the same placeholder OnChatManagerPropertyChanged uses for an
            // empty subtitle.
            _subtitle = " ";
        }

        #endregion

        #region Loading

        /// <summary>
        /// Makes this room the open one (its unread messages are read now) and shows its latest
        /// messages.
        /// </summary>
        public void LoadChat()
        {
            try
            {
                // Set first because UpdateSubtitle's callback and OnChatManagerPropertyChanged
                // compare against CurrentChatRoom.
                ChatManager.Instance.CurrentChatRoom = ChatRoom;
                AttachEvents();

                if (ChatRoom.UnreadMessageCount > 0)
                {
                    // The badges drop by the count before ClearUnreadMessageCount zeroes it. For
                    // example, 3 unread gives (0, -3) and subtracts 3 from the app badge.
                    App.TabbedPageHelper?.UpdateBadgeCount(new Tuple<int, int>(0, -1 * ChatRoom.UnreadMessageCount));
                    DependencyService.Get<global::Interfaces.PushNotification.IPushNotification>()?.SubtractFromBadgeCount(ChatRoom.UnreadMessageCount);
                    ChatManager.Instance.ClearUnreadMessageCount(ChatRoom);
                }

                // Cleared first, so calling LoadChat again does not show rows twice.
                _chatItemCollection.Clear();
                List<ChatMessage> messages = App.ElroniaDB.GetChatMessagesSortedByTimeStamp(ChatRoom.id, MESSAGES_PER_PAGE).ToList();
                foreach (ChatMessage chatMessage in messages)
                {
                    _chatItemCollection.Add(CreateChatItem(chatMessage));
                }

                // Fewer than 20 rows means the database has no more. Exactly 20 leaves the flag
                // false, so one more database page is tried, even if it comes back empty.
                _messageListHelper.DidLoadAllMessagesFromDatabase = messages.Count < MESSAGES_PER_PAGE;
                OnUpdatePageTitle(this, EventArgs.Empty);
                UpdateSubtitle();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatViewModel - LoadChat ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Puts the page of messages before the first one shown at the top of the list: from the
        /// database while it has any, then from the server's archive.
        /// </summary>
        public void LoadOlderMessages()
        {
            try
            {
                // Every path after StartedLoadingOldMessages must reach
                // FinishedLoadingOldMessages: the database branch, the server path, its callback
                // and the catch.
                if (_messageListHelper.IsAwaitingLoadingOlderMessages
                    || (_messageListHelper.DidLoadAllMessagesFromDatabase && _messageListHelper.DidLoadAllMessagesFromServer))
                {
                    return;
                }

                _messageListHelper.StartedLoadingOldMessages();
                // Read before any rows are inserted, so the next page starts before the top
                // message shown now.
                ChatMessage firstMessage = GetFirstMessage();

                if (!_messageListHelper.DidLoadAllMessagesFromDatabase)
                {
                    // Newest first: each is put on top of the one before.
                    List<ChatMessage> olderMessages = App.ElroniaDB.GetOlderMessages(ChatRoom.id, MESSAGES_PER_PAGE, firstMessage).ToList();
                    foreach (ChatMessage chatMessage in olderMessages)
                    {
                        _chatItemCollection.Insert(0, CreateChatItem(chatMessage));
                    }

                    _messageListHelper.DidLoadAllMessagesFromDatabase = olderMessages.Count < MESSAGES_PER_PAGE;
                    _messageListHelper.NewFirstMessageAfterLoadingOlderMessages = GetFirstChatItem();
                    _messageListHelper.FinishedLoadingOldMessages();
                    // A database page ends this call. The server is asked only on a later call,
                    // once the database is exhausted.
                    return;
                }

                LoadOlderMessagesFromServer(firstMessage);
            }
            catch (Exception ex)
            {
                _messageListHelper.FinishedLoadingOldMessages(0);
                LogManager.Instance.Log("ChatViewModel - LoadOlderMessages ERROR: " + ex.ToString());
            }
        }

        void LoadOlderMessagesFromServer(ChatMessage firstMessage)
        {
            // People nearby rooms are never asked for an archive. The load is still finished here.
            if (App.XmppHelper == null || !App.XmppHelper.IsStreamActive() || ChatRoom.IsPeopleNearbyGroupChatRoom)
            {
                _messageListHelper.FinishedLoadingOldMessages();
                return;
            }

            // With no message shown, no end time is given. Otherwise the top message's stored
            // milliseconds are converted to the server's time format to bound the query.
            string endTime = firstMessage == null ? string.Empty
                : TimeStampManager.Instance.DataTimeToXmppServerTimeFormat(TimeStampManager.Instance.TimeStampToDateTimeUtc(firstMessage.TimeStamp));

            EventHandler<List<ChatMessage>> callback = (s, messages) =>
            {
                // The answer may arrive off the UI thread, and the collection is bound to the
                // list.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        int added = 0;
                        // A null answer counts as an empty page.
                        foreach (ChatMessage chatMessage in messages ?? new List<ChatMessage>())
                        {
                            if (StoreArchivedMessage(chatMessage))
                            {
                                // The archive's order is not relied on: each row is placed by its
                                // time stamp.
                                InsertChatItem(CreateChatItem(chatMessage));
                                added++;
                            }
                        }

                        // A page that adds nothing new, even one made only of duplicates, ends
                        // server loading for this room.
                        _messageListHelper.DidLoadAllMessagesFromServer = added == 0;
                        _messageListHelper.NewFirstMessageAfterLoadingOlderMessages = GetFirstChatItem();
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("ChatViewModel - LoadOlderMessagesFromServer callback ERROR: " + ex.ToString());
                    }
                    // Outside the try, so a failing row still ends the load.
                    _messageListHelper.FinishedLoadingOldMessages();
                });
            };

            if (ChatRoom.IsGroupChat)
            {
                // The two archive calls take the count and the callback in opposite order.
                App.XmppHelper.GetMucArchivedMessages(ChatRoom.FriendJidBare, string.Empty, endTime, string.Empty, MESSAGES_PER_PAGE, callback);
            }
            else
            {
                App.XmppHelper.GetArchivedMessage(ChatRoom.FriendJidBare, string.Empty, endTime, callback, MESSAGES_PER_PAGE);
            }
        }

        /// <summary>
        /// Stores a message of the archive in this room unless it is stored already.
        /// </summary>
        bool StoreArchivedMessage(ChatMessage chatMessage)
        {
            // A message without an XmppMessageId cannot be checked for duplicates and is always
            // stored.
            if (chatMessage == null
                || (!string.IsNullOrWhiteSpace(chatMessage.XmppMessageId) && App.ElroniaDB.GetChatMessageByXmppMessageId(chatMessage.XmppMessageId) != null))
            {
                return false;
            }

            chatMessage.ChatRoomId = ChatRoom.id;
            // Any result of 0 or more counts as stored.
            return App.ElroniaDB.AddMessage(chatMessage) >= 0;
        }

        #endregion

        #region Message actions

        /// <summary>
        /// Deletes the message here; a message of mine that went out is also taken back from the
        /// other side and its uploaded file from the server.
        /// </summary>
        public async void DeleteChatMessage(ChatMessage chatMessage)
        {
            try
            {
                if (chatMessage == null)
                {
                    return;
                }

                // A message of mine without an XmppMessageId never went out, so it is deleted only
                // here.
                bool isMineAndSent = !chatMessage.IsIncoming() && !string.IsNullOrWhiteSpace(chatMessage.XmppMessageId);
                if (isMineAndSent)
                {
                    // When offline, nothing is deleted, not even locally.
                    if (App.XmppHelper == null || !App.XmppHelper.IsStreamActive())
                    {
                        DeviceControlManager.Instance.ShowToast(AppResources.NoInternetConnection, 2);
                        return;
                    }

                    App.XmppHelper.SendDeleteMessage(ChatRoom.FriendJidBare, chatMessage.XmppMessageId, ChatRoom.IsGroupChat);
                    // Reads the file's address from the database, so it runs before the rows go.
                    var result = await new ElroniaAPI().DeleteChatMessage(chatMessage);
                    // A missing answer is only logged, and the local deletion goes ahead.
                    if (result == null)
                    {
                        LogManager.Instance.Log("ChatViewModel - DeleteChatMessage: the server did not answer for " + chatMessage.XmppMessageId);
                    }
                }

                // Order matters: the rows and media go first, then the list row.
                // UpdateRoomLatestMessage reads the database and must no longer find this message.
                DeleteChatMessageAndItsMedia(chatMessage);
                RemoveChatItem(chatMessage);
                UpdateRoomLatestMessage();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatViewModel - DeleteChatMessage ERROR: " + ex.ToString());
                DeviceControlManager.Instance.ShowToast(AppResources.Error, 2);
            }
        }

        public void CopyChatMessageText(string text)
        {
            try
            {
                if (string.IsNullOrEmpty(text))
                {
                    return;
                }
                DependencyService.Get<IClipboard>().CopyTextToClipboard(text);
                DeviceControlManager.Instance.ShowToast(AppResources.CopySuccess, 2);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatViewModel - CopyChatMessageText ERROR: " + ex.Message);
            }
        }

        public void CopyChatImage(ChatImage chatImage)
        {
            try
            {
                if (chatImage == null || string.IsNullOrWhiteSpace(chatImage.ImageFilePath))
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.Error + ", " + AppResources.TryAgain, 2);
                    return;
                }
                DependencyService.Get<IClipboard>().CopyImageToClipboard(chatImage.ImageFilePath);
                DeviceControlManager.Instance.ShowToast(AppResources.CopySuccess, 2);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatViewModel - CopyChatImage ERROR: " + ex.Message);
            }
        }

        public void SaveChatImage(ChatImage chatImage)
        {
            // The image manager tells the user when it is saved.
            if (!ChatManager.Instance.SaveChatImage(chatImage))
            {
                DeviceControlManager.Instance.ShowToast(AppResources.SaveImageError, 2);
            }
        }

        /// <summary>
        /// A thumbnail of a picture or video in this room is on the phone now: its row is drawn
        /// again.
        /// </summary>
        public void HandleThumbnailDownloaded(ThumbnailDownloadedEventArgs e)
        {
            try
            {
                if (e == null)
                {
                    return;
                }

                // ChatImageId holds either a ChatImage id or a ChatFile id, depending on the
                // message type. The type is matched as well so an image and a file with the same
                // id are not confused.
                foreach (ChatItemTemplate chatItem in _chatItemCollection.Where(x => x.Message != null && x.Message.ChatImageId == e.FileID).ToList())
                {
                    bool isImage = chatItem.Message.MessageType == ChatFileType.Image || chatItem.Message.Subject == Strings.Instance.XmppSubjectImage;
                    if (isImage == (e.Type == ChatFileType.Image))
                    {
                        // Assigning the same message back is what makes the row draw again.
                        chatItem.Message = chatItem.Message;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatViewModel - HandleThumbnailDownloaded ERROR: " + ex.Message);
            }
        }

        #endregion

        #region Chat keyboard extras

        /// <summary>
        /// Opens the phone's gallery; the pictures chosen there are sent to the open room
        /// (ChatManager.CurrentChatRoom) when the gallery returns them.
        /// </summary>
        public void HandlePhotosButtonTapped()
        {
            try
            {
                IsNavigatingForward = true;
                // Nothing is sent here, and at most 9 pictures can be chosen.
                DeviceControlManager.Instance.PickMultiplePhotos(MAX_PHOTOS_TO_SEND);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatViewModel - HandlePhotosButtonTapped ERROR: " + ex.Message);
            }
        }

        public async void HandleCameraButtonTapped()
        {
            try
            {
                IsNavigatingForward = true;
                string path = await DeviceControlManager.Instance.TakePhoto();
                if (!string.IsNullOrWhiteSpace(path))
                {
                    // A photo from the camera goes through the same sender as gallery pictures, as
                    // a list of one.
                    ChatManager.Instance.SendMultipleImages(new List<string> { path }, ChatRoom);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatViewModel - HandleCameraButtonTapped ERROR: " + ex.Message);
            }
        }

        public async void HandleFileButtonTapped()
        {
            try
            {
                IsNavigatingForward = true;
                FileResult fileResult = await DeviceControlManager.Instance.PickFile2();
                if (fileResult != null)
                {
                    // A plain file has no duration and no thumbnail.
                    ChatManager.Instance.SendFile(fileResult, ChatRoom, 0, string.Empty, string.Empty, fileResult.FileName);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatViewModel - HandleFileButtonTapped ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Picks a video, shrinks it to the send limit, uploads its thumbnail and sends it.
        /// </summary>
        public async void HandleVideoButtonTapped()
        {
            try
            {
                IsNavigatingForward = true;
                string path = await DeviceControlManager.Instance.PickVideo();
                if (string.IsNullOrWhiteSpace(path))
                {
                    return;
                }

                // The finally resets IsBusy on every exit, including the early returns.
                IsBusy = true;
                var videoManager = new VideoManager();
                CompressVideoResult result = await videoManager.CompressVideo(path);
                if (result == null || result.Video == null)
                {
                    // Code -2 shows the unsupported type message. Any other failure, a null result
                    // included, shows the size limit. The int cast truncates the limit, so 25.5
                    // would show as 25.
                    DeviceControlManager.Instance.ShowToast(result?.Code == -2 ? AppResources.FileTypeNotSupportedError : String.Format(AppResources.FileSizeTooBigError, (int)FileHelper.MAX_SEND_VIDEO_SIZE_MB), 4);
                    return;
                }

                string thumbnailPath = result.Video.Thumbnail;
                // Without a thumbnail the upload is skipped and the URL stays empty.
                string thumbnailUrl = string.IsNullOrWhiteSpace(thumbnailPath) ? string.Empty : await videoManager.UploadThumbnail(thumbnailPath);

                // The video is sent under a random file name rather than the name it was picked
                // with.
                ChatManager.Instance.SendFile(new FileResult(result.Video.FilePath), ChatRoom, (int)result.Video.DurationMS, thumbnailUrl, thumbnailPath, Utils.GenerateRandomFileName(""));
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatViewModel - HandleVideoButtonTapped ERROR: " + ex.ToString());
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Opens the map to choose the place that is sent to this room.
        /// </summary>
        public async void HandleLocationButtonTapped()
        {
            try
            {
                IsNavigatingForward = true;
                // The subtitle is passed as it reads at this moment.
                await Application.Current.MainPage.Navigation.PushAsync(new Views.GoogleMapSelectLocationPage(ChatRoom, Subtitle));
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatViewModel - HandleLocationButtonTapped ERROR: " + ex.Message);
            }
        }

        #endregion

        #region Title

        /// <summary>
        /// The room's name (the alias given to a contact first); a group shows how many members
        /// it has.
        /// </summary>
        public void OnUpdatePageTitle(object sender, EventArgs e)
        {
            try
            {
                string title = GetRoomTitle();
                // With no members listed, the count is left off rather than showing (0). For
                // example, "Team" with 5 members becomes "Team (5)".
                if (ChatRoom.IsGroupChat && GroupChatManager.Instance.CurrentGroupChatMembers.Count > 0)
                {
                    title += " (" + GroupChatManager.Instance.CurrentGroupChatMembers.Count + ")";
                }
                Title = title;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatViewModel - OnUpdatePageTitle ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Under a one-to-one chat's title: "online", or when the friend was last seen (asked from
        /// the server; the answer comes through ChatManager's subtitle).
        /// </summary>
        void UpdateSubtitle()
        {
            if (ChatRoom.IsGroupChat || ChatRoom.IsPeopleNearbyGroupChatRoom || App.XmppHelper == null)
            {
                return;
            }

            // Online is known locally, so no request goes to the server.
            if (App.XmppHelper.IsUserOnline(ChatRoom.FriendJidBare))
            {
                ChatManager.Instance.UpdateChatPageSubtitle(AppResources.Online);
                return;
            }

            // Read before the request so the callback updates the contact found now.
            ElroniaContact contact = ChatRoomContact;
            App.XmppHelper.GetLoginAndLogoutTimes(ChatRoom.FriendJidBare, (s, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // Both times are needed. Without them the subtitle stays as it is.
                        if (e == null || string.IsNullOrWhiteSpace(e.LastLogin) || string.IsNullOrWhiteSpace(e.LastLogout))
                        {
                            return;
                        }
                        if (contact != null)
                        {
                            // Keeps the contact's last activity.
                            XmppVCardHelper.UpdateLastLoginOrLogoutTime(contact, e.LastLogin, e.LastLogout);
                        }
                        // The answer can arrive after the user has left the room or the friend has
                        // come online. It is applied only if this room is still current and the
                        // friend is still offline.
                        if (ChatManager.Instance.CurrentChatRoom?.id == ChatRoom.id && !App.XmppHelper.IsUserOnline(ChatRoom.FriendJidBare))
                        {
                            // The later of the two times is shown, and on a tie the login.
                            // DateTime.Parse throws on an unparsable time, which the catch below
                            // logs.
                            string lastSeen = DateTime.Parse(e.LastLogin).CompareTo(DateTime.Parse(e.LastLogout)) >= 0 ? e.LastLogin : e.LastLogout;
                            ChatManager.Instance.UpdateChatPageSubtitle(TimeStampManager.Instance.GetLastSeenTime(lastSeen));
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("ChatViewModel - UpdateSubtitle callback ERROR: " + ex.Message);
                    }
                });
            });
        }

        string GetRoomTitle()
        {
            if (ChatRoom == null)
            {
                return string.Empty;
            }
            // An alias made only of whitespace counts as none.
            return string.IsNullOrWhiteSpace(ChatRoom.AliasName) ? ChatRoom.RoomName : ChatRoom.AliasName;
        }

        #endregion

        #region Chat list rows

        static ChatItemTemplate CreateChatItem(ChatMessage chatMessage)
        {
            return new ChatItemTemplate { Type = ChatItemTemplateType.Message, Message = chatMessage };
        }

        ChatMessage GetFirstMessage()
        {
            // The helper's CurrentFirstMessage comes first. The first message row is used only
            // when that is null.
            return _messageListHelper.CurrentFirstMessage?.Message ?? GetFirstChatItem()?.Message;
        }

        ChatItemTemplate GetFirstChatItem()
        {
            return _chatItemCollection.Where(x => x.Type == ChatItemTemplateType.Message && x.Message != null).FirstOrDefault();
        }

        /// <summary>
        /// Puts a message row in time order among the message rows; one newer than all goes after
        /// the last message row, so rows the page adds at the end (not a friend) stay last.
        /// </summary>
        void InsertChatItem(ChatItemTemplate chatItem)
        {
            // A new row goes after the last message row whose time is the same or earlier, so
            // equal times keep their arrival order. For example, rows at 100, 200 and 300 take a
            // new 200 at index 2. When no row is older, the new one goes to index 0.
            int index = 0;
            for (int i = 0; i < _chatItemCollection.Count; i++)
            {
                ChatMessage other = _chatItemCollection[i].Message;
                if (_chatItemCollection[i].Type != ChatItemTemplateType.Message || other == null)
                {
                    continue;
                }
                if (CompareTimeStamps(other.TimeStamp, chatItem.Message.TimeStamp) <= 0)
                {
                    index = i + 1;
                }
            }
            _chatItemCollection.Insert(index, chatItem);
        }

        /// <summary>
        /// Time stamps are milliseconds since 1970 as text; compared as numbers when both are.
        /// </summary>
        public static int CompareTimeStamps(string a, string b)
        {
            // Numeric text is compared as numbers, so "999" sorts before "1000", which ordinal
            // order would put the other way round. Anything else falls back to ordinal order, with
            // null treated as empty.
            if (double.TryParse(a, out double x) && double.TryParse(b, out double y))
            {
                return x.CompareTo(y);
            }
            return string.CompareOrdinal(a ?? string.Empty, b ?? string.Empty);
        }

        void RemoveChatItem(ChatMessage chatMessage)
        {
            // Rows match by reference, or by id when the id is above 0. A message never stored has
            // id 0 and matches only by reference.
            ChatItemTemplate chatItem = _chatItemCollection.Where(x => x.Message != null
                                                                     && (ReferenceEquals(x.Message, chatMessage) || (chatMessage.id > 0 && x.Message.id == chatMessage.id)))
                                                           .FirstOrDefault();
            if (chatItem != null)
            {
                // Cleared so GetFirstMessage does not keep using a removed row.
                if (_messageListHelper.CurrentFirstMessage == chatItem)
                {
                    _messageListHelper.CurrentFirstMessage = null;
                }
                _chatItemCollection.Remove(chatItem);
            }
        }

        void DeleteChatMessageAndItsMedia(ChatMessage chatMessage)
        {
            // Same rule as HandleThumbnailDownloaded: an image or an image subject means a
            // ChatImage, anything else means a ChatFile.
            if (chatMessage.ChatImageId > 0)
            {
                if (chatMessage.MessageType == ChatFileType.Image || chatMessage.Subject == Strings.Instance.XmppSubjectImage)
                {
                    App.ElroniaDB.DeleteChatImage(chatMessage.ChatImageId);
                    // The open room's cached media lists are kept in step with the database.
                    ChatImage chatImage = ChatManager.Instance.CurrentChatRoomChatImages.Where(x => x.id == chatMessage.ChatImageId).FirstOrDefault();
                    if (chatImage != null)
                    {
                        ChatManager.Instance.CurrentChatRoomChatImages.Remove(chatImage);
                    }
                }
                else
                {
                    App.ElroniaDB.DeleteChatFile(chatMessage.ChatImageId);
                    ChatFile chatFile = ChatManager.Instance.CurrentChatRoomChatFiles.Where(x => x.id == chatMessage.ChatImageId).FirstOrDefault();
                    if (chatFile != null)
                    {
                        ChatManager.Instance.CurrentChatRoomChatFiles.Remove(chatFile);
                    }
                }
            }

            // A message with id 0 was never stored and has no row to delete.
            if (chatMessage.id > 0)
            {
                App.ElroniaDB.DeleteMessage(chatMessage.id);
            }
        }

        /// <summary>
        /// The chat history shows the room's latest message that is left.
        /// </summary>
        void UpdateRoomLatestMessage()
        {
            ChatMessage latestMessage = App.ElroniaDB.GetLatestChatMessageByRoomId(ChatRoom.id);
            // A room with no messages left shows an empty latest message.
            ChatRoom.LatestMessage = latestMessage == null ? string.Empty : GetLatestMessageText(latestMessage);
            App.ElroniaDB.AddChatRoom(ChatRoom);
            ChatManager.Instance.UpdateChatRoom(ChatRoom);
        }

        static string GetLatestMessageText(ChatMessage chatMessage)
        {
            string subject = chatMessage.Subject ?? string.Empty;
            // Order matters: e-mail first, then the media subjects, then links. Voice messages
            // show as [File].
            if (chatMessage.IsEmail)
                return AppResources.Email;
            if (subject == Strings.Instance.XmppSubjectImage)
                return AppResources.LastMessageImagePlaceholder;
            if (subject == Strings.Instance.XmppSubjectVideo)
                return "[" + AppResources.Video + "]";
            if (subject == Strings.Instance.XmppSubjectFile || subject == Strings.Instance.XmppSubjectVoice)
                return "[" + AppResources.File + "]";
            if (subject == Strings.Instance.XmppSubjectLocation)
                return "[" + AppResources.Location + "]";
            if (chatMessage.HasUrl)
                return AppResources.LastMessageUrlPlaceholder;
            return chatMessage.Message;
        }

        #endregion

        #region Events of the managers

        void AttachEvents()
        {
            if (_areEventsAttached)
            {
                return;
            }
            _areEventsAttached = true;

            ChatManager.Instance.CurrentChatRoomMessageAdded += OnCurrentChatRoomMessageAdded;
            ChatManager.Instance.CurrentChatRoomMessageDeleted += OnCurrentChatRoomMessageDeleted;
            ChatManager.Instance.PropertyChanged += OnChatManagerPropertyChanged;
            ChatRoom.PropertyChanged += OnChatRoomPropertyChanged;
            // Member changes are followed only for group rooms, where they change the title.
            if (ChatRoom.IsGroupChat)
            {
                GroupChatManager.Instance.CurrentGroupChatMembers.CollectionChanged += OnGroupChatMembersChanged;
            }
        }

        void OnCurrentChatRoomMessageAdded(object sender, ChatMessage chatMessage)
        {
            // ChatManager raises this for every room, so messages of other rooms are dropped.
            if (chatMessage == null || chatMessage.ChatRoomId != ChatRoom.id)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Same match as RemoveChatItem, so a message already loaded from the database
                    // or the archive is not added twice.
                    bool isShown = _chatItemCollection.Any(x => x.Message != null
                                                              && (ReferenceEquals(x.Message, chatMessage) || (chatMessage.id > 0 && x.Message.id == chatMessage.id)));
                    if (!isShown)
                    {
                        InsertChatItem(CreateChatItem(chatMessage));
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("ChatViewModel - OnCurrentChatRoomMessageAdded ERROR: " + ex.Message);
                }
            });
        }

        void OnCurrentChatRoomMessageDeleted(object sender, ChatMessage chatMessage)
        {
            if (chatMessage == null || chatMessage.ChatRoomId != ChatRoom.id)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    RemoveChatItem(chatMessage);
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("ChatViewModel - OnCurrentChatRoomMessageDeleted ERROR: " + ex.Message);
                }
            });
        }

        void OnChatManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The subtitle lives in ChatManager and is shared, so it is applied only while this
            // room is the current one.
            if (e.PropertyName == nameof(ChatManager.CurrentChatPageSubtitle) && ChatManager.Instance.CurrentChatRoom?.id == ChatRoom.id)
            {
                string subtitle = ChatManager.Instance.CurrentChatPageSubtitle;
                // An empty subtitle becomes the same single space the constructor uses.
                Subtitle = string.IsNullOrEmpty(subtitle) ? " " : subtitle;
            }
        }

        void OnChatRoomPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ChatRoom.RoomName))
            {
                // A contact's vCard renames its room off the UI thread.
                Device.BeginInvokeOnMainThread(() => OnUpdatePageTitle(this, EventArgs.Empty));
            }
        }

        void OnGroupChatMembersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The title is rebuilt on the UI thread, since the count it shows changes with the
            // members.
            Device.BeginInvokeOnMainThread(() => OnUpdatePageTitle(this, EventArgs.Empty));
        }

        #endregion
    }
}
