/*
 * Defines a contact record that is both a SQLite row and a change-notifying binding source, plus
 * an equality comparer for contacts. Each setter stores its value and raises OnPropertyChanged.
 * DisplayName, Alias and MobileNumber also rebuild a lowercase search-key array, and
 * AvatarFilePath resolves an ImageSource for display. Two flag pairs are kept as inverses: the
 * setter of the stored negative flag drives the ignored positive one, so assigning
 * IsNotElroniaUser and HasNotBeenInvited, as a copy does, also sets IsElroNiaUser and
 * HasBeenInvited. ToElroniaContact2 copies the settable values into the second model, and the
 * comparer matches contacts by bare JID or contact id.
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
    /// <summary>
    /// Dont make it sealed class
    /// </summary>
    public class ElroniaContact : BaseModel
    {
		/// <summary>
		/// Both negative flags start true and their positive partners false. A new contact
		/// therefore reads as not a user and not invited until the stored flags are assigned.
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
        /// Holds the search keys built by SetDisplayNameSplitByWhiteSpace. It starts as an empty
        /// array rather than null, so readers can enumerate it before a name and number are set.
        /// </summary>
        private string[] _displayNameSplitByWhiteSpace = new string[] { };

		private ElroNiaSubscription _subscription;

		public ElroniaContact()
		{
            // Every new contact shows the shared default avatar until AvatarFilePath names a file.
            this.AvatarImageSource = AvatarManager.Instance.DefaultAvatarImageSource;
		}        

		/// <summary>
		/// PrimaryKey with AutoIncrement lets the database assign id when the row is inserted.
		/// </summary>
		[PrimaryKey, AutoIncrement]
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
        /// Builds the search keys in this order: each space-separated word of the display name in
        /// lower case, the whole lowered name when there are two or more words, the same for the
        /// alias, then the mobile number unchanged. For example, DisplayName "Anna Lee", Alias
        /// "Annie" and MobileNumber "5551234" give anna, lee, anna lee, annie, 5551234. Nothing is
        /// rebuilt unless both the display name and the mobile number are non-blank, so the
        /// previous array stays until both are present.
        /// </summary>
        private void SetDisplayNameSplitByWhiteSpace()
        {
            try
            {
				if (!string.IsNullOrWhiteSpace(_displayName) && !string.IsNullOrWhiteSpace(_mobileNumber))
				{
					// Only the space character separates words, so tabs stay inside a word.
					// RemoveEmptyEntries drops the empty pieces between repeated spaces, so "Anna
					// Lee" still gives two words.
					var splitList = new List<string>(_displayName.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));

					//convert everthing to lower case to make the searching not case sensitive
					for (int i = 0; i < splitList.Count; i++)
					{
						splitList[i] = splitList[i].ToLower();
					}

					//if we have more than one word as _displayName add whole _displayName
					if (splitList.Count > 1)
					{
						// A one-word name is not added again, because it already appears as its
						// only word.
						splitList.Add(_displayName.ToLower());
					}


					if (!string.IsNullOrWhiteSpace(_alias))
					{
						// Alias keys follow the same rules as the name keys and are appended after
						// them, so a search can match either.
						var aliasSplitList = new List<string>(_alias.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));

						//convert everthing to lower case to make the searching not case sensitive
						for (int i = 0; i < aliasSplitList.Count; i++)
						{
							aliasSplitList[i] = aliasSplitList[i].ToLower();
						}

						//if we have more than one word as _displayName add whole _displayName
						if (aliasSplitList.Count > 1)
						{
							aliasSplitList.Add(_alias.ToLower());
						}

						//add alias items
						splitList.AddRange(aliasSplitList);
					}

					//add phone number
					splitList.Add(_mobileNumber);

					// The finished list replaces the array in one assignment, which raises the
					// change notification for DisplayNameSplitByWhiteSpace.
					this.DisplayNameSplitByWhiteSpace = splitList.ToArray();
				}
			}
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, which leaves the earlier keys in place
                // and lets the calling setter still raise its notification.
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

				// The rebuild here fills the keys when the number arrives after the name. A blank
				// number leaves the old keys unchanged.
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
				_avatarFilePath = value;

                try
                {
					// A blank or whitespace path resets the image to the shared default avatar.
					if (string.IsNullOrWhiteSpace(value))
					{
						this.AvatarImageSource = AvatarManager.Instance.DefaultAvatarImageSource;
					}
					else
					{
						this.AvatarImageSource = (Device.RuntimePlatform == Device.iOS) ? ImageSource.FromFile(DependencyService.Get<IImageManager>().GetFullImagePath(value)) : ImageSource.FromFile(value);
					}
				}
                catch (Exception )
                {
					
                }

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

				// The alias and number setters rebuild the keys as well.
				SetDisplayNameSplitByWhiteSpace();

				OnPropertyChanged(nameof(DisplayName));
				// FullNameWithAlias is computed from both the name and the alias, so the setter of
				// each announces it.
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
				_alias = value;

				SetDisplayNameSplitByWhiteSpace();

				OnPropertyChanged(nameof(Alias));
				OnPropertyChanged(nameof(FullNameWithAlias));
			}

		}

		/// <summary>
		/// Not stored; kept as the inverse of the persisted IsNotElroniaUser through that
		/// property's setter.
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
				if (_isElroNiaUser != value)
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

				// Setting IsElroNiaUser directly does not update _IsNotElroniaUser. The pair stays
				// inverse only when changes go through this setter.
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

				// Same pairing as IsNotElroniaUser: the stored HasNotBeenInvited drives the
				// ignored HasBeenInvited.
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
				// The number is formatted once, on the first read, and cached. A later
				// MobileNumber change keeps the old text, and an empty result from
				// BeautifyPhoneNumber is tried again on the next read.
				if (_prettyPhoneNumber == string.Empty)
				{
					_prettyPhoneNumber = Utils.BeautifyPhoneNumber(this.MobileNumber);
				}

				return _prettyPhoneNumber;

			}
		}

		/// <summary>
		/// Ignore keeps this out of the table, so a contact read back from the database has it
		/// empty.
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

		public string Bio
		{
			get
			{
				// A member with an empty bio reads as the localized placeholder; copies take _bio.
				if (string.IsNullOrEmpty(_bio) && this.IsElroNiaUser)
				{
					return AppResources.BioEmpty; //return default bio message
				}
				else
				{
					// Whitespace-only text counts as a bio and is returned as it is, because only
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

		[Ignore]
		public ImageSource AvatarImageSource
		{
			get
			{

				return _avatarImageSource;
			}
			set
			{
				_avatarImageSource = value;

				OnPropertyChanged(nameof(AvatarImageSource));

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
		/// Builds a multi-line dump from the backing fields. The membership and invitation lines
		/// come from negating the stored negative flags, not from the ignored positive ones, so
		/// they show what is persisted.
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
				// A formatting failure is logged and gives an empty string instead of throwing.
				LogManager.Instance.Log($"ElroniaContact - ToString ERROR: {ex.ToString()}");

				return string.Empty;
			}
		}

		/// <summary>
		/// Copies into the other contact model. Setter order in the initializer matters:
		/// IsNotElroniaUser and HasNotBeenInvited come after their inverse flags and overwrite
		/// them, and MobileNumber after DisplayName rebuilds the search keys.
		/// </summary>
		public ElroniaContact2 ToElroniaContact2()
		{
			// PrettyPhoneNumber and DisplayNameSplitByWhiteSpace are not assigned. The copy
			// formats its own number when it is read and builds its own keys from DisplayName and
			// MobileNumber, and those keys leave the alias out.
			ElroniaContact2 elroNiaContact = new ElroniaContact2()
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
				// The alias is added in parentheses only when it is non-blank and differs from the
				// trimmed name. "Anna Lee" with alias "Annie" reads "Anna Lee (Annie)", and alias
				// " Anna Lee " reads "Anna Lee". The comparison is case-sensitive, so alias "anna
				// lee" is still appended.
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

	/// <summary>
	/// Treats two contacts as equal when either a non-empty bare JID or a non-empty contact id matches.
	/// </summary>
	public class ElroniaContactComparer : IEqualityComparer<ElroniaContact>
	{
		#region IEqualityComparer implementation

		/// <summary>
		/// The same instance, or two nulls, match at once. Otherwise x needs a non-empty BareJid
		/// equal to y's, or a non-empty ContactId equal to y's. The same BareJid with different
		/// ContactIds still counts as equal, while two distinct contacts with both keys empty never
		/// match.
		/// </summary>
		public bool Equals(ElroniaContact x, ElroniaContact y)
		{

			if (System.Object.ReferenceEquals(x, y))
				return true;


			//Check if barejid are the same
			if (!string.IsNullOrEmpty(x.BareJid) && x.BareJid.Equals(y.BareJid))
				return true;


            //Check if contactId are the same
			if (!string.IsNullOrEmpty(x.ContactId) && x.ContactId.Equals(y.ContactId))
			   return true;

			return false;

		}

		/// <summary>
		/// Returns the same value for every contact, since two contacts can be equal through
		/// either key.
		/// </summary>
		public int GetHashCode(ElroniaContact obj)
		{
			// With one shared hash, HashSet and Distinct put every contact in the same bucket and
			// decide through Equals alone.
			return 0;
		}

		#endregion
	}
}
