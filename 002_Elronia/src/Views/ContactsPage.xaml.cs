/*
 * Builds a contacts screen in code rather than XAML, on the page's first appearance. OnAppearing
 * runs CreateToolbarItems and CreateLayout once. CreateLayout makes a list view bound to the view
 * model's friend manager, gives it a header of three action rows from GetContactListHeader, and
 * starts SetContactListFooter, which checks contacts permission without blocking and then attaches
 * a footer. The three header rows share _cellIsEnabled, so only one of their navigations can start
 * until OnAppearing opens the gate again. Errors are logged through LogManager or swallowed, so a
 * failing step leaves part of the screen unbuilt instead of crashing the app.
 */
using System;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Elronia.Interfaces;
using Elronia.Templates;
using Elronia.Models;
using Elronia.Managers;
using Elronia.Resx;
using Elronia.ViewModels;
using Elronia.CustomRenderers;

namespace Elronia.Views
{
    public partial class ContactsPage : ExtendedContentPage
    {
        /// <summary>
        /// Created in the constructor and set as BindingContext, so every path-only binding on this
        /// page, such as "FriendManagerReference.ContactList", resolves against it.
        /// </summary>
        ContactsViewModel _contactsViewModel;
        StackLayout _pageContainer;
        ExtendedListView _contactListView;
        Grid _contactListContainer;
        /// <summary>
        /// The header rows are kept in fields so their tap handlers can tint and disable the row
        /// that was tapped, then restore it.
        /// </summary>
        StackLayout _addContactCell;
        StackLayout _newGroupChatCell;
        StackLayout _connectWithPeopleCell;
        StackLayout _mutualFriendsCell;
        StackLayout _inviteFriendsCell;
        /// <summary>
        /// Shared gate for the three header rows. The first tap sets it false, which blocks the
        /// other rows too. Only OnAppearing sets it back to true, which happens when this page
        /// becomes visible again after the pushed page is popped.
        /// </summary>
        bool _cellIsEnabled = true;
        /// <summary>
        /// Makes the build a one-time step, so returning to this page does not add the toolbar
        /// items a second time or replace the list view.
        /// </summary>
        bool _didPageLoad;
        

        #region Overridden methods
        public ContactsPage()
        {
            InitializeComponent();

            _contactsViewModel = new ContactsViewModel();
            BindingContext = _contactsViewModel;
        }

        protected override void OnAppearing()
        {
            try
            {
                // The flag is set before building starts, so if CreateLayout fails partway, later
                // appearances do not try again.
                if (_didPageLoad == false)
                {
                    _didPageLoad = true;

                    CreateToolbarItems();
                    CreateLayout();
                }

                // Set properties ->
                if (_contactsViewModel.IsNavigatingForward == false)
                {
                    _contactsViewModel.IsNavigatingForward = false;
                }
                else
                {
                    _contactsViewModel.IsNavigatingForward = false;
                }

                // This runs on every appearance, which reopens the header rows after a pushed page
                // closes. If CreateLayout failed before it assigned _contactListView, the next
                // line throws and the exception is only logged.
                _cellIsEnabled = true;
                _contactListView.IsEnabled = true;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"ContactsPage - OnAppearing ERROR: {ex.Message}");
            }
        }
        #endregion

        #region Methods
        void CreateToolbarItems()
        {
            try
            {
                // The toolbar items come from a shared template keyed by this page's name. Any
                // failure here is swallowed and leaves the toolbar empty.
                var toolbarItems = Templates.CommonTemplates.GetTabbedPageToolbarItems("ContactsPage");

                foreach (ToolbarItem toolbarItem in toolbarItems)
                    ToolbarItems.Add(toolbarItem);
            }
            catch
            {
            }
        }

        void CreateLayout()
        {
            try
            {
                // Used as the outer container on iOS and UWP. On Android the list view becomes the
                // page content directly.
                _pageContainer = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = 0,
                    Padding = 0,
                    Spacing = 0
                };

                // Only the UWP branch places the list inside this grid.
                _contactListContainer = new Grid()
                {
                    Margin = 0,
                    RowSpacing = 0
                };

                
                // Create subviews ->
                _contactListView = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
                {
                    PlaceholderBackground = Color.FromHex("#00FFFFFF"),
                    SeparatorColor = (Color)Application.Current.Resources["SeparatorColor"],
                    HasUnevenRows = true
                };
                // Because BindingContext is the view model, the list shows the friend manager's
                // ContactList and follows its refreshing flag. That flag is what stops the
                // pull-to-refresh spinner.
                _contactListView.SetBinding(ListView.ItemsSourceProperty, "FriendManagerReference.ContactList");
                _contactListView.SetBinding(ListView.IsRefreshingProperty, "FriendManagerReference.IsContactListRefreshing");
                _contactListView.Header = GetContactListHeader();
                _contactListView.ItemTapped += OnContactTapped;
                _contactListView.IsPullToRefreshEnabled = true;
                // Pull-to-refresh calls RefreshContactList, which asks the friend manager to
                // reload the list.
                _contactListView.RefreshCommand = new Command(RefreshContactList);
                // With RecycleElement caching, cells are reused while scrolling. Each cell this
                // template creates gets a reference to the same view model.
                _contactListView.ItemTemplate = new DataTemplate(() => { return new ContactListViewCell(_contactsViewModel); });

                // Assemble UI ->
                switch (Device.RuntimePlatform)
                {
                    // A platform that matches no case never gets Content set, although the footer
                    // is still built afterwards.
                    case Device.Android:
                        _contactListView.SeparatorVisibility = SeparatorVisibility.None; // Get's rid of the "empty" line at the end of the list view

                        Content = _contactListView;
                        break;

                    case Device.iOS:
                        _pageContainer.Children.Add(_contactListView);

                        Content = _pageContainer;
                        break;

                    case Device.UWP:
                        _contactListContainer.Children.Add(_contactListView);

                        _pageContainer.Children.Add(_contactListContainer);

                        Content = _pageContainer;
                        break;
                }

                // This is called without awaiting because SetContactListFooter is async void.
                // CreateLayout returns once the permission check starts, and the footer appears
                // later.
                SetContactListFooter();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"ContactsPage - CreateLayout ERROR: {ex.Message}");
            }
        }

        StackLayout GetContactListHeader()
        {
            // The container is created outside the try, so a header built only partway is still
            // returned if a later step throws.
            StackLayout headerContainer = new StackLayout() { Margin = 0, Padding = 0, Spacing = 0 };

            try
            {
                StackLayout columnContainer = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = 0,
                    Padding = new Thickness(16, 4)
                };

                // These stay null on any platform that is not in the switch, so those rows are
                // built with no image.
                ImageSource addContactImgSrc = null;
                ImageSource newGroupChatImgSrc = null;
                ImageSource inviteImgSrc = null;

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        headerContainer.BackgroundColor = (Color)Application.Current.Resources["TableSeparatorColor"];

                        addContactImgSrc = ImageSource.FromFile("addfriend.png");
                        newGroupChatImgSrc = ImageSource.FromFile("newgroupchat.png");
                        inviteImgSrc = ImageSource.FromFile("invite.png");
                        break;

                    case Device.iOS:
                        columnContainer.Padding = new Thickness(16, 0);

                        // Before iOS 11 the app's shared nav-page padding is used. From iOS 11 on,
                        // the top is padded by the navigation bar height.
                        if (DependencyService.Get<IDeviceInformation>().IsiOS11OrHigher() == false)
                            headerContainer.Padding = App.iOSNavPagePadding;
                        else
                            headerContainer.Padding = new Thickness(0, App.iOSNavBarHeight, 0, 0);

                        addContactImgSrc = ImageSource.FromFile("images/addfriend.png");
                        newGroupChatImgSrc = ImageSource.FromFile("images/newgroupchat.png");
                        inviteImgSrc = ImageSource.FromFile("images/invite.png");
                        break;

                    case Device.UWP:
                        // On UWP the header starts with a tab border that shows the page Title.
                        headerContainer.Children.Add(CommonTemplates.GetTabPageBorder_UWP(Title));

                        addContactImgSrc = ImageSource.FromFile("images/addfriend.png");
                        newGroupChatImgSrc = ImageSource.FromFile("images/newgroupchat.png");
                        inviteImgSrc = ImageSource.FromFile("images/invitefriends.png");
                        break;
                }

                // Each row follows the same pattern: a shared cell template with a localized label
                // and an icon, plus a single-tap recognizer wired to that row's handler.
                _addContactCell = CommonTemplates.GetSimilarContactListViewCellContainer(AppResources.AddFriend, addContactImgSrc);
                TapGestureRecognizer addContactCellTap = new TapGestureRecognizer()
                {
                    NumberOfTapsRequired = 1
                };
                addContactCellTap.Tapped += OnAddContactCellTapped;
                _addContactCell.GestureRecognizers.Add(addContactCellTap);

                _newGroupChatCell = CommonTemplates.GetSimilarContactListViewCellContainer(AppResources.CreateGroupChat, newGroupChatImgSrc);
                TapGestureRecognizer newGroupChatCellTap = new TapGestureRecognizer()
                {
                    NumberOfTapsRequired = 1
                };
                newGroupChatCellTap.Tapped += OnNewGroupChatCellTapped;
                _newGroupChatCell.GestureRecognizers.Add(newGroupChatCellTap);

                _inviteFriendsCell = CommonTemplates.GetSimilarContactListViewCellContainer(AppResources.InviteContactsPageTitle, inviteImgSrc);
                TapGestureRecognizer inviteFriendsCellTap = new TapGestureRecognizer()
                {
                    NumberOfTapsRequired = 1
                };
                inviteFriendsCellTap.Tapped += OnInviteFriendsCellTapped;
                _inviteFriendsCell.GestureRecognizers.Add(inviteFriendsCellTap);

                // Assemble UI ->
                headerContainer.Children.Add(_addContactCell);
                // The iOS separators are only added between rows. Below the last row goes the
                // 8-unit band further down.
                if (Device.RuntimePlatform == Device.iOS) // Android already has a separator built in
                    headerContainer.Children.Add(CommonTemplates.GetListViewSeparator(true));
                
                headerContainer.Children.Add(_newGroupChatCell);
                if (Device.RuntimePlatform == Device.iOS) // Android already has a separator built in
                    headerContainer.Children.Add(CommonTemplates.GetListViewSeparator(true));

                headerContainer.Children.Add(_inviteFriendsCell);
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // An 8-unit band in the table separator colour that sets the header apart from
                    // the contact rows on iOS.
                    headerContainer.Children.Add(new ContentView() { HeightRequest = 8, BackgroundColor = (Color)Application.Current.Resources["TableSeparatorColor"], Margin = 0, Padding = 0 });
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"ContactsPage - GetContactListHeader ERROR: {ex.Message}");
            }

            return headerContainer;
        }
        #endregion

        #region Event handlers 
        async void OnContactTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // A tapped item that is not a ElroniaContact throws here and is only logged, with
                // no navigation.
                ElroniaContact contact = (ElroniaContact)e.Item;

                // Set properties ->
                ((ListView)sender).SelectedItem = null; // De-Selects row
                // Contact taps are not gated by _cellIsEnabled, unlike the header rows. Each tap
                // pushes a new info page for the tapped contact.
                await App.Current.MainPage.Navigation.PushAsync(new ContactInfoPage(contact, true, false, false, -1, false));
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"ContactsPage - Contact_Tapped ERROR: {ex.Message}");
            }
        }

        void RefreshContactList()
        {
            // The null-conditional calls make a refresh do nothing if the view model or its friend
            // manager reference is null.
            _contactsViewModel?.FriendManagerReference?.LoadContactList(false, true);
        }

        /// <summary>
        /// The row is tinted and disabled while the add-contact page is pushed, and restored once
        /// the push completes. If the push throws, the exception is swallowed and the row stays
        /// tinted and disabled.
        /// </summary>
        void OnAddContactCellTapped(object sender, EventArgs e)
        {
            if (_cellIsEnabled)
            {
                _cellIsEnabled = false;

                // Dispatching to the main thread means the tap handler returns at once, while the
                // visual changes and the navigation run on the UI thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        _addContactCell.IsEnabled = false;
                        _addContactCell.BackgroundColor = (Color)Application.Current.Resources["TableSeparatorColor"];

                        await App.Current.MainPage.Navigation.PushAsync(new AddContactPage());

                        _addContactCell.IsEnabled = true;
                        _addContactCell.BackgroundColor = Color.Transparent;
                    }
                    catch { }
                });
            }
        }

        /// <summary>
        /// Follows the add-contact pattern, but pushes the group member selection page. Tapping it
        /// also closes the shared gate for the other two rows.
        /// </summary>
        void OnNewGroupChatCellTapped(object sender, EventArgs e)
        {
            if (_cellIsEnabled)
            {
                _cellIsEnabled = false;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        _newGroupChatCell.IsEnabled = false;
                        _newGroupChatCell.BackgroundColor = (Color)Application.Current.Resources["TableSeparatorColor"];

                        await App.Current.MainPage.Navigation.PushAsync(new SelectGroupMembersPage());

                        _newGroupChatCell.IsEnabled = true;
                        _newGroupChatCell.BackgroundColor = Color.Transparent;
                    }
                    catch { }
                });
            }
        }

        /// <summary>
        /// Follows the same gate, tint, push and restore steps, opening InviteContactsPage with
        /// false as its argument.
        /// </summary>
        void OnInviteFriendsCellTapped(object sender, EventArgs e)
        {
            if (_cellIsEnabled)
            {
                _cellIsEnabled = false;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        _inviteFriendsCell.IsEnabled = false;
                        _inviteFriendsCell.BackgroundColor = (Color)Application.Current.Resources["TableSeparatorColor"];

                        await App.Current.MainPage.Navigation.PushAsync(new InviteContactsPage(false));

                        _inviteFriendsCell.IsEnabled = true;
                        _inviteFriendsCell.BackgroundColor = Color.Transparent;
                    }
                    catch { }
                });
            }
        }

        /// <summary>
        /// Builds the footer after an awaited permission check. The result is then assigned on the
        /// main thread, because the code after the await is not guaranteed to run there.
        /// </summary>
        async void SetContactListFooter()
        {
            StackLayout footerContainer = new StackLayout() { HorizontalOptions = LayoutOptions.CenterAndExpand, Margin = 0, Padding = 0, Spacing = 0 };

            try
            {
                // Reads the current contacts permission status without asking the user for it.
                var permission = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Contacts);

                if (Device.RuntimePlatform != Device.UWP)
                {
                    // Outside UWP, the allow-contacts message is shown when the list is empty or
                    // permission is denied. For example, 12 contacts with permission granted give
                    // only the count footer, while 0 contacts show the message whatever the
                    // permission status. The count is read from FriendManager.Instance directly,
                    // not through the view model.
                    if (FriendManager.Instance.ContactList.Count == 0 || permission == Plugin.Permissions.Abstractions.PermissionStatus.Denied)
                        footerContainer.Children.Add(CommonTemplates.GetAllowReadContactsMessage());
                }
                // The count footer is always added, and it goes below the permission message
                // whenever that message is shown.
                footerContainer.Children.Add(GetContactListFooter());

                Device.BeginInvokeOnMainThread(() =>
                {
                    try { _contactListView.Footer = footerContainer; }
                    catch { }
                });
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"ContactsPage - SetContactListFooter ERROR: {ex.Message}");
            }
        }

        /// <summary>
        /// Builds the footer that shows the contact count. Its children are left unchanged if a
        /// styling step throws, and the container is still returned.
        /// </summary>
        StackLayout GetContactListFooter()
        {
            StackLayout footerContainer = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            footerContainer.Spacing = 0;

            try
            {
                Label contactCountLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 11,
                    FontAttributes = FontAttributes.Bold
                };
                // The explicit Source ties this binding to the page's view model, whatever
                // BindingContext the footer ends up inheriting. The label text then follows
                // ContactCountLabel as the list changes.
                contactCountLabel.SetBinding(Label.TextProperty, new Binding() { Source = BindingContext, Path = "FriendManagerReference.ContactCountLabel" });

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        footerContainer.Margin = new Thickness(0, 0, 0, 8);
                        footerContainer.Padding = new Thickness(8, 16, 8, 8);

                        contactCountLabel.TextColor = Color.FromHex(Strings.Instance.SmallDetailTextColor);
                        break;

                    case Device.iOS:
                        footerContainer.Margin = new Thickness(0, 0, 0, 4);
                        // iOS gets extra top and bottom padding (32 and 64) compared with
                        // Android's 16 and 8.
                        footerContainer.Padding = new Thickness(8, 32, 8, 64);

                        contactCountLabel.TextColor = Color.FromHex(Strings.Instance.SmallDetailTextColor);
                        break;

                    case Device.UWP:
                    // UWP and any other platform share these values, and TextColor is not set, so
                    // the label keeps its default colour there.
                    default:
                        footerContainer.Margin = new Thickness(0, 0, 0, 4);
                        footerContainer.Padding = new Thickness(8, 16, 8, 8);
                        break;
                }

                footerContainer.Children.Add(contactCountLabel);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"ContactsPage - GetContactListFooter ERROR: {ex.Message}");
            }

            return footerContainer;
        }
        #endregion
    }
}
