/*
 * Holds one chat file attachment: sender and recipient IDs, file name, type, size, remote URL,
 * local path, time, duration and a thumbnail, all kept as an SQLite row. The download methods
 * fetch the file or its thumbnail through platform services, unpack .zip archives for some file
 * types, store the resulting path and re-save the row through App.ElroniaDB. Setting
 * ThumbnailFilePath also builds ThumbnailImageSource, which is not stored. Separate flags keep a
 * file save or a thumbnail save from starting twice at once.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models.EventArgs;
using Xamarin.Forms;
using SQLite;

namespace Elronia.Models
{
    public class ChatFile : BaseModel
    {
        public string FromJidBare { get; set; } = string.Empty;
        public string FromJidUser { get; set; } = string.Empty;
        public string ToJidBare { get; set; } = string.Empty;
        public string ToJidUser { get; set; } = string.Empty;

        [AutoIncrement, PrimaryKey]
        public int id { get; set; }

        private string _fileName;
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; OnPropertyChanged("FileName"); }
        }

        public ChatFileType FileType { get; set; }

        private double _fileSize;
        public double FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; OnPropertyChanged("FileSize"); }
        }

        string _fileUrl = string.Empty;
        public string FileUrl
        {
            get { return _fileUrl; }
            set { _fileUrl = value; OnPropertyChanged("FileUrl"); }
        }

        string _filePath = string.Empty;
        /// <summary>
        /// On iOS only the file name is stored, and the getter asks IImageManager for the full path
        /// on every read; other platforms keep the path as given. For example, setting
        /// .../Documents/report.pdf on iOS stores report.pdf.
        /// </summary>
        public string FilePath
        {
            get
            {
                if (Device.RuntimePlatform == "iOS" && !string.IsNullOrWhiteSpace(_filePath))
                {
                    return Xamarin.Forms.DependencyService.Get<IImageManager>().GetFullImagePath(_filePath);
                }
                return _filePath;
            }
            set
            {
                if (Device.RuntimePlatform == "iOS" && !string.IsNullOrWhiteSpace(value))
                {
                    _filePath = Path.GetFileName(value);
                }
                else
                {
                    _filePath = value;
                }
                OnPropertyChanged("FilePath");
            }
        }

        string _time = string.Empty;
        public string Time
        {
            get { return _time; }
            set { _time = value; OnPropertyChanged("Time"); }
        }

        private long _fileSizeBytes;
        public long FileSizeBytes
        {
            get { return _fileSizeBytes; }
            set { _fileSizeBytes = value; OnPropertyChanged("FileSizeBytes"); }
        }

        public int DurationMS { get; set; }

        string _thumbnailUrl = string.Empty;
        public string ThumbnailURL
        {
            get { return _thumbnailUrl; }
            set { _thumbnailUrl = value; OnPropertyChanged("ThumbnailURL"); }
        }

        string _thumbnailFilePath = string.Empty;
        public string ThumbnailFilePath
        {
            get { return _thumbnailFilePath; }
            set
            {
                _thumbnailFilePath = value; OnPropertyChanged("ThumbnailFilePath");
                // Building the image source is best-effort: any exception is swallowed and the
                // previous source stays. An empty path also leaves the source unchanged.
                try
                {
                    if (!string.IsNullOrWhiteSpace(_thumbnailFilePath))
                    {
                        // On iOS the stored value is passed through IImageManager.GetFullImagePath
                        // before loading; on other platforms it is loaded as a file path directly.
                        ThumbnailImageSource = Device.RuntimePlatform == "iOS" ? ImageSource.FromFile(Xamarin.Forms.DependencyService.Get<IImageManager>().GetFullImagePath(_thumbnailFilePath)) : ImageSource.FromFile(_thumbnailFilePath);
                    }
                }
                catch
                {
                }
            }
        }

        ImageSource _thumbnailImageSource;
        /// <summary>
        /// Marked Ignore so SQLite does not map it to a column; it is rebuilt whenever
        /// ThumbnailFilePath is set.
        /// </summary>
        [Ignore]
        public ImageSource ThumbnailImageSource
        {
            get { return _thumbnailImageSource; }
            set { _thumbnailImageSource = value; OnPropertyChanged("ThumbnailImageSource"); }
        }

        bool _isFileBeingDownloaded = false;
        /// <summary>
        /// Fire-and-forget file download that runs only when no local path is stored and no file
        /// save is running. It checks the raw field, so on iOS a stored bare file name counts as
        /// present.
        /// </summary>
        public void DownloadFile()
        {
            if (string.IsNullOrWhiteSpace(_filePath) && !_isFileBeingDownloaded)
            {
                _isFileBeingDownloaded = true;
                Task.Run(() =>
                {
                    string fileExtension = string.Format(".{0}", _fileUrl.Split('.').Last());
                    string fileFullName  = Xamarin.Forms.DependencyService.Get<IFileManager>().SaveUrlFile(_fileUrl, _fileName);

                    if (!string.IsNullOrWhiteSpace(fileFullName))
                    {
                        // Archives are unpacked unless the item is itself of the Zip type, and
                        // FilePath is then set to whatever UncompressZipFile returns.
                        if (fileExtension.Equals(".zip") && FileType != ChatFileType.Zip)
                        {
                            fileFullName = Utils.UncompressZipFile(fileFullName, true);
                        }
                        // switch to the main thread to change the UI
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                FilePath = fileFullName;
                                App.ElroniaDB.AddChatFile(this);
                            }
                            catch (Exception ex)
                            {
                                LogManager.Instance.Log("ChatFile - DownloadFile ERROR: " + ex.Message);
                            }
                        });
                    }
                    // Cleared on the pool thread right after the main-thread work is queued,
                    // possibly before that work has run.
                    _isFileBeingDownloaded = false;
                });
            }
        }
        /// <summary>
        /// Awaitable variant that returns true only when the file was saved and the row stored.
        /// Unlike DownloadFile, it names the saved file after the URL rather than FileName, writes
        /// the path and row on the pool thread, and also skips unpacking for Document items.
        /// </summary>
        public async Task<bool> DownloadFileAsync()
        {
            bool success = false;
            if (string.IsNullOrWhiteSpace(_filePath) && !_isFileBeingDownloaded)
            {
                _isFileBeingDownloaded = true;
                return await Task.Run(() =>
                {
                    // Path.GetExtension keeps the dot, so .../pack.zip gives .zip; the comparison
                    // below is case-sensitive, so a .ZIP file is not unpacked.
                    string fileExtension = Path.GetExtension(_fileUrl);
                    string fileName      = Path.GetFileName(_fileUrl);
                    string fileFullName  = Xamarin.Forms.DependencyService.Get<IFileManager>().SaveUrlFile(_fileUrl, fileName);
                    
                    if (!string.IsNullOrWhiteSpace(fileFullName))
                    {
                        ChatFileType chatFileType = FileType;
                        if (chatFileType != ChatFileType.Document &&
                            chatFileType != ChatFileType.Zip &&
                            fileExtension.Equals(".zip"))
                        {
                            fileFullName = Utils.UncompressZipFile(fileFullName, true);
                        }

                        try
                        {
                            FilePath = fileFullName;
                            App.ElroniaDB.AddChatFile(this);
                            success = true;
                        }
                        catch (Exception ex)
                        {
                            LogManager.Instance.Log("ChatFile - DownloadFileAsync ERROR: " + ex.Message);
                        }
                    }
                    _isFileBeingDownloaded = false;
                    return success;
                });
            }
            return success;
        }

        bool _isThumbnailBeingDownloaded = false;
        /// <summary>
        /// Downloads the thumbnail image if none is stored, saves the row, and raises ChatManager's
        /// thumbnail event tagged as Video with this row's id.
        /// </summary>
        public void DownloadThumbnail()
        {
            if (string.IsNullOrWhiteSpace(_thumbnailFilePath) && !_isThumbnailBeingDownloaded)
            {
                _isThumbnailBeingDownloaded = true;
                Task.Run(() =>
                {
                    string thumbnailFilePath = DependencyService.Get<IImageManager>().SaveUrlImage(_thumbnailUrl, false);
                    if (!string.IsNullOrWhiteSpace(thumbnailFilePath))
                    {
                        // switch to the main thread to change the UI
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                ThumbnailFilePath = thumbnailFilePath;
                                App.ElroniaDB.AddChatFile(this);
                                // The event is raised after the row is saved and inside the same
                                // try block, so an exception from the save means the event is
                                // never raised.
                                ChatManager.Instance.OnThumbnailDownloaded(new ThumbnailDownloadedEventArgs(ChatFileType.Video, id));
                            }
                            catch (Exception ex)
                            {
                                LogManager.Instance.Log("ChatFile - DownloadThumbnail ERROR: " + ex.ToString());
                            }
                        });

                    }
                    _isThumbnailBeingDownloaded = false;
                });
            }
        }
    }
}
