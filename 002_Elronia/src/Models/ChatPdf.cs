/*
 * Holds a PDF shared in a chat, stored as a SQLite row with its URL, local file path, sender and
 * receiver ids and time. DownloadPdf and DownloadPdfAsync each fetch the URL through the platform
 * IPdfManager on a worker thread. When a path comes back, they set PdfFilePath and persist the
 * record with App.ElroniaDB.AddChatPdf. Both methods share _isPdfBeingDownloaded and skip the work
 * when a path already exists or a download is running. The async variant runs only on the desktop
 * idiom and reports whether the path was saved.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;
using Elronia.Interfaces;
using Elronia.Managers;
using Xamarin.Forms;

namespace Elronia.Models
{
    public class ChatPdf : BaseModel
    {
        /// <summary>
        /// SQLite fills this key on insert, so new instances start at zero.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public int id { get; set; }

        private string _pdfUrl = string.Empty;
        /// <summary>
        /// Each notifying setter raises OnPropertyChanged so bound views refresh after a change.
        /// </summary>
        public string PdfUrl
        {
            get { return _pdfUrl; }
            set
            {
                _pdfUrl = value;
                OnPropertyChanged(nameof(PdfUrl));
            }
        }

        private string _pdfFilePath = string.Empty;
        /// <summary>
        /// Empty until a download succeeds; a non-blank value makes both download methods return
        /// without fetching.
        /// </summary>
        public string PdfFilePath
        {
            get { return _pdfFilePath; }
            set
            {
                _pdfFilePath = value;
                OnPropertyChanged(nameof(PdfFilePath));
            }
        }
        
        public string FromJidBare { get; set; } = string.Empty;
        public string FromJidUser { get; set; } = string.Empty;
        public string ToJidBare { get; set; } = string.Empty;
        public string ToJidUser { get; set; } = string.Empty;
        private string _time = string.Empty;
        public string Time
        {
            get { return _time; }
            set
            {
                _time = value;
                OnPropertyChanged(nameof(Time));
            }
        }

        /// <summary>
        /// Set before a worker starts and cleared at the end of that worker, whether or not a path
        /// came back.
        /// </summary>
        private bool _isPdfBeingDownloaded;

        /// <summary>
        /// Returns at once; the result arrives later as a PdfFilePath change notification, not as a
        /// return value.
        /// </summary>
        public void DownloadPdf()
        {
            if (string.IsNullOrWhiteSpace(_pdfFilePath) && !_isPdfBeingDownloaded)
            {
                _isPdfBeingDownloaded = true;

                Task.Run(() =>
                {
                    string filePath = DependencyService.Get<IPdfManager>().SaveUrlPdf(_pdfUrl);

                    if (!string.IsNullOrWhiteSpace(filePath))
                    {
                        // The setter raises a change notification, so the assignment and the
                        // database save are queued to the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                PdfFilePath = filePath;

                                App.ElroniaDB.AddChatPdf(this);
                            }
                            catch (Exception e)
                            {
                                LogManager.Instance.Log("ChatPdf - DownloadVideo ERROR: " + e.Message);
                            }
                        });
                    }

                    // Also reached when SaveUrlPdf gives a blank path, so a later call can try the
                    // download again.
                    _isPdfBeingDownloaded = false;
                });
            }
        }

        /// <summary>
        /// Returns true only when a non-blank path was obtained and AddChatPdf did not throw;
        /// otherwise it returns false.
        /// </summary>
        public async Task<bool> DownloadPdfAsync()
        {
            if (Device.Idiom != TargetIdiom.Desktop)
                return false;

            bool success = false;
            
            if (string.IsNullOrWhiteSpace(_pdfFilePath) && !_isPdfBeingDownloaded)
            {
                _isPdfBeingDownloaded = true;

                // Awaiting the worker hands the caller the success value computed inside it.
                return await Task.Run(() =>
                {
                    string filePath = DependencyService.Get<IPdfManager>().SaveUrlPdf(_pdfUrl);

                    if (!string.IsNullOrWhiteSpace(filePath))
                    {
                        try
                        {
                            // Unlike DownloadPdf, the value is set and saved on the worker
                            // thread; only the change notification is raised on the main thread.
                            _pdfFilePath = filePath;
                            Device.BeginInvokeOnMainThread(() => OnPropertyChanged(nameof(PdfFilePath)));

                            App.ElroniaDB.AddChatPdf(this);

                            success = true;
                        }
                        catch (Exception e)
                        {
                            LogManager.Instance.Log("ChatPdf - DownloadVideo ERROR: " + e.Message);
                        }
                    }

                    _isPdfBeingDownloaded = false;

                    return success;
                });
            }

            // Reached only when the download was skipped, so success is still false.
            return success;
        }
    }
}
