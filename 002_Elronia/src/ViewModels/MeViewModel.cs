/*
 * Backs the "Me" page. It exposes the current user and the shared chat and location managers for
 * binding, and reports how much storage the app's data uses as readable text. UpdateUsageSize
 * measures on a background task through the platform IFileIO service and posts the formatted
 * result to the main thread, where setting UsageSize raises its change notification.
 */
using System;
using System.Threading.Tasks;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
    public class MeViewModel : BaseViewModel
    {
        #region Properties

        public User UserReference { get; private set; }

        public ChatManager ChatManagerReference { get; private set; }
        public LocationManager LocationManagerReference { get; private set; }

        public string UsageSize
        {
            get
            {
                return _usageSize;
            }
            set
            {
                _usageSize = value;
                OnPropertyChanged("UsageSize");
            }
        }

        #endregion

        #region Private variables

        /// <summary>
        /// Prevents overlapping measurements: a call made while one is running returns without
        /// starting another.
        /// </summary>
        bool _isCalculatingUsageSize;

        string _usageSize;


        #endregion

        #region Constructors

        public MeViewModel() : base()
        {
            UserReference = App.User;
            LocationManagerReference = LocationManager.Instance;
            ChatManagerReference = ChatManager.Instance;

            UpdateUsageSize();
        }

        #endregion

        #region Public methods

        public void UpdateUsageSize()
        {
            if (!_isCalculatingUsageSize)
            {
                _isCalculatingUsageSize = true;
                Task.Run(() =>
                {
                    try
                    {
                        long size = DependencyService.Get<IFileIO>().GetAppDataSize();
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Units step by powers of 1024. For example, 1023 stays "1023 bytes",
                            // and 1536 gives 1536/1024.0 = 1.5, shown as "1.50 KB".
                            if (size < (1024))
                            {
                                UsageSize = size.ToString() + " bytes";
                            }
                            else if (size < (1048576))
                            {
                                UsageSize = String.Format("{0:0.00}", size / 1024.0) + " KB";
                            }
                            else if (size < (1073741824))
                            {
                                UsageSize = String.Format("{0:0.00}", size / 1048576.0) + " MB";
                            }
                            else
                            {
                                UsageSize = String.Format("{0:0.00}", size / 1073741824.0) + " GB";
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("MeViewModel - UpdateUsageSize ERROR: " + ex.Message);
                    }
                    // Cleared once the result has been queued, even after an error, so the next
                    // call can measure again; the UI update may still be pending at this point.
                    _isCalculatingUsageSize = false;
                });
            }
        }

        #endregion
    }
}
