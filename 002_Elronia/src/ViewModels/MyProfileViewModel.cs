using System;
using System.Threading.Tasks;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
    /// <summary>
    /// The user's own profile: display name, e-mail, bio and avatar. It is kept in the local user
    /// row and published as the user's vCard. During registration (and the desktop QR login)
    /// saving it goes on to the next page instead of back.
    /// </summary>
    public class MyProfileViewModel : BaseViewModel
    {
        #region Fields

        readonly bool _isDuringRegistration;
        readonly bool _isUWPLogin;

        string _displayName;
        string _email;
        string _bio;
        ImageSource _avatarImageSource;

        #endregion

        #region Events

        /// <summary>Raised when a save has ended, whether it worked or not.</summary>
        public event EventHandler FinishedSavingProfile;

        #endregion

        #region Properties

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                OnPropertyChanged(nameof(DisplayName));
                // IsNextButtonEnabled is computed from DisplayName, so it has to be raised again
                // whenever the name changes.
                OnPropertyChanged(nameof(IsNextButtonEnabled));
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        public string Bio
        {
            get { return _bio; }
            set
            {
                _bio = value;
                OnPropertyChanged(nameof(Bio));
            }
        }

        public ImageSource AvatarImageSource
        {
            get { return _avatarImageSource; }
            set
            {
                _avatarImageSource = value;
                OnPropertyChanged(nameof(AvatarImageSource));
            }
        }

        /// <summary>A profile needs a name; e-mail and bio are optional.</summary>
        public bool IsNextButtonEnabled { get { return !string.IsNullOrWhiteSpace(DisplayName); } }

        public string NextButtonText { get { return _isDuringRegistration ? AppResources.Next : AppResources.Save; } }

        #endregion

        #region Constructors

        public MyProfileViewModel(bool isDuringRegistration, bool isUWPLogin)
        {
            _isDuringRegistration = isDuringRegistration;
            _isUWPLogin = isUWPLogin;

            _displayName = App.User.DisplayName;
            _email = App.User.Email;
            _bio = App.User.Bio;
            // A user with no avatar file shows the default image.
            _avatarImageSource = string.IsNullOrWhiteSpace(App.User.AvatarFilePath) ? AvatarManager.Instance.DefaultAvatarImageSource : App.User.AvatarImageSource;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Stores name, e-mail and bio on the user and publishes them (EmailManager keeps the
        /// e-mail's verification state). A wrong e-mail address stops the save.
        /// </summary>
        public async void SaveProfile()
        {
            try
            {
                // Null counts as empty, and trimming means a name of only spaces is rejected.
                string displayName = (DisplayName ?? string.Empty).Trim();
                string email = (Email ?? string.Empty).Trim();
                if (displayName.Length == 0)
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.InputValidName, 2);
                    return;
                }
                // An empty e-mail is allowed. Only a non-empty address is checked.
                if (email.Length > 0 && !EmailManager.Instance.IsEmailValid(email))
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.InvalidEmailAddress, 2);
                    return;
                }

                // Name and bio are set before SaveEmail, so the row and vCard it saves carry the
                // new values.
                App.User.DisplayName = displayName;
                App.User.Bio = (Bio ?? string.Empty).Trim();
                // Saves the user row and publishes the vCard once the account is verified.
                EmailManager.Instance.SaveEmail(email, true, true);

                // Registration goes on to inviting contacts, the desktop QR login opens the main
                // page, and only a normal edit goes back.
                if (_isDuringRegistration)
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new Views.InviteContactsPage(true));
                }
                else if (_isUWPLogin)
                {
                    App.TabbedPageHelper.InitializeMainPage();
                }
                else
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.Success, 2);
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("MyProfileViewModel - SaveProfile ERROR: " + ex.Message);
                DeviceControlManager.Instance.ShowToast(AppResources.Error, 2);
            }
            finally
            {
                // This runs on every path, including the validation returns and failures, so
                // listeners are always told the save has ended.
                FinishedSavingProfile?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Shows the avatar full size, or lets the user pick one when there is none.</summary>
        public async void HandleViewAvatar()
        {
            try
            {
                // With no avatar file there is nothing to show, so the user is offered a new one
                // instead.
                if (string.IsNullOrWhiteSpace(App.User.AvatarFilePath))
                {
                    await ChangeAvatar();
                    return;
                }

                IsNavigatingForward = true;
                await Application.Current.MainPage.Navigation.PushAsync(new Views.AvatarShowingPage(App.User.JidBare, 0, App.User.AvatarFilePath, this));
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("MyProfileViewModel - HandleViewAvatar ERROR: " + ex.Message);
            }
            finally
            {
                // This is reset even when the push throws.
                IsNavigatingForward = false;
            }
        }

        /// <summary>
        /// Takes or picks a photo, uploads it and publishes its URL as the new avatar. True when
        /// the avatar was changed.
        /// </summary>
        public async Task<bool> ChangeAvatar()
        {
            try
            {
                // Cancel, or dismissing the sheet, matches neither option. The path then stays
                // null and the method returns false.
                string action = await Application.Current.MainPage.DisplayActionSheet(AppResources.MyProfile, AppResources.Cancel, null, AppResources.TakePhoto, AppResources.ChoosePhotos);
                string path = null;
                if (action == AppResources.TakePhoto)
                {
                    path = await DeviceControlManager.Instance.TakePhoto(90);
                }
                else if (action == AppResources.ChoosePhotos)
                {
                    path = await DeviceControlManager.Instance.PickPhoto(90);
                }
                if (string.IsNullOrWhiteSpace(path))
                {
                    return false;
                }

                // The connection is checked after the photo is chosen but before any reading or
                // uploading.
                if (App.XmppHelper == null || !App.XmppHelper.IsStreamActive())
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.NoInternetConnection, 2);
                    return false;
                }

                IImageManager imageManager = DependencyService.Get<IImageManager>();
                string smallImageBase64, imageBase64;
                if (!imageManager.GetBase64StringsFromImageFilepath(path, App.AVATAR_SIZE, App.AVATAR_SIZE, out smallImageBase64, out imageBase64))
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.FileReadError, 2);
                    return false;
                }

                // The busy flag is set only once the slow work starts. The finally below clears it
                // on every path, including the earlier returns.
                IsBusy = true;
                // The image is saved locally before the upload. If the upload fails, the user's
                // avatar fields are left unchanged.
                string localFilePath = imageManager.SaveBase64ImageToLocalStorage(imageBase64);
                string avatarUrl = await UploadImage(localFilePath, imageBase64);
                if (string.IsNullOrWhiteSpace(avatarUrl))
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.Error + ", " + AppResources.TryAgain, 2);
                    return false;
                }

                // The user's fields change only after the upload returned a URL. The row is stored
                // before the vCard is published with the current name, e-mail and bio.
                App.User.AvatarUrl = avatarUrl;
                App.User.AvatarFilePath = localFilePath;
                // DateTime.ToString uses the current culture's format.
                App.User.LastAvatarSaveTimeStampUtc = DateTime.UtcNow.ToString();
                App.ElroniaDB.AddUser(App.User);
                App.XmppHelper.PublishVCard(App.User.AvatarUrl, App.User.DisplayName, App.User.Email, App.User.Bio);

                AvatarImageSource = App.User.AvatarImageSource;
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("MyProfileViewModel - ChangeAvatar ERROR: " + ex.Message);
                DeviceControlManager.Instance.ShowToast(AppResources.Error, 2);
            }
            finally
            {
                IsBusy = false;
            }

            // This line is reached only after an exception.
            return false;
        }

        async Task<string> UploadImage(string filePath, string imageBase64)
        {
            try
            {
                // An empty string means failure to the caller, the same as a failed upload.
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    return string.Empty;
                }

                // The file's name without its folder and extension names the upload.
                string imageName = System.IO.Path.GetFileNameWithoutExtension(filePath);
                var uploadResult = await new ElroniaAPI().UploadImage(1, 30, imageName, imageName, imageBase64, false);
                // A result with fewer than two URLs counts as a failed upload.
                if (uploadResult.Count > 1)
                {
                    // The second URL is the large image.
                    return uploadResult[1];
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("MyProfileViewModel - UploadImage ERROR: " + e.Message);
            }

            return string.Empty;
        }

        #endregion
    }
}
