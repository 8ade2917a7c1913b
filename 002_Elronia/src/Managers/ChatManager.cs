using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Elronia.Helpers;
using Elronia.Interfaces;
using Elronia.Models;
using Elronia.Models.EventArgs;
using Elronia.Models.Json;
using Elronia.Resx;
using Elronia.ViewModels;
using Elronia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace Elronia.Managers
{
    /// <summary>
    /// The chat rooms of the chat history and the room that is open, with its images and files.
    /// Sends text, images, files, voice, video and locations through the XMPP helper and the
    /// upload calls of the app's API, stores every message with its state, and takes the
    /// messages, receipts and deletes that the XMPP helper receives.
    /// </summary>
    public class ChatManager : BaseViewModel
    {
        #region Private Constants

        /// <summary>
        /// This is the attempt count and the per-call timeout in seconds passed to the base64
        /// uploads. The stream upload takes only its own, longer timeout.
        /// </summary>
        private const int UPLOAD_MAX_ATTEMPTS = 3;
        private const int UPLOAD_TIMEOUT_SECONDS = 30;
        private const int UPLOAD_STREAM_TIMEOUT_SECONDS = 120;

        #endregion


        #region Private Variables

        /// <summary>
        /// The instance is created once when the type is first used; the private constructor makes
        /// it the only one.
        /// </summary>
        static ChatManager _instance = new ChatManager();

        ObservableCollection<ChatRoom> _chatRooms;
        ChatRoom _currentChatRoom;
        ObservableCollection<ChatImage> _currentChatRoomChatImages = new ObservableCollection<ChatImage>();
        ObservableCollection<ChatFile> _currentChatRoomChatFiles = new ObservableCollection<ChatFile>();
        string _currentChatPageSubtitle = string.Empty;
        readonly MessageDraftHelper _messageDraftHelper = new MessageDraftHelper();
        readonly VerificationHelper _verification = new VerificationHelper();
        /// <summary>
        /// Messages sent in this session by their XMPP id, so that a receipt changes the very
        /// object that the chat page shows.
        /// </summary>
        readonly Dictionary<string, ChatMessage> _sentMessages = new Dictionary<string, ChatMessage>();
        /// <summary>
        /// This is the helper whose connection events are attached, so a new App.XmppHelper gets
        /// them moved over exactly once.
        /// </summary>
        IXMPPHelper _xmppHelperWithEvents;

        #endregion


        #region Constructors

        private ChatManager()
        {
            SendFileTasks = new Dictionary<string, CancellationTokenSource>();
        }

        #endregion


        #region Properties

        public static ChatManager Instance { get { return _instance; } }

        /// <summary>
        /// The rooms of the chat history, newest message first. Loaded from the database on first
        /// use; official rooms that are switched off in Settings are left out.
        /// </summary>
        public ObservableCollection<ChatRoom> ChatRooms
        {
            get
            {
                // The field is set before loading, so the history is loaded only on the first
                // read.
                if (_chatRooms == null)
                {
                    _chatRooms = new ObservableCollection<ChatRoom>();
                    LoadChatRooms(false);
                }
                return _chatRooms;
            }
        }

        /// <summary>
        /// The room whose chat page is open, or null. Setting it loads the room's images and
        /// files and clears the page subtitle.
        /// </summary>
        public ChatRoom CurrentChatRoom
        {
            get { return _currentChatRoom; }
            set
            {
                _currentChatRoom = value;
                // A null room leaves an empty draft.
                _messageDraftHelper.DraftText = value == null ? string.Empty : value.DraftText;
                // This runs after the field is set, because it reads _currentChatRoom.
                LoadCurrentChatRoomImagesAndFiles();
                UpdateChatPageSubtitle(string.Empty);
                GroupChatManager.Instance.OnCurrentChatRoomChanged(value);
                // This is raised last, so listeners see the room's images, files and subtitle
                // already in place.
                OnPropertyChanged(nameof(CurrentChatRoom));
            }
        }

        public ObservableCollection<ChatImage> CurrentChatRoomChatImages { get { return _currentChatRoomChatImages; } }

        public ObservableCollection<ChatFile> CurrentChatRoomChatFiles { get { return _currentChatRoomChatFiles; } }

        /// <summary>
        /// Uploads that are running, by the time stamp of their message, so they can be cancelled.
        /// </summary>
        public Dictionary<string, CancellationTokenSource> SendFileTasks { get; private set; }

        public VerificationHelper Verification { get { return _verification; } }

        XmppConnectionStatus _connectionStatus;
        /// <summary>
        /// The chat server link as the XMPP helper last reported it (the network banner and the
        /// Me page show it).
        /// </summary>
        public XmppConnectionStatus ConnectionStatus
        {
            get { return _connectionStatus; }
            set { _connectionStatus = value; OnPropertyChanged(nameof(ConnectionStatus)); }
        }

        /// <summary>
        /// The return key of the chat box: on Windows it sends, on phones it starts a new line.
        /// </summary>
        public ReturnType ReturnKey
        {
            get { return Device.RuntimePlatform == Device.UWP ? ReturnType.Send : ReturnType.Default; }
        }

        /// <summary>
        /// The line under the title of the open chat page ("online", last seen ...).
        /// </summary>
        public string CurrentChatPageSubtitle
        {
            get { return _currentChatPageSubtitle; }
            private set
            {
                _currentChatPageSubtitle = value;
                OnPropertyChanged(nameof(CurrentChatPageSubtitle));
            }
        }

        #endregion


        #region Events

        public event EventHandler<ThumbnailDownloadedEventArgs> ThumbnailDownloaded;

        /// <summary>
        /// A message was stored in the room that is open (sent or received).
        /// </summary>
        public event EventHandler<ChatMessage> CurrentChatRoomMessageAdded;

        /// <summary>
        /// A message of the room that is open was deleted by its sender.
        /// </summary>
        public event EventHandler<ChatMessage> CurrentChatRoomMessageDeleted;

        #endregion


        #region Chat rooms

        public void LoadChatRooms(bool forceReload)
        {
            try
            {
                // A history that is already filled is kept unless forceReload is set. An empty one
                // is loaded again on every call.
                if (_chatRooms == null)
                {
                    _chatRooms = new ObservableCollection<ChatRoom>();
                }
                else if (!forceReload && _chatRooms.Count > 0)
                {
                    return;
                }

                // The list is cleared before the database check, so without a database it ends
                // empty rather than stale.
                _chatRooms.Clear();

                if (App.ElroniaDB == null)
                {
                    return;
                }

                foreach (ChatRoom chatRoom in App.ElroniaDB.GetChatRooms())
                {
                    if (IsChatRoomShown(chatRoom))
                    {
                        _chatRooms.Add(chatRoom);
                    }
                }

                // AttachXmppEvents does nothing while App.XmppHelper is the same object, so
                // repeated loads add no handlers.
                AttachXmppEvents();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatManager - LoadChatRooms ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Puts the room into the chat history, or refreshes it there. A room that is already in
        /// the list (same id or jid) is replaced by this object.
        /// </summary>
        public void UpdateChatRoom(ChatRoom chatRoom, bool shouldMoveToTop = false, bool shouldRefreshRoomTile = true, bool shouldSaveToDatabase = false)
        {
            try
            {
                if (chatRoom == null)
                {
                    return;
                }

                if (shouldSaveToDatabase)
                {
                    // The id returned by AddChatRoom is not read here; a room still at id 0 takes
                    // the listed room's id below.
                    App.ElroniaDB.AddChatRoom(chatRoom);
                }

                var chatRooms = ChatRooms;
                // The match is by reference, by a non-zero id or by jid.
                int index = IndexOfChatRoom(chatRoom);

                if (index >= 0 && chatRoom.id == 0)
                {
                    // The jid is stored already (AddChatRoom keeps the first row of a jid): same room.
                    chatRoom.id = chatRooms[index].id;
                }

                if (index < 0)
                {
                    // A room whose type Settings hides is not listed, though with
                    // shouldSaveToDatabase it has been stored already.
                    if (!IsChatRoomShown(chatRoom))
                    {
                        return;
                    }
                    // Without shouldMoveToTop, the room goes where its LatestMessageTime places
                    // it.
                    chatRooms.Insert(shouldMoveToTop ? 0 : SortedIndexOf(chatRoom), chatRoom);
                }
                else if (shouldMoveToTop && index != 0)
                {
                    // Moving also swaps the listed object for this one.
                    chatRooms.RemoveAt(index);
                    chatRooms.Insert(0, chatRoom);
                }
                else if (shouldRefreshRoomTile || !ReferenceEquals(chatRooms[index], chatRoom))
                {
                    // Replacing the item redraws its tile in the list.
                    chatRooms[index] = chatRoom;
                }

                // The open room is repointed to the new object without going through the
                // CurrentChatRoom setter. Its images, files, draft and subtitle are therefore not
                // reloaded and no PropertyChanged is raised.
                if (_currentChatRoom != null && _currentChatRoom != chatRoom && IsSameChatRoom(_currentChatRoom, chatRoom))
                {
                    _currentChatRoom = chatRoom;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatManager - UpdateChatRoom ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Shows a room that Settings switched back on, and keeps that choice.
        /// </summary>
        public void ShowChatRoom(ChatRoom chatRoom)
        {
            try
            {
                // A null room, or a type without a switch, changes no setting.
                SetChatRoomShown(chatRoom, true);
                if (chatRoom != null && IndexOfChatRoom(chatRoom) < 0)
                {
                    // The room goes back at its sorted place, not on top.
                    ChatRooms.Insert(SortedIndexOf(chatRoom), chatRoom);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatManager - ShowChatRoom ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Takes a room out of the chat history without deleting it; a room that Settings
        /// shows or hides stays hidden.
        /// </summary>
        public void HideChatRoom(ChatRoom chatRoom)
        {
            try
            {
                SetChatRoomShown(chatRoom, false);
                // A room type without a switch is only taken out of the list, and a forced reload
                // brings it back.
                int index = chatRoom == null ? -1 : IndexOfChatRoom(chatRoom);
                if (index >= 0)
                {
                    ChatRooms.RemoveAt(index);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatManager - HideChatRoom ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the room, its messages and members from the database and the chat history.
        /// </summary>
        public void DeleteChatRoom(ChatRoom chatRoom)
        {
            try
            {
                if (chatRoom == null)
                {
                    return;
                }

                // The count is read before the room is removed. A room with 4 unread messages
                // sends (0, -4), the reverse of the (0, 1) added for each unread message.
                int unreadMessageCount = chatRoom.UnreadMessageCount;

                // For a room type with a Settings switch, hiding also turns that switch off.
                HideChatRoom(chatRoom);

                // A room with id 0 was never stored, so only the list held it.
                if (chatRoom.id > 0)
                {
                    App.ElroniaDB.DeleteChatRoom(chatRoom.id);
                }

                if (unreadMessageCount > 0)
                {
                    App.TabbedPageHelper?.UpdateBadgeCount(new Tuple<int, int>(0, -1 * unreadMessageCount));
                }

                if (_currentChatRoom != null && IsSameChatRoom(_currentChatRoom, chatRoom))
                {
                    // The room is cleared through the setter, so the page's images, files, draft
                    // and subtitle are reset as well.
                    CurrentChatRoom = null;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatManager - DeleteChatRoom ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Sets the room's unread count to zero and stores it. The callers take the count off the
        /// badges first.
        /// </summary>
        public void ClearUnreadMessageCount(ChatRoom chatRoom)
        {
            try
            {
                // Nothing is written when the count is already zero.
                if (chatRoom != null && chatRoom.UnreadMessageCount != 0)
                {
                    chatRoom.UnreadMessageCount = 0;
                    App.ElroniaDB.AddChatRoom(chatRoom);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatManager - ClearUnreadMessageCount ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// The one-to-one room with the contact: from the chat history, else from the database,
        /// else a new room that is stored and put on top of the history.
        /// </summary>
        public ChatRoom GetOrCreateChatRoomWithContact(ElroniaContact contact)
        {
            try
            {
                if (contact == null || string.IsNullOrWhiteSpace(contact.BareJid))
                {
                    return null;
                }

                // The history is checked first, so the listed object is returned and not a second
                // copy from the database.
                ChatRoom chatRoom = ChatRooms.Where(x => x.FriendJidBare == contact.BareJid).FirstOrDefault()
                                    ?? App.ElroniaDB.GetChatRoomByJidBare(contact.BareJid);

                if (chatRoom == null)
                {
                    chatRoom = new ChatRoom
                    {
                        id = 0,
                        MyJidBare = App.User.JidBare,
                        FriendJidBare = contact.BareJid,
                        RoomName = contact.DisplayName,
                        AliasName = contact.Alias,
                        RoomImageUrl = contact.AvatarUrl,
                        RoomImageFilePath = contact.AvatarFilePath,
                        LatestMessage = string.Empty,
                        LatestMessageTime = TimeStampManager.Instance.GetCurrentTimeStamp()
                    };
                    chatRoom.id = App.ElroniaDB.AddChatRoom(chatRoom);
                    // An id of 0 or less means the room was not stored; it is then neither listed
                    // nor returned.
                    if (chatRoom.id <= 0)
                    {
                        return null;
                    }
                    UpdateChatRoom(chatRoom, true);
                }
                else if (IndexOfChatRoom(chatRoom) < 0)
                {
                    // A stored but unlisted room is passed on, and UpdateChatRoom still keeps it
                    // out if Settings hides its type.
                    UpdateChatRoom(chatRoom);
                }

                return chatRoom;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatManager - GetOrCreateChatRoomWithContact ERROR: " + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Opens the page that starts a new chat (the floating button and the toolbar item).
        /// </summary>
        public void HandleNavigateToSelectNewChatPage(object sender, EventArgs e)
        {
            // The work runs on the main thread, and this handler returns before the page is
            // pushed. Errors are logged, not thrown.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    if (!Verification.IsVerified)
                    {
                        Verification.DisplayVerificationAlert();
                        return;
                    }

                    await Application.Current.MainPage.Navigation.PushAsync(new SelectNewChatPage(false));
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("ChatManager - HandleNavigateToSelectNewChatPage ERROR: " + ex.Message);
                }
            });
        }

        public void UpdateChatPageSubtitle(string subtitle)
        {
            CurrentChatPageSubtitle = subtitle ?? string.Empty;
        }

        #endregion


        #region Drafts

        public void SetDraftText(string draftText)
        {
            // This is kept in memory only; UpdateDraftTextAndSaveToDatabase writes it to the room.
            _messageDraftHelper.DraftText = draftText;
        }

        /// <summary>
        /// Stores what is typed in the open room as its draft.
        /// </summary>
        public void UpdateDraftTextAndSaveToDatabase()
        {
            _messageDraftHelper.SetChatRoomDraftText(_currentChatRoom);
        }

        public void ClearDraftTextAndSaveToDatabase()
        {
            _messageDraftHelper.DraftText = string.Empty;
            _messageDraftHelper.ClearChatRoomDraftText(_currentChatRoom);
        }

        #endregion


        #region Sending

        /// <summary>
        /// Sends a text (or a message of the given subject) to the room.
        /// </summary>
        public void SendMessage(string subject, string text, ChatRoom chatRoom)
        {
            try
            {
                // Blank or whitespace-only text is neither stored nor sent.
                if (chatRoom == null || string.IsNullOrWhiteSpace(text))
                {
                    return;
                }

                ChatMessage chatMessage = CreateOutgoingMessage(subject, text, chatRoom);
                // Links are checked before storing, so HasUrl is in the stored row and the history
                // shows the link placeholder.
                ChatUrlManager.Instance.CheckForUrls(chatMessage);

                // The message is stored and shown as Unsent before it is sent, so it is on screen
                // even when there is no connection.
                AddOutgoingMessage(chatMessage, chatRoom);
                SendChatMessage(chatMessage, true, true, false);

                if (chatMessage.HasUrl)
                {
                    // The page title is fetched without waiting; the message goes out without it.
                    _ = ChatUrlManager.Instance.UpdateMessageWithWebPageTitle(chatMessage);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatManager - SendMessage ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Sends a message that is stored (or stores it first). Without a connection it stays
        /// Unsent and goes out when the connection is back.
        /// </summary>
        public void SendChatMessage(ChatMessage chatMessage, bool requestReceipt, bool shouldSendPushNotification, bool isResend)
        {
            try
            {
                if (chatMessage == null)
                {
                    return;
                }

                AttachXmppEvents();

                if (!string.IsNullOrWhiteSpace(chatMessage.XmppMessageId))
                {
                    // Every message with an id is remembered, and entries leave only on
                    // ReceivedByUser or on delete. Later receipts and resends therefore change
                    // this very object.
                    _sentMessages[chatMessage.XmppMessageId] = chatMessage;
                }

                // Resends count as attempts as well.
                chatMessage.TotalSendAttempts++;

                if (App.XmppHelper != null && App.XmppHelper.IsStreamActive())
                {
                    App.XmppHelper.SendMessage(chatMessage, GetExtraTags(chatMessage), requestReceipt, shouldSendPushNotification, isResend);
                    // A resend of a message the server or the contact already confirmed keeps that
                    // state instead of falling back to SentToServer.
                    if (chatMessage.NetworkState != NetworkState.ReceivedByServer && chatMessage.NetworkState != NetworkState.ReceivedByUser)
                    {
                        chatMessage.NetworkState = NetworkState.SentToServer;
                    }
                }
                else
                {
                    // The Unsent state is what OnXmppConnected looks for when it sends again.
                    chatMessage.NetworkState = NetworkState.Unsent;
                }

                App.ElroniaDB.AddMessage(chatMessage);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatManager - SendChatMessage ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Stores each picture as an image message and uploads it; the message goes out once the
        /// upload gave its address.
        /// </summary>
        public void SendMultipleImages(List<string> imageFilePaths, ChatRoom chatRoom)
        {
            try
            {
                if (chatRoom == null || imageFilePaths == null)
                {
                    return;
                }

                foreach (string imageFilePath in imageFilePaths.Where(x => !string.IsNullOrWhiteSpace(x)))
                {
                    // The body stays empty until the upload returns the image's address.
                    ChatMessage chatMessage = CreateOutgoingMessage(Strings.Instance.XmppSubjectImage, string.Empty, chatRoom);
                    chatMessage.MessageType = ChatFileType.Image;
                    chatMessage.ImageState = ChatImageUploadState.Uploading;

                    ChatImage chatImage = new ChatImage
                    {
                        FromJidBare = chatMessage.FromJidBare,
                        FromJidUser = chatMessage.FromJidUser,
                        ToJidBare = chatMessage.ToJidBare,
                        ToJidUser = chatMessage.ToJidUser,
                        SmallImageFilePath = imageFilePath,
                        ImageFilePath = imageFilePath,
                        Time = chatMessage.TimeStamp
                    };
                    // The image row is stored first, so its id can go into ChatImageId.
                    App.ElroniaDB.AddChatImage(chatImage);
                    chatMessage.ChatImageId = chatImage.id;

                    if (IsCurrentChatRoom(chatRoom))
                    {
                        // The open page's gallery shows the picture at once, before the upload
                        // finishes.
                        _currentChatRoomChatImages.Add(chatImage);
                    }

                    AddOutgoingMessage(chatMessage, chatRoom);

                    // Each picture uploads on its own without waiting; a failure sets Fail on that
                    // message only.
                    _ = UploadImageAndSend(chatMessage, chatImage);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatManager - SendMultipleImages ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Tries an image message whose upload failed once more.
        /// </summary>
        public void ResendImage(ChatMessage chatMessage)
        {
            try
            {
                // A null message or an unknown image id ends here with no state change.
                ChatImage chatImage = chatMessage == null ? null : App.ElroniaDB.GetChatImageById(chatMessage.ChatImageId);
                if (chatImage == null)
                {
                    return;
                }

                SetImageState(chatMessage, ChatImageUploadState.Uploading);

                if (!string.IsNullOrWhiteSpace(chatImage.SmallImageUrl))
                {
                    // The upload went through before; only the message was not sent.
                    SetImageState(chatMessage, ChatImageUploadState.Success);
                    SendChatMessage(chatMessage, true, true, true);
                    return;
                }

                // This blocks the calling thread until the upload and the send are done.
                UploadImageAndSend(chatMessage, chatImage).Wait();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatManager - ResendImage ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Sends a file, a voice recording (durationMS) or a video (with its uploaded thumbnail).
        /// The file is stored as a message at once and uploaded; the message goes out with the
        /// file's address.
        /// </summary>
        public async void SendFile(FileResult fileResult, ChatRoom chatRoom, int durationMS, string thumbnailUrl, string thumbnailFilePath, string fileName)
        {
            try
            {
                if (fileResult == null || chatRoom == null)
                {
                    return;
                }

                // A null result means the file could not be read, and nothing is stored.
                FileInformation fileInformation = await FileHelper.GetFileInformation(fileResult);
                if (fileInformation == null)
                {
                    return;
                }

                // A name without an extension gets the file's extension added, so "report" takes
                // the extension of the picked file. A blank name uses the file's own name.
                string name = string.IsNullOrWhiteSpace(fileName) ? fileInformation.FileName
                    : (Path.HasExtension(fileName) ? fileName : fileName + fileInformation.FileExtension);

                ChatMessage chatMessage = CreateOutgoingMessage(GetSubjectOfFileType(fileInformation.Type), string.Empty, chatRoom);
                chatMessage.MessageType = fileInformation.Type;
                chatMessage.ImageState = ChatImageUploadState.Uploading;
                chatMessage.FileInfomation = Utils.GetFileInformation(name, fileInformation.FileSizeInBytes);

                ChatFile chatFile = new ChatFile
                {
                    FromJidBare = chatMessage.FromJidBare,
                    FromJidUser = chatMessage.FromJidUser,
                    ToJidBare = chatMessage.ToJidBare,
                    ToJidUser = chatMessage.ToJidUser,
                    FileName = name,
                    FileType = fileInformation.Type,
                    FileSizeBytes = fileInformation.FileSizeInBytes,
                    FileSize = Math.Round(fileInformation.FileSizeInBytes / 1048576.0, 2),
                    FilePath = fileResult.FullPath,
                    DurationMS = durationMS,
                    ThumbnailURL = thumbnailUrl ?? string.Empty,
                    ThumbnailFilePath = thumbnailFilePath ?? string.Empty,
                    Time = chatMessage.TimeStamp
                };
                App.ElroniaDB.AddChatFile(chatFile);
                // A file row id also goes into ChatImageId; the message type tells which table it
                // refers to.
                chatMessage.ChatImageId = chatFile.id;

                if (IsCurrentChatRoom(chatRoom))
                {
                    _currentChatRoomChatFiles.Add(chatFile);
                }

                AddOutgoingMessage(chatMessage, chatRoom);

                await UploadFileAndSend(chatMessage, chatFile, fileInformation.Base64);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatManager - SendFile ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Tries a file message whose upload failed once more.
        /// </summary>
        public void ResendFile(ChatMessage chatMessage)
        {
            try
            {
                ChatFile chatFile = chatMessage == null ? null : App.ElroniaDB.GetChatFileById(chatMessage.ChatImageId);
                if (chatFile == null)
                {
                    return;
                }

                SetImageState(chatMessage, ChatImageUploadState.Uploading);

                if (!string.IsNullOrWhiteSpace(chatFile.FileUrl))
                {
                    SetImageState(chatMessage, ChatImageUploadState.Success);
                    SendChatMessage(chatMessage, true, true, true);
                    return;
                }

                string base64 = null;
                // Documents are read again from FilePath. Audio and video pass null, so the upload
                // takes the stream path.
                if (chatFile.FileType != ChatFileType.Audio && chatFile.FileType != ChatFileType.Video)
                {
                    base64 = Convert.ToBase64String(File.ReadAllBytes(chatFile.FilePath));
                }

                UploadFileAndSend(chatMessage, chatFile, base64).Wait();
            }
            catch (Exception ex)
            {
                // Here a read or upload error marks the message Fail.
                if (chatMessage != null)
                {
                    SetImageState(chatMessage, ChatImageUploadState.Fail);
                }
                LogManager.Instance.Log("ChatManager - ResendFile ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Sends the chosen place as a location message (ChatLocation JSON).
        /// </summary>
        public void SendLocation(LocationSearchResult location, ChatRoom chatRoom)
        {
            try
            {
                // Point is nullable; without coordinates nothing is sent.
                if (location == null || location.Point == null || chatRoom == null)
                {
                    return;
                }

                var chatLocation = new ChatLocation
                {
                    latitude = location.Point.Value.X,
                    longtitude = location.Point.Value.Y,
                    address = location.Description,
                    isLive = location.IsLiveLocation,
                    googlePlaceInfo = location.GooglePlaceInfo,
                    bingInfo = location.BingInfo,
                    baiduInfo = location.BaiduInfo
                };

                ChatMessage chatMessage = CreateOutgoingMessage(Strings.Instance.XmppSubjectLocation, JsonConvert.SerializeObject(chatLocation), chatRoom);
                chatMessage.LocationLatitude = chatLocation.latitude;
                chatMessage.LocationLongtitude = chatLocation.longtitude;
                // The address is shown as the message's information line.
                chatMessage.FileInfomation = chatLocation.address;

                AddOutgoingMessage(chatMessage, chatRoom);
                SendChatMessage(chatMessage, true, true, false);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatManager - SendLocation ERROR: " + ex.ToString());
            }
        }

        #endregion


        #region Images and files

        /// <summary>
        /// Saves the full picture to the phone's gallery. Returns whether it was saved.
        /// </summary>
        public bool SaveChatImage(ChatImage chatImage)
        {
            try
            {
                if (chatImage == null || string.IsNullOrWhiteSpace(chatImage.ImageFilePath))
                {
                    return false;
                }

                var imageManager = DependencyService.Get<IImageManager>();
                byte[] imageData = imageManager.FilePathToBytes(chatImage.ImageFilePath);
                // An unreadable or empty picture saves nothing and returns false.
                if (imageData == null || imageData.Length == 0)
                {
                    return false;
                }

                imageManager.SaveImage("IMG_", imageData);
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatManager - SaveChatImage ERROR: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Makes sure the file is on the phone, downloading it when needed; with
        /// saveToDownloads it is also copied to the Downloads folder. Returns whether the file is
        /// there (and was copied).
        /// </summary>
        public async Task<bool> DownloadChatFile(ChatFile chatFile, bool saveToDownloads = false)
        {
            try
            {
                if (chatFile == null)
                {
                    return false;
                }

                // A FilePath means the file is already on the phone. The path is checked again
                // because a download that reports success may still leave it empty.
                bool isDownloaded = !string.IsNullOrWhiteSpace(chatFile.FilePath) || await chatFile.DownloadFileAsync();
                if (!isDownloaded || string.IsNullOrWhiteSpace(chatFile.FilePath))
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.Error + ", " + AppResources.TryAgain, 2);
                    return false;
                }

                if (saveToDownloads)
                {
                    bool isSaved = DependencyService.Get<IFileManager>().CopyFileToDownloadsFolder(chatFile.FilePath);
                    if (!isSaved)
                    {
                        DeviceControlManager.Instance.ShowToast(AppResources.Error, 2);
                    }
                    return isSaved;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatManager - DownloadChatFile ERROR: " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// A picture's or video's thumbnail is on the phone: the open chat page redraws it.
        /// </summary>
        public void OnThumbnailDownloaded(ThumbnailDownloadedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Handlers run on the main thread, and an exception thrown by a handler is
                    // logged.
                    ThumbnailDownloaded?.Invoke(this, e);
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("ChatManager - OnThumbnailDownloaded ERROR: " + ex.Message);
                }
            });
        }

        #endregion


        #region Receiving

        /// <summary>
        /// Stores a received message in its room (creating the room when there is none yet),
        /// moves the room to the top and, unless the room is open, raises its unread count and
        /// the chat tab's badge and notifies. Messages from history (isHistoryMessage) are stored
        /// without unread count or notification.
        /// </summary>
        public void OnMessageReceived(ChatMessage chatMessage, string messageType, string receiptIdReceived, string groupChatServerTime, bool isHistoryMessage)
        {
            try
            {
                if (chatMessage == null || string.IsNullOrEmpty(chatMessage.Message))
                {
                    return; // nothing to show
                }

                // A group room's own notices (invitations, configuration) are no chat messages; the
                // invitation handler of the XMPP helper makes the room.
                if (!chatMessage.IsGroupChatMessage && (chatMessage.FromJidBare ?? string.Empty).EndsWith("@" + Strings.Instance.ElroniaMucDomainName))
                {
                    return;
                }

                // A message whose XMPP id is already stored is dropped, whether it is a redelivery
                // or history. Messages without an id cannot be matched this way.
                if (!string.IsNullOrWhiteSpace(chatMessage.XmppMessageId) && App.ElroniaDB.GetChatMessageByXmppMessageId(chatMessage.XmppMessageId) != null)
                {
                    return; // already stored
                }

                ChatRoom chatRoom = GetOrCreateChatRoomForMessage(chatMessage);
                if (chatRoom == null)
                {
                    LogManager.Instance.Log("ChatManager - OnMessageReceived: no room for message from " + chatMessage.FromJidBare);
                    return;
                }

                // MessageReceived false means this account sent it, for example from another
                // device. Such messages never count as unread.
                bool isSentByMe = !chatMessage.MessageReceived;
                if (isSentByMe && chatMessage.NetworkState == NetworkState.Null)
                {
                    // An own message that reaches this handler has already passed the server, so
                    // an unset state becomes ReceivedByServer.
                    chatMessage.NetworkState = NetworkState.ReceivedByServer;
                }

                if (string.IsNullOrWhiteSpace(chatMessage.TimeStamp))
                {
                    // A message without a time stamp gets the time it was received.
                    chatMessage.TimeStamp = TimeStampManager.Instance.GetCurrentTimeStamp();
                }

                chatMessage.ChatRoomId = chatRoom.id;
                // This runs before AddMessage, so the stored row already holds the type, the media
                // row id and the link flag.
                ReadMessageContent(chatMessage, chatRoom);

                // A negative result means the message was not stored. The room, the badge and the
                // open page are then left untouched.
                if (App.ElroniaDB.AddMessage(chatMessage) < 0)
                {
                    return;
                }

                chatRoom.LatestMessage = GetLatestMessageText(chatMessage);
                chatRoom.LatestMessageTime = chatMessage.TimeStamp;
                // The group room's server time changes only when one is given.
                if (chatMessage.IsGroupChatMessage && !string.IsNullOrWhiteSpace(groupChatServerTime))
                {
                    chatRoom.LatestGroupChatMessageServerTime = groupChatServerTime;
                }

                // The open room counts only while the app is in the foreground. A message for the
                // open room that arrives in the background still counts as unread.
                bool isRoomOpen = IsCurrentChatRoom(chatRoom) && App.IsAppInForeground;
                bool shouldCountAsUnread = !isSentByMe && !isHistoryMessage && !isRoomOpen;
                if (shouldCountAsUnread)
                {
                    chatRoom.AddUnreadMessage();
                }

                // The room is stored before it is moved to the top.
                App.ElroniaDB.AddChatRoom(chatRoom);
                UpdateChatRoom(chatRoom, true);

                if (IsCurrentChatRoom(chatRoom))
                {
                    CurrentChatRoomMessageAdded?.Invoke(this, chatMessage);
                }

                if (shouldCountAsUnread)
                {
                    App.TabbedPageHelper?.UpdateBadgeCount(new Tuple<int, int>(0, 1));
                    DeviceControlManager.Instance.Vibrate(300);
                    // The notification is shown only in the background or with no chat page open.
                    // In the foreground with another room open, the message only raises the badge
                    // and vibrates.
                    if (!App.IsAppInForeground || _currentChatRoom == null)
                    {
                        DeviceControlManager.Instance.HandleNotification(chatRoom.id, GetSenderName(chatMessage, chatRoom), chatMessage);
                    }
                }

                // A link title is fetched only when none came with the message.
                if (chatMessage.HasUrl && string.IsNullOrWhiteSpace(chatMessage.UrlTitle))
                {
                    _ = ChatUrlManager.Instance.UpdateMessageWithWebPageTitle(chatMessage);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatManager - OnMessageReceived ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// The other user's phone confirmed a message.
        /// </summary>
        public void OnReceiptReceived(string fromJidBare, string receiptId)
        {
            // The receipt is matched by message id alone.
            SetNetworkState(receiptId, NetworkState.ReceivedByUser);
        }

        /// <summary>
        /// The server confirmed that it holds a message.
        /// </summary>
        public void OnServerReceiptReceived(string xmppMessageId)
        {
            SetNetworkState(xmppMessageId, NetworkState.ReceivedByServer);
        }

        /// <summary>
        /// A group message of mine came back from the room: the room has it.
        /// </summary>
        public void OnGroupChatReceiptReceived(ChatMessage localStoredMessage, string receiptTimeStamp)
        {
            try
            {
                if (localStoredMessage == null)
                {
                    return;
                }

                // The object sent this session is preferred, so the open page's copy changes too.
                ChatMessage chatMessage = GetSentMessage(localStoredMessage.XmppMessageId) ?? localStoredMessage;
                chatMessage.NetworkState = NetworkState.ReceivedByServer;
                if (!string.IsNullOrWhiteSpace(receiptTimeStamp))
                {
                    chatMessage.GroupChatServerTime = receiptTimeStamp;
                }
                App.ElroniaDB.AddMessage(chatMessage);

                // Only a listed room gets the new server time.
                ChatRoom chatRoom = ChatRooms.Where(x => x.id == chatMessage.ChatRoomId).FirstOrDefault();
                if (chatRoom != null && !string.IsNullOrWhiteSpace(receiptTimeStamp))
                {
                    chatRoom.LatestGroupChatMessageServerTime = receiptTimeStamp;
                    App.ElroniaDB.AddChatRoom(chatRoom);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatManager - OnGroupChatReceiptReceived ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// The sender deleted a message (the body of the delete message is its id): it is
        /// removed, with its picture or file, from its room.
        /// </summary>
        public void OnDeleteMessageReceived(string fromJidBare, string xmppMessageId)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(xmppMessageId))
                {
                    return;
                }

                // Ids that are not stored are ignored.
                ChatMessage chatMessage = App.ElroniaDB.GetChatMessageByXmppMessageId(xmppMessageId);
                if (chatMessage == null)
                {
                    return;
                }

                ChatRoom chatRoom = App.ElroniaDB.GetChatRoomById(chatMessage.ChatRoomId);

                // Only the sender (or the group room it was sent in) may delete a message.
                bool isFromSender = chatMessage.FromJidBare == fromJidBare
                                    || (chatRoom != null && chatRoom.FriendJidBare == fromJidBare && chatMessage.MessageReceived);
                if (!isFromSender)
                {
                    LogManager.Instance.Log("ChatManager - OnDeleteMessageReceived: " + fromJidBare + " may not delete " + xmppMessageId);
                    return;
                }

                // The media row, gallery entry and message are removed first, so the room's latest
                // line is worked out from the remaining messages.
                DeleteChatMessageAndItsMedia(chatMessage);

                if (chatRoom != null)
                {
                    // The listed object is preferred, so the tile in the history shows the change.
                    ChatRoom listedChatRoom = ChatRooms.Where(x => x.id == chatRoom.id).FirstOrDefault() ?? chatRoom;
                    ChatMessage latestMessage = App.ElroniaDB.GetLatestChatMessageByRoomId(listedChatRoom.id);
                    // An emptied room shows an empty latest line. LatestMessageTime is kept, so
                    // the room stays at its place in the history.
                    listedChatRoom.LatestMessage = latestMessage == null ? string.Empty : GetLatestMessageText(latestMessage);
                    App.ElroniaDB.AddChatRoom(listedChatRoom);
                    UpdateChatRoom(listedChatRoom);

                    if (IsCurrentChatRoom(listedChatRoom))
                    {
                        CurrentChatRoomMessageDeleted?.Invoke(this, chatMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatManager - OnDeleteMessageReceived ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// A contact came online: after the delay, the messages that reached the server but not
        /// the contact are sent again.
        /// </summary>
        public void CheckForLimboMessagesAfterDelay(string bareJid, int delaySeconds)
        {
            // The delay and the resends run on a pool thread, not on the caller's thread.
            Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(delaySeconds));

                    List<ChatMessage> limboMessages = App.ElroniaDB.GetSentMessagesStuckInLimbo(bareJid).ToList();
                    foreach (ChatMessage limboMessage in limboMessages)
                    {
                        ChatMessage chatMessage = GetSentMessage(limboMessage.XmppMessageId) ?? limboMessage;
                        // Only messages still at SentToServer are sent again, because the
                        // in-memory copy may already be further along than the row that was
                        // queried. These resends request no push notification.
                        if (chatMessage.NetworkState == NetworkState.SentToServer)
                        {
                            SendChatMessage(chatMessage, true, false, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("ChatManager - CheckForLimboMessagesAfterDelay ERROR: " + ex.Message);
                }
            });
        }

        #endregion


        #region Private methods

        bool IsChatRoomShown(ChatRoom chatRoom)
        {
            // Only these five room types have a Settings switch; every other type is always shown.
            // The room must not be null.
            switch (chatRoom.Type)
            {
                case ChatRoomType.Email:
                    return Helpers.Settings.ShowEmailChatRoomSetting;
                case ChatRoomType.ElroNiaInfo:
                    return Helpers.Settings.ShowElroniaInfoChatRoomSetting;
                case ChatRoomType.HuaweiProtectedAppInfo:
                    return Helpers.Settings.ShowHuaweiProtectedAppChatRoomSetting;
                case ChatRoomType.XiaoMiStartUpAppInfo:
                    return Helpers.Settings.ShowXiaoMiStartUpAppChatRoomSetting;
                case ChatRoomType.GroupChatHistory:
                    return Helpers.Settings.ShowGroupChatHistoryChatRoomSetting;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Keeps Settings' choice for the rooms that IsChatRoomShown asks about.
        /// </summary>
        void SetChatRoomShown(ChatRoom chatRoom, bool isShown)
        {
            switch (chatRoom?.Type)
            {
                case ChatRoomType.Email: Helpers.Settings.ShowEmailChatRoomSetting = isShown; break;
                case ChatRoomType.ElroNiaInfo: Helpers.Settings.ShowElroniaInfoChatRoomSetting = isShown; break;
                case ChatRoomType.HuaweiProtectedAppInfo: Helpers.Settings.ShowHuaweiProtectedAppChatRoomSetting = isShown; break;
                case ChatRoomType.XiaoMiStartUpAppInfo: Helpers.Settings.ShowXiaoMiStartUpAppChatRoomSetting = isShown; break;
                case ChatRoomType.GroupChatHistory: Helpers.Settings.ShowGroupChatHistoryChatRoomSetting = isShown; break;
            }
        }

        static bool IsSameChatRoom(ChatRoom a, ChatRoom b)
        {
            // This matches on the same non-zero id, or on the same jid when a's jid is not blank.
            // An unstored room (id 0) with no jid matches nothing. Neither argument may be null.
            return (a.id != 0 && a.id == b.id) || (!string.IsNullOrWhiteSpace(a.FriendJidBare) && a.FriendJidBare == b.FriendJidBare);
        }

        bool IsCurrentChatRoom(ChatRoom chatRoom)
        {
            return _currentChatRoom != null && chatRoom != null && IsSameChatRoom(_currentChatRoom, chatRoom);
        }

        int IndexOfChatRoom(ChatRoom chatRoom)
        {
            var chatRooms = ChatRooms;
            for (int i = 0; i < chatRooms.Count; i++)
            {
                if (chatRooms[i] == chatRoom || IsSameChatRoom(chatRooms[i], chatRoom))
                {
                    return i;
                }
            }
            return -1;
        }

        static long GetLatestMessageTime(ChatRoom chatRoom)
        {
            // An empty or unparsable LatestMessageTime counts as 0, so such rooms sort to the end
            // of the history.
            long.TryParse(chatRoom.LatestMessageTime, out long time);
            return time;
        }

        /// <summary>
        /// Where the room belongs in the history, which is sorted by its latest message, newest
        /// first.
        /// </summary>
        int SortedIndexOf(ChatRoom chatRoom)
        {
            long time = GetLatestMessageTime(chatRoom);
            var chatRooms = ChatRooms;
            int index = 0;
            // The >= places a room after the rooms with the same time. For example, times 900,
            // 500, 500, 100 and a new time of 500 give index 3.
            while (index < chatRooms.Count && GetLatestMessageTime(chatRooms[index]) >= time)
            {
                index++;
            }
            return index;
        }

        void LoadCurrentChatRoomImagesAndFiles()
        {
            _currentChatRoomChatImages.Clear();
            _currentChatRoomChatFiles.Clear();

            try
            {
                // Rows are looked up by jid, so a room without a jid shows no images or files.
                if (_currentChatRoom == null || string.IsNullOrWhiteSpace(_currentChatRoom.FriendJidBare) || App.ElroniaDB == null)
                {
                    return;
                }

                foreach (ChatImage chatImage in App.ElroniaDB.GetChatImagesByRoomJid(_currentChatRoom.FriendJidBare))
                {
                    _currentChatRoomChatImages.Add(chatImage);
                }
                foreach (ChatFile chatFile in App.ElroniaDB.GetChatFilesByRoomJid(_currentChatRoom.FriendJidBare))
                {
                    _currentChatRoomChatFiles.Add(chatFile);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatManager - LoadCurrentChatRoomImagesAndFiles ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// When the connection comes back, the messages that could not be sent go out.
        /// </summary>
        void AttachXmppEvents()
        {
            // Handlers are moved only when App.XmppHelper is a different object. The old helper's
            // handlers are removed first, so no event is handled twice.
            if (App.XmppHelper != null && _xmppHelperWithEvents != App.XmppHelper)
            {
                if (_xmppHelperWithEvents != null)
                {
                    _xmppHelperWithEvents.Connected -= OnXmppConnected;
                    _xmppHelperWithEvents.Connecting -= OnXmppConnecting;
                    _xmppHelperWithEvents.Disconnected -= OnXmppDisconnected;
                }
                _xmppHelperWithEvents = App.XmppHelper;
                _xmppHelperWithEvents.Connected += OnXmppConnected;
                _xmppHelperWithEvents.Connecting += OnXmppConnecting;
                _xmppHelperWithEvents.Disconnected += OnXmppDisconnected;
                // The status is read once from App.IsXmppDisconnected when the handlers are
                // attached; after that, the events keep it current.
                ConnectionStatus = App.IsXmppDisconnected ? XmppConnectionStatus.NotConnected : XmppConnectionStatus.Connected;
            }
        }

        void OnXmppConnecting(object sender, EventArgs e)
        {
            // Posted to the main thread because ConnectionStatus raises PropertyChanged for the
            // UI.
            Device.BeginInvokeOnMainThread(() => ConnectionStatus = XmppConnectionStatus.Connecting);
        }

        void OnXmppDisconnected(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => ConnectionStatus = XmppConnectionStatus.NotConnected);
        }

        void OnXmppConnected(object sender, EventArgs e)
        {
            // Only the status change is posted to the main thread. The resend loop below runs at
            // once on the thread that raised the event.
            Device.BeginInvokeOnMainThread(() => ConnectionStatus = XmppConnectionStatus.Connected);
            try
            {
                // The list is a snapshot taken before sending, because each send writes rows that
                // this query reads.
                foreach (ChatMessage unsentMessage in App.ElroniaDB.GetUnsentChatMessages().ToList())
                {
                    ChatMessage chatMessage = GetSentMessage(unsentMessage.XmppMessageId) ?? unsentMessage;
                    SendChatMessage(chatMessage, true, true, true);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatManager - OnXmppConnected ERROR: " + ex.Message);
            }
        }

        ChatMessage GetSentMessage(string xmppMessageId)
        {
            if (string.IsNullOrWhiteSpace(xmppMessageId))
            {
                return null;
            }
            _sentMessages.TryGetValue(xmppMessageId, out ChatMessage chatMessage);
            return chatMessage;
        }

        void SetNetworkState(string xmppMessageId, NetworkState networkState)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(xmppMessageId))
                {
                    return;
                }

                // The object sent this session comes first, so the copy the chat page shows is the
                // one that changes.
                ChatMessage chatMessage = GetSentMessage(xmppMessageId) ?? App.ElroniaDB.GetChatMessageByXmppMessageId(xmppMessageId);
                // ReceivedByUser is final here, so a late server receipt never lowers it back to
                // ReceivedByServer.
                if (chatMessage == null || chatMessage.NetworkState == NetworkState.ReceivedByUser)
                {
                    return;
                }

                chatMessage.NetworkState = networkState;
                App.ElroniaDB.AddMessage(chatMessage);

                if (networkState == NetworkState.ReceivedByUser)
                {
                    // After the final state the message leaves _sentMessages, and later lookups
                    // read the database row instead.
                    _sentMessages.Remove(xmppMessageId);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatManager - SetNetworkState ERROR: " + ex.Message);
            }
        }

        void SetImageState(ChatMessage chatMessage, ChatImageUploadState imageState)
        {
            // The whole message row is written, so other changed fields are stored as well.
            chatMessage.ImageState = imageState;
            App.ElroniaDB.AddMessage(chatMessage);
        }

        ChatMessage CreateOutgoingMessage(string subject, string text, ChatRoom chatRoom)
        {
            // A new message starts Unsent with id 0 and a fresh XMPP id. A room still at id 0
            // gives ChatRoomId 0.
            return new ChatMessage
            {
                id = 0,
                XmppMessageId = Utils.GenerateChatMessageID(),
                Subject = subject,
                ChatRoomId = chatRoom.id,
                ThreadId = chatRoom.ThreadId,
                FromJidBare = App.User.JidBare,
                FromJidUser = App.User.JidUser,
                ToJidBare = chatRoom.FriendJidBare,
                ToJidUser = chatRoom.FriendJidUser,
                Message = text,
                TimeStamp = TimeStampManager.Instance.GetCurrentTimeStamp(),
                MessageSent = true,
                MessageReceived = false,
                IsGroupChatMessage = chatRoom.IsGroupChat,
                MessageType = ChatFileType.Message,
                NetworkState = NetworkState.Unsent
            };
        }

        /// <summary>
        /// Stores a message that is about to be sent and shows it in its room and the history.
        /// </summary>
        void AddOutgoingMessage(ChatMessage chatMessage, ChatRoom chatRoom)
        {
            App.ElroniaDB.AddMessage(chatMessage);

            chatRoom.LatestMessage = GetLatestMessageText(chatMessage);
            chatRoom.LatestMessageTime = chatMessage.TimeStamp;
            // Sending clears the room's stored draft.
            chatRoom.DraftText = string.Empty;
            App.ElroniaDB.AddChatRoom(chatRoom);
            UpdateChatRoom(chatRoom, true);

            if (IsCurrentChatRoom(chatRoom))
            {
                CurrentChatRoomMessageAdded?.Invoke(this, chatMessage);
            }
        }

        Dictionary<string, string> GetExtraTags(ChatMessage chatMessage)
        {
            var extraTags = new Dictionary<string, string>();
            // Group and people-nearby messages carry the nick, and only people-nearby messages
            // carry the avatar address. A null value is sent as empty.
            bool isPeopleNearbyMessage = chatMessage.ToJidBare == Strings.Instance.XmppElroNiaIqMessagePeopleNearbyJid;
            if (chatMessage.IsGroupChatMessage || isPeopleNearbyMessage)
            {
                extraTags.Add("nick", App.User.DisplayName ?? string.Empty);
            }
            if (isPeopleNearbyMessage)
            {
                extraTags.Add("avatarurl", App.User.AvatarUrl ?? string.Empty);
            }
            return extraTags;
        }

        async Task UploadImageAndSend(ChatMessage chatMessage, ChatImage chatImage)
        {
            try
            {
                string base64 = DependencyService.Get<IImageManager>().ImageFilePathToBase64String(chatImage.ImageFilePath, App.MAX_SEND_IMAGE_SIZE);
                // An empty result means the picture could not be read, so it is marked Fail and
                // nothing is uploaded.
                if (string.IsNullOrWhiteSpace(base64))
                {
                    SetImageState(chatMessage, ChatImageUploadState.Fail);
                    return;
                }

                List<string> imageUrls = await new ElroniaAPI().UploadImage(UPLOAD_MAX_ATTEMPTS, UPLOAD_TIMEOUT_SECONDS, chatMessage.TimeStamp,
                    Path.GetFileName(chatImage.ImageFilePath), base64, true);

                // Two addresses are needed: the first is the small image and the second is the
                // full one.
                if (imageUrls == null || imageUrls.Count < 2)
                {
                    SetImageState(chatMessage, ChatImageUploadState.Fail);
                    return;
                }

                chatImage.SmallImageUrl = imageUrls[0];
                chatImage.ImageUrl = imageUrls[1];
                // Both addresses are stored before sending, so ResendImage finds SmallImageUrl and
                // skips the upload.
                App.ElroniaDB.AddChatImage(chatImage);

                // The receiver adds the app's domain back to the address.
                chatMessage.Message = ChatUrlManager.Instance.TryRemoveElroNiaDomainFromImageUrl(imageUrls[0]);
                // Success is set before sending; a send without a connection leaves the message
                // Unsent, not Fail.
                SetImageState(chatMessage, ChatImageUploadState.Success);
                SendChatMessage(chatMessage, true, true, false);
            }
            catch (Exception ex)
            {
                SetImageState(chatMessage, ChatImageUploadState.Fail);
                LogManager.Instance.Log("ChatManager - UploadImageAndSend ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Documents go up as base64, voice and video as a stream. The message body is the
        /// ChatFileInfo JSON of the uploaded file.
        /// </summary>
        async Task UploadFileAndSend(ChatMessage chatMessage, ChatFile chatFile, string base64)
        {
            try
            {
                string fileUrl = string.Empty;
                var api = new ElroniaAPI();

                // Non-empty base64 takes the base64 upload; null or blank takes the stream upload
                // from FilePath.
                if (!string.IsNullOrWhiteSpace(base64))
                {
                    fileUrl = await api.UploadFile2(UPLOAD_MAX_ATTEMPTS, UPLOAD_TIMEOUT_SECONDS, chatMessage.TimeStamp, chatFile.FileName, chatFile.FileType, base64, true);
                }
                else
                {
                    UploadFileStreamResult result = await api.UploadFileStream(chatFile.FilePath, chatFile.FileType, UPLOAD_STREAM_TIMEOUT_SECONDS);
                    // Only code 1 counts as success; anything else leaves fileUrl empty and marks
                    // the message Fail.
                    if (result != null && result.code == 1)
                    {
                        fileUrl = result.fileurl;
                    }
                }

                if (string.IsNullOrWhiteSpace(fileUrl))
                {
                    SetImageState(chatMessage, ChatImageUploadState.Fail);
                    return;
                }

                chatFile.FileUrl = fileUrl;
                // The file's address is stored before sending, so ResendFile skips the upload.
                App.ElroniaDB.AddChatFile(chatFile);

                chatMessage.Message = JsonConvert.SerializeObject(new ChatFileInfo
                {
                    Name = chatFile.FileName,
                    Url = fileUrl,
                    Size = chatFile.FileSizeBytes,
                    Type = chatFile.FileType,
                    DurationMS = chatFile.DurationMS,
                    ThumbnailURL = chatFile.ThumbnailURL
                });
                SetImageState(chatMessage, ChatImageUploadState.Success);
                SendChatMessage(chatMessage, true, true, false);
            }
            catch (Exception ex)
            {
                SetImageState(chatMessage, ChatImageUploadState.Fail);
                LogManager.Instance.Log("ChatManager - UploadFileAndSend ERROR: " + ex.ToString());
            }
        }

        static string GetSubjectOfFileType(ChatFileType fileType)
        {
            switch (fileType)
            {
                case ChatFileType.Audio:
                    return Strings.Instance.XmppSubjectVoice;
                case ChatFileType.Video:
                    return Strings.Instance.XmppSubjectVideo;
                default:
                    return Strings.Instance.XmppSubjectFile;
            }
        }

        /// <summary>
        /// The room a received message belongs to: the e-mail room for e-mail notices, the people
        /// nearby room for its relay, the group room for group messages, the other user's room
        /// for one-to-one messages (also those I sent from another device). A missing one-to-one
        /// or group room is created.
        /// </summary>
        ChatRoom GetOrCreateChatRoomForMessage(ChatMessage chatMessage)
        {
            if (chatMessage.IsEmail)
            {
                ChatRoom emailChatRoom = OfficialAccountsManager.Instance.GetEmailChatRoom();
                // An id of 0 means the e-mail room is not stored yet, so the first e-mail stores
                // it. If storing fails, the message gets no room and is dropped.
                if (emailChatRoom.id == 0)
                {
                    emailChatRoom.id = App.ElroniaDB.AddChatRoom(emailChatRoom);
                }
                return emailChatRoom.id <= 0 ? null : (ChatRooms.Where(x => x.id == emailChatRoom.id).FirstOrDefault() ?? emailChatRoom);
            }

            if (chatMessage.FromJidBare == Strings.Instance.XmppElroNiaIqMessagePeopleNearbyJid)
            {
                // Only a listed people-nearby room is used; without one the message is dropped.
                return ChatRooms.Where(x => x.IsPeopleNearbyGroupChatRoom).FirstOrDefault();
            }

            bool isSentFromMyOtherDevice = App.User != null && chatMessage.FromJidBare == App.User.JidBare;
            string roomJid = isSentFromMyOtherDevice ? chatMessage.ToJidBare : chatMessage.FromJidBare;
            if (string.IsNullOrWhiteSpace(roomJid))
            {
                return null;
            }

            // A room found only in the database is returned unlisted; OnMessageReceived lists it
            // afterwards.
            ChatRoom chatRoom = ChatRooms.Where(x => x.FriendJidBare == roomJid).FirstOrDefault()
                                ?? App.ElroniaDB.GetChatRoomByJidBare(roomJid);
            if (chatRoom != null)
            {
                return chatRoom;
            }

            // Contacts are looked up only for one-to-one rooms; group rooms are named after the
            // user part of the jid.
            ElroniaContact contact = chatMessage.IsGroupChatMessage ? null : FriendManager.Instance.ContactList.Where(x => x.BareJid == roomJid).FirstOrDefault();
            // The user part is the text before the first '@', so "abc@xyz" gives "abc".
            string roomJidUser = roomJid.Split('@')[0];

            chatRoom = new ChatRoom
            {
                id = 0,
                IsGroupChat = chatMessage.IsGroupChatMessage,
                IsGroupChatOwner = false,
                MyJidBare = App.User.JidBare,
                FriendJidBare = roomJid,
                ThreadId = chatMessage.ThreadId,
                RoomName = contact != null ? contact.DisplayName : roomJidUser,
                AliasName = contact != null ? contact.Alias : string.Empty,
                RoomImageUrl = contact != null ? contact.AvatarUrl : (chatMessage.IsGroupChatMessage ? string.Empty : chatMessage.AvatarUrl),
                RoomImageFilePath = contact != null ? contact.AvatarFilePath : string.Empty,
                LatestMessage = string.Empty,
                LatestMessageTime = string.Empty
            };
            chatRoom.id = App.ElroniaDB.AddChatRoom(chatRoom);
            // The new room is not listed here, and a failed store returns null.
            return chatRoom.id > 0 ? chatRoom : null;
        }

        /// <summary>
        /// Fills the message's type, picture, file, location or link from its subject and body.
        /// </summary>
        void ReadMessageContent(ChatMessage chatMessage, ChatRoom chatRoom)
        {
            string subject = chatMessage.Subject ?? string.Empty;

            if (subject == Strings.Instance.XmppSubjectImage)
            {
                // The full-size address is derived by replacing every "SmallImage" in the small
                // image's address with "Image", so ".../SmallImage/a.jpg" becomes
                // ".../Image/a.jpg".
                string smallImageUrl = ChatUrlManager.Instance.TryAddElroNiaDomainToImageUrl(chatMessage.Message);
                var chatImage = new ChatImage
                {
                    FromJidBare = chatMessage.FromJidBare,
                    FromJidUser = chatMessage.FromJidUser,
                    ToJidBare = chatMessage.ToJidBare,
                    ToJidUser = chatMessage.ToJidUser,
                    SmallImageUrl = smallImageUrl,
                    ImageUrl = smallImageUrl.Replace("SmallImage", "Image"),
                    Time = chatMessage.TimeStamp
                };
                App.ElroniaDB.AddChatImage(chatImage);

                chatMessage.MessageType = ChatFileType.Image;
                chatMessage.ChatImageId = chatImage.id;
                chatMessage.ImageState = ChatImageUploadState.Received;

                if (IsCurrentChatRoom(chatRoom))
                {
                    _currentChatRoomChatImages.Add(chatImage);
                }
                chatImage.DownloadThumbnail();
            }
            else if (subject == Strings.Instance.XmppSubjectFile || subject == Strings.Instance.XmppSubjectVoice
                     || subject == Strings.Instance.XmppSubjectVideo || subject == Strings.Instance.XmppSubjectPdf)
            {
                // The body must be ChatFileInfo JSON. A body that fails to parse throws here, and
                // OnMessageReceived logs it and drops the message.
                ChatFileInfo fileInfo = JsonConvert.DeserializeObject<ChatFileInfo>(chatMessage.Message);
                var chatFile = new ChatFile
                {
                    FromJidBare = chatMessage.FromJidBare,
                    FromJidUser = chatMessage.FromJidUser,
                    ToJidBare = chatMessage.ToJidBare,
                    ToJidUser = chatMessage.ToJidUser,
                    FileName = fileInfo.Name,
                    FileType = fileInfo.Type,
                    FileUrl = ChatUrlManager.Instance.TryAddElroNiaDomainToImageUrl(fileInfo.Url),
                    FileSizeBytes = fileInfo.Size,
                    FileSize = Math.Round(fileInfo.Size / 1048576.0, 2),
                    DurationMS = fileInfo.DurationMS,
                    ThumbnailURL = fileInfo.ThumbnailURL ?? string.Empty,
                    Time = chatMessage.TimeStamp
                };
                App.ElroniaDB.AddChatFile(chatFile);

                chatMessage.MessageType = fileInfo.Type;
                chatMessage.ChatImageId = chatFile.id;
                chatMessage.ImageState = ChatImageUploadState.Received;
                // A null name is treated as empty.
                chatMessage.FileInfomation = Utils.GetFileInformation(fileInfo.Name ?? string.Empty, fileInfo.Size);

                if (IsCurrentChatRoom(chatRoom))
                {
                    _currentChatRoomChatFiles.Add(chatFile);
                }
                if (!string.IsNullOrWhiteSpace(chatFile.ThumbnailURL))
                {
                    chatFile.DownloadThumbnail();
                }
            }
            else if (subject == Strings.Instance.XmppSubjectLocation)
            {
                ChatLocation chatLocation = JsonConvert.DeserializeObject<ChatLocation>(chatMessage.Message);
                chatMessage.LocationLatitude = chatLocation.latitude;
                chatMessage.LocationLongtitude = chatLocation.longtitude;
                chatMessage.FileInfomation = chatLocation.address;
                // Location messages keep type Message; only the subject tells them apart.
                chatMessage.MessageType = ChatFileType.Message;
            }
            else
            {
                chatMessage.MessageType = ChatFileType.Message;
                // E-mail messages are not scanned for links.
                if (!chatMessage.IsEmail && !string.IsNullOrWhiteSpace(chatMessage.Message))
                {
                    ChatUrlManager.Instance.CheckForUrls(chatMessage);
                }
            }
        }

        /// <summary>
        /// The line the chat history shows for a message.
        /// </summary>
        static string GetLatestMessageText(ChatMessage chatMessage)
        {
            string subject = chatMessage.Subject ?? string.Empty;

            if (chatMessage.IsEmail)
                return AppResources.Email;
            // The image type with a media row also covers stored messages whose subject is not the
            // image subject.
            if (subject == Strings.Instance.XmppSubjectImage || (chatMessage.ChatImageId > 0 && chatMessage.MessageType == ChatFileType.Image))
                return AppResources.LastMessageImagePlaceholder;
            if (subject == Strings.Instance.XmppSubjectVideo)
                return "[" + AppResources.Video + "]";
            if (subject == Strings.Instance.XmppSubjectFile || subject == Strings.Instance.XmppSubjectVoice || subject == Strings.Instance.XmppSubjectPdf)
                return "[" + AppResources.File + "]";
            if (subject == Strings.Instance.XmppSubjectLocation)
                return "[" + AppResources.Location + "]";
            // The link placeholder applies only when no media subject matched before it.
            if (chatMessage.HasUrl)
                return AppResources.LastMessageUrlPlaceholder;
            return chatMessage.Message;
        }

        string GetSenderName(ChatMessage chatMessage, ChatRoom chatRoom)
        {
            if (chatMessage.IsGroupChatMessage || chatRoom.IsPeopleNearbyGroupChatRoom)
            {
                // For group and people-nearby rooms the sender's group name is used, falling back
                // to the room name.
                return string.IsNullOrWhiteSpace(chatMessage.GroupChatDisplayName) ? chatRoom.RoomName : chatMessage.GroupChatDisplayName;
            }
            return string.IsNullOrWhiteSpace(chatRoom.AliasName) ? chatRoom.RoomName : chatRoom.AliasName;
        }

        void DeleteChatMessageAndItsMedia(ChatMessage chatMessage)
        {
            // ChatImageId holds either an image row id or a file row id. The message type or the
            // image subject decides which table it points into.
            if (chatMessage.ChatImageId > 0)
            {
                if (chatMessage.MessageType == ChatFileType.Image || chatMessage.Subject == Strings.Instance.XmppSubjectImage)
                {
                    App.ElroniaDB.DeleteChatImage(chatMessage.ChatImageId);
                    var chatImage = _currentChatRoomChatImages.Where(x => x.id == chatMessage.ChatImageId).FirstOrDefault();
                    if (chatImage != null)
                    {
                        _currentChatRoomChatImages.Remove(chatImage);
                    }
                }
                else
                {
                    App.ElroniaDB.DeleteChatFile(chatMessage.ChatImageId);
                    var chatFile = _currentChatRoomChatFiles.Where(x => x.id == chatMessage.ChatImageId).FirstOrDefault();
                    if (chatFile != null)
                    {
                        _currentChatRoomChatFiles.Remove(chatFile);
                    }
                }
            }

            // The message row is deleted by its local id.
            App.ElroniaDB.DeleteMessage(chatMessage.id);
            // A null id becomes an empty key, which is never stored, so the call is a no-op
            // instead of the ArgumentNullException that Dictionary.Remove(null) throws.
            _sentMessages.Remove(chatMessage.XmppMessageId ?? string.Empty);
        }

        #endregion
    }
}
