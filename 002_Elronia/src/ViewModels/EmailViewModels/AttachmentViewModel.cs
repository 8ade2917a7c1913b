using System;
using System.Threading.Tasks;
using Elronia.Interfaces;
using Elronia.Interfaces.EmailInterfaces;
using Elronia.Managers;
using Elronia.Models.EmailModels;
using Elronia.Resx;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace Elronia.ViewModels.EmailViewModels
{
    /// <summary>
    /// One attachment of an e-mail on its own page: its content is taken from the database, or
    /// downloaded from the mail server when it is not there yet, kept as a local file and opened
    /// with the phone's viewer. The button of the page reloads after a failure and opens the file
    /// once it is there.
    /// </summary>
    public class AttachmentViewModel : BaseViewModel
    {
        EmailAttachments _attachment;
        bool _isDownloading;

        bool _loadVisibleIndicator;
        bool _reloadIsVisible;
        string _reloadText = AppResources.Reload;
        bool _documentFileIsVisible;
        string _documentFileName = string.Empty;
        string _documentFilePath = string.Empty;

        public bool LoadVisibleIndicator
        {
            get { return _loadVisibleIndicator; }
            set { _loadVisibleIndicator = value; OnPropertyChanged(nameof(LoadVisibleIndicator)); }
        }

        public bool ReloadIsVisible
        {
            get { return _reloadIsVisible; }
            set { _reloadIsVisible = value; OnPropertyChanged(nameof(ReloadIsVisible)); }
        }

        /// <summary>"Reload" while the content is missing, "Open file" once it is on the phone.</summary>
        public string ReloadText
        {
            get { return _reloadText; }
            set { _reloadText = value; OnPropertyChanged(nameof(ReloadText)); }
        }

        public bool DocumentFileIsVisible
        {
            get { return _documentFileIsVisible; }
            set { _documentFileIsVisible = value; OnPropertyChanged(nameof(DocumentFileIsVisible)); }
        }

        public string DocumentFileName
        {
            get { return _documentFileName; }
            set { _documentFileName = value; OnPropertyChanged(nameof(DocumentFileName)); }
        }

        public string DocumentFilePath
        {
            get { return _documentFilePath; }
            set { _documentFilePath = value; OnPropertyChanged(nameof(DocumentFilePath)); }
        }

        public AttachmentViewModel(EmailAttachments attachment)
        {
            _attachment = attachment;
            if (attachment != null && !string.IsNullOrWhiteSpace(attachment.FilePath))
            {
                _reloadText = AppResources.OpenFile;
            }
        }

        /// <summary>
        /// Shows the attachment when its content is on the phone; otherwise downloads it.
        /// </summary>
        public void LoadAttachmentContent(EmailAttachments attachment)
        {
            try
            {
                _attachment = attachment ?? _attachment;
                if (!string.IsNullOrWhiteSpace(_attachment.FilePath) || !string.IsNullOrEmpty(_attachment.Base64String))
                {
                    ShowFile();
                    return;
                }

                LoadAttachment(_attachment);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("AttachmentViewModel - LoadAttachmentContent ERROR: " + ex.ToString());
                ShowReload();
            }
        }

        /// <summary>
        /// Downloads the attachment from the mail server (once at a time) and shows it.
        /// </summary>
        public void LoadAttachment(EmailAttachments attachment)
        {
            _attachment = attachment ?? _attachment;
            if (_isDownloading)
            {
                return;
            }

            if (!CrossConnectivity.Current.IsConnected)
            {
                DeviceControlManager.Instance.ShowToast(AppResources.NoInternetConnection, 2.5);
                ShowReload();
                return;
            }

            _isDownloading = true;
            LoadVisibleIndicator = true;
            ReloadIsVisible = false;

            Task.Run(() =>
            {
                ConnectEmailSeverNote result = ConnectEmailSeverNote.ConnectFailed;
                try
                {
                    EmailMessage email = App.ElroniaDB.GetEmailMessage(_attachment.BelongToEmail);
                    result = DependencyService.Get<IGetEmailMessage>().DownloadEmailAttachment(email, CredentialViewModel.CurrentMailBoxUser, CredentialViewModel.CurrentFolder, _attachment);
                    if (result == ConnectEmailSeverNote.Success)
                    {
                        _attachment = App.ElroniaDB.GetEmailAttachment(_attachment.id) ?? _attachment;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("AttachmentViewModel - LoadAttachment task ERROR: " + ex.ToString());
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    _isDownloading = false;
                    if (result == ConnectEmailSeverNote.Success)
                    {
                        ShowFile();
                    }
                    else
                    {
                        DeviceControlManager.Instance.ShowToast(AppResources.LoadEmailError, 2.5);
                        ShowReload();
                    }
                });
            });
        }

        /// <summary>Opens the attachment's file with the phone's viewer.</summary>
        public void OpenFileAttachment()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(DocumentFilePath))
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.CannotOpenFile, 2);
                    return;
                }
                DependencyService.Get<IFileIO>().OpenFile(DocumentFilePath);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("AttachmentViewModel - OpenFileAttachment ERROR: " + ex.Message);
                DeviceControlManager.Instance.ShowToast(AppResources.CannotOpenFile, 2);
            }
        }

        /// <summary>
        /// Writes the content to a local file the first time (the path is stored with the
        /// attachment) and offers to open it.
        /// </summary>
        void ShowFile()
        {
            if (string.IsNullOrWhiteSpace(_attachment.FilePath))
            {
                _attachment.FilePath = DependencyService.Get<IEmailFileManager>().SaveBase64FileToLocalStorage(_attachment.Base64String, _attachment.Type);
                App.ElroniaDB.AddEmailAttachments(_attachment);
            }

            DocumentFileName = _attachment.FileName;
            DocumentFilePath = _attachment.FilePath;
            DocumentFileIsVisible = true;
            LoadVisibleIndicator = false;
            ReloadText = AppResources.OpenFile;
            ReloadIsVisible = true;
        }

        void ShowReload()
        {
            LoadVisibleIndicator = false;
            ReloadText = AppResources.Reload;
            ReloadIsVisible = true;
        }
    }
}
