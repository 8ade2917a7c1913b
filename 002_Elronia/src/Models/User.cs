/*
 * Holds an account record as a SQLite row and binding source. Assigning JidUser also formats
 * PrettyPhoneNumber, and assigning AvatarFilePath resolves AvatarImageSource, so both derived
 * values follow their sources instead of being stored. The password stays in its stored form until
 * GetDecryptedPassword decrypts it with a key the caller supplies and keeps the plain text in
 * memory.
 */
using SQLite;
using System;
using Elronia.Helpers;
using Elronia.Interfaces;
using Elronia.Managers;
using Xamarin.Forms;

namespace Elronia.Models
{
	public class User : BaseModel
	{
		private bool _isEmailVerified;
		private string _avatarFilePath = string.Empty;
		private string _lastAvatarSaveTimeStampUtc = string.Empty;
		private string _displayName = string.Empty;

		private string _jidUser = string.Empty;
		private string _email = string.Empty;
		private string _prettyPhoneNumber = string.Empty;

		private string _bio = string.Empty;
		private ImageSource _avatarImageSource;

        /// <summary>
        /// The cache for GetDecryptedPassword. It is a private field, so it is not mapped as a
        /// column.
        /// </summary>
        private string _decryptedPassword = string.Empty;

		public User()
		{
		}

		[AutoIncrement, PrimaryKey]
		public int id { get; set; } // Row Id

		public string CountryCode { get; set; } = string.Empty;

		public string JidUser
		{
			get
			{
				return _jidUser;
			}

			set
			{
				_jidUser = value;

				// Unlike the contact models, the formatted number is recomputed on every
				// assignment, so it matches the latest JidUser.
				this.PrettyPhoneNumber = Utils.BeautifyPhoneNumber(value);

				OnPropertyChanged(nameof(JidUser));
			}
		}

        public string JidBare { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;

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

        public bool IsEmailSyncedWithSpread { get; set; }

        public bool IsRegistered { get; set; }

        public bool IsPubSubNodeCreated { get; set; }

        public bool IsSubscribedToAdmin { get; set; }

        public string AvatarUrl { get; set; } = string.Empty;

        public string DisplayName
		{
			get
			{
				return _displayName;
			}
			set
			{
				_displayName = value;

				OnPropertyChanged(nameof(DisplayName));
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
                    // A blank path gives the default avatar. On iOS a full path is resolved
                    // through IImageManager, and other platforms load the path as given.
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        this.AvatarImageSource = AvatarManager.Instance.DefaultAvatarImageSource;
                    }
                    else
                    {
                        this.AvatarImageSource = (Device.RuntimePlatform == Device.iOS) ? ImageSource.FromFile(DependencyService.Get<IImageManager>().GetFullImagePath(value)) : ImageSource.FromFile(value);
                    }
                }
                catch (Exception)
                {
                }
            }
		}

        public bool IsEmailVerified
		{
			get
			{
				return _isEmailVerified;
			}
			set
			{
				_isEmailVerified = value;

				OnPropertyChanged(nameof(IsEmailVerified));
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

        public string Bio
        {
            get
            {
                return _bio;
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
            get{ return _avatarImageSource; }
            set
            {
                _avatarImageSource = value;

                OnPropertyChanged(nameof(AvatarImageSource));
            }
        }

		[Ignore]
		public string PrettyPhoneNumber
		{
			get
			{
				return _prettyPhoneNumber;
			}
			// The setter is private, so the JidUser setter is the only place that assigns it.
			private set
			{
				_prettyPhoneNumber = value;

				OnPropertyChanged(nameof(PrettyPhoneNumber));
			}
		}

        /// <summary>
        /// Decrypts Password with desKey through ICryptoHelper on the first call and returns the
        /// cached text afterwards, whatever key is passed later or however Password changes. A
        /// blank result is not kept, so the next call decrypts again.
        /// </summary>
        public string GetDecryptedPassword(string desKey)
        {
            if (string.IsNullOrWhiteSpace(_decryptedPassword))
            {
                _decryptedPassword = DependencyService.Get<ICryptoHelper>().DesDecrypt(Password, desKey);
            }

            return _decryptedPassword;
        }
    }
}
