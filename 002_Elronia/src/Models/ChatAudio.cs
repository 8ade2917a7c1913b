/*
 * Holds one chat voice message's sender and recipient IDs, remote URL, local file path and time as
 * an SQLite row with an auto-incremented key. Two download methods fetch the URL through the
 * platform IAudioManager, store the resulting path and save the row through App.ElroniaDB. A
 * shared flag keeps either method from starting while a save is running. The AudioUrl,
 * AudioFilePath and Time setters raise change notifications for binding.
 */
using System;
using System.Threading.Tasks;
using Elronia.Interfaces;
using Elronia.Managers;
using Xamarin.Forms;
using SQLite;

namespace Elronia.Models
{
    public class ChatAudio : BaseModel
    {
        public string FromJidBare { get; set; } = string.Empty;
        public string FromJidUser { get; set; } = string.Empty;
        public string ToJidBare { get; set; } = string.Empty;
        public string ToJidUser { get; set; } = string.Empty;

        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        private string _audioUrl = string.Empty;
        public string AudioUrl
        {
            get { return _audioUrl; }
            set { _audioUrl = value; OnPropertyChanged("AudioUrl"); }
        }

        private string _audioFilePath = string.Empty;
        public string AudioFilePath
        {
            get { return _audioFilePath; }
            set { _audioFilePath = value; OnPropertyChanged("AudioFilePath"); }
        }

        private string _time = string.Empty;
        public string Time
        {
            get { return _time; }
            set { _time = value; OnPropertyChanged("Time"); }
        }

        /// <summary>
        /// Shared by both download methods, so a call made while a save is running returns without
        /// starting another. It is cleared after the save attempt whether or not a path came back.
        /// </summary>
        bool _isaudioBeingDownloaded = false;
        /// <summary>
        /// Fire-and-forget: returns at once, does nothing if a local path is already stored, and
        /// does the network and file work on a pool thread.
        /// </summary>
        public void Downloadaudio()
        {
            if (string.IsNullOrWhiteSpace(_audioFilePath) && !_isaudioBeingDownloaded)
            {
                _isaudioBeingDownloaded = true;
                Task.Run(() =>
                {
                    // An empty or whitespace result counts as a failed save and leaves the path
                    // and the row unchanged.
                    string filePath = Xamarin.Forms.DependencyService.Get<IAudioManager>().SaveUrlAudio(_audioUrl);
                    if (!string.IsNullOrWhiteSpace(filePath))
                    {
                        // The path is set and the row saved on the main thread, since setting
                        // AudioFilePath raises a change notification.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                AudioFilePath = filePath;
                                App.ElroniaDB.AddChatAudio(this);
                            }
                            catch (Exception ex)
                            {
                                LogManager.Instance.Log("ChatIaudio - Downloadaudio ERROR: " + ex.Message);
                            }
                        });
                    }
                    // Runs on the pool thread right after the main-thread work is queued, so the
                    // flag can clear before the path is written.
                    _isaudioBeingDownloaded = false;
                });
            }
        }

        /// <summary>
        /// Awaitable variant that returns true only when a path was obtained and the row saved. It
        /// returns false without doing any work on any idiom other than Desktop, when a path is
        /// already stored, or while a save is running.
        /// </summary>
        public async Task<bool> DownloadaudioAsync()
        {
            if (Device.Idiom != TargetIdiom.Desktop)
            {
                return false;
            }

            bool success = false;
            if (string.IsNullOrWhiteSpace(_audioFilePath) && !_isaudioBeingDownloaded)
            {
                _isaudioBeingDownloaded = true;
                return await Task.Run(() =>
                {
                    string filePath = Xamarin.Forms.DependencyService.Get<IAudioManager>().SaveUrlAudio(_audioUrl);
                    if (!string.IsNullOrWhiteSpace(filePath))
                    {
                        try
                        {
                            // Unlike Downloadaudio, the path is set and the row saved on the pool
                            // thread itself, and the flag clears only after that finishes.
                            AudioFilePath = filePath;
                            App.ElroniaDB.AddChatAudio(this);
                            success = true;
                        }
                        catch (Exception ex)
                        {
                            LogManager.Instance.Log("Chataudio - Downloadaudio ERROR: " + ex.Message);
                        }
                    }
                    _isaudioBeingDownloaded = false;
                    return success;
                });
            }
            return success;
        }
    }
}
