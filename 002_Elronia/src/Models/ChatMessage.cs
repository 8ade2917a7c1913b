using Xamarin.Forms;
using SQLite;

namespace Elronia.Models
{
    /// <summary>
    /// One chat message (text, or the record of an image, file, video, voice or location message)
    /// stored in the local SQLite database. Members marked Ignore are display values built from
    /// the stored fields.
    /// </summary>
    public class ChatMessage : BaseModel
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        public int ChatRoomId { get; set; }

        public string XmppMessageId { get; set; } = string.Empty;

        public string ThreadId { get; set; } = string.Empty;

        public string FromJidFull { get; set; } = string.Empty;
        public string FromJidBare { get; set; } = string.Empty;
        public string FromJidUser { get; set; } = string.Empty;
        public string FromJidServer { get; set; } = string.Empty;

        private string _fromJidResource = string.Empty;
        public string FromJidResource
        {
            get { return _fromJidResource; }
            set { _fromJidResource = value; OnPropertyChanged(nameof(FromJidResource)); }
        }

        public string ToJidFull { get; set; } = string.Empty;
        public string ToJidBare { get; set; } = string.Empty;
        public string ToJidUser { get; set; } = string.Empty;
        public string ToJidServer { get; set; } = string.Empty;

        public string Subject { get; set; } = string.Empty;

        private string _message = string.Empty;
        public string Message
        {
            get { return _message; }
            set { _message = value; OnPropertyChanged(nameof(Message)); }
        }

        private string _timeStamp = string.Empty;
        /// <summary>
        /// Milliseconds since the Unix epoch, as text.
        /// </summary>
        public string TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; OnPropertyChanged(nameof(TimeStamp)); }
        }

        public string GroupChatServerTime { get; set; } = string.Empty;

        private bool _messageReceived;
        /// <summary>
        /// True for a message this user received, false for one this user sent.
        /// </summary>
        public bool MessageReceived
        {
            get { return _messageReceived; }
            set { _messageReceived = value; OnPropertyChanged(nameof(MessageReceived)); }
        }

        private bool _messageSent;
        public bool MessageSent
        {
            get { return _messageSent; }
            set { _messageSent = value; OnPropertyChanged(nameof(MessageSent)); }
        }

        public bool MessageSentWhileRecipientWasOffline { get; set; }

        public bool IsGroupChatMessage { get; set; }

        public bool IsEmail { get; set; }

        private bool _hasBeenRead;
        public bool HasBeenRead
        {
            get { return _hasBeenRead; }
            set { _hasBeenRead = value; OnPropertyChanged(nameof(HasBeenRead)); }
        }

        private string _groupChatDisplayName = string.Empty;
        public string GroupChatDisplayName
        {
            get { return _groupChatDisplayName; }
            set { _groupChatDisplayName = value; OnPropertyChanged(nameof(GroupChatDisplayName)); }
        }

        public string AvatarUrl { get; set; } = string.Empty;

        /// <summary>
        /// The sender's bare Jid on a people-nearby message; blank on other messages.
        /// </summary>
        public string PeopleNearbyJid { get; set; } = string.Empty;

        private NetworkState _networkState;
        public NetworkState NetworkState
        {
            get { return _networkState; }
            set { _networkState = value; OnPropertyChanged(nameof(NetworkState)); OnPropertyChanged(nameof(CheckmarkIcon)); }
        }

        public int TotalSendAttempts { get; set; }

        /// <summary>
        /// Kind of content; media messages point at their ChatImage/ChatFile/ChatVideo/ChatAudio
        /// row through ChatImageId.
        /// </summary>
        public ChatFileType MessageType { get; set; }

        private int _chatImageId;
        public int ChatImageId
        {
            get { return _chatImageId; }
            set { _chatImageId = value; OnPropertyChanged(nameof(ChatImageId)); }
        }

        private ChatImageUploadState _imageState;
        public ChatImageUploadState ImageState
        {
            get { return _imageState; }
            set { _imageState = value; OnPropertyChanged(nameof(ImageState)); }
        }

        private string _url = string.Empty;
        public string Url
        {
            get { return _url; }
            set { _url = value; OnPropertyChanged(nameof(Url)); OnPropertyChanged(nameof(HasUrl)); }
        }

        private string _urlTitle = string.Empty;
        public string UrlTitle
        {
            get { return _urlTitle; }
            set { _urlTitle = value; OnPropertyChanged(nameof(UrlTitle)); }
        }

        private string _fileInfomation = string.Empty;
        /// <summary>
        /// Text shown under a file or location message (for a location, its address).
        /// </summary>
        public string FileInfomation
        {
            get { return _fileInfomation; }
            set { _fileInfomation = value; OnPropertyChanged(nameof(FileInfomation)); }
        }

        private double _locationLatitude;
        public double LocationLatitude
        {
            get { return _locationLatitude; }
            set { _locationLatitude = value; OnPropertyChanged(nameof(LocationLatitude)); OnPropertyChanged(nameof(LocationPoint)); }
        }

        private double _locationLongtitude;
        public double LocationLongtitude
        {
            get { return _locationLongtitude; }
            set { _locationLongtitude = value; OnPropertyChanged(nameof(LocationLongtitude)); OnPropertyChanged(nameof(LocationPoint)); }
        }

        /// <summary>
        /// Latitude in X, longitude in Y, for the map of a location message.
        /// </summary>
        [Ignore]
        public Point? LocationPoint
        {
            get { return new Point(_locationLatitude, _locationLongtitude); }
        }

        [Ignore]
        public bool HasUrl
        {
            get { return !string.IsNullOrWhiteSpace(_url); }
        }

        [Ignore]
        public bool IsPeopleNearbyMessage
        {
            get { return !string.IsNullOrWhiteSpace(PeopleNearbyJid); }
        }

        /// <summary>
        /// Icon-font glyph of the tick: read by the user, then on the server, then pending.
        /// </summary>
        [Ignore]
        public string CheckmarkIcon
        {
            get
            {
                switch (_networkState)
                {
                    case NetworkState.ReceivedByUser:
                        return "\uF382";
                    case NetworkState.SentToServer:
                    case NetworkState.ReceivedByServer:
                        return "\uF383";
                    default:
                        return "\uF35A";
                }
            }
        }

        public bool IsIncoming()
        {
            return _messageReceived;
        }
    }
}
