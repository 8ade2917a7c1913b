using System;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
    /// <summary>
    /// View model for the feedback page: the text the user types, its length, and sending it to
    /// the app's API (SendFeedback) with the device and app version as its data.
    /// </summary>
    public class FeedbackViewModel : BaseViewModel
    {
        string _additionalFeedback = string.Empty;
        string _feedbackEditorLength = "0";
        string _submitButtonText;
        bool _areControlsEnabled = true;

        public FeedbackViewModel()
        {
            _submitButtonText = AppResources.Submit;
        }

        public string Title
        {
            get { return AppResources.Feedback; }
        }

        public string AdditionalFeedback
        {
            get { return _additionalFeedback; }
            set
            {
                _additionalFeedback = value;
                OnPropertyChanged(nameof(AdditionalFeedback));
            }
        }

        public string FeedbackEditorLength
        {
            get { return _feedbackEditorLength; }
            set
            {
                _feedbackEditorLength = value;
                OnPropertyChanged(nameof(FeedbackEditorLength));
            }
        }

        public string SubmitButtonText
        {
            get { return _submitButtonText; }
            set
            {
                _submitButtonText = value;
                OnPropertyChanged(nameof(SubmitButtonText));
            }
        }

        /// <summary>
        /// Off while the feedback is being sent, so the text cannot change and it is not sent twice.
        /// </summary>
        public bool AreControlsEnabled
        {
            get { return _areControlsEnabled; }
            set
            {
                _areControlsEnabled = value;
                OnPropertyChanged(nameof(AreControlsEnabled));
            }
        }

        public async void HandleSubmitButtonClicked()
        {
            try
            {
                if (!AreControlsEnabled)
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(AdditionalFeedback))
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.EnterFeedback, 2);
                    return;
                }

                if (!CrossConnectivity.Current.IsConnected)
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.NoInternetConnection, 2);
                    return;
                }

                bool success = await SubmitFeedback();

                if (success)
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.FeedbackSent, 2);
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
                else
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.ServerError, 2);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("FeedbackViewModel - HandleSubmitButtonClicked ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Sends the trimmed text, locking the controls until the API answers. The text is cleared
        /// only when the API reports success, so a failed send can be tried again.
        /// </summary>
        async Task<bool> SubmitFeedback()
        {
            bool success = false;

            AreControlsEnabled = false;
            SubmitButtonText = AppResources.PleaseWaitWithEllipsis;

            try
            {
                success = await new ElroniaAPI().SendFeedback(AdditionalFeedback.Trim(), GetFeedbackData());

                if (success)
                {
                    AdditionalFeedback = string.Empty;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("FeedbackViewModel - SubmitFeedback ERROR: " + ex.ToString());
            }

            SubmitButtonText = AppResources.Submit;
            AreControlsEnabled = true;

            return success;
        }

        /// <summary>
        /// The phone's name and model and the app version, for example "PIXEL 7; 2.4.1.57".
        /// </summary>
        string GetFeedbackData()
        {
            string version = string.Empty;
            try
            {
                version = DependencyService.Get<IDeviceInformation>()?.GetElroNiaVersion() ?? string.Empty;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("FeedbackViewModel - GetFeedbackData ERROR: " + ex.Message);
            }

            return string.Format("{0}; {1}", DeviceControlManager.Instance.DeviceName, version);
        }
    }
}
