/*
 * Holds one chat picture as an SQLite row: sender and recipient IDs, URLs and local paths for a
 * small and a full-size version, and a time. Setting either path also builds the matching
 * ImageSource for display, and SmallImageSource falls back to a placeholder while no source has
 * been built. Three download methods fetch an image through IImageManager on a pool thread, then
 * set the path and save the row on the main thread. Separate flags stop the thumbnail or the full
 * image from being fetched twice at once.
 */
using System;
using System.Threading.Tasks;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models.EventArgs;
using Xamarin.Forms;
using SQLite;

namespace Elronia.Models
{
    public class ChatImage : BaseModel
    {
        public string FromJidBare { get; set; } = string.Empty; 
        public string FromJidUser { get; set; } = string.Empty;
        public string ToJidBare { get; set; } = string.Empty;   
        public string ToJidUser { get; set; } = string.Empty; 

        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        private string _smallImageUrl = string.Empty;
        public string SmallImageUrl
        {
            get { return _smallImageUrl; }
            set { _smallImageUrl = value; OnPropertyChanged("SmallImageUrl"); }
        }

        private string _imageUrl = string.Empty;
        public string ImageUrl
        {
            get { return _imageUrl; }
            set { _imageUrl = value; OnPropertyChanged("ImageUrl"); }
        }

        private string _smallImageFilePath = string.Empty;
        public string SmallImageFilePath
        {
            get { return _smallImageFilePath; }
            set
            {
                _smallImageFilePath = value;
                // The source is built before the change notification below, so listeners reacting
                // to SmallImageFilePath see the new SmallImageSource already in place. A failure
                // to build it is ignored, and the path is still kept.
                try
                {
                    if (!string.IsNullOrWhiteSpace(_smallImageFilePath))
                    {
                        SmallImageSource = Device.RuntimePlatform == "iOS" ? ImageSource.FromFile(Xamarin.Forms.DependencyService.Get<IImageManager>().GetFullImagePath(_smallImageFilePath)) : ImageSource.FromFile(_smallImageFilePath);
                    }
                }
                catch (Exception e)
                {
                }

                OnPropertyChanged("SmallImageFilePath");
            }
        }

        private string _imageFilePath = string.Empty;
        public string ImageFilePath
        {
            get { return _imageFilePath; }
            set
            {
                _imageFilePath = value;
                try
                {
                    if(!string.IsNullOrWhiteSpace(_imageFilePath)){
                        // Same pattern as the small image: iOS paths go through
                        // IImageManager.GetFullImagePath, while other platforms load the path
                        // directly.
                        ImageSource = Device.RuntimePlatform == "iOS" ? ImageSource.FromFile(Xamarin.Forms.DependencyService.Get<IImageManager>().GetFullImagePath(_imageFilePath)) : ImageSource.FromFile(_imageFilePath);
                    }
                }
                catch (Exception e)
                {
                }
                OnPropertyChanged("ImageFilePath");
            }
        }

        private string _time = string.Empty;
        public string Time
        {
            get { return _time; }
            set { _time = value; OnPropertyChanged("Time"); }
        }

        ImageSource _smallImageSource;
        [Ignore]
        public ImageSource SmallImageSource
        {
            get
            {
                // Returns the AvatarManager error placeholder whenever no source has been built,
                // including after the source has been set to null.
                if (_smallImageSource != null)
                {
                    return _smallImageSource;
                }
                return AvatarManager.Instance.DefaultPlaceholderErrorImageSource;
            }
            set { _smallImageSource = value; OnPropertyChanged("SmallImageSource"); }
        }

        ImageSource _imageSource;
        [Ignore]
        public ImageSource ImageSource
        {
            get { return _imageSource; }
            set { _imageSource = value; OnPropertyChanged("ImageSource"); }
        }

        bool _isThumbnailBeingDownloaded = false;
        /// <summary>
        /// Fetches the small image only when no small path is stored and no thumbnail fetch is
        /// running. On success it saves the row and raises ChatManager's thumbnail event tagged as
        /// Image with this row's id.
        /// </summary>
        public void DownloadThumbnail()
        {
            if (string.IsNullOrWhiteSpace(_smallImageFilePath) && !_isThumbnailBeingDownloaded)
            {
                _isThumbnailBeingDownloaded = true;
                Task.Run(() =>
                {
                    string smallImageFilePath = Xamarin.Forms.DependencyService.Get<IImageManager>().SaveUrlImage(_smallImageUrl, false);
                    if (!string.IsNullOrWhiteSpace(smallImageFilePath))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                SmallImageFilePath = smallImageFilePath;
                                App.ElroniaDB.AddChatImage(this);
                                ChatManager.Instance.OnThumbnailDownloaded(new ThumbnailDownloadedEventArgs(ChatFileType.Image, id));
                            }
                            catch (Exception ex)
                            {
                                LogManager.Instance.Log("ChatImage - DownloadThumbnail ERROR: " + ex.Message);
                            }
                        });
                    }
                    // Cleared on the pool thread right after the main-thread work is queued, which
                    // may not have run yet.
                    _isThumbnailBeingDownloaded = false;
                });
            }
        }

        bool _isImageBeingDownloaded = false;
        /// <summary>
        /// Same flow as DownloadThumbnail but for the full-size image, and it raises no event.
        /// </summary>
        public void DownloadImage()
        {
            if (string.IsNullOrWhiteSpace(_imageFilePath) && !_isImageBeingDownloaded)
            {
                _isImageBeingDownloaded = true;
                Task.Run(() =>
                {
                    string imageFilePath = Xamarin.Forms.DependencyService.Get<IImageManager>().SaveUrlImage(_imageUrl, false);
                    if (!string.IsNullOrWhiteSpace(imageFilePath))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                ImageFilePath = imageFilePath;
                                App.ElroniaDB.AddChatImage(this);
                            }
                            catch (Exception ex)
                            {
                                LogManager.Instance.Log("ChatImage - DownloadImage ERROR: " + ex.Message);
                            }
                        });
                    }
                    _isImageBeingDownloaded = false;
                });
            }
        }

        /// <summary>
        /// Desktop idiom only: returns false elsewhere, when a path already exists, or when a save
        /// is running. The path and row are written on the main thread.
        /// </summary>
        public async Task<bool> DownloadImageAsync()
        {
            if (Device.Idiom != TargetIdiom.Desktop)
            {
                return false;
            }

            bool success = false;
            if (string.IsNullOrWhiteSpace(_imageFilePath) && !_isImageBeingDownloaded)
            {
                _isImageBeingDownloaded = true;
                return await Task.Run(async () =>
                {
                    string imageFilePath = Xamarin.Forms.DependencyService.Get<IImageManager>().SaveUrlImage(_imageUrl, false);
                    if (!string.IsNullOrWhiteSpace(imageFilePath))
                    {
                        // Lets the pool-thread task wait for the main-thread write, so success is
                        // set and the flag stays raised until the path and row are done. The
                        // result is signalled after the catch, so a failed save still releases the
                        // wait.
                        var done = new TaskCompletionSource<bool>();
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                ImageFilePath = imageFilePath;
                                App.ElroniaDB.AddChatImage(this);
                                success = true;
                            }
                            catch (Exception ex)
                            {
                                LogManager.Instance.Log("ChatImage - DownloadImage ERROR: " + ex.Message);
                            }
                            done.SetResult(true);
                        });
                        await done.Task;
                    }
                    _isImageBeingDownloaded = false;
                    return success;
                });
            }

            // Reached when a path is already stored or a fetch is running; success is still false
            // here.
            return success;
        }
    }
}
