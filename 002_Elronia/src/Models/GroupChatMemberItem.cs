using System;
using Elronia.Interfaces;
using Elronia.Managers;
using Xamarin.Forms;
using SQLite;

namespace Elronia.Models
{
    /// <summary>
    /// A member of a group chat room (one row per room and member), stored in the local SQLite
    /// database. Affiliation holds the MucAffiliation as a number.
    /// </summary>
    public class GroupChatMemberItem : BaseModel
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        public int ChatRoomId { get; set; }

        public string GroupChatRoomJid { get; set; } = string.Empty;

        public string Jid { get; set; } = string.Empty;

        private int _affiliation;
        public int Affiliation
        {
            get { return _affiliation; }
            set { _affiliation = value; OnPropertyChanged(nameof(Affiliation)); }
        }

        private string _displayName = string.Empty;
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; OnPropertyChanged(nameof(DisplayName)); }
        }

        public string AliasName { get; set; } = string.Empty;

        public string AvatarUrl { get; set; } = string.Empty;

        private string _avatarFilePath = string.Empty;
        /// <summary>
        /// Also loads AvatarImageSource from the file (on iOS the stored name is expanded to a
        /// full path first); a blank path gives the default avatar.
        /// </summary>
        public string AvatarFilePath
        {
            get { return _avatarFilePath; }
            set
            {
                _avatarFilePath = value;
                try
                {
                    _avatarImageSource = string.IsNullOrWhiteSpace(value) ? null : (Device.RuntimePlatform == Device.iOS ? ImageSource.FromFile(DependencyService.Get<IImageManager>().GetFullImagePath(value)) : ImageSource.FromFile(value));
                }
                catch (Exception)
                {
                }
                OnPropertyChanged(nameof(AvatarFilePath));
                OnPropertyChanged(nameof(AvatarImageSource));
            }
        }

        ImageSource _avatarImageSource;
        [Ignore]
        public ImageSource AvatarImageSource
        {
            get { return _avatarImageSource ?? AvatarManager.Instance.DefaultAvatarImageSource; }
        }

        /// <summary>
        /// The user part of the member's Jid, which is the member's phone number.
        /// </summary>
        [Ignore]
        public string PhoneNumber
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Jid)) return string.Empty;
                int at = Jid.IndexOf('@');
                return at >= 0 ? Jid.Substring(0, at) : Jid;
            }
        }

        public ElroniaContact ToElroniaContact()
        {
            return new ElroniaContact()
            {
                BareJid = Jid,
                MobileNumber = PhoneNumber,
                DisplayName = DisplayName,
                Alias = AliasName,
                AvatarUrl = AvatarUrl,
                AvatarFilePath = AvatarFilePath
            };
        }
    }
}
