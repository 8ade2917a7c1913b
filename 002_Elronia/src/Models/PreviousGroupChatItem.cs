using SQLite;

namespace Elronia.Models
{
    /// <summary>
    /// A group chat this user was in before, which can be rejoined.
    /// </summary>
    public class PreviousGroupChatItem : BaseModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Fields start as empty strings rather than null, so a row built in code has no null text
        /// before it is filled.
        /// </summary>
        private string _roomJid = string.Empty;
        public string RoomJid
        {
            get { return _roomJid; }
            // Raises PropertyChanged on every set, even when the value is the same.
            set { _roomJid = value; OnPropertyChanged(nameof(RoomJid)); }
        }

        private string _roomName = string.Empty;
        public string RoomName
        {
            get { return _roomName; }
            set { _roomName = value; OnPropertyChanged(nameof(RoomName)); }
        }

        private string _roomCreationDate = string.Empty;
        public string RoomCreationDate
        {
            get { return _roomCreationDate; }
            set { _roomCreationDate = value; OnPropertyChanged(nameof(RoomCreationDate)); }
        }
    }
}
