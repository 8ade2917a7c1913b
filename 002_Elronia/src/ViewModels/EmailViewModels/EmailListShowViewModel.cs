using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Elronia.Data;
using Elronia.Interfaces.EmailInterfaces;
using Elronia.Managers;
using Elronia.Managers.EmailManagers;
using Elronia.Models.EmailModels;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.ViewModels.EmailViewModels
{
    using Utils = Elronia.Helpers.EmailHelpers.Utils;

    /// <summary>
    /// The mail list of the current mailbox folder (CredentialViewModel.CurrentMailBoxUser and
    /// CurrentFolder). It shows the stored mail, newest first, and fetches from the mail server
    /// what is new; a folder with no stored mail is fetched whole. The binding names are the ones
    /// EmailDisplayTemplates.CreateEmailsListViewLayout is given.
    /// </summary>
    public class EmailListShowViewModel : BaseViewModel
    {
        bool reLoadIsVisible;
        bool indicatorIsVisible;
        string noteText = string.Empty;
        bool emailListIsVisible = true;
        ObservableCollection<EmailMessage> emailSources = new ObservableCollection<EmailMessage>();
        bool footerIndicatorIsVisible;
        bool footerIndicatorIsRunning;
        string footerLabelText = string.Empty;

        public ICommand ReloadClickBinding { get; }

        public bool ReLoadVisibleBinding
        {
            get { return reLoadIsVisible; }
            set { reLoadIsVisible = value; OnPropertyChanged("ReLoadVisibleBinding"); }
        }

        public bool IndicatorVisibleBinding
        {
            get { return indicatorIsVisible; }
            set { indicatorIsVisible = value; OnPropertyChanged("IndicatorVisibleBinding"); }
        }

        public string NoteTextBinding
        {
            get { return noteText; }
            set { noteText = value; OnPropertyChanged("NoteTextBinding"); }
        }

        public ObservableCollection<EmailMessage> EmailSourcesBinding
        {
            get { return emailSources; }
            set { emailSources = value; OnPropertyChanged("EmailSourcesBinding"); }
        }

        public bool EmailListVisibleBinding
        {
            get { return emailListIsVisible; }
            set { emailListIsVisible = value; OnPropertyChanged("EmailListVisibleBinding"); }
        }

        public bool FooterIndicatorVisibleBinding
        {
            get { return footerIndicatorIsVisible; }
            set { footerIndicatorIsVisible = value; OnPropertyChanged("FooterIndicatorVisibleBinding"); }
        }

        public bool FooterIndicatorRunningBinding
        {
            get { return footerIndicatorIsRunning; }
            set { footerIndicatorIsRunning = value; OnPropertyChanged("FooterIndicatorRunningBinding"); }
        }

        public string FooterNoteTextBinding
        {
            get { return footerLabelText; }
            set { footerLabelText = value; OnPropertyChanged("FooterNoteTextBinding"); }
        }

        public EmailListShowViewModel()
        {
            ReloadClickBinding = new Command(() => LoadEmails(true));
            // New mail fetched in the background for this mailbox, or mail loaded elsewhere, is
            // shown at once.
            MessagingCenter.Subscribe<object>(this, "UpdateNewEmails", (s) => ShowStoredEmails());
            EmailMessageManager.Instance.FinishedLoadingEmails += OnFinishedLoadingEmails;
        }

        /// <summary>
        /// Detaches this view model from the messages it listens to, before its page is dropped.
        /// </summary>
        public void ClearEventHandlers()
        {
            MessagingCenter.Unsubscribe<object>(this, "UpdateNewEmails");
            EmailMessageManager.Instance.FinishedLoadingEmails -= OnFinishedLoadingEmails;
        }

        /// <summary>
        /// Shows the stored mail of the current folder, then asks the server in the background:
        /// always when fetchFromServer is set, else only when nothing is stored yet.
        /// </summary>
        public void LoadEmails(bool fetchFromServer)
        {
            try
            {
                var mailBoxUser = CredentialViewModel.CurrentMailBoxUser;
                var folder = CredentialViewModel.CurrentFolder;
                if (mailBoxUser == null || folder == null)
                    return;

                var storedCount = ShowStoredEmails();
                if (!fetchFromServer && storedCount > 0)
                    return;
                // No second fetch while one of this folder runs (the sign-in's): its end shows the mail (OnFinishedLoadingEmails).
                var loading = EmailMessageManager.Instance.LoadingFolder;
                if (EmailMessageManager.Instance.IsLoadingEmails && loading.MailBoxUserId == folder.MailBoxUserId && loading.FolderName == folder.FolderName)
                    return;

                ReLoadVisibleBinding = false;
                // A folder with nothing stored is fetched whole: the list gives way to the
                // loading indicator and its note until the fetch ends.
                IndicatorVisibleBinding = storedCount == 0;
                EmailListVisibleBinding = storedCount > 0;
                NoteTextBinding = storedCount == 0 ? AppResources.LoadingMoreEmail : string.Empty;
                FooterIndicatorVisibleBinding = storedCount > 0;
                FooterIndicatorRunningBinding = storedCount > 0;

                Task.Run(() =>
                {
                    ConnectEmailSeverNote result;
                    CredentialViewModel.MailBoxUserAddress = mailBoxUser.Username;
                    if (storedCount > 0)
                        result = EmailMessageManager.Instance.DownloadNewEmail(mailBoxUser, folder);
                    else
                        result = DependencyService.Get<IGetEmailMessage>().GetEmailsViaFolder(mailBoxUser, EmailCredentialsData.Instance.BackgroundPassword, folder);

                    Device.BeginInvokeOnMainThread(() => OnServerResult(result));
                });
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailListShowViewModel LoadEmails Error:" + ex.ToString());
            }
        }

        private void OnServerResult(ConnectEmailSeverNote result)
        {
            IndicatorVisibleBinding = false;
            EmailListVisibleBinding = true;
            FooterIndicatorVisibleBinding = false;
            FooterIndicatorRunningBinding = false;

            var storedCount = ShowStoredEmails();
            var failed = result != ConnectEmailSeverNote.Success && result != ConnectEmailSeverNote.NoEmail && result != ConnectEmailSeverNote.NoNewEmails;
            if (failed)
            {
                LogManager.Instance.Log("EmailListShowViewModel server result:" + result);
                DeviceControlManager.Instance.ShowToast(AppResources.LoadEmailError, 2.5);
                ReLoadVisibleBinding = storedCount == 0;
            }
        }

        private void OnFinishedLoadingEmails(object sender, ConnectEmailSeverNote result)
        {
            Device.BeginInvokeOnMainThread(() => ShowStoredEmails());
        }

        /// <summary>
        /// Puts the stored mail of the current folder in the list, newest first, with the plain
        /// text of each body for the row preview. Returns how many there are.
        /// </summary>
        private int ShowStoredEmails()
        {
            try
            {
                var mailBoxUser = CredentialViewModel.CurrentMailBoxUser;
                var folder = CredentialViewModel.CurrentFolder;
                if (mailBoxUser == null || folder == null)
                    return 0;

                // The inbox also shows the Spread mail that the spam handling took out of the junk folder.
                var spread = folder.FolderName == "INBOX" ? App.ElroniaDB.GetEmailFolder(mailBoxUser.id, "SpamSpreadFolder") : null;
                var emails = spread == null
                    ? App.ElroniaDB.GetAllEmailsViaFolder(mailBoxUser.id, folder.id).OrderByDescending(item => item.Index).ToList()
                    : App.ElroniaDB.GetInboxAndSpreadEmail(mailBoxUser.id, App.ElroniaDB.GetInboxAndSpamSpreadEmailCount(mailBoxUser.id, folder.id, spread.id), folder.id, spread.id).ToList();
                EmailSourcesBinding = new ObservableCollection<EmailMessage>(Utils.Instance.ConvertHtmlToText(emails));
                FooterNoteTextBinding = emails.Count > 0 ? AppResources.LoadAllEmail : AppResources.NoContent;
                return emails.Count;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailListShowViewModel ShowStoredEmails Error:" + ex.ToString());
                return 0;
            }
        }
    }
}
