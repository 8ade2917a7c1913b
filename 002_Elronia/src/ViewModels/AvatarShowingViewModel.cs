using System;
using Elronia.Managers;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
    /// <summary>
    /// The gallery of the user's own avatar (the images and download checks of
    /// ImageGalleryViewModel), from which the profile's avatar can be changed.
    /// </summary>
    public class AvatarShowingViewModel : ImageGalleryViewModel
    {
        readonly MyProfileViewModel _myProfileViewModel;

        public AvatarShowingViewModel(string bareJid, int chatImageId, string avatarFilePath, MyProfileViewModel myProfileViewModel)
            : base(bareJid, chatImageId, avatarFilePath)
        {
            _myProfileViewModel = myProfileViewModel;
        }

        /// <summary>
        /// Changes the avatar through the profile; once it is changed the gallery, which shows the
        /// old one, is closed and the profile page shows the new one.
        /// </summary>
        public async void ChangeAvatar()
        {
            try
            {
                if (await _myProfileViewModel.ChangeAvatar())
                {
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("AvatarShowingViewModel - ChangeAvatar ERROR: " + ex.Message);
            }
        }
    }
}
