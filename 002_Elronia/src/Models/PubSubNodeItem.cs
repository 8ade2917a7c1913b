/*
 * Holds one published feed item for SQLite storage and UI binding. Several setters derive
 * dependent values: assigning ItemImageUrl also sets the thumbnail URL, ItemTimeStamp sets the
 * display time, and each file path builds a matching ImageSource. Titles and descriptions come as
 * a base value plus three per-language variants. LocalTitle and LocalDescription choose among them
 * from the signed-in user's country code each time they are read. DownloadThumbnail and
 * DownloadImage fetch the remote image on a worker thread, then on the main thread store the local
 * path through the path setters and save the whole item back to the database.
 */
using System;
using Elronia.Managers;
using Elronia.Interfaces;
using Xamarin.Forms;
using System.Threading.Tasks;
using SQLite;

namespace Elronia.Models
{
    public class PubSubNodeItem : BaseModel
    {
        #region Fields

        /// <summary>
        /// Text and URL fields start as empty strings rather than null, so the IsNullOrWhiteSpace
        /// guards and the getters see an empty value on a fresh instance.
        /// </summary>
        private string _node = string.Empty;
        private string _itemJid = string.Empty;
        private string _itemId = string.Empty;

        private string _itemTitle = string.Empty;
        private string _itemDescription = string.Empty;

        private string _itemTitleEn = string.Empty;
        private string _itemDescriptionEn = string.Empty;

        private string _itemTitleHk = string.Empty;
        private string _itemDescriptionHk = string.Empty;

        private string _itemTitleTw = string.Empty;
        private string _itemDescriptionTw = string.Empty;

        private string _itemContentUrl = string.Empty;
        private string _itemImageUrl = string.Empty;

        private string _itemTimeStamp = string.Empty;

        /// <summary>
        /// The thumbnail and the full image each have a remote URL, a local file path once
        /// downloaded, and an in-memory ImageSource built from that path.
        /// </summary>
        private string _itemThumbnailUrl = string.Empty;
        private string _thumbnailFilePath = string.Empty;
        private ImageSource _thumbnailImageSource = null;
        private string _imageFilePath = string.Empty;
        private ImageSource _imageSource = null;

        private string _timeFormatted = string.Empty;

        /// <summary>
        /// Starts at -1 until a value is assigned.
        /// </summary>
        private int _type = -1;

        /// <summary>
        /// These stop a second download of the same image from starting while one is running; each
        /// is set before its worker starts and cleared when the worker ends.
        /// </summary>
        private bool _isThumbnailBeingDownloaded = false;
        private bool _isImageBeingDownloaded = false;

        #endregion

        #region Properties

        /// <summary>
        /// Key generated by SQLite on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int ChatRoomId { get; set; }

        public string Node
        {
            get
            {
                return _node;
            }
            set
            {
                _node = value;
                OnPropertyChanged("Node");
            }
        }

        public string ItemJid
        {
            get
            {
                return _itemJid;
            }
            set
            {
                _itemJid = value;
                OnPropertyChanged("ItemJid");
            }
        }

        public string ItemId
        {
            get
            {
                return _itemId;
            }
            set
            {
                _itemId = value;
                OnPropertyChanged("ItemId");
            }
        }

        public string ItemTitle
        {
            get
            {
                return _itemTitle;
            }
            set
            {
                _itemTitle = value;
                OnPropertyChanged("ItemTitle");
            }
        }

        public string ItemDescription
        {
            get
            {
                return _itemDescription;
            }
            set
            {
                _itemDescription = value;
                OnPropertyChanged("ItemDescription");
            }
        }

        public string ItemTitleEn
        {
            get
            {
                return _itemTitleEn;
            }
            set
            {
                _itemTitleEn = value;
                OnPropertyChanged("ItemTitleEn");
            }
        }

        public string ItemDescriptionEn
        {
            get
            {
                return _itemDescriptionEn;
            }
            set
            {
                _itemDescriptionEn = value;
                OnPropertyChanged("ItemDescriptionEn");
            }
        }

        public string ItemTitleHk
        {
            get
            {
                return _itemTitleHk;
            }
            set
            {
                _itemTitleHk = value;
                OnPropertyChanged("ItemTitleHk");
            }
        }

        public string ItemDescriptionHk
        {
            get
            {
                return _itemDescriptionHk;
            }
            set
            {
                _itemDescriptionHk = value;
                OnPropertyChanged("ItemDescriptionHk");
            }
        }

        public string ItemTitleTw
        {
            get
            {
                return _itemTitleTw;
            }
            set
            {
                _itemTitleTw = value;
                OnPropertyChanged("ItemTitleTw");
            }
        }

        public string ItemDescriptionTw
        {
            get
            {
                return _itemDescriptionTw;
            }
            set
            {
                _itemDescriptionTw = value;
                OnPropertyChanged("ItemDescriptionTw");
            }
        }

        public string ItemContentUrl
        {
            get
            {
                return _itemContentUrl;
            }
            set
            {
                _itemContentUrl = value;
                OnPropertyChanged("ItemContentUrl");
            }
        }

        /// <summary>
        /// The setter is private: within this class the value is set only from ItemImageUrl.
        /// </summary>
        public string ItemThumbnailUrl
        {
            get
            {
                return _itemThumbnailUrl;
            }
            private set
            {
                _itemThumbnailUrl = value;
                OnPropertyChanged("ItemThumbnailUrl");
            }
        }

        public string ItemImageUrl
        {
            get
            {
                return _itemImageUrl;
            }
            set
            {
                _itemImageUrl = value;
                OnPropertyChanged("ItemImageUrl");
                // The thumbnail URL is the image URL with every "/Image/" segment replaced by
                // "/SmallImage/", e.g. ".../Image/a.jpg" becomes ".../SmallImage/a.jpg"; a URL
                // without that segment is copied unchanged.
                ItemThumbnailUrl = value.Replace("/Image/", "/SmallImage/");
            }
        }

        public string ItemTimeStamp
        {
            get
            {
                return _itemTimeStamp;
            }
            set
            {
                _itemTimeStamp = value;
                // TimeFormatted is computed and notified before the ItemTimeStamp notification
                // fires, so a listener reacting to the timestamp already sees the matching
                // formatted text.
                TimeFormatted = TimeStampManager.Instance.GetFormattedTime(value, true, false);
                OnPropertyChanged("ItemTimeStamp");
            }
        }

        public string ThumbnailFilePath
        {
            get
            {
                return _thumbnailFilePath;
            }
            set
            {
                _thumbnailFilePath = value;
                OnPropertyChanged("ThumbnailFilePath");

                // An empty or whitespace path clears the source so the placeholder image is shown.
                if (string.IsNullOrWhiteSpace(value))
                {
                    ThumbnailImageSource = null;
                    return;
                }

                // On iOS the stored path is first resolved to a full path through IImageManager;
                // other platforms load the stored value as it is.
                ThumbnailImageSource = Device.RuntimePlatform == Device.iOS
                    ? ImageSource.FromFile(DependencyService.Get<IImageManager>().GetFullImagePath(value))
                    : ImageSource.FromFile(value);
            }
        }

        public string ImageFilePath
        {
            get
            {
                return _imageFilePath;
            }
            set
            {
                _imageFilePath = value;
                OnPropertyChanged("ImageFilePath");

                // A blank path falls back to the shared default item image rather than null,
                // unlike the thumbnail, which relies on its getter's placeholder.
                if (string.IsNullOrWhiteSpace(value))
                {
                    ImageSource = SubscriptionManager.Instance.DefaultNodeItemImageSource;
                    return;
                }

                ImageSource = Device.RuntimePlatform == Device.iOS
                    ? ImageSource.FromFile(DependencyService.Get<IImageManager>().GetFullImagePath(value))
                    : ImageSource.FromFile(value);
            }
        }

        public int Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
                OnPropertyChanged("Type");
            }
        }

        /// <summary>
        /// [Ignore] keeps this and the other derived values below out of the SQLite table; they
        /// exist only in memory and come from the setters above or are computed on read.
        /// </summary>
        [Ignore]
        public string TimeFormatted
        {
            get
            {
                return _timeFormatted;
            }
            private set
            {
                _timeFormatted = value;
                OnPropertyChanged("TimeFormatted");
            }
        }

        [Ignore]
        public ImageSource ThumbnailImageSource
        {
            get
            {
                // A null source reads back as the shared error placeholder, so bindings get the
                // placeholder instead of null.
                if (_thumbnailImageSource != null)
                    return _thumbnailImageSource;

                return AvatarManager.Instance.DefaultPlaceholderErrorImageSource;
            }
            set
            {
                _thumbnailImageSource = value;
                OnPropertyChanged("ThumbnailImageSource");
            }
        }

        [Ignore]
        public ImageSource ImageSource
        {
            get
            {
                return _imageSource;
            }
            set
            {
                _imageSource = value;
                OnPropertyChanged("ImageSource");
            }
        }

        /// <summary>
        /// Picks a title from App.User.CountryCode on every read. "86" always uses the base title,
        /// "852" prefers the Hk variant, "886" prefers the Tw variant, and any other code prefers
        /// the En variant. A blank preferred variant falls back to the base title, e.g. code "852"
        /// with ItemTitleHk empty returns ItemTitle.
        /// </summary>
        [Ignore]
        public string LocalTitle
        {
            get
            {
                switch (App.User.CountryCode)
                {
                    case "86":
                        return _itemTitle;
                    case "852":
                        if (!string.IsNullOrWhiteSpace(_itemTitleHk))
                            return _itemTitleHk;
                        return _itemTitle;
                    case "886":
                        if (!string.IsNullOrWhiteSpace(_itemTitleTw))
                            return _itemTitleTw;
                        return _itemTitle;
                    default:
                        if (!string.IsNullOrWhiteSpace(_itemTitleEn))
                            return _itemTitleEn;
                        return _itemTitle;
                }
            }
        }

        /// <summary>
        /// Same selection as LocalTitle, applied to the description fields.
        /// </summary>
        [Ignore]
        public string LocalDescription
        {
            get
            {
                switch (App.User.CountryCode)
                {
                    case "86":
                        return _itemDescription;
                    case "852":
                        if (!string.IsNullOrWhiteSpace(_itemDescriptionHk))
                            return _itemDescriptionHk;
                        return _itemDescription;
                    case "886":
                        if (!string.IsNullOrWhiteSpace(_itemDescriptionTw))
                            return _itemDescriptionTw;
                        return _itemDescription;
                    default:
                        if (!string.IsNullOrWhiteSpace(_itemDescriptionEn))
                            return _itemDescriptionEn;
                        return _itemDescription;
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Does nothing if a local thumbnail already exists, there is no thumbnail URL, or a
        /// download is already running; otherwise it starts a background download and returns at
        /// once.
        /// </summary>
        public void DownloadThumbnail()
        {
            if (!string.IsNullOrWhiteSpace(_thumbnailFilePath) || string.IsNullOrWhiteSpace(_itemThumbnailUrl) || _isThumbnailBeingDownloaded)
                return;

            _isThumbnailBeingDownloaded = true;

            Task.Run(() =>
            {
                // The URL goes through TryAddElroNiaDomainToImageUrl before saving, and
                // SaveUrlImage runs synchronously on this worker thread until it returns a local
                // path.
                string filePath = DependencyService.Get<IImageManager>().SaveUrlImage(ChatUrlManager.Instance.TryAddElroNiaDomainToImageUrl(_itemThumbnailUrl), false);

                // An empty path means nothing was saved; the item is left unchanged and the flag
                // is still cleared, so a later call can retry.
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    // Property changes drive bound UI, so the path is applied on the main thread.
                    // The setter builds ThumbnailImageSource, and then the updated item is saved
                    // to the database; any exception from either step is logged rather than
                    // thrown.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            ThumbnailFilePath = filePath;
                            App.ElroniaDB.AddPubSubNodeItem(this);
                        }
                        catch (Exception ex)
                        {
                            LogManager.Instance.Log("PubSubNodeItem - DownloadThumbnail ERROR: " + ex.Message);
                        }
                    });
                }

                // This runs on the worker right after the main-thread update is queued, not after
                // it runs, so the flag covers only the download itself.
                _isThumbnailBeingDownloaded = false;
            });
        }

        /// <summary>
        /// Same flow as DownloadThumbnail, for the full-size image, ending in ImageFilePath and a
        /// database save.
        /// </summary>
        public void DownloadImage()
        {
            if (!string.IsNullOrWhiteSpace(_imageFilePath) || string.IsNullOrWhiteSpace(_itemImageUrl) || _isImageBeingDownloaded)
                return;

            _isImageBeingDownloaded = true;

            Task.Run(() =>
            {
                string filePath = DependencyService.Get<IImageManager>().SaveUrlImage(ChatUrlManager.Instance.TryAddElroNiaDomainToImageUrl(_itemImageUrl), false);

                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            ImageFilePath = filePath;
                            App.ElroniaDB.AddPubSubNodeItem(this);
                        }
                        catch (Exception ex)
                        {
                            LogManager.Instance.Log("PubSubNodeItem - DownloadVideo ERROR: " + ex.Message);
                        }
                    });
                }

                _isImageBeingDownloaded = false;
            });
        }

        #endregion
    }
}
