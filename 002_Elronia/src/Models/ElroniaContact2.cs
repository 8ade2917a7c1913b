/*
 * Defines a second SQLite-mapped, change-notifying contact model with the same fields as
 * ElroniaContact, and converts back to it. It differs in three ways. Its search keys come from the
 * display name and mobile number without the alias. AvatarFilePath only stores the path and loads
 * no image. Bio reaches the table through the StoredBio column, while the Bio property, which can
 * return a placeholder, is ignored by the mapper. The inverse flag pairs work as in
 * ElroniaContact, and ToElroniaContact copies the values back so that model's setters rebuild
 * alias-aware keys and load the avatar.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Elronia.Managers;
using Xamarin.Forms;
using SQLite;
using Elronia.Interfaces;
using Elronia.Resx;

namespace Elronia.Models
{

    #region Elronia Contcact Model
    //https://stackoverflow.com/questions/1188650/using-data-annotations-for-properties-inside-an-inherited-class

    /// <summary>
    /// Don't make it a sealed class
    /// </summary>
    public class ElroniaContact2 : BaseModel
    {
        /// <summary>
        /// Negative flags start true and positive ones false, so a fresh object reads as not a user
        /// and not invited until the stored flags are assigned.
        /// </summary>
        private bool _hasNotBeenInvited = true;
        private bool _hasBeenInvited;

        private bool _IsNotElroniaUser = true;
        private bool _isElroNiaUser;

        private bool _isSavedToApiServer;
        private bool _hasAlreadyPerformedElroNiaUserCheck;
        private bool _hasAlreadySentSubscriptionRequest;

        private string _bareJid = string.Empty;
        private string _contactId = string.Empty;
        private string _mobileNumber = string.Empty;

        private string _displayName = string.Empty;
        private string _alias = string.Empty;

        private string _avatarUrl = string.Empty;

        private string _avatarFilePath = string.Empty;

        private string _lastActivityUtc = string.Empty;

        private string _lastAvatarSaveTimeStampUtc = string.Empty;

        private string _email = string.Empty;

        private string _contactBookEmail = string.Empty;

        private string _prettyPhoneNumber = string.Empty;

        private string _androidContactId = string.Empty;

        private string _bio = string.Empty;

        private bool _isOnline;

        private ImageSource _avatarImageSource;

        /// <summary>
        /// Starts as an empty array so that searches can enumerate it before both a name and a
        /// number are set.
        /// </summary>
        private string[] _displayNameSplitByWhiteSpace = new string[] { };

        private ElroNiaSubscription _subscription;

        /// <summary>
        /// No default avatar is assigned here, unlike ElroniaContact.
        /// </summary>
        public ElroniaContact2()
        {
        }

        /// <summary>
        /// The attribute order differs from ElroniaContact, but the meaning is the same: the
        /// database assigns id on insert.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public int id { get; set; } // Row Id

        public string BareJid
        {
            get
            {
                return _bareJid;
            }
            set
            {
                _bareJid = value;

                OnPropertyChanged(nameof(BareJid));
            }

        }


        /// <summary>
        /// Builds lowercase search keys from the display name only: each space-separated word, then
        /// the whole lowered name when there are two or more words, then the mobile number as
        /// given. For example, "Anna Lee" with "5551234" gives anna, lee, anna lee, 5551234. The
        /// alias never enters these keys, and nothing changes unless both the name and the number
        /// are non-blank.
        /// </summary>
        private void SetDisplayNameSplitByWhiteSpace()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(_displayName) && !string.IsNullOrWhiteSpace(_mobileNumber))
                {
                    // Splitting uses the space character alone. RemoveEmptyEntries discards the
                    // empty pieces between repeated spaces, so "Anna  Lee" still gives two words,
                    // while a tab stays inside a word.
                    var splitList = new List<string>(_displayName.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));

                    //convert everthing to lower case to make the searching not case sensitive
                    for (int i = 0; i < splitList.Count; i++)
                    {
                        splitList[i] = splitList[i].ToLower();
                    }

                    //if we have more than one word as _displayName add whole _displayName
                    if (splitList.Count > 1)
                    {
                        // A single word is not repeated as the whole name.
                        splitList.Add(_displayName.ToLower());
                    }

                    //add phone number
                    splitList.Add(_mobileNumber);

                    // Assigning through the property raises the change notification for the new
                    // key array.
                    this.DisplayNameSplitByWhiteSpace = splitList.ToArray();
                }

            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the name and number setters still finish
                // and notify, and the earlier keys stay in place.
                LogManager.Instance.Log($"ElroniaContact - SetDisplayNameSplitByWhiteSpace ERROR: {ex.ToString()}");
            }
        }

        /// <summary>
        /// Unique makes the database reject a second row with the same mobile number.
        /// </summary>
        [Unique]
        public string MobileNumber
        {
            get
            {
                return _mobileNumber;
            }
            set
            {
                _mobileNumber = value;

                // Rebuilds the keys so they include the number when the name was set first. With a
                // blank number the old keys remain.
                SetDisplayNameSplitByWhiteSpace();

                OnPropertyChanged(nameof(MobileNumber));
            }

        }
        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                _email = value;

                OnPropertyChanged(nameof(Email));
            }

        }

        public string ContactId
        {
            get
            {
                return _contactId;
            }
            set
            {
                _contactId = value;

                OnPropertyChanged(nameof(ContactId));
            }

        }

        public bool HasAlreadyPerformedElroNiaUserCheck
        {
            get
            {
                return _hasAlreadyPerformedElroNiaUserCheck;
            }
            set
            {
                _hasAlreadyPerformedElroNiaUserCheck = value;

                OnPropertyChanged(nameof(HasAlreadyPerformedElroNiaUserCheck));
            }

        }

        public bool HasAlreadySentSubscriptionRequest
        {
            get
            {
                return _hasAlreadySentSubscriptionRequest;
            }
            set
            {
                _hasAlreadySentSubscriptionRequest = value;

                OnPropertyChanged(nameof(HasAlreadySentSubscriptionRequest));
            }

        }

        public string AvatarUrl
        {
            get
            {
                return _avatarUrl;
            }
            set
            {
                _avatarUrl = value;

                OnPropertyChanged(nameof(AvatarUrl));
            }

        }

        public string AvatarFilePath
        {
            get
            {
                return _avatarFilePath;
            }
            set
            {
                // Only the path is kept. Unlike ElroniaContact and User, no ImageSource is
                // resolved from it here.
                _avatarFilePath = value;

                OnPropertyChanged(nameof(AvatarFilePath));
            }

        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                _displayName = value;

                // Rebuilds the keys from the new name. A blank name leaves the previous keys
                // unchanged.
                SetDisplayNameSplitByWhiteSpace();

                OnPropertyChanged(nameof(DisplayName));
                // FullNameWithAlias depends on both the name and the alias, so both setters
                // announce it.
                OnPropertyChanged(nameof(FullNameWithAlias));
            }

        }


        public string Alias
        {
            get
            {
                return _alias;
            }
            set
            {
                // No key rebuild is needed here, since these keys leave the alias out.
                _alias = value;

                OnPropertyChanged(nameof(Alias));
                OnPropertyChanged(nameof(FullNameWithAlias));
            }
        }


        /// <summary>
        /// Not stored; kept as the inverse of the persisted IsNotElroniaUser.
        /// </summary>
        [Ignore]
        public bool IsElroNiaUser
        {
            get
            {
                return _isElroNiaUser;
            }
            set
            {
                // Notifies only on a real change, so the IsNotElroniaUser setter can push the
                // inverse on every assignment without repeated events.
                if(_isElroNiaUser != value)
                {
                    _isElroNiaUser = value;

                    OnPropertyChanged(nameof(IsElroNiaUser));
                }
            }
        }

        public bool IsNotElroniaUser
        {
            get
            {
                return _IsNotElroniaUser;
            }
            set
            {
                _IsNotElroniaUser = value;

                // This setter keeps the ignored flag as the inverse. Assigning IsElroNiaUser
                // directly leaves _IsNotElroniaUser untouched, so the stored value decides after a
                // reload.
                IsElroNiaUser = !value;

                OnPropertyChanged(nameof(IsNotElroniaUser));
            }
        }

        [Ignore]
        public bool HasBeenInvited
        {
            get
            {
                return _hasBeenInvited;
            }
            set
            {
                if (_hasBeenInvited != value)
                {
                    _hasBeenInvited = value;

                    OnPropertyChanged(nameof(HasBeenInvited));
                }
            }
        }

        public bool HasNotBeenInvited
        {
            get
            {
                return _hasNotBeenInvited;
            }
            set
            {
                _hasNotBeenInvited = value;

                // Drives the ignored HasBeenInvited in the same way the membership pair works.
                HasBeenInvited = !value;

                OnPropertyChanged(nameof(HasNotBeenInvited));
            }
        }

        [Ignore]
        public string[] DisplayNameSplitByWhiteSpace
        {
            get
            {
                return _displayNameSplitByWhiteSpace;
            }
            set
            {
                _displayNameSplitByWhiteSpace = value;

                OnPropertyChanged(nameof(DisplayNameSplitByWhiteSpace));
            }

        }

        public string LastActivityUtc
        {
            get
            {
                return _lastActivityUtc;
            }
            set
            {
                _lastActivityUtc = value;

                OnPropertyChanged(nameof(LastActivityUtc));
            }

        }

        public string LastAvatarSaveTimeStampUtc
        {
            get
            {
                return _lastAvatarSaveTimeStampUtc;
            }
            set
            {
                _lastAvatarSaveTimeStampUtc = value;

                OnPropertyChanged(nameof(LastAvatarSaveTimeStampUtc));
            }

        }

        public string ContactBookEmail
        {
            get
            {
                return _contactBookEmail;
            }
            set
            {
                _contactBookEmail = value;

                OnPropertyChanged(nameof(ContactBookEmail));
            }
        }

        [Ignore]
        public bool IsOnline
        {
            get
            {
                return _isOnline;
            }
            set
            {
                _isOnline = value;

                OnPropertyChanged(nameof(IsOnline));
            }
        }

        [Ignore]
        public string PrettyPhoneNumber
        {
            get
            {
                // Formatted once, on the first read, and cached. Changing MobileNumber afterwards
                // keeps the old text, while an empty formatting result is tried again on the next
                // read.
                if (_prettyPhoneNumber == string.Empty)
                {
                    _prettyPhoneNumber = Utils.BeautifyPhoneNumber(this.MobileNumber);
                }

                return _prettyPhoneNumber;

            }
        }

        /// <summary>
        /// Ignored by the mapper, so it exists only in memory and comes back empty from the
        /// database.
        /// </summary>
        [Ignore]
        public string AndroidContactId
        {
            get
            {
                return _androidContactId;
            }
            set
            {
                _androidContactId = value;

                OnPropertyChanged(nameof(AndroidContactId));
            }
        }


        public bool IsSavedToApiServer
        {
            get
            {
                return _isSavedToApiServer;
            }
            set
            {
                _isSavedToApiServer = value;

                OnPropertyChanged(nameof(IsSavedToApiServer));
            }
        }

        /// <summary>
        /// Marked Ignore, so the mapper never reads this getter and its placeholder text cannot
        /// reach the table.
        /// </summary>
        [Ignore]
        public string Bio
        {
            get
            {
                // A member with an empty bio reads as the localized placeholder; copies and the
                // stored Bio column (StoredBio) take _bio.
                if (string.IsNullOrEmpty(_bio) && this.IsElroNiaUser)
                {
                    return AppResources.BioEmpty; //return default bio message
                }
                else
                {
                    // Whitespace-only text counts as a bio and is returned unchanged, because only
                    // null or empty text brings up the placeholder.
                    return _bio;
                }

            }
            set
            {
                _bio = value;

                OnPropertyChanged(nameof(Bio));
            }
        }

        /// <summary>
        /// Maps the raw _bio to a column named Bio, the same column name that ElroniaContact's Bio
        /// property gets. Its setter writes the field without raising a change, so assigning it
        /// does not notify Bio listeners.
        /// </summary>
        [Column("Bio")]
        public string StoredBio
        {
            get
            {
                return _bio;
            }
            set
            {
                _bio = value;
            }
        }

        [Ignore]
        public ElroNiaSubscription Subscription
        {
            get
            {
                return _subscription;
            }
            set
            {
                _subscription = value;

                OnPropertyChanged(nameof(Subscription));
            }
        }

        /// <summary>
        /// Dumps the main fields from the backing fields. The membership and invitation lines come
        /// from negating the stored negative flags.
        /// </summary>
        public string ToStringPretty()
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine($"id: {this.id.ToString()}")
                .AppendLine($"Bare Jid: {this._bareJid}")
                .AppendLine($"Mobile Number: {this._mobileNumber}")
                .AppendLine($"Contact Id: {this._contactId}")
                .AppendLine($"Display Name: {this._displayName}")
                .AppendLine($"Alias: {this._alias}")
                .AppendLine($"Is ElroNia User: {(!_IsNotElroniaUser).ToString()}")
                .AppendLine($"Has Been Invited: {(!_hasNotBeenInvited).ToString()}")
                .AppendLine($"Is Saved To API Server: {this._isSavedToApiServer.ToString()}")
                .AppendLine($"Has Already Performed ElroNia User Check: {this._hasAlreadyPerformedElroNiaUserCheck.ToString()}");

                return sb.ToString();
            }
            catch (Exception ex)
            {
                // Errors are logged and an empty string is returned instead of throwing.
                LogManager.Instance.Log($"ElroniaContact - ToString ERROR: {ex.ToString()}");

                return string.Empty;
            }
        }

        /// <summary>
        /// Copies back into ElroniaContact. Order matters: the inverse flags set last overwrite
        /// their pairs, MobileNumber after DisplayName and Alias rebuilds the search keys with the
        /// alias, and AvatarFilePath loads the image.
        /// </summary>
        public ElroniaContact ToElroniaContact()
        {
            // ElroniaContact's constructor sets the default avatar before the initializer runs. A
            // blank AvatarFilePath resets to that same default, and a non-blank one loads the
            // image from the path.
            ElroniaContact elroNiaContact = new ElroniaContact()
            {
                Alias = this.Alias,
                AndroidContactId = this.AndroidContactId,
                AvatarFilePath = this.AvatarFilePath,
                AvatarUrl = this.AvatarUrl,
                BareJid = this.BareJid,
                Bio = this._bio,
                ContactBookEmail = this.ContactBookEmail,
                ContactId = this.ContactId,
                DisplayName = this.DisplayName,
                Email = this.Email,
                HasAlreadyPerformedElroNiaUserCheck = this.HasAlreadyPerformedElroNiaUserCheck,
                HasAlreadySentSubscriptionRequest = this.HasAlreadySentSubscriptionRequest,
                HasBeenInvited = this.HasBeenInvited,
                HasNotBeenInvited = this.HasNotBeenInvited,
                id = this.id,
                IsNotElroniaUser = this.IsNotElroniaUser,
                IsOnline = this.IsOnline,
                IsSavedToApiServer = this.IsSavedToApiServer,
                IsElroNiaUser = this.IsElroNiaUser,
                LastActivityUtc = this.LastActivityUtc,
                LastAvatarSaveTimeStampUtc = this.LastAvatarSaveTimeStampUtc,
                MobileNumber = this.MobileNumber,
                Subscription = this.Subscription
            };

            return elroNiaContact;
        }

        [Ignore]
        public string FullNameWithAlias
        {
            get
            {
                // The alias is appended in parentheses only when it is non-blank and differs from
                // the trimmed name. "Anna Lee" with "Annie" gives "Anna Lee (Annie)", and with
                // "Anna Lee " gives "Anna Lee". The check is case-sensitive.
                if (!string.IsNullOrWhiteSpace(_alias) && !_alias.Trim().Equals(_displayName.Trim()))
                {
                    return string.Format("{0} ({1})", _displayName, _alias);
                }
                else
                {
                    return _displayName;
                }
            }
        }

    }

    #endregion

}
