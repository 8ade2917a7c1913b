/*
 * Holds one mailbox account as a SQLite row, plus view state for showing it in a list. id is an
 * auto-incremented primary key. Username and every [Ignore] property raise OnPropertyChanged when
 * set, so bound views refresh. The [Ignore] attribute keeps those image and flag properties out of
 * the table.
 */
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace Elronia.Models.EmailModels
{
    public class MailBoxUser : BaseModel
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public int UserId { get; set; }

        string _emailAddress = string.Empty;

        private string _username = string.Empty;
        public string Username
        {
            set { _username = value; OnPropertyChanged("Username"); }
            get { return _username; }
        }

        string _password = string.Empty;
            
        /// <summary>
        /// Has no [Ignore], so unlike the UI flags it is stored as a column.
        /// </summary>
        public bool IsSavedOnServer { get; set; }
        /// <summary>
        /// Both image fields start from fixed images/ paths, and each new instance loads its own
        /// copy.
        /// </summary>
        ImageSource _currentEmail =  ImageSource.FromFile("images/tick_transparent.png");          
        bool _isCurrentEmail = false;
        /// <summary>
        /// The change notification uses the name IsCurrenEmail exactly as spelled, and bindings
        /// must match it.
        /// </summary>
        [Ignore]
        public bool IsCurrenEmail
        {
            set { _isCurrentEmail = value; OnPropertyChanged("IsCurrenEmail"); }
            get { return _isCurrentEmail; }
        }       
        ImageSource _deleteEmailUserImage = ImageSource.FromFile("images/cancel_transparent.png");

        [Ignore]
        public ImageSource CurrentEmail
        {
            set { _currentEmail = value;  OnPropertyChanged("CurrentEmail"); }
            get { return _currentEmail; }
        }

        [Ignore]
        public ImageSource DeleteEmailUserImage
        {
            set { _deleteEmailUserImage = value;  OnPropertyChanged("DeleteEmailUserImage");}
            get { return _deleteEmailUserImage; }
        }
       
       
        ImageSource _mailBoxIcon;
        [Ignore]
        public ImageSource MailBoxIcon
        {
            set { _mailBoxIcon = value; OnPropertyChanged("MailBoxIcon"); }
            get { return _mailBoxIcon; }
        }
                
        bool _canDeleteEmailUser;
        [Ignore]
        public bool CanDeleteEmailUser
        {
            set { _canDeleteEmailUser = value; OnPropertyChanged("CanDeleteEmailUser"); }
            get { return _canDeleteEmailUser; }
        }




    }
}
