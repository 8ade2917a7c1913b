/*
 * Backs the group chat info page. It holds the room being shown, builds a page title that carries
 * the member count, finds the signed-in user's own member entry, and opens the room's image in a
 * platform viewer. Both the title and Me read GroupChatManager.Instance.CurrentGroupChatMembers,
 * so each reflects whatever that shared list holds when it is read. The constructor sets the title
 * once, and UpdatePageTitle must be called again for a new member count to show.
 */
using Acr.UserDialogs;
using System;
using System.Linq;
using Elronia.Helpers;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Elronia.Views;
using Xamarin.Forms;
using ZXing.QrCode.Internal;

namespace Elronia.ViewModels
{
    public class GroupChatInfoViewModel : BaseViewModel
    {
        #region Properties

        /// <summary>
        /// Cache for Me. It stays null until a member whose Jid matches the user's bare JID is
        /// found, so the lookup repeats on every read until then.
        /// </summary>
        private GroupChatMemberItem _me;
        public ChatRoom Room
        {
            get
            {
                return _chatRoom;
            }
            set
            {
                _chatRoom = value;
                OnPropertyChanged("Room");
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }
        public GroupChatMemberItem Me
        {
            get
            {
                // Searches only when nothing is cached and the member list has entries; once a
                // match is found, later changes to the list no longer change the result.
                if (_me == null && GroupChatManager.Instance.CurrentGroupChatMembers.Count > 0)
                {
                    _me = GroupChatManager.Instance.CurrentGroupChatMembers.
                        Where((x) => { return x.Jid == App.User.JidBare; }).FirstOrDefault();
                }
                return _me;
            }
        }

        #endregion

        #region Private variables

        private string _title = string.Empty;

        private ChatRoom _chatRoom;

        #endregion

        #region Constructor

        public GroupChatInfoViewModel(ChatRoom chatRoom)
        {
            _chatRoom = chatRoom;
            UpdatePageTitle();
        }

        #endregion

        #region Public methods

        public void UpdatePageTitle()
        {
            try
            {
                // With 5 members the title becomes the AppResources.ChatInfo text followed by
                // "(5)"; on any exception the catch falls back to the bare ChatInfo text.
                Title = string.Format(AppResources.ChatInfo + "({0})", GroupChatManager.Instance.CurrentGroupChatMembers.Count);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GroupChatInfoViewModel - UpdatePageTitle ERROR: " + ex.Message);
                Title = AppResources.ChatInfo;
            }
        }

        public void HandleGroupChatImageTapped()
        {
            try
            {
                // A local image file is preferred; only when it is blank does the code fall back
                // to the room's image URL, and with neither there is nothing to open.
                string filePath = _chatRoom.RoomImageFilePath;
                if (String.IsNullOrWhiteSpace(filePath))
                {
                    // Desktop doesn't have chatroom avatar so just return if the user tries it
                    if (Device.RuntimePlatform == Device.UWP && Device.Idiom == TargetIdiom.Desktop)
                    {
                        return;
                    }

                    filePath = _chatRoom.RoomImageUrl;
                    if (String.IsNullOrWhiteSpace(filePath))
                    {
                        return;
                    }
                    else
                    {
                        // The remote path is adjusted by ChatUrlManager before use, and that
                        // adjusted value is what every viewer below receives.
                        filePath = ChatUrlManager.Instance.TryAddElroNiaDomainToImageUrl(filePath);
                    }
                }

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                    case Device.iOS:
                        // A null list and index -1 are passed along with the single path.
                        DependencyService.Get<ISpecificPlatformFunctions>().OpenImageGallery(null, -1, filePath);
                        break;
                    case Device.UWP:
                        if (Device.Idiom == TargetIdiom.Desktop)
                        {
                            // The UWP desktop viewer takes a ChatImage, so the one path fills both
                            // the full and small file fields and the room URL fills both URL
                            // fields.
                            ChatImage chatImage = new ChatImage
                            {
                                ImageFilePath = filePath,
                                ImageUrl = _chatRoom.RoomImageUrl,
                                SmallImageFilePath = filePath,
                                SmallImageUrl = _chatRoom.RoomImageUrl,
                            };
                            DependencyService.Get<IImageManager>().OpenImage_UWP(chatImage);
                        }
                        else
                        {
                            DependencyService.Get<ISpecificPlatformFunctions>().OpenImageGallery(null, -1, filePath);
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and shown as a brief error toast instead of reaching the
                // caller.
                LogManager.Instance.Log("ContactInfoViewModel - HandleViewAvatar ERROR: " + ex.Message);
                DeviceControlManager.Instance.ShowToast(AppResources.Error, 2);
            }
        }

        #endregion
    }
}
