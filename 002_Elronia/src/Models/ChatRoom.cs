using System;
using Elronia.Interfaces;
using Elronia.Managers;
using Xamarin.Forms;
using SQLite;

namespace Elronia.Models
{
    /// <summary>
    /// A chat with one friend, a group chat (MUC room) or an official room, stored in the local
    /// SQLite database. Members marked Ignore are display values built from the stored fields.
    /// </summary>
    public class ChatRoom : BaseModel
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        public string MyJidBare { get; set; } = string.Empty;

        private string _friendJidBare = string.Empty;
        /// <summary>
        /// Setting the bare Jid also sets FriendJidUser to its user part ("123@host" gives "123").
        /// </summary>
        [Unique]
        public string FriendJidBare
        {
            get { return _friendJidBare; }
            set
            {
                _friendJidBare = value;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    int at = value.IndexOf('@');
                    FriendJidUser = at >= 0 ? value.Substring(0, at) : value;
                }
                OnPropertyChanged(nameof(FriendJidBare));
            }
        }

        public string FriendJidUser { get; set; } = string.Empty;

        public string ThreadId { get; set; } = string.Empty;

        /// <summary>
        /// The room's ChatRoomType as a number; 0 is a normal room.
        /// </summary>
        public int ChatRoomTypeId { get; set; }

        [Ignore]
        public ChatRoomType Type
        {
            get { return (ChatRoomType)ChatRoomTypeId; }
            set { ChatRoomTypeId = (int)value; }
        }

        public bool IsGroupChat { get; set; }

        public bool IsGroupChatOwner { get; set; }

        public bool IsPeopleNearbyGroupChatRoom { get; set; }

        private string _roomName = string.Empty;
        public string RoomName
        {
            get { return _roomName; }
            set { _roomName = value; OnPropertyChanged(nameof(RoomName)); }
        }

        private string _aliasName = string.Empty;
        public string AliasName
        {
            get { return _aliasName; }
            set { _aliasName = value; OnPropertyChanged(nameof(AliasName)); }
        }

        private string _roomImageUrl = string.Empty;
        public string RoomImageUrl
        {
            get { return _roomImageUrl; }
            set { _roomImageUrl = value; OnPropertyChanged(nameof(RoomImageUrl)); }
        }

        private string _roomImageFilePath = string.Empty;
        /// <summary>
        /// Also loads RoomImageSource from the file (on iOS the stored name is expanded to a full
        /// path first). A blank or failing path leaves the source as it was.
        /// </summary>
        public string RoomImageFilePath
        {
            get { return _roomImageFilePath; }
            set
            {
                _roomImageFilePath = value;
                try
                {
                    if (!string.IsNullOrWhiteSpace(_roomImageFilePath))
                    {
                        _roomImageSource = Device.RuntimePlatform == Device.iOS ? ImageSource.FromFile(DependencyService.Get<IImageManager>().GetFullImagePath(_roomImageFilePath)) : ImageSource.FromFile(_roomImageFilePath);
                    }
                }
                catch (Exception)
                {
                }
                OnPropertyChanged(nameof(RoomImageFilePath));
                OnPropertyChanged(nameof(RoomImageSource));
            }
        }

        ImageSource _roomImageSource;
        /// <summary>
        /// The room's own image, else the default group or room placeholder.
        /// </summary>
        [Ignore]
        public ImageSource RoomImageSource
        {
            get
            {
                if (_roomImageSource != null)
                {
                    return _roomImageSource;
                }
                return IsGroupChat ? AvatarManager.Instance.DefaultGroupChatRoomImageSource : AvatarManager.Instance.DefaultRoomImageSource;
            }
        }

        public string LastAvatarSaveTimeStampUtc { get; set; } = string.Empty;

        private string _latestMessage = string.Empty;
        public string LatestMessage
        {
            get { return _latestMessage; }
            set { _latestMessage = value; OnPropertyChanged(nameof(LatestMessage)); OnPropertyChanged(nameof(LatestMessageOptionalText)); }
        }

        private string _latestMessageTime = string.Empty;
        /// <summary>
        /// Milliseconds since the Unix epoch, as text.
        /// </summary>
        public string LatestMessageTime
        {
            get { return _latestMessageTime; }
            set { _latestMessageTime = value; OnPropertyChanged(nameof(LatestMessageTime)); OnPropertyChanged(nameof(LatestMessageTimeFormatted)); }
        }

        public string LatestGroupChatMessageServerTime { get; set; } = string.Empty;

        [Ignore]
        public string LatestMessageTimeFormatted
        {
            get { return TimeStampManager.Instance.GetFormattedTime(_latestMessageTime, true); }
        }

        private string _draftText = string.Empty;
        public string DraftText
        {
            get { return _draftText; }
            set { _draftText = value; OnPropertyChanged(nameof(DraftText)); OnPropertyChanged(nameof(LatestMessageOptionalText)); }
        }

        /// <summary>
        /// The latest message and the draft, for the chat list's preview line.
        /// </summary>
        [Ignore]
        public Tuple<string, string> LatestMessageOptionalText
        {
            get { return new Tuple<string, string>(_latestMessage, _draftText); }
        }

        private int _unreadMessageCount;
        public int UnreadMessageCount
        {
            get { return _unreadMessageCount; }
            set { _unreadMessageCount = value; OnPropertyChanged(nameof(UnreadMessageCount)); OnPropertyChanged(nameof(HasUnreadMessages)); }
        }

        [Ignore]
        public bool HasUnreadMessages
        {
            get { return _unreadMessageCount > 0; }
        }

        public void AddUnreadMessage()
        {
            UnreadMessageCount = _unreadMessageCount + 1;
        }
    }
}
