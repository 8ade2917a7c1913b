/*
 * Describes one mail folder for a mailbox user as a SQLite row holding its name, unread and total
 * message counts, and a load-all flag. FolderShowName, FolderIcon and HasUnreadEmails carry
 * [Ignore], so they are not stored and hold their defaults on each object read from the table.
 * Each setter stores the value and then calls OnPropertyChanged; nothing here ties HasUnreadEmails
 * to UnreadEmailCount, so each is set on its own.
 */
using SQLite;
using Xamarin.Forms;

namespace Elronia.Models.EmailModels
{
    public class EmailFolder : BaseModel
    {
        [AutoIncrement, PrimaryKey]
        public int id { get; set; }

        public int MailBoxUserId { get; set; }

        private string _folderName = string.Empty;
        public string FolderName 
        { 
            get 
            { 
                return _folderName; 
            } 
            set 
            { 
                _folderName = value;
                OnPropertyChanged(nameof(FolderName));
            }
	}

        private int _unreadEmailCount = 0;
        public int UnreadEmailCount
        {
            get
            {
                return _unreadEmailCount;

            }
            set
            {
                _unreadEmailCount = value;
                OnPropertyChanged(nameof(UnreadEmailCount));
            }
        }
        private string _folderShowName = string.Empty;
        [Ignore]
        public string FolderShowName { 
            get { 
                return _folderShowName; 
            } 
            set { 
                _folderShowName = value; 
                OnPropertyChanged(nameof(FolderShowName));
            } 
        }

        private int totalEmailCount = 0;
        public int TotalEmailCount { 
            get { 
                return totalEmailCount; 
            } 
            set { 
                totalEmailCount = value; 
                OnPropertyChanged(nameof(TotalEmailCount));
            } 
        }

        /// <summary>
        /// Stored in the table, unlike the display fields, so its value survives a read back from
        /// the database; it defaults to false.
        /// </summary>
        private bool _loadAllEmails = false;
        public bool LoadAllEmails { 
            get {
                return _loadAllEmails; 
            } 
            set { 
                _loadAllEmails = value; 
                OnPropertyChanged(nameof(LoadAllEmails));
            } 
        }
        /// <summary>
        /// A Xamarin.Forms FileImageSource; [Ignore] keeps it out of the table mapping, and it
        /// stays null until assigned.
        /// </summary>
        private FileImageSource _folderIcon;
		[Ignore]
        public FileImageSource FolderIcon
        {
            get
            {
                return _folderIcon;
            }
            set
            {
                _folderIcon = value;
                OnPropertyChanged(nameof(FolderIcon));
            }
        }

        private bool _hasUnreadEmails = false;
		[Ignore]
		public bool HasUnreadEmails
		{
			get
			{
				return _hasUnreadEmails;
			}

			set
			{
				_hasUnreadEmails = value;
                OnPropertyChanged(nameof(HasUnreadEmails));
			}
        }
	}
}
