/*
 * Fills the two bound lists of the mail master page from the shared session state in
 * CredentialViewModel and the local database: the current mailbox's folders and the user's mail
 * accounts. LoadEmailFolders reads CurrentMailBoxUser. When at most one folder is stored and
 * IsNesteaseEmail is false, it fetches the server's folder list on a worker thread, then goes back
 * to the main thread and reloads itself once more than one folder is stored. It also sets
 * CredentialViewModel.CurrentFolder when none is set, so the mail list views rely on it running
 * first. Both loaders clear their list before filling it, so they can be called again, and they
 * log errors instead of throwing them.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Elronia.Helpers.EmailHelpers;
using Elronia.Interfaces.EmailInterfaces;
using Elronia.Managers;
using Elronia.Models.EmailModels;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.ViewModels.EmailViewModels
{
    /// <summary>
    /// The master page of the mail tab: the folders of the current mail account (inbox, sent,
    /// drafts, trash, with the current one marked) and the drop-down list of the user's mail
    /// accounts, ending with the row that adds an account.
    /// </summary>
    public class EmailFolderViewModel : BaseViewModel
    {
        /// <summary>
        /// The lists are read-only fields exposed through getters. Bound views therefore keep one
        /// instance for the page's life and see every change through Clear and Add.
        /// </summary>
        readonly ObservableCollection<EmailFolder> _emailFoldersList = new ObservableCollection<EmailFolder>();
        readonly ObservableCollection<MailBoxUser> _emailAccountsListSource = new ObservableCollection<MailBoxUser>();

        /// <summary>
        /// Starts at the add-account text, so the header is right before LoadEmailFolders runs and
        /// whenever no mailbox is current.
        /// </summary>
        string _mailAddress = AppResources.AddAccount;
        FileImageSource _dropDownArrowSource = (FileImageSource)ImageSource.FromFile("images/dropdown.png");
        bool _emailAccountsIsVisible;
        bool _emailFoldersIsVisible = true;
        /// <summary>
        /// The reload button: cleared at the start of every LoadEmailFolders and set again only
        /// when the background folder fetch ends without Success.
        /// </summary>
        bool _clickLoadEmailFoldersVisible;
        /// <summary>
        /// True only while the background folder fetch runs.
        /// </summary>
        bool _loadContainerIsVisible;

        public ObservableCollection<EmailFolder> EmailFoldersList { get { return _emailFoldersList; } }

        public ObservableCollection<MailBoxUser> EmailAccountsListSource { get { return _emailAccountsListSource; } }

        /// <summary>The current account's address, or "add account" when there is none.</summary>
        public string MailAddress
        {
            get { return _mailAddress; }
            set
            {
                _mailAddress = value;
                OnPropertyChanged(nameof(MailAddress));
            }
        }

        public FileImageSource DropDownArrowSource
        {
            get { return _dropDownArrowSource; }
            set
            {
                _dropDownArrowSource = value;
                OnPropertyChanged(nameof(DropDownArrowSource));
            }
        }

        public bool EmailAccountsIsVisible
        {
            get { return _emailAccountsIsVisible; }
            set
            {
                _emailAccountsIsVisible = value;
                OnPropertyChanged(nameof(EmailAccountsIsVisible));
            }
        }

        public bool ClickLoadEmailFoldersVisible
        {
            get { return _clickLoadEmailFoldersVisible; }
            set
            {
                _clickLoadEmailFoldersVisible = value;
                OnPropertyChanged(nameof(ClickLoadEmailFoldersVisible));
            }
        }

        public bool LoadContainerIsVisible
        {
            get { return _loadContainerIsVisible; }
            set
            {
                _loadContainerIsVisible = value;
                OnPropertyChanged(nameof(LoadContainerIsVisible));
            }
        }

        public bool EmailFoldersIsVisible
        {
            get { return _emailFoldersIsVisible; }
            set
            {
                _emailFoldersIsVisible = value;
                OnPropertyChanged(nameof(EmailFoldersIsVisible));
            }
        }

        /// <summary>
        /// The current account's folders from the database, sorted and labelled; with no current
        /// folder the inbox becomes the current one.
        /// </summary>
        public void LoadEmailFolders()
        {
            try
            {
                // Clearing first makes each call a full reload; with no current mailbox the folder
                // list stays empty.
                _emailFoldersList.Clear();
                ClickLoadEmailFoldersVisible = false;
                MailBoxUser mailBoxUser = CredentialViewModel.CurrentMailBoxUser;
                if (mailBoxUser == null)
                {
                    MailAddress = AppResources.AddAccount;
                    return;
                }

                MailAddress = mailBoxUser.Username;
                // A snapshot taken before any background fetch; folders stored by that fetch
                // appear only through the reload on the main thread.
                var folders = App.ElroniaDB.GetEmailFolders(mailBoxUser.id).ToList();
                string emailType = Elronia.Helpers.EmailHelpers.Utils.Instance.GetEmailType(mailBoxUser.Username);
                // Example: an account with only its inbox stored gives Count 1, so the fetch
                // starts; an account with five stored folders skips it, and so does the reload
                // that follows a successful fetch, which prevents a loop.
                if (folders.Count <= 1 && !Elronia.Helpers.EmailHelpers.Utils.Instance.IsNesteaseEmail(emailType))
                {
                    // Only the inbox is stored until the server's folder list is fetched once (a NetEase mailbox, read over
                    // POP3, has the inbox only); the rows follow when it is in, and the reload button shows when the fetch failed.
                    LoadContainerIsVisible = true;
                    // The fetch waits on the server, so it runs off the UI thread; the visibility
                    // flags and the reload are set back on the main thread.
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        var result = DependencyService.Get<IGetEmailMessage>().GetFoldersViaIMAP(mailBoxUser);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            LoadContainerIsVisible = false;
                            ClickLoadEmailFoldersVisible = result != ConnectEmailSeverNote.Success;
                            // Re-reads the database rather than trusting the result code. If the
                            // fetch stored no further folders, nothing reloads and only the reload
                            // button reports the failure.
                            if (App.ElroniaDB.GetEmailFolders(mailBoxUser.id).Count() > 1)
                                LoadEmailFolders();
                        });
                    });
                }
                if (CredentialViewModel.CurrentFolder == null)
                {
                    // The inbox is looked up in a fresh query, which can already include folders
                    // stored by a running fetch. It falls back to the first stored folder; with no
                    // folders at all, CurrentFolder stays null.
                    CredentialViewModel.CurrentFolder = App.ElroniaDB.GetEmailFolders(mailBoxUser.id).Where(x => EmailFolderHelpers.Instance.IsInboxFolder(x.FolderName)).FirstOrDefault()
                                                        ?? folders.FirstOrDefault();
                }

                // This also runs while a fetch is under way, so the single stored folder is shown
                // until the reload replaces the list.
                foreach (EmailFolder folder in EmailFolderHelpers.Instance.ReSortEmailFolder(mailBoxUser.id, emailType, folders))
                {
                    _emailFoldersList.Add(folder);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailFolderViewModel - LoadEmailFolders ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// The user's mail accounts, the current one ticked, and the row that adds an account.
        /// </summary>
        public void LoadEmailAccounts()
        {
            try
            {
                _emailAccountsListSource.Clear();
                foreach (MailBoxUser mailBoxUser in App.ElroniaDB.GetMailBoxUsers(App.User.id).ToList())
                {
                    // Accounts are matched by Username, not by id, so the tick follows the address
                    // even when the current MailBoxUser is a different instance.
                    bool isCurrent = CredentialViewModel.CurrentMailBoxUser != null && CredentialViewModel.CurrentMailBoxUser.Username == mailBoxUser.Username;
                    mailBoxUser.IsCurrenEmail = isCurrent;
                    mailBoxUser.CurrentEmail = ImageSource.FromFile(isCurrent ? "images/tick.png" : "images/tick_transparent.png");
                    mailBoxUser.MailBoxIcon = AvatarManager.Instance.SpreadToElroNiaRoomImageSource;
                    mailBoxUser.CanDeleteEmailUser = true;
                    _emailAccountsListSource.Add(mailBoxUser);
                }

                // The add-account row always comes last; it has no delete image, and
                // CanDeleteEmailUser is false, unlike every stored account.
                _emailAccountsListSource.Add(new MailBoxUser
                {
                    Username = AppResources.AddAccount,
                    MailBoxIcon = ImageSource.FromFile("images/add_circle.png"),
                    DeleteEmailUserImage = null,
                    CanDeleteEmailUser = false
                });
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailFolderViewModel - LoadEmailAccounts ERROR: " + ex.ToString());
            }
        }
    }
}
