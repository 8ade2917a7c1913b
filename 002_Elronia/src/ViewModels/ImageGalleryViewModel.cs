/*
 * Prepares images for a full-screen gallery: either a single avatar image or a window of the
 * room's chat images read from the local database, plus the position to open at. LoadChatImages
 * must run first, because SaveImage and PerformDownloadCheck index into ChatImages, which stays
 * null until then. The window keeps the number of images bounded around the tapped one.
 * PerformDownloadCheck starts downloads for a missing thumbnail or full image and shows a loading
 * dialog meanwhile. SavedImageIndices records which positions were saved during this gallery's
 * lifetime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elronia.Helpers;
using Elronia.Managers;
using Elronia.Models;
using Acr.UserDialogs;
using Xamarin.Forms;
using Elronia.Resx;

namespace Elronia.ViewModels
{
    public class ImageGalleryViewModel
    {
        #region Private variables

        /// <summary>
        /// Room JID whose chat images are loaded when no avatar path is given.
        /// </summary>
        private string _bareJid;

        private string _avatarFilePath;

        /// <summary>
        /// Database id of the tapped image, used to find the starting position.
        /// </summary>
        private int _chatImageId;

        /// <summary>
        /// Set only by LoadChatImages, and only when an avatar path is present.
        /// </summary>
        private bool _isAvatar;

        #endregion

        #region Properties

        /// <summary>
        /// Once LoadChatImages has trimmed the list, this is an index into ChatImages, not into the
        /// room's full image list.
        /// </summary>
        public int InitialPosition { get; set; }

        public List<ChatImage> ChatImages { get; set; }

        public List<int> SavedImageIndices { get; set; }

        public bool IsAvatar
        {
            get
            {
                return _isAvatar;
            }
        }

        #endregion

        #region Private variables

        /// <summary>
        /// Upper bound on how many images the gallery holds. It is made even before use so the
        /// window splits into two equal halves around the tapped image.
        /// </summary>
        int maxImages = 14;

        #endregion

        #region Constructors

        public ImageGalleryViewModel(string bareJid, int chatImageId, string avatarFilePath)
        {
            _bareJid = bareJid;
            _chatImageId = chatImageId;
            _avatarFilePath = avatarFilePath;
            SavedImageIndices = new List<int>();
        }

        #endregion

        #region Public methods

        public void LoadChatImages()
        {
            try
            {
                // A non-blank avatar path switches to single-image mode and skips the database
                // entirely.
                if (!string.IsNullOrWhiteSpace(_avatarFilePath))
                {
                    _isAvatar = true;
                    LoadAvatar();
                }
                else
                {
                    ChatImages = App.ElroniaDB.GetChatImagesByRoomJid(_bareJid);
                    ChatImage initialImage = ChatImages.Where((x) => { return x.id == _chatImageId; }).FirstOrDefault();
                    // Becomes -1 when the tapped id is not among the room's images.
                    InitialPosition = ChatImages.IndexOf(initialImage);
                    if (maxImages % 2 == 1)
                    {
                        maxImages++;
                    }
                    if (ChatImages.Count > maxImages)
                    {
                        int index;
                        int count = maxImages;
                        // Window placement, traced with 30 images and a window of 14 (half 7). A
                        // position of 5 is below 7, so the window starts at 0. A position of 25 is
                        // at or past 30-7=23, so the start is 25-14+(30-25)=16 and the window
                        // covers 16..29. A position of 15 starts at 15-7=8, covers 8..21 and
                        // leaves the tapped image at index 7. A position of -1 also falls in the
                        // first case.
                        if (InitialPosition < (maxImages / 2))
                        {
                            index = 0;
                        }
                        else if (InitialPosition >= (ChatImages.Count - (maxImages / 2)))
                        {
                            // This simplifies to ChatImages.Count - maxImages, so in this case the
                            // window ends at the last image.
                            index = InitialPosition - maxImages + (ChatImages.Count - InitialPosition);

                        }
                        else
                        {
                            index = InitialPosition - (maxImages / 2);
                        }

                        ChatImages = ChatImages.GetRange(index, count);
                        initialImage = ChatImages.Where((x) => { return x.id == _chatImageId; }).FirstOrDefault();
                        // The position is recomputed inside the trimmed list; if the tapped image
                        // isn't there, the gallery opens at the last image in it.
                        InitialPosition = initialImage == null ? ChatImages.Count - 1 : ChatImages.IndexOf(initialImage);
                        if (InitialPosition < 0)
                        {
                            InitialPosition = 0;
                        }
                    }
                    else
                    {
                        // Without trimming the same rule applies: a missing id opens at the last
                        // image, and an empty list gives -1, which is clamped to 0.
                        InitialPosition = initialImage == null ? ChatImages.Count - 1 : ChatImages.IndexOf(initialImage);
                        if (InitialPosition < 0)
                        {
                            InitialPosition = 0;
                        }
                    }
                    // Now check if one of the images needs downloading
                    PerformDownloadCheck(InitialPosition);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ImageGalleryViewModel - LoadChatImages Error - " + ex.ToString());
            }
        }

        private void LoadAvatar()
        {
            try
            {
                ChatImages = new List<ChatImage>();
                // Paths starting with http or alluserfile, in any letter case, also get an image
                // source from XmppVCardHelper's cache; any other path is used only as a file path.
                if (_avatarFilePath.ToLower().StartsWith("http") || _avatarFilePath.ToLower().StartsWith("alluserfile"))
                {
                    ChatImages.Add(new ChatImage
                    {
                        SmallImageFilePath = _avatarFilePath,
                        ImageFilePath = _avatarFilePath,
                        ImageSource =
                            XmppVCardHelper.GetCachedAvatar(ChatUrlManager.Instance.TryAddElroNiaDomainToImageUrl(_avatarFilePath)),
                    });
                }
                else
                {
                    ChatImages.Add(new ChatImage
                    {
                        SmallImageFilePath = _avatarFilePath,
                        ImageFilePath = _avatarFilePath
                    });
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ImageGalleryViewModel - LoadAvatar Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Each index is saved at most once per gallery. The index is recorded only when its image
        /// file is there to be saved, so a later try of one that failed saves it.
        /// </summary>
        public void SaveImage(int index)
        {
            try
            {
                // Checked before the range check, so a repeated index is reported as already saved
                // without looking at the image.
                if (SavedImageIndices.Contains(index))
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.AlreadySavedThisImage, 2);
                    return;
                }

                if (index < 0 || index >= ChatImages.Count)
                {
                    // The bracketed suffixes tell the two failure toasts apart: [0] for an
                    // out-of-range index and [1] for a null entry.
                    DeviceControlManager.Instance.ShowToast(AppResources.SaveImageError + "[0]", 2);
                    return;
                }

                ChatImage chatImage = ChatImages.ElementAt(index);
                if (chatImage == null)
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.SaveImageError + "[1]", 2);
                    return;
                }

                if (!string.IsNullOrWhiteSpace(chatImage.ImageFilePath))
                {
                    // The index is recorded before SaveChatImage runs, so an exception thrown
                    // there still leaves it marked as saved.
                    SavedImageIndices.Add(index);
                    ChatManager.Instance.SaveChatImage(chatImage);
                }
                else
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.Error + ", " + AppResources.TryAgain, 2);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ImageGalleryViewModel - SaveImage ERROR: " + ex.Message);
            }
        }

        public void PerformDownloadCheck(int index)
        {
            try
            {
                // Out-of-range and null entries are ignored without a message, which also covers
                // an empty list.
                if (index < 0 || index >= ChatImages.Count)
                {
                    return;
                }

                ChatImage chatImage = ChatImages.ElementAt(index);
                if (chatImage == null)
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(chatImage.SmallImageFilePath))
                {
                    // The thumbnail and the full image are checked separately, so one call can
                    // start both downloads.
                    chatImage.DownloadThumbnail();
                }


                if (string.IsNullOrWhiteSpace(chatImage.ImageFilePath))
                {
                    chatImage.DownloadImage();
                    // Set a timer to hide dialog in 10 seconds
                    Device.StartTimer(TimeSpan.FromSeconds(10), () =>
                    {
                        // Runs when the timer fires and hides the loading dialog whether or not
                        // the download has finished.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            UserDialogs.Instance.HideLoading();
                        });
                        // Returning false makes the timer fire only once.
                        return false;
                    });
                    // Show dialog
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Showing and hiding both go through the main thread. The dialog appears
                        // after the download has been started and is taken down by the timer
                        // above.
                        UserDialogs.Instance.ShowLoading(AppResources.Loading, MaskType.Black);
                    });
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ImageGalleryViewModel - PerformDownloadCheck ERROR: " + ex.Message);
            }
        }

        #endregion
    }
}
