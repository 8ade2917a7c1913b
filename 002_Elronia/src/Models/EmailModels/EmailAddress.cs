/*
 * Stores one mailbox address with its display name as a SQLite row, keyed by an auto-incremented
 * id; each string setter stores the value and then calls OnPropertyChanged with the property's
 * name.
 */
using SQLite;

namespace Elronia.Models.EmailModels
{
    public class EmailAddress : BaseModel
    {
        [AutoIncrement, PrimaryKey]
        public int id { get; set; }

        /// <summary>
        /// Plain int with no change notification, unlike the two string properties below, so
        /// setting it tells no bound view.
        /// </summary>
        public int MailBoxUserId { get; set; }

        private string mailAddressName;
        public string MailAddressName
        {
            get
            {
                return this.mailAddressName;
            }
            set
            {
                this.mailAddressName = value;
                this.OnPropertyChanged(nameof(MailAddressName));
            }
        }

        private string mailAddress;
        public string MailAddress
        {
            get
            {
                return mailAddress;
            }
            set
            {
                mailAddress = value;
                OnPropertyChanged(nameof(MailAddress));
            }
        }
    }
}
