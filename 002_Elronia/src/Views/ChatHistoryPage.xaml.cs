/*
 * Builds the chat list screen in code the first time it appears, not in the constructor. First
 * appearance sets the email status from App.User, creates the view model, sets it as
 * BindingContext, and then adds toolbar items and a list inside an AbsoluteLayout with a floating
 * start-chat button. The list binds to ChatManagerReference.ChatRooms and has a header and a
 * footer. Every appearance re-enables the list and syncs the notification setting, and once
 * verification is done it asks for the server connection. The connection starts at most once per
 * app run, guarded by App.XmppHasBeenConnected under a static lock. Tapping a row clears its
 * unread counts and then navigates according to the room's type.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Auth;
using Elronia.Resx;
using Plugin.Connectivity;
using Elronia.Interfaces;
using Elronia.CustomRenderers;
using Elronia.Helpers;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Templates;
using Elronia.Templates.ChatHistoryPageTemplates;
using Elronia.ValueConverters;
using Elronia.ViewModels;

namespace Elronia.Views
{
    public partial class ChatHistoryPage : ExtendedContentPage
    {
        /// <summary>
        /// Static, so every instance of this page shares it; it makes the check and the set of
        /// App.XmppHasBeenConnected in ConnectToXmppServer one step.
        /// </summary>
        private static object connectingLocker = new object();

        /// <summary>
        /// Created once, on first appearance, and also used as the page's BindingContext; the tap
        /// handler runs its ViewOlderGroupChatsCommand.
        /// </summary>
        private ChatHistoryViewModel _chatHistoryViewModel;
        private StackLayout _chatHistoryListContainer;
        /// <summary>
        /// Assigned in CreateLayout; ChatRoom_Tapped disables it and only OnAppearing enables it
        /// again.
        /// </summary>
        private ExtendedListView _chatHistoryList;

        /// <summary>
        /// Guards the one-time setup, because OnAppearing runs again each time the page comes back
        /// into view, for example after a pushed chat page is popped.
        /// </summary>
        private bool _didPageLoad;

        public ChatHistoryPage()
        {
            // Loads only the XAML part; the list, header, footer and button are built later, in
            // CreateLayout.
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            try
            {
                if (!_didPageLoad)
                {
                    _didPageLoad = true;
                    LogManager.Instance.Log("ChatHistoryPage - OnAppearing called for the first time");

                    // Precedence: a null or blank email gives NoEmailSet whatever IsEmailVerified
                    // says; IsEmailVerified is read only when an email is present. The header's
                    // email buttons and first separator bind to this status.
                    if (String.IsNullOrWhiteSpace(App.User.Email))
                    {
                        EmailManager.Instance.SpreadEmailVerificationStatus = SpreadEmailStatus.NoEmailSet;
                    }
                    else if (App.User.IsEmailVerified)
                    {
                        EmailManager.Instance.SpreadEmailVerificationStatus = SpreadEmailStatus.Verified;
                    }
                    else
                    {
                        EmailManager.Instance.SpreadEmailVerificationStatus = SpreadEmailStatus.NotVerified;
                    }
                    
                    // Must come before CreateLayout, because the template selector is given the
                    // BindingContext cast to ChatHistoryViewModel, and the header, footer and list
                    // bindings resolve against it.
                    _chatHistoryViewModel = new ChatHistoryViewModel();
                    this.BindingContext = _chatHistoryViewModel;

                    this.CreateToolbarItems();
                    this.CreateLayout();

                    // Rating Prompt Timer - after 2 seconds
                    Device.StartTimer(TimeSpan.FromSeconds(2), () =>
                    {
                        // Returning false makes this a one-shot timer, so the rating request is
                        // made once per page instance, two seconds after the first appearance, and
                        // not on later appearances.
                        DependencyService.Get<IDeviceInformation>().RequestAppRatingReview(false);
                        return false; // True = Repeat again, False = Stop the timer
                    });
                }

                // Runs on every appearance to undo the disable done by ChatRoom_Tapped. If
                // CreateLayout failed before assigning the list, this throws, and the catch below
                // logs it, so the notification sync and the connection step are skipped.
                this._chatHistoryList.IsEnabled = true;

                // Read again on every appearance because the setting can change outside the app;
                // the header's enable-notifications layout and its separator bind to the manager's
                // property, and it is written only when the value differs.
                bool notificationsAreEnabled = DependencyService.Get<ISpecificPlatformFunctions>().AreNotificationsEnabled();

                if (DeviceControlManager.Instance.AreNotificationsEnabled != notificationsAreEnabled)
                {
                    DeviceControlManager.Instance.AreNotificationsEnabled = notificationsAreEnabled;
                }

                // Connect to XMPP - That line triggers sending account details (XML) to the server.
                // We should only do this once verification is completed.
                // Just to make sure on every app appearance, we still perform a check for connection etc.
                if (ChatManager.Instance.Verification.IsVerified)
                {
                    // Calling this on every appearance is harmless, because ConnectToXmppServer
                    // starts an attempt only while App.XmppHasBeenConnected is false.
                    ConnectToXmppServer();
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatHistoryPage - OnAppearing ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Left empty on purpose, so nothing is torn down when the page is covered by a pushed
        /// page.
        /// </summary>
        protected override void OnDisappearing()
        {
            // Don't want to put anything here, becaues it's the first page, and disappears only when app is closing.
        }

        #region Event Handlers & Methods

        /// <summary>
        /// The flag is set inside the lock before the task starts, so repeated or concurrent calls
        /// see true and return. It stays true even if the attempt below throws, so this method
        /// never retries later.
        /// </summary>
        private void ConnectToXmppServer()
        {
            lock (connectingLocker)
            {                
                if (!App.XmppHasBeenConnected)
                {
                    App.XmppHasBeenConnected = true;
                    // Runs on a background thread, so the delay and the connect do not block
                    // OnAppearing, which returns at once.
                    Task.Run(async () =>
                    {
                        try
                        {
                            // Waits four seconds after the first qualifying appearance before
                            // setting credentials and connecting.
                            await Task.Delay(4000);
                            // The user name comes from App.User, and the password is decrypted
                            // with a key taken from Strings; any exception here, including one
                            // from decryption, is only logged.
                            App.XmppHelper.SetCredentials(Strings.Instance.ElroniaDomainName, 5338, App.User.JidUser, App.User.GetDecryptedPassword(Strings.Instance.ElroNiaPasswordDesKey));
                            Object o = new Object();
                            App.XmppHelper.Connect(o);
                        }
                        catch (Exception ex)
                        {
                            // The text says OnAppearing although this runs in the background task;
                            // search the log for that prefix when tracing connection errors.
                            LogManager.Instance.Log("ChatHistoryPage - OnAppearing ERROR: " + ex.Message);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Being async void, it cannot be awaited by the caller; the try block still catches
        /// exceptions thrown after each await.
        /// </summary>
        private async void ChatRoom_Tapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Assumes every list item is a ChatRoom; any other item throws here, before the
                // list is disabled, and is logged by the catch.
                ChatRoom selectedChatRoom = (ChatRoom)e.Item;
                ((ListView)sender).SelectedItem = null; // Remove selection

                // While disabled, further taps on the list are ignored; only OnAppearing
                // re-enables it.
                this._chatHistoryList.IsEnabled = false;

                string html = String.Empty;

                // Example: a room with 3 unread messages sends Tuple(0, -3) to the tab badge and
                // subtracts 3 from the push badge. Both read UnreadMessageCount before
                // ClearUnreadMessageCount runs on the room.
                if (selectedChatRoom.UnreadMessageCount > 0)
                {
                    App.TabbedPageHelper.UpdateBadgeCount(new Tuple<int, int>(0, -1 * selectedChatRoom.UnreadMessageCount));
                    DependencyService.Get<global::Interfaces.PushNotification.IPushNotification>().SubtractFromBadgeCount(selectedChatRoom.UnreadMessageCount);
                    ChatManager.Instance.ClearUnreadMessageCount(selectedChatRoom);
                }

                // Only Normal, Email, the two info types, ElroNiaInfo and Subscription push a
                // page; GroupChatHistory runs a command, and any other type does nothing beyond
                // the unread handling above.
                switch (selectedChatRoom.Type)
                {
                    case ChatRoomType.Normal:
                        await Navigation.PushAsync(ChatPageHelper.CreateChatPage(selectedChatRoom));
                        break;

                    case ChatRoomType.Email:
                        await Navigation.PushAsync(new SpreadEmailListPage(selectedChatRoom));
                        break;

                    case ChatRoomType.HuaweiProtectedAppInfo:
                        // Both info types load an embedded text file as HTML and show it in a
                        // WebViewPage with the same title; only the file name differs.
                        html = DependencyService.Get<IFileIO>().ReadEmbeddedFile("huaweiprotectedapps.txt");
                        await Navigation.PushAsync(new WebViewPage(new HtmlWebViewSource { Html = html }, false, " ", "#ffffff") { Title = AppResources.ReceivePushNotificationsPageTitle });
                        break;

                    case ChatRoomType.XiaoMiStartUpAppInfo:
                        html = DependencyService.Get<IFileIO>().ReadEmbeddedFile("xiaomistartupapp.txt");
                        await Navigation.PushAsync(new WebViewPage(new HtmlWebViewSource { Html = html }, false, " ", "#ffffff") { Title = AppResources.ReceivePushNotificationsPageTitle });
                        break;

                    case ChatRoomType.ElroNiaInfo:
                        await Navigation.PushAsync(new InviteContactsPage(false));
                        break;

                    case ChatRoomType.GroupChatHistory:
                        // No page is pushed here; the view model's command handles older group
                        // chats.
                        this._chatHistoryViewModel.ViewOlderGroupChatsCommand.Execute(null);
                        break;

                    case ChatRoomType.Subscription:
                        await Navigation.PushAsync(new SubscriptionPage(selectedChatRoom));
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatHistoryPage - ChatRoom_Tapped ERROR: " + ex.Message);
            }
        }

        #endregion

        #region Layout Methods

        /// <summary>
        /// Called only from the first-appearance block, so the shared tab toolbar items are added
        /// once and not duplicated.
        /// </summary>
        private void CreateToolbarItems()
        {
            LogManager.Instance.Log("ChatHistoryPage - CreateToolbarItems called");

            try
            {
                foreach (ToolbarItem toolbarItem in CommonTemplates.GetTabbedPageToolbarItems(null))
                {
                    this.ToolbarItems.Add(toolbarItem);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatHistoryPage - CreateToolbarItems ERROR: " + ex.ToString());
            }
        }

        private void CreateLayout()
        {
            LogManager.Instance.Log("ChatHistoryPage - CreateLayout called");

            try
            {                
                this._chatHistoryListContainer = new StackLayout() { Margin = 0, Padding = 0, Spacing = 0 };

                // RecycleElement reuses cell instances as rows scroll, and HasUnevenRows lets each
                // row take its own height.
                this._chatHistoryList = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
                {
                    PlaceholderBackground = Color.FromHex("#00FFFFFF"),
                    SeparatorColor = (Color)Application.Current.Resources["SeparatorColor"],
                    HasUnevenRows = true // Make it false for performance and memory optimization, if there is no need for Group Unread Message Display
                };

                // Android hides the list's separators; the other platforms keep them in the
                // SeparatorColor resource.
                if (Device.RuntimePlatform == Device.Android)
                {
                    this._chatHistoryList.SeparatorVisibility = SeparatorVisibility.None;
                }

                this._chatHistoryList.Header = this.GetChatHistoryListHeader();
                this._chatHistoryList.Footer = this.GetChatHistoryListFooter();

                // The path resolves against the BindingContext, that is, the view model's
                // ChatManagerReference.ChatRooms.
                this._chatHistoryList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ChatManagerReference.ChatRooms");
                this._chatHistoryList.ItemTapped += ChatRoom_Tapped;

                this._chatHistoryList.ItemTemplate = new ChatHistoryTemplateSelector((ChatHistoryViewModel)this.BindingContext);

                // Only on UWP desktop, only when the StartupTask API exists, and only when launch
                // on startup is not already on; since this runs in CreateLayout, it happens at
                // most once per page instance.
                if (Device.RuntimePlatform == Device.UWP && Device.Idiom == TargetIdiom.Desktop && DependencyService.Get<ISpecificPlatformFunctions>().HasApi_UWP("Windows.ApplicationModel.StartupTask") && !DeviceControlManager.Instance.IsLaunchOnWindowsStartupEnabled)
                {
                    DependencyService.Get<ISpecificPlatformFunctions>().SetLaunchOnLogin_UWP(); // This can only be done in code behind. The closest place to do this is in a page.
                }

                this._chatHistoryListContainer.Children.Add(this._chatHistoryList);

                // SendMessage Button
                Color fabButtonImageColor = Color.FromHex(Strings.Instance.SendMessageButtonImageColor);
                Color fabButtonBackgroundColor = Color.FromHex(Strings.Instance.AccentColor);
                string imageFileName = String.Empty;
                // Example: all margins start at 16; on iOS and UWP the bottom becomes 16 plus
                // App.TabBarHeight, so a tab bar of 50 gives 66, while Android keeps 16. Any other
                // platform gets an empty image file name.
                int fabButtonMargins = 16;
                int fabButtonMarginBottom = fabButtonMargins;

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        imageFileName = "startchat2.png";
                        break;

                    case Device.iOS:
                        imageFileName = "images/startchat.png";
                        fabButtonMarginBottom += (int)App.TabBarHeight; // Since we've placed Send Message button above the Tab Bar, unlike Android
                        break;

                    case Device.UWP:
                        imageFileName = "images/startchat.png";
                        fabButtonMarginBottom += (int)App.TabBarHeight; // Since we've placed Send Message button above the Tab Bar, unlike Android
                        break;

                    default:
                        break;
                }

                // Tapping the button calls ChatManager.Instance.HandleNavigateToSelectNewChatPage.
                ExtendedButton sendMessageButton = CommonTemplates.CreateLargeActionButton(fabButtonImageColor, fabButtonBackgroundColor, imageFileName, false, null, ChatManager.Instance.HandleNavigateToSelectNewChatPage);

                if (Device.RuntimePlatform == Device.UWP)
                {
                    // Only UWP overrides the corner radius set by CreateLargeActionButton.
                    sendMessageButton.CornerRadius = 32;
                }

                sendMessageButton.Margin = new Thickness(fabButtonMargins, fabButtonMargins, fabButtonMargins, fabButtonMarginBottom);

                // FRESH NEW CONTENT
                AbsoluteLayout absoluteLayout = new AbsoluteLayout();

                // With AbsoluteLayoutFlags.All, (1, 1, 1, 1) means full width and height. With
                // PositionProportional, (1, 1) puts the button at the right and bottom edges, and
                // -1 for width and height lets it size itself.
                absoluteLayout.Children.Add(this._chatHistoryListContainer, new Rectangle(1, 1, 1, 1), AbsoluteLayoutFlags.All); // full area of parent
                absoluteLayout.Children.Add(sendMessageButton, new Rectangle(1, 1, -1, -1), AbsoluteLayoutFlags.PositionProportional); // anchor bottom - right corner

                this.Content = absoluteLayout;

                LogManager.Instance.Log("ChatHistoryPage - CreateLayout finished");
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatHistoryPage - CreateLayout ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// On iOS it adds top padding and on UWP a tab border, then the email buttons, network
        /// button, separators and notification layout in a fixed top-to-bottom order. On error the
        /// partly filled header is still returned.
        /// </summary>
        private StackLayout GetChatHistoryListHeader()
        {
            StackLayout chatHistoryListHeader = new StackLayout { Margin = 0, Padding = 0, Spacing = 0 };

            try
            {
                Thickness separatorMargins = new Thickness(0);

                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        // iOS 11 and later get only App.iOSNavBarHeight as top padding; older
                        // versions take App.iOSNavPagePadding as given.
                        if (DependencyService.Get<IDeviceInformation>().IsiOS11OrHigher())
                        {
                            chatHistoryListHeader.Padding = new Thickness(0, App.iOSNavBarHeight, 0, 0);
                        }
                        else
                        {
                            chatHistoryListHeader.Padding = App.iOSNavPagePadding;
                        }

                        // Only iOS indents the two header separators, by 16 on the left.
                        separatorMargins = new Thickness(16, 0, 0, 0); // Top, Bottom and Right are intentionally zero
                        break;

                    case Device.UWP:
                        chatHistoryListHeader.Children.Add(CommonTemplates.GetTabPageBorder_UWP(this.Title));
                        break;

                    default:
                        break;
                }

                // Add Verification button etc.                
                chatHistoryListHeader.Children.Add(CommonTemplates.GetSpreadEmailVerificationButton(new Binding { Path = "EmailManagerReference.SpreadEmailVerificationStatus", Converter = new SpreadEmailStatusToBoolConverter(), ConverterParameter = Strings.Instance.VerifyEmailParameter }));

                // This button and the verify button above bind to the same status; the
                // ConverterParameter alone decides which of them the converter shows.
                chatHistoryListHeader.Children.Add(CommonTemplates.GetSetSpreadEmailButton(new Binding { Path = "EmailManagerReference.SpreadEmailVerificationStatus", Converter = new SpreadEmailStatusToBoolConverter(), ConverterParameter = Strings.Instance.SetEmailParameter }));
                
                // Network unconnected button
                chatHistoryListHeader.Children.Add(CommonTemplates.GetNetworkUnconnectedButton(new Binding { Path = "ChatManagerReference.ConnectionStatus", Converter = new ConnectionStatusConverter(), ConverterParameter = Strings.Instance.SetEmailParameter }));

                // Separator
                ContentView contentViewSeparator_A = new ContentView { HeightRequest = 0.5, BackgroundColor = (Color)Application.Current.Resources["SeparatorColor"], Margin = separatorMargins };
                // This separator uses the same converter with no parameter, so its visibility
                // follows the status differently from the two buttons.
                contentViewSeparator_A.SetBinding(IsVisibleProperty, new Binding { Path = "EmailManagerReference.SpreadEmailVerificationStatus", Converter = new SpreadEmailStatusToBoolConverter() });

                chatHistoryListHeader.Children.Add(contentViewSeparator_A);

                // Turn on Notifications
                chatHistoryListHeader.Children.Add(CommonTemplates.GetEnableNotificationsLayout(new Binding { Path = "DeviceControlManagerReference.AreNotificationsEnabled", Converter = new BooleanConverter() }));

                // Separator
                ContentView contentViewSeparator_B = new ContentView() { HeightRequest = 0.5, BackgroundColor = (Color)Application.Current.Resources["SeparatorColor"], Margin = separatorMargins };
                // Uses the same binding as the enable-notifications layout above, so the separator
                // shows and hides with that layout.
                contentViewSeparator_B.SetBinding(IsVisibleProperty, new Binding { Path = "DeviceControlManagerReference.AreNotificationsEnabled", Converter = new BooleanConverter() });

                chatHistoryListHeader.Children.Add(contentViewSeparator_B);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatHistoryPage - GetChatHistoryListHeader ERROR: " + ex.Message);
            }

            return chatHistoryListHeader;
        }

        private StackLayout GetChatHistoryListFooter()
        {
            StackLayout chatHistoryListFooter = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 0 };

            try
            {
                // Add a notification label
                Label hintLabel = new Label() { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.EndAndExpand, HorizontalTextAlignment = TextAlignment.Center, FontSize = 11, FontAttributes = FontAttributes.Bold };

                // Each platform gets its own spacing and hint text; iOS adds 64 bottom padding, so
                // the hint sits higher above the tab bar.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        chatHistoryListFooter.Margin = new Thickness(0, 0, 0, 8);
                        chatHistoryListFooter.Padding = new Thickness(8, 16, 8, 8);
                        hintLabel.Text = AppResources.HoldChatForMoreOptions;
                        hintLabel.TextColor = Color.FromHex(Strings.Instance.SmallDetailTextColor);
                        break;

                    case Device.iOS:
                        chatHistoryListFooter.Margin = new Thickness(0, 0, 0, 4);
                        chatHistoryListFooter.Padding = new Thickness(8, 32, 8, 64);
                        hintLabel.Text = AppResources.SwipeChatForMoreOptions;
                        hintLabel.TextColor = Color.FromHex(Strings.Instance.SmallDetailTextColor);
                        break;

                    // UWP and any unlisted platform share this branch, and only the desktop idiom
                    // gets the right-click hint. No TextColor is set here, so the label keeps its
                    // default colour.
                    case Device.UWP:
                    default:
                        chatHistoryListFooter.Margin = new Thickness(0, 0, 0, 4);
                        chatHistoryListFooter.Padding = new Thickness(8, 16, 8, 8);
                        if (Device.Idiom == TargetIdiom.Desktop)
                        {
                            hintLabel.Text = AppResources.RightClickChatForMoreOptions;
                        }
                        else
                        {
                            hintLabel.Text = AppResources.HoldChatForMoreOptions;
                        }
                        break;
                }

                chatHistoryListFooter.Children.Add(hintLabel);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatHistoryPage - GetChatHistoryListFooter ERROR: " + ex.Message);
            }

            // Returned even after an error, so the list always gets a footer, possibly empty.
            return chatHistoryListFooter;
        }

        #endregion
    }
}
