/*
 * Shows the mail folders of the current mailbox account and lets the user switch, add or remove
 * accounts. OnAppearing builds the layout once. On Android it is a single folder list whose header
 * is an account dropdown filled from the database. On other platforms it is a tappable account
 * header over two lists, accounts and folders, whose visibility flags in the view model are
 * flipped so only one shows. Selections update the static CredentialViewModel current mailbox user
 * and folder, reload data through the view model, and raise this page's events for the hosting
 * page. Removing an account asks for confirmation, then deletes its stored data on a background
 * task and clears the current selection on the main thread.
 */
using System;

using Xamarin.Forms;
using Elronia.ViewModels;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Plugin.Media;
using Acr.UserDialogs;
using Elronia.CustomRenderers;
using System.Collections.Generic;
using Plugin.Geolocator;
using Plugin.Media.Abstractions;
using System.Threading.Tasks;
using Elronia.Data;
using Elronia.Managers;
using Xamarin.Forms.Xaml;
using Elronia.Helpers;
using Elronia.Helpers.EmailHelpers;
using Elronia.ViewModels.EmailViewModels;
using Elronia.Models.EmailModels;
using Elronia.Templates;
using Elronia.Templates.EmailMessPageTemplates;
using System.Linq;

namespace Elronia.Views.EmailViews
{
    public partial class EmailFolderPage : ContentPage
    {
        /// <summary>
        /// Created by CreateLayout or CreateiOSLayout, so this field and the ListView property that
        /// exposes it stay null until OnAppearing first runs.
        /// </summary>
        private ExtendedListView _emailFoldersListView;
        /// <summary>
        /// Created with the page and used as the BindingContext, so every binding path below
        /// resolves against it; all folder and account reloads go through it.
        /// </summary>
        private readonly EmailFolderViewModel _emailFolderViewModel = new EmailFolderViewModel();
        /// <summary>
        /// Set only after the layout and MessagingCenter subscriptions exist, so repeated
        /// appearances neither rebuild the page nor subscribe twice.
        /// </summary>
        private bool _isPageLoad = false;
        /// <summary>
        /// Assigned only by CreateiOSLayout; on Android it stays null.
        /// </summary>
        public ListView emailAccountListview;
        private Label mailName;
        private CachedImage mailImage;
        /// <summary>
        /// The Android dropdown's rows, rebuilt from the database on each GetEmailAccountHeader
        /// call.
        /// </summary>
        private List<EmailUserViewModel> handleUsers;
        private StackLayout showEmailInfo,headerContainer;
        private Image dropDownArrow;
        /// <summary>
        /// Reassigned by the folder template for every cell it creates, so it holds only the most
        /// recently built cell's layout.
        /// </summary>
        private StackLayout folderLayout;

        /// <summary>
        /// Each event is raised with the null-conditional operator, so raising one with no
        /// subscriber does nothing; the hosting page decides what each navigation means.
        /// </summary>
        public event EventHandler ExitAccountChangeMasterDetailPage;
        public event EventHandler GoToLoginPage;
        public event EventHandler GoToEmailsShowPage;
        public event EventHandler ChangeEmailListData;
        public event EventHandler HideFolderPage;

        public ExtendedListView ListView => _emailFoldersListView;

        public EmailFolderViewModel EmailFolderViewModel => _emailFolderViewModel;

        /// <summary>
        /// Folders are loaded before BindingContext is set, so the first binding pass already sees
        /// the folder list.
        /// </summary>
        public EmailFolderPage()
        {
            InitializeComponent();

            _emailFolderViewModel.LoadEmailFolders();
            BindingContext = _emailFolderViewModel;
        }
        /// <summary>
        /// Any exception thrown before _isPageLoad is set is logged and leaves the flag false, so
        /// the next appearance rebuilds the layout from the start.
        /// </summary>
        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                if (!_isPageLoad)
                {
                    // Only the literal "Android" takes the combined list-with-header layout; every
                    // other platform gets the layout built by CreateiOSLayout.
                    if (Device.RuntimePlatform.Equals("Android"))
                    {
                        CreateLayout();
                    }
                    else
                    {
                        CreateiOSLayout();
                    }

                    // The bound account list is loaded here on every platform except Android. The Android header reads
                    // mailbox users straight from the database when it is built.
                    if (!Device.RuntimePlatform.Equals("Android"))
                    {
                        _emailFolderViewModel.LoadEmailAccounts();
                    }
                    // Both messages trigger the same folder reload. They are subscribed with this
                    // page as the subscriber, and only on the first appearance, because of the
                    // _isPageLoad guard.
                    MessagingCenter.Subscribe<object>(this, "UpdateEmailFoldersUnReadCount", (s) =>
                    {
                        _emailFolderViewModel.LoadEmailFolders();
                    });

                    MessagingCenter.Subscribe<object>(this, "UpdateOldEmails", (s) =>
                    {
                        _emailFolderViewModel.LoadEmailFolders();
                    });

                    _isPageLoad = true;
                }

            }
            catch (Exception exc)
            {
                LogManager.Instance.Log("EmailFolderPage OnAppearing Error:" + exc.ToString());
            }
        }

        /// <summary>
        /// The factory lambda runs once for each cell the list creates; with RecycleElement, cells
        /// are reused and rebound to other folders rather than rebuilt.
        /// </summary>
        private DataTemplate GetListDataTemplate()
        {
            return new DataTemplate(() =>
            {
                // Resource values are cast directly, so a value that is not a double throws
                // InvalidCastException inside the cell factory.
                var cellVerticalPadding = (double)Application.Current.Resources["CellVerticalPadding"];
                folderLayout = CommonTemplates.GetTableCellStackLayout(true);
                var emailItemTextSize = (double)Application.Current.Resources["ListItemTextSize"];

                var folderIcon = CommonTemplates.GetTableCellImageIcon(false);
                folderIcon.SetBinding(Image.SourceProperty, new Binding("FolderIcon"));
                folderLayout.Children.Add(folderIcon);

                var folderNameLabel = new Label
                {
                    Text = "",
                    FontSize = emailItemTextSize,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                // Per-platform styling of the row; platforms other than the three listed keep the
                // label's default style.
                switch (Device.RuntimePlatform)
                {
                    case "Android":
                        folderIcon.Margin = new Thickness(20, 0, cellVerticalPadding, 0);
                        folderLayout.BackgroundColor = (Color)Application.Current.Resources["TableSeparatorColor"];
                        folderNameLabel.Margin = new Thickness(15, 0, 0, 0);
                        folderNameLabel.Style = Device.Styles.ListItemTextStyle;
                        break;
                    case "iOS":
                        folderNameLabel.FontSize = (double)Application.Current.Resources["ListItemTextSize"];

                        break;
                    case "UWP":
                        folderNameLabel.Style = Device.Styles.ListItemDetailTextStyle;
                        break;
                }

                // Binds to the folder's FolderShowName; together with FolderIcon above, these are
                // the only row properties bound here besides the shared unread badge.
                folderNameLabel.SetBinding(Label.TextProperty, "FolderShowName");
                folderLayout.Children.Add(folderNameLabel);

                // The shared badge template sets up its own bindings; this method adds it as the
                // last child so it sits after the name.
                var unreadCountButton = NoteCommonTemplates.GetUnreadMessageIcon();

                folderLayout.Children.Add(unreadCountButton);

                return new ViewCell
                {
                    View = folderLayout
                };
            });
        }

        /// <summary>
        /// Stacks a tappable account header, the account list and the folder list vertically.
        /// ToggleListView and ChangeEmailAccount flip the two lists' TwoWay-bound visibility flags,
        /// so normally only one list is shown at a time.
        /// </summary>
        public void CreateiOSLayout()
        {
            var avatarSize = (double)Application.Current.Resources["AvatarSize"];
            var userNameLabelTextSize = (double)Application.Current.Resources["ListItemTextSize"];
            var mainContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 0,
                Padding = new Thickness(0, 35, 0, 0),
                Margin = 0,
                Orientation = StackOrientation.Vertical,
            };


            // The whole avatar-and-name block is the tap target registered below for toggling
            // between accounts and folders.
            showEmailInfo = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Margin = 0,
                Padding = 0,
                Spacing = 0
            };

            // The helper receives the binding path "MailBoxUserIconSource" as its last argument,
            // so the avatar follows the view model rather than a fixed image.
            mailImage = (CachedImage)CommonTemplates.GetAvatarImage(avatarSize, LayoutOptions.CenterAndExpand, LayoutOptions.CenterAndExpand, new Thickness(0, 0, 16, 0), "MailBoxUserIconSource");

            showEmailInfo.Children.Add(mailImage);

            var InnerLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Margin = 0,
                Padding = 0,
                Spacing = 0
            };

            // The AddAccount text is only an initial value; the binding to MailAddress set just
            // below replaces it.
            mailName = new Label
            {
                Text = Resx.AppResources.AddAccount,
                FontSize = userNameLabelTextSize,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
            };

            mailName.SetBinding(Label.TextProperty, "MailAddress");

            InnerLayout.Children.Add(mailName);

            // The file source is an initial value; the TwoWay binding to DropDownArrowSource
            // replaces it, and the view model swaps between the dropdown and dropup images through
            // that property.
            dropDownArrow = new Image
            {
                Source = ImageSource.FromFile("images/dropdown.png"),
                Margin = 5,
                HorizontalOptions = LayoutOptions.Start,
            };

            dropDownArrow.SetBinding(Image.SourceProperty, new Binding("DropDownArrowSource", BindingMode.TwoWay));

            InnerLayout.Children.Add(dropDownArrow);

            showEmailInfo.Children.Add(InnerLayout);

            mainContainer.Children.Add(showEmailInfo);

            var showDataTap = new TapGestureRecognizer();
            showDataTap.Tapped += ToggleListView;

            showEmailInfo.GestureRecognizers.Add(showDataTap);

            // Account rows come from GetExtendedData; selecting one goes to the two-argument
            // ChangeEmailAccount overload.
            emailAccountListview = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                Margin = new Thickness(0, 30, 0, 48),
                Opacity = 10,
                ItemTemplate = GetExtendedData()

            };

            emailAccountListview.ItemSelected += ChangeEmailAccount;

            emailAccountListview.SetBinding(Xamarin.Forms.ListView.ItemsSourceProperty, "EmailAccountsListSource");
            emailAccountListview.SetBinding(Xamarin.Forms.ListView.IsVisibleProperty, new Binding("EmailAccountsIsVisible", BindingMode.TwoWay));

            mainContainer.Children.Add(emailAccountListview);

            // Every interaction background is fully transparent (alpha 00), so pressing or
            // selecting a folder row shows no highlight.
            _emailFoldersListView = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
            {
                ItemTemplate = GetListDataTemplate(),
                DragBackground = Color.FromHex("#00FFFFFF"),
                PlaceholderBackground = Color.FromHex("#00FFFFFF"),
                PointerOverBackground = Color.FromHex("#00FFFFFF"),
                PressedBackground = Color.FromHex("#00FFFFFF"),
                SelectedBackground = Color.FromHex("#00FFFFFF"),
                SelectedPointerOverBackground = Color.FromHex("#00FFFFFF"),
                SelectedPressedBackground = Color.FromHex("#00FFFFFF"),
                IsPullToRefreshEnabled = false,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                Margin = new Thickness(0, 30, 0, 0)
            };

            
            // The footer holds a retry button and a loading indicator, both shown or hidden by
            // view-model bindings.
            _emailFoldersListView.Footer = TryAgainLoadFolders();
           
            _emailFoldersListView.ItemSelected += OnItemSelected;
            _emailFoldersListView.SetBinding(Xamarin.Forms.ListView.ItemsSourceProperty, "EmailFoldersList");
            _emailFoldersListView.SetBinding(Xamarin.Forms.ListView.IsVisibleProperty,new Binding( "EmailFoldersIsVisible",BindingMode.TwoWay));
            
            mainContainer.Children.Add(_emailFoldersListView);

            // Replaces any content set by InitializeComponent with the layout built here.
            Content = mainContainer;
        }

        /// <summary>
        /// Clears the selection first so the same folder can be tapped again. Clearing it raises
        /// ItemSelected again with a null item, which the null check ignores. A different folder
        /// becomes current and is reloaded, while the current one only hides the page. A null
        /// CurrentFolder throws when its id is read, and the catch logs it.
        /// </summary>
        protected void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                ((ListView)sender).SelectedItem = null;
                var item = e.SelectedItem as EmailFolder;
                if (item != null)
                {
                    if (CredentialViewModel.CurrentFolder.id != item.id)
                    {
                        // The stored folder: the row's Inbox count holds the spread mail, which the title adds itself.
                        CredentialViewModel.CurrentFolder = App.ElroniaDB.GetEmailFolder(item.id);
                        // Reloaded after CurrentFolder changes so the bound folder rows are
                        // rebuilt against the new current folder before listeners refresh the mail
                        // list.
                        _emailFolderViewModel.LoadEmailFolders();
                        ChangeEmailListData?.Invoke(this, new EventArgs());
                    }
                    else if (CredentialViewModel.CurrentFolder.id == item.id)
                    {
                        this.HideFolderPage?.Invoke(this, new EventArgs());
                    }
                }


            }
            catch (Exception exc)
            {
                LogManager.Instance.Log("EmailFolderPage  OnItemSelected Error " + exc.ToString());
            }

        }

        /// <summary>
        /// Flips between the two lists. For example, with the account list hidden, a tap shows the
        /// accounts, hides the folders and shows the dropup arrow; the next tap reverses all three.
        /// </summary>
        private void ToggleListView(object sender, EventArgs args)
        {
            try
            {
                if (_emailFolderViewModel.EmailAccountsIsVisible)
                {
                    _emailFolderViewModel.EmailAccountsIsVisible = false;
                    _emailFolderViewModel.EmailFoldersIsVisible = true;
                    _emailFolderViewModel.DropDownArrowSource = (FileImageSource)ImageSource.FromFile("images/dropdown.png");
                }
                else
                {
                    _emailFolderViewModel.EmailAccountsIsVisible = true;
                    _emailFolderViewModel.DropDownArrowSource = (FileImageSource)ImageSource.FromFile("images/dropup.png");
                    _emailFolderViewModel.EmailFoldersIsVisible = false;
                }
            }
            catch (Exception exc)
            {
                LogManager.Instance.Log("EmailFolderPage ToggleListView Error:" + exc.ToString());
            }
        }

        /// <summary>
        /// The account row template shows a marker image bound to CurrentEmail, an avatar, the
        /// username, and a delete icon that asks for confirmation before removing that account.
        /// </summary>
        private DataTemplate GetExtendedData()
        {
            return new DataTemplate(() =>
            {
                var mainContainer = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Margin = 0,
                    Padding = new Thickness(5, 10, 5, 10),
                    Spacing = 0
                };

                var currentEmail = new Image
                {
                    WidthRequest = 10,
                    HeightRequest = 10,
                    MinimumWidthRequest = 10,
                    IsVisible = true,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };

                currentEmail.SetBinding(Image.SourceProperty, "CurrentEmail");

                mainContainer.Children.Add(currentEmail);


                // add_circle is passed as a fallback image; the binding to MailBoxIcon replaces it
                // for rows that supply one.
                var showMailBoxIcon = (CachedImage)CommonTemplates.GetAvatarImage(35, LayoutOptions.Start, LayoutOptions.CenterAndExpand, new Thickness(5, 0, 5, 0), null, (FileImageSource)ImageSource.FromFile("images/add_circle.png"));

                showMailBoxIcon.SetBinding(CachedImage.SourceProperty, "MailBoxIcon");

                mainContainer.Children.Add(showMailBoxIcon);

                ExtendedLabel extendLabel = new ExtendedLabel
                {
                    IgnoreCustomEvents = true,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = 0,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                extendLabel.SetBinding(Label.TextProperty, "Username");

                mainContainer.Children.Add(extendLabel);


                var exitImage = new Image
                {
                    WidthRequest = 20,
                    HeightRequest = 20,
                    IsVisible = true,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };

                exitImage.SetBinding(Image.SourceProperty, "DeleteEmailUserImage");

                mainContainer.Children.Add(exitImage);

                var exitTap = new TapGestureRecognizer();
                // The username is read from the label when the icon is tapped, not when the cell
                // is built, so a recycled cell deletes the account it currently shows. Only the
                // delete option in the action sheet calls ExitEmailAccount; Cancel does nothing.
                exitTap.Tapped += (sender, e) =>
                {
                    var exitName = extendLabel.Text;
                    var opt = new ActionSheetConfig
                    {
                        Title = Resx.AppResources.DeleteMailBoxUser + "?" + exitName,
                        UseBottomSheet = true,
                        Cancel = new ActionSheetOption(Resx.AppResources.Cancel)
                    };
                    opt.Add(Resx.AppResources.DeleteMailBoxUser, () => { ExitEmailAccount(exitName); });
                    UserDialogs.Instance.ActionSheet(opt);
                };

                exitImage.GestureRecognizers.Add(exitTap);

                return new ViewCell
                {
                    View = mainContainer
                };
            });
        }
        /// <summary>
        /// Handles the non-Android account list. It always returns to the folder view first, then
        /// branches. The AddAccount row clears the current account and folder and raises
        /// GoToLoginPage. A different account becomes current with its INBOX, which is created if
        /// missing. Reselecting the current account only closes the list.
        /// </summary>
        private void ChangeEmailAccount(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                ((ListView)sender).SelectedItem = null;
                // Captured before anything changes, so the comparison below uses the account that
                // was current when the row was tapped.
                var currentCredential = CredentialViewModel.CurrentMailBoxUser;
                var currentFolder = CredentialViewModel.CurrentFolder;

                _emailFolderViewModel.EmailAccountsIsVisible = false;
                _emailFolderViewModel.EmailFoldersIsVisible = true;
                _emailFolderViewModel.DropDownArrowSource = (FileImageSource)ImageSource.FromFile("images/dropdown.png");

                // if selected item is null, it will return, the user just cancels selection.
                var selectedMailBoxUser = e.SelectedItem as MailBoxUser;

                if (selectedMailBoxUser == null)
                {
                    return;
                }
                // The add row is recognized only by its Username equalling the localized
                // AddAccount text, so an account with that exact name would be taken as the add
                // row.
                if (selectedMailBoxUser.Username == Resx.AppResources.AddAccount)
                {
                    CredentialViewModel.CurrentMailBoxUser = null;
                    CredentialViewModel.CurrentFolder = null;
                    _emailFolderViewModel.LoadEmailFolders();
                    _emailFolderViewModel.LoadEmailAccounts();
                    GoToLoginPage?.Invoke(this, new EventArgs());
                }
                else if (currentCredential == null || currentCredential.Username != selectedMailBoxUser.Username)
                {
                    CredentialViewModel.CurrentMailBoxUser = selectedMailBoxUser;

                    var folder = App.ElroniaDB.GetEmailFolder(selectedMailBoxUser.id, "INBOX");

                    // A newly added folder is read back from the database, so CurrentFolder holds
                    // the stored row, including whatever id the database assigned.
                    if (folder == null)
                    {
                        var newFolder = new EmailFolder
                        {
                            FolderName = "INBOX",
                            MailBoxUserId = selectedMailBoxUser.id,
                            UnreadEmailCount = 0,
                            TotalEmailCount = 0,
                            LoadAllEmails = false
                        };

                        App.ElroniaDB.AddEmailFolder(newFolder);

                        folder = App.ElroniaDB.GetEmailFolder(selectedMailBoxUser.id, "INBOX");
                    }
                    else
                    {
                        // NeedToCheckCurrent is set only when the inbox already existed; a newly
                        // created inbox leaves the flag as it was.
                        CredentialViewModel.NeedToCheckCurrent = true;
                    }

                    CredentialViewModel.CurrentFolder = folder;
                    // Both lists are reloaded so the folders and the current-account marker match
                    // the new account before GoToEmailsShowPage is raised.
                    _emailFolderViewModel.LoadEmailFolders();
                    _emailFolderViewModel.LoadEmailAccounts();
                    GoToEmailsShowPage?.Invoke(this, new EventArgs());
                }
            }
            catch (Exception exc)
            {
                LogManager.Instance.Log("EmailFolderPage ChangeEmailAccount Error:" + exc.ToString());
            }
        }

        /// <summary>
        /// Finds the account by an exact Username match across all stored mailbox users and takes
        /// the first match. With no match it hides the loading dialog it just showed and returns.
        /// Otherwise the MailBoxUser overload's main-thread step hides that dialog.
        /// </summary>
        private void ExitEmailAccount(string emailAddress)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(Resx.AppResources.PleaseWaitWithEllipsis);
                var mailBoxUsers = App.ElroniaDB.GetAllMailBoxUsers();

                MailBoxUser mailBoxUser = null;

                foreach (var item in mailBoxUsers)
                {
                    if (item.Username == emailAddress)
                    {
                        mailBoxUser = item;
                        break;
                    }
                }

                if (mailBoxUser == null)
                {
                    UserDialogs.Instance.HideLoading();
                    return;
                }

                ExitEmailAccount(mailBoxUser);

            }
            catch (Exception exc)
            {
                LogManager.Instance.Log("EmailFolderPage ExitEmailAccount Error:" + exc.ToString());
            }
        }

        /// <summary>
        /// On Android, accounts are the folder list's header, so they scroll together with the
        /// folders, and the retry footer sits below them.
        /// </summary>
        public void CreateLayout()
        {
            _emailFoldersListView = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
            {
                ItemTemplate = GetListDataTemplate(),
                DragBackground = Color.FromHex("#00FFFFFF"),
                PlaceholderBackground = Color.FromHex("#00FFFFFF"),
                PointerOverBackground = Color.FromHex("#00FFFFFF"),
                PressedBackground = Color.FromHex("#00FFFFFF"),
                SelectedBackground = Color.FromHex("#00FFFFFF"),
                SelectedPointerOverBackground = Color.FromHex("#00FFFFFF"),
                SelectedPressedBackground = Color.FromHex("#00FFFFFF"),
                IsPullToRefreshEnabled = false,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = (Color)Application.Current.Resources["TableSeparatorColor"]
            };

            _emailFoldersListView.ItemSelected += OnItemSelected;

            _emailFoldersListView.SetBinding(Xamarin.Forms.ListView.ItemsSourceProperty, "EmailFoldersList");
            _emailFoldersListView.SetBinding(Xamarin.Forms.ListView.IsVisibleProperty, new Binding("EmailFoldersIsVisible", BindingMode.TwoWay));

            // The header's account rows are read from the database once, here, when the layout is
            // built.
            _emailFoldersListView.Header = GetEmailAccountHeader();
            _emailFoldersListView.Footer = TryAgainLoadFolders();

            Content = _emailFoldersListView;
        }

        /// <summary>
        /// Command handler for the Android dropdown; the cast means any item that is not an
        /// EmailUserViewModel throws and is logged. The add row, which has a null MailBoxUser and
        /// the AddAccount name, clears the selection and raises GoToLoginPage. Unlike the
        /// list-based overload, it reloads only folders and never touches the visibility flags.
        /// </summary>
        private void ChangeEmailAccount(object item = null)
        {
            try
            {
                var mailBoxUser = (EmailUserViewModel)item;
                if (mailBoxUser.MailBoxUser == null && mailBoxUser.MailName == Resx.AppResources.AddAccount)
                {
                    CredentialViewModel.CurrentMailBoxUser = mailBoxUser.MailBoxUser;
                    CredentialViewModel.CurrentFolder = null;
                    _emailFolderViewModel.LoadEmailFolders();
                    this.GoToLoginPage?.Invoke(this, new EventArgs());
                }
                else if (CredentialViewModel.CurrentMailBoxUser == null || CredentialViewModel.CurrentMailBoxUser.Username != mailBoxUser.MailBoxUser.Username)
                {
                    CredentialViewModel.CurrentMailBoxUser = mailBoxUser.MailBoxUser;

                    var folder = App.ElroniaDB.GetEmailFolder(CredentialViewModel.CurrentMailBoxUser.id, "INBOX");
                    // Assigned even when null; the missing-inbox branch then creates the folder
                    // and replaces this value with the stored row.
                    CredentialViewModel.CurrentFolder = folder;
                    if (folder == null)
                    {
                        var newFolder = new EmailFolder
                        {
                            FolderName = "INBOX",
                            MailBoxUserId = CredentialViewModel.CurrentMailBoxUser.id,
                            UnreadEmailCount = 0,
                            TotalEmailCount = 0,
                            LoadAllEmails = false
                        };

                        App.ElroniaDB.AddEmailFolder(newFolder);

                        CredentialViewModel.CurrentFolder = App.ElroniaDB.GetEmailFolder(CredentialViewModel.CurrentMailBoxUser.id, "INBOX");

                    }
                    else
                    {
                        CredentialViewModel.NeedToCheckCurrent = true;
                    }
                    _emailFolderViewModel.LoadEmailFolders();
                    this.GoToEmailsShowPage?.Invoke(this, new EventArgs());
                }
            }
            catch (Exception exc)
            {
                LogManager.Instance.Log("EmailFolderPage ChangeEmailAccount Error:" + exc.ToString());
            }
        }

        /// <summary>
        /// With a current account, it builds one row per mailbox user of App.User, flagging the one
        /// whose id matches, plus a trailing AddAccount row. For example, two accounts with the
        /// second current give three rows flagged false, true, false. With no current account, only
        /// the AddAccount row exists and it is flagged current.
        /// </summary>
        private StackLayout GetEmailAccountHeader()
        {

            var mainContainer = new StackLayout
            {
                Spacing = 0,
                Margin = 0,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Application.Current.Resources["MainWindowBackgroundColor"],
                Padding = Device.RuntimePlatform == "iOS" ? new Thickness(0) : new Thickness(0, 10, 0, 30)
            };

            // Kept in a field as well as returned, so the header container stays reachable after
            // the list takes it.
            headerContainer = mainContainer;

            // Get email accounts
            handleUsers = new List<EmailUserViewModel>();
            if (CredentialViewModel.CurrentMailBoxUser != null)
            {
                var mailBoxUsers = App.ElroniaDB.GetMailBoxUsers(App.User.id).ToList();

                foreach (var user in mailBoxUsers)
                {
                    EmailUserViewModel item = new EmailUserViewModel();
                    if (user.id == CredentialViewModel.CurrentMailBoxUser.id)
                    {
                        item.IsCurrentMail = true;
                    }
                    else
                    {
                        item.IsCurrentMail = false;
                    }

                    item.MailName = user.Username;
                    item.MailBoxUser = user;

                    handleUsers.Add(item);
                }

                handleUsers.Add(new EmailUserViewModel { MailBoxUser = null, MailName = Resx.AppResources.AddAccount, IsCurrentMail = false });
            }
            else
            {
                handleUsers.Add(new EmailUserViewModel { MailBoxUser = null, MailName = Resx.AppResources.AddAccount, IsCurrentMail = true });
            }

            // The dropdown takes three commands: selecting a row, tapping its delete action, and
            // adding a user.
            var dropDownEmailList = new DropDownListView
            {
                ItemsSource = handleUsers
            };
            // Passing the method group to Command binds it to Action<object>, which resolves to
            // the one-parameter ChangeEmailAccount overload. The same resolution picks the object
            // overload of ExitEmailAccount on the next line.
            dropDownEmailList.Command = new Command(ChangeEmailAccount);
            dropDownEmailList.ClickExitAccount = new Command(ExitEmailAccount);
            dropDownEmailList.ClickAddUser = new Command(ClickAddUser);
            headerContainer.Children.Add(dropDownEmailList);
            return headerContainer;
        }

        /// <summary>
        /// Only raises HideFolderPage, with null event arguments; the hosting page decides what
        /// adding a user involves.
        /// </summary>
        private void ClickAddUser()
        {
            try
            {
                this.HideFolderPage?.Invoke(this, null);
            }
            catch (Exception exc)
            {
            }
        }
        /// <summary>
        /// The dropdown's delete command shows a confirmation sheet titled with the row's MailName.
        /// Only the delete option passes the row's MailBoxUser to the overload that removes the
        /// data.
        /// </summary>
        private void ExitEmailAccount(object item = null)
        {
            try
            {
                var mailUser = (EmailUserViewModel)item;
                var opt = new ActionSheetConfig
                {
                    Title = Resx.AppResources.DeleteMailBoxUser + "?" + mailUser.MailName,
                    UseBottomSheet = true,
                    Cancel = new ActionSheetOption(Resx.AppResources.Cancel)
                };
                opt.Add(Resx.AppResources.DeleteMailBoxUser, () => { ExitEmailAccount(mailUser.MailBoxUser); });
                UserDialogs.Instance.ActionSheet(opt);
            }
            catch (Exception exc)
            {
                LogManager.Instance.Log("EmailFolderPage ExitEmailAccount Error:" + exc.ToString());
            }
        }

        /// <summary>
        /// Shows the loading dialog only on Android and does the deletion on a thread-pool task.
        /// The outer catch covers only starting the task; failures inside the task are logged by
        /// the inner catch and leave the current selection untouched.
        /// </summary>
        private void ExitEmailAccount(MailBoxUser mailBoxUser)
        {
            try
            {
                if (Device.RuntimePlatform.Equals("Android"))
                {
                    UserDialogs.Instance.ShowLoading(Resx.AppResources.PleaseWaitWithEllipsis);
                }

                Task.Run(() =>
                {
                    try
                    {

                        // Unread mail is counted before anything is deleted, because the counts
                        // are read from the same rows removed below. Only inbox-type folders and
                        // the folder named "SpamSpreadFolder" contribute.
                        var totalUnReadCount = 0;
                        var folders = App.ElroniaDB.GetEmailFolders(mailBoxUser.id);

                        if (folders.Count() > 0)
                        {
                            foreach (var folder in folders)
                            {
                                if (EmailFolderHelpers.Instance.IsInboxFolder(folder.FolderName) || folder.FolderName == "SpamSpreadFolder") //for inbox folder and spam folder
                                {
                                    var oldUnReadCount = App.ElroniaDB.GetFolderUnReadEmails(mailBoxUser.id, folder.id);
                                    totalUnReadCount += oldUnReadCount;
                                }
                            }
                        }

                        var allEmails = App.ElroniaDB.GetEmailMessages(mailBoxUser.id);

                        // Attachments are removed per message id, taken from the list fetched
                        // above. All of the account's messages are then removed in one call.
                        if (allEmails.Count() > 0)
                        {
                            foreach (var emailToDelete in allEmails)
                            {
                                App.ElroniaDB.DeleteEmailAttachmentViaEmail(emailToDelete.id);
                            }

                            App.ElroniaDB.DeleteEmailViaMailUser(mailBoxUser.id);
                        }

                        App.ElroniaDB.DeleteEmailAddressViaMailUser(mailBoxUser.id);

                        // Uses the folder list fetched before deletion to skip the folder delete
                        // when the account had no folders.
                        if (folders.Count() > 0)
                        {
                            App.ElroniaDB.DeleteEmailFolderViaMailUser(mailBoxUser.id);
                        }

                        // Delete credential
                        EmailCredentialsData.Instance.DeleteCredentials(mailBoxUser.Username);

                        // The account row goes after its messages, addresses, folders and
                        // credentials, which are all looked up by its id or username.
                        App.ElroniaDB.DeleteMailBoxUser(mailBoxUser.id);

                        // The badge changes only when unread mail was counted, and the count is
                        // passed negated; for example, 3 unread in the inbox plus 2 in the spam
                        // folder pass -5.
                        if (totalUnReadCount > 0)
                        {
                            App.TabbedPageHelper.UpdateBadgeCount(new Tuple<int, int>(1, -totalUnReadCount));
                        }

                        // The shared selection and the navigation event are changed on the main
                        // thread. HideLoading here also closes the dialog shown by the string
                        // overload.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            CredentialViewModel.CurrentMailBoxUser = null;
                            CredentialViewModel.CurrentFolder = null;
                            this.ExitAccountChangeMasterDetailPage?.Invoke(this, new EventArgs());
                            UserDialogs.Instance.HideLoading();
                        });
                    }
                    catch (Exception exc)
                    {
                        LogManager.Instance.Log("EmailFolderPage ExitEmailAccount task Error:" + exc.ToString());
                    }
                });
            }
            catch (Exception exc)
            {
                LogManager.Instance.Log("EmailFolderPage ExitEmailAccount Error:" + exc.ToString());
                // Reached only if scheduling the task throws. It hides any loading dialog and
                // shows a fixed "Exit Failed" toast.
                UserDialogs.Instance.HideLoading();
                DeviceControlManager.Instance.ShowToast("Exit Failed");
            }
        }

        /// <summary>
        /// Builds the folder list footer: a retry button whose visibility follows
        /// ClickLoadEmailFoldersVisible, and a loading label and indicator following
        /// LoadContainerIsVisible. Both names are binding paths resolved against the view model.
        /// </summary>
        private StackLayout TryAgainLoadFolders()
        {
            var LoadContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Margin = 5,
                Padding = 0,
                Spacing = 0
            };

            var ReLoadButton = NoteCommonTemplates.ReLoadOrReOpenButton(new Thickness(0, 30, 0, 0), LayoutOptions.CenterAndExpand, null, "ClickLoadEmailFoldersVisible");

            LoadContainer.Children.Add(ReLoadButton);

            // Each retry click reloads folders through the view model with no other side effects.
            ReLoadButton.Clicked += LoadEmailFolders;

            var footerMargin = NoteCommonTemplates.ListFooterMargin();
            var footerPadding = NoteCommonTemplates.ListFooterPadding();

            var LoadLabelAndIndicator = NoteCommonTemplates.LoadLabelAndIndicator(footerMargin, footerPadding, "LoadContainerIsVisible");

            LoadContainer.Children.Add(LoadLabelAndIndicator);

            return LoadContainer;
        }

        /// <summary>
        /// Same reload the MessagingCenter subscriptions trigger; a failure is only logged, so the
        /// footer stays as the view model left it.
        /// </summary>
        private void LoadEmailFolders(object sender, EventArgs args)
        {
            try
            {
                _emailFolderViewModel.LoadEmailFolders();
            }
            catch (Exception exc)
            {
                LogManager.Instance.Log("EmailFolderPage LoadEmails Error:" + exc.ToString());
            }
        }
    }
}
