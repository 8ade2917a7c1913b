/*
 * Backs a page for editing a group chat's name and image. The constructor copies the room's
 * current name and image, and text edits and photo picks then decide whether SaveButtonEnabled is
 * on, which also drives SaveCommand's CanExecute. Save checks the XMPP stream, shows a loading
 * dialog and starts a 10-second timeout. If a new photo was picked, it stores the photo locally
 * and uploads it, then sends the room update over XMPP. The server callback and the timer share
 * _timerElapsed and _successfullySaved, and on success the callback writes the new values into
 * Room, the chat manager and the database, then leaves the page.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
    public class EditGroupViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// The room being edited. Its name, image URL and file path are only overwritten in the
        /// Save callback after the server reports success.
        /// </summary>
        private ChatRoom _room;
        private ImageSource _roomImageSource;
        private bool _saveButtonEnabled;
        /// <summary>
        /// Becomes true once a picked photo converts to base64 and is never reset here. Save then
        /// tries the upload, and a name-unchanged edit can still be saved.
        /// </summary>
        private bool _didSelectNewRoomImage;
        /// <summary>
        /// Working copy of the name, compared with Room.RoomName to detect a change.
        /// </summary>
        private string _roomName = string.Empty;
        private string _smallImageBase64 = string.Empty;
        private string _imageBase64 = string.Empty;
        /// <summary>
        /// Written from the server callback's result. The timeout reads it to decide whether to
        /// show an error.
        /// </summary>
        private bool _successfullySaved;

        #endregion

        #region Properties

        public ChatRoom Room
        {
            get
            {
                return _room;
            }
            set
            {
                _room = value;

                OnPropertyChanged(nameof(Room));
            }
        }

        public ImageSource RoomImageSource
        {
            get
            {
                return _roomImageSource;
            }
            set
            {
                _roomImageSource = value;

                OnPropertyChanged(nameof(RoomImageSource));
            }
        }

        public bool SaveButtonEnabled
        {
            get
            {
                return _saveButtonEnabled;
            }
            set
            {
                // ChangeCanExecute runs only on a real change, so bound buttons re-query the
                // predicate given to SaveCommand.
                if (_saveButtonEnabled != value)
                {
                    _saveButtonEnabled = value;

                    ((Command)SaveCommand).ChangeCanExecute();

                    OnPropertyChanged(nameof(SaveButtonEnabled));
                }
            }
        }

        #endregion

        #region Commands

        public ICommand SelectRoomImageCommand
        {
            get;
            private set;
        }

        public ICommand SaveCommand
        {
            get;
            private set;
        }

        #endregion

        #region Constructors

        public EditGroupViewModel(ChatRoom chatRoom)
        {
            this._room = chatRoom;
            _roomName = chatRoom.RoomName;
            RoomImageSource = chatRoom.RoomImageSource;

            //Commands
            SelectRoomImageCommand = new Command(SelectRoomImage);
            // The predicate reads the backing field, so Save stays disabled until an edit or a
            // photo pick turns SaveButtonEnabled on.
            SaveCommand = new Command(Save, () => { return _saveButtonEnabled; });
        }

        #endregion

        #region Methods

        public void HandleGroupSubjectTextChanged(string text)
        {
            _roomName = text;
            // Example: with the room named "Team", typing "Team" with no new photo gives false,
            // and "Team2" gives true. Empty text gives false even after a photo pick.
            SaveButtonEnabled = (Room.RoomName != _roomName || _didSelectNewRoomImage) && _roomName.Length > 0;
        }

        async void SelectRoomImage()
        {
            try
            {
                var path = await DeviceControlManager.Instance.PickPhoto(90);
                // An empty path, for example when nothing was picked, leaves all state unchanged.
                if (!string.IsNullOrWhiteSpace(path))
                {
                    // The preview, the flag and the Save button change only if conversion at
                    // avatar size succeeds and fills both base64 fields.
                    if ((DependencyService.Get<IImageManager>()).GetBase64StringsFromImageFilepath(path, App.AVATAR_SIZE, App.AVATAR_SIZE, out _imageBase64, out _smallImageBase64))
                    {
                        _didSelectNewRoomImage = true;
                        RoomImageSource = ImageSource.FromFile(path);
                        SaveButtonEnabled = true;
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("EditGroupViewModel - SelectRoomImage ERROR: " + e.Message);
            }
        }

        async void Save()
        {
            try
            {
                // Any occurrence of the group-info separator string becomes a colon before the
                // name is compared or sent.
                _roomName = _roomName.Replace(Strings.Instance.XmppGroupInfoSeparator, ":");

                //perform internet connectivity check
                if (App.XmppHelper.IsStreamActive() == false)
                {
                    // With the stream down, nothing is sent and the button state is left as it
                    // was.
                    DeviceControlManager.Instance.ShowToast(AppResources.NoInternetConnection, 2);
                    return;
                }

                // Blocks repeat taps while the request is pending. The timer or the callback turns
                // it back on.
                SaveButtonEnabled = false;

                //Set up a timer in case we don't receive a reply from the server to let the user know there's an error
                bool _timerElapsed = false;
                UserDialogs.Instance.ShowLoading(AppResources.PleaseWait, MaskType.None);
                // Returning false makes the timer fire once, 10 seconds after Save starts.
                Device.StartTimer(TimeSpan.FromSeconds(10), () =>
                {
                    try
                    {
                        // Marks the timeout so that a late server callback skips hiding the dialog
                        // and updating the room.
                        _timerElapsed = true;

                        if (!_successfullySaved)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                try
                                {
                                    UserDialogs.Instance.HideLoading();
                                    DeviceControlManager.Instance.ShowToast(AppResources.Error, 2);
                                    SaveButtonEnabled = true;
                                }
                                catch { }
                            });
                        }
                    }
                    catch { }

                    return false;
                });

                string localRoomImageFilePath = "";
                string roomImageUrl = "";

                if (_didSelectNewRoomImage)
                {
                    //save base64 string image to local storage
                    if (!string.IsNullOrWhiteSpace(_imageBase64))
                    {
                        // If this is skipped or returns an empty path, UploadImage returns an
                        // empty string without uploading.
                        localRoomImageFilePath = (DependencyService.Get<IImageManager>()).SaveBase64ImageToLocalStorage(_imageBase64);
                    }

                    //Upload image to library and obtain link
                    roomImageUrl = await UploadImage(localRoomImageFilePath);

                    //If no image URL exists, we were unable to upload the image. Therefore remove the local image as well
                    if (string.IsNullOrWhiteSpace(roomImageUrl))
                    {
                        // After a failed upload, clearing the path lets the callback fall back to
                        // the room's existing image file.
                        localRoomImageFilePath = "";
                    }
                }

                //UpdateRoomName Iq
                if (_roomName != Room.RoomName || roomImageUrl != "")
                {
                    if (string.IsNullOrWhiteSpace(roomImageUrl))
                    {
                        // When only the name changed, the server is sent the room's existing image
                        // URL.
                        roomImageUrl = Room.RoomImageUrl;
                    }

                    App.XmppHelper.MUC_UpdateRoomName(Room.FriendJidBare, roomImageUrl, _roomName, delegate (object s, bool e)
                    {
                        try
                        {
                            //Enable button just in case. Control will return to frontend if there's an issue
                            //Otherwise it will return to the chat page
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                try
                                {
                                    // Runs before the timeout check, so the button comes back even
                                    // for a late reply.
                                    SaveButtonEnabled = true;
                                }
                                catch { }
                            });

                            //If the timer had already elapsed, return
                            if (_timerElapsed)
                            {
                                // A reply that arrives after the 10 seconds is ignored beyond
                                // re-enabling the button, because the timer has already shown the
                                // error.
                                return;
                            }

                            UserDialogs.Instance.HideLoading();

                            // e is the server's success flag. Storing it here also stops the timer
                            // from reporting an error if the timer fires afterwards.
                            _successfullySaved = e;
                            if (_successfullySaved)
                            {
                                if (string.IsNullOrWhiteSpace(roomImageUrl))
                                {
                                    roomImageUrl = Room.RoomImageUrl;
                                }

                                // Keeps the existing local image when no new file was saved or the
                                // upload failed.
                                if (string.IsNullOrWhiteSpace(localRoomImageFilePath))
                                {
                                    localRoomImageFilePath = Room.RoomImageFilePath;
                                }

                                //Update Room
                                Room.RoomImageUrl = roomImageUrl;
                                Room.RoomImageFilePath = localRoomImageFilePath;
                                // _roomName already has the separator replaced, so the stored name
                                // matches what was sent.
                                Room.RoomName = _roomName;

                                //Update room tile info in Frontend
                                ChatManager.Instance.UpdateChatRoom(Room, false, true, false);

                                //Update chat room in DB
                                App.ElroniaDB.AddChatRoom(Room);

                                //Navigate away
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    // Navigation must run on the main thread. The callback may
                                    // arrive on another thread.
                                    await Application.Current.MainPage.Navigation.PopAsync();
                                });
                            }
                        }
                        catch (Exception x)
                        {
                            LogManager.Instance.Log("EditGroupViewModel - UpdateRoomName callback ERROR: " + x.Message);
                        }
                    });
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("EditGroupViewModel - Save ERROR: " + e.Message);
            }
        }

        /// <summary>
        /// Returns the uploaded image's URL, or an empty string when there is no path, the result
        /// is empty or an exception is caught.
        /// </summary>
        private async Task<string> UploadImage(string filePath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    return string.Empty;
                }

                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    //Create POST body
                    string imageName = filePath.Substring(0, filePath.Length - 4);

                    var pathObj = imageName.Split('/');
                    if (pathObj.Length > 0)
                        imageName = pathObj[pathObj.Length - 1];

                    var fileName = imageName;

                    //Upload image to library
                    var uploadResult = await new ElroniaAPI().UploadImage(1, 30, imageName, fileName, _imageBase64, false);
                    if (uploadResult.Count > 0)
                    {
                        //second item in the uploadResult string list is the file URL
                        return uploadResult[1];
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("MyProfileViewModel - HandleAvatar ERROR: " + e.Message);
            }

            return string.Empty;
        }

        #endregion
    }
}
