/*
 * Shows one chat room as a page built in code: a message list driven by the ChatViewModel, with
 * the ChatKeyboard composer parts stacked below it. On first appearance it builds the layout once,
 * adds the toolbar buttons, restores the draft, loads messages and scrolls to the newest one.
 * Every appearance subscribes to the keyboard, visibility and shared
 * ChatMessageTemplateHelper/ChatManager events, and every disappearance unsubscribes them. Taps,
 * long presses and right taps on messages open media, links, maps or profiles, or show
 * delete/copy/save menus that differ by platform. Boolean busy flags stop a second menu or opener
 * from starting while one is still awaiting. Keyboard height and composer height feed the list
 * container's HeightRequest on iOS and UWP.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Elronia.CustomRenderers;
using Elronia.Helpers;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Models.EventArgs;
using Elronia.Models.Json;
using Elronia.Resx;
using Elronia.Templates;
using Elronia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using Position = Xamarin.Forms.GoogleMaps.Position;
using ContextMenuItem = Elronia.CustomRenderers.ContextMenuItem;
using ContextMenuView = Elronia.CustomRenderers.ContextMenuView;
using ExtendedContentPage = Elronia.CustomRenderers.ExtendedContentPage;
using ExtendedFrame = Elronia.CustomRenderers.ExtendedFrame;
using ExtendedLabel = Elronia.CustomRenderers.ExtendedLabel;
using ExtendedListView = Elronia.CustomRenderers.ExtendedListView;

namespace Elronia.Views
{
    public partial class ChatPage : ExtendedContentPage
    {
        #region Private Properties

        /// <summary>
        /// Created once in the constructor and also set as BindingContext. It owns the ChatRoom,
        /// ChatItemCollection, AudioManager and MessageListHelper state that most handlers below
        /// read and change.
        /// </summary>
        private ChatViewModel _chatViewModel;
        /// <summary>
        /// Created in the constructor from the room's people-nearby flag. CreatePageContainer adds
        /// its dividers, chat area and menus to the layout, and the Add/Remove handler methods
        /// subscribe to and unsubscribe from its events.
        /// </summary>
        private ChatKeyboard _chatKeyboard;
        /// <summary>
        /// Set on the first OnAppearing, so layout, toolbar buttons, draft restore and the first
        /// load happen only once. Later appearances, for example after a pushed page is popped,
        /// only reattach handlers.
        /// </summary>
        private bool _didPageLoad;
        /// <summary>
        /// Stops a second message action sheet from opening while one is still awaited on Android
        /// and on non-desktop UWP. It is cleared after a selection and in the catch block.
        /// </summary>
        private bool _isChatMessageLongPressed;
        /// <summary>
        /// Set for the whole of HandleChatImageOptions on every platform. A long press or right tap
        /// that arrives while it is true returns at once.
        /// </summary>
        private bool _isChatImageLongPressed;
        /// <summary>
        /// Shared by file, video and audio messages, because all three long-press and right-tap
        /// paths call HandleChatFileOptions. Only one of their menus can be pending at a time.
        /// </summary>
        private bool _isChatFileLongPressed;
        private bool _isChatVideoLongPressed;
        private bool _isChatAudioLongPressed;
        /// <summary>
        /// Guards HandleChatLocationOptions in the same way the image flag guards the image menu.
        /// </summary>
        private bool _isChatLocationLongPressed;
        /// <summary>
        /// True between KeyboardShowing and KeyboardHiding. HandleScroll reads it to allow only one
        /// unforced scroll while the keyboard stays open.
        /// </summary>
        private bool _isKeyboardShowing;
        /// <summary>
        /// Lets HandleScroll run one unforced scroll per keyboard appearance. OnKeyboardHiding
        /// clears it so the next appearance gets its own scroll.
        /// </summary>
        private bool _didScrollAfterKeyboardAppeared;
        /// <summary>
        /// Starts at -1 and takes the height from each KeyboardShowing event. It is not reset on
        /// hiding, so OnChatBoxHeightChanged keeps subtracting the last height it received.
        /// </summary>
        double _keyboardHeight = -1;

        //Chat Message List
        ExtendedListView _chatMessageListView;

        //Page Container
        AbsoluteLayout _absLayout;
        /// <summary>
        /// Outer stack that holds the inner stack. On iOS it is wrapped in _absLayout, and on the
        /// other platforms it becomes the page Content directly.
        /// </summary>
        StackLayout _pageContainer;
        /// <summary>
        /// Stacks the list grid above the composer parts with no spacing. On iOS it gets bottom
        /// padding.
        /// </summary>
        StackLayout _innerPageContainer;
        /// <summary>
        /// Grid that holds the message list and, while a recording runs, the recording label on top
        /// of it. The resize code on iOS and UWP changes this grid's HeightRequest.
        /// </summary>
        Grid _chatListContainer;
        /// <summary>
        /// Context menu used only on iOS. The first long press creates it and adds it to
        /// _absLayout, and later presses only replace its Items.
        /// </summary>
        ContextMenuView _popupMenu;

        //Recording Popup Elements
        private ExtendedLabel _recordingVoiceLabel;

        //Photos
        private bool _isAwaitingFileOrImageToOpen;

        //Sending Chat/File
        private bool _didClickSend;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the keyboard and view model but no visual tree. CreateLayout waits for the first
        /// OnAppearing, so nothing in the layout exists until then.
        /// </summary>
        public ChatPage(ChatRoom chatRoom)
        {
            InitializeComponent();
            // Set to a single space before the Subtitle binding below is applied against the view
            // model.
            Subtitle = " ";
            NavigationPage.SetBackButtonTitle(this, AppResources.Back);

            //Create Chat Keyboard View and ViewModel
            _chatKeyboard = new ChatKeyboard(chatRoom.IsPeopleNearbyGroupChatRoom);
            _chatViewModel = new ChatViewModel(chatRoom);
            // The context must be set before the two SetBinding calls and before the list is
            // created. The Title, Subtitle and the list's ItemsSource bindings all resolve against
            // this view model.
            BindingContext = _chatViewModel;

            //Bind Title
            this.SetBinding(Page.TitleProperty, "Title");

            //Bind Subtitle
            this.SetBinding(ExtendedContentPage.SubtitleProperty, "Subtitle");
        }

        #endregion

        #region Layout Methods

        /// <summary>
        /// Splits its work into one-time setup, which is guarded by _didPageLoad, and
        /// per-appearance work: reattaching handlers and refreshing the group title. Any exception
        /// is caught and swallowed, so a failure leaves the page partly built with no message
        /// shown.
        /// </summary>
        protected override void OnAppearing()
        {
            try
            {
                // True only on the first appearance. It gates loading the chat, the not-a-friend
                // item, the collection subscription and the initial scroll further down.
                bool shouldScroll = false;

                if (!_didPageLoad)
                {
                    // Set before CreateLayout runs. If layout creation throws, the catch swallows
                    // it, and later appearances will not retry the setup.
                    _didPageLoad = true;
                    shouldScroll = true;
                    CreateLayout();

                    // Group chat is checked first, so a room flagged as both group and
                    // people-nearby gets the group toolbar. Any other room gets the profile
                    // button.
                    if (_chatViewModel.ChatRoom.IsGroupChat)
                    {
                        CreateGroupChatAppBarButtons();
                    }
                    else if(_chatViewModel.ChatRoom.IsPeopleNearbyGroupChatRoom)
                    {
                        CreatePeopleNearbyAppBarButtons();
                    }
                    else
                    {
                        CreateSingleChatAppBarButtons();
                    }

                    // A saved draft is moved into the composer and then cleared from storage.
                    // OnDisappearing writes the current composer text back through
                    // UpdateDraftTextAndSaveToDatabase.
                    if (!string.IsNullOrWhiteSpace(_chatViewModel.ChatRoom.DraftText))
                    {
                        _chatKeyboard.ChatBoxText = _chatViewModel.ChatRoom.DraftText;
                        ChatManager.Instance.ClearDraftTextAndSaveToDatabase();
                    }
                }

                // Handlers are attached on every appearance to match the removals in
                // OnDisappearing. A page that is covered by another page therefore does not react
                // to the shared helper events raised by that other page.
                AddScrollEventHandler();
                AddChatKeyboardVisibilityEventHandlers();
                AddChatKeyboardEventHandlers();
                AddChatItemEventHandlers();

                // Runs on every appearance, not only the first, passing the page as sender and no
                // event arguments.
                if (_chatViewModel.ChatRoom.IsGroupChat)
                {
                    _chatViewModel.OnUpdatePageTitle(this, null);
                }

                if (shouldScroll)
                {
                    // The chat is loaded and the not-a-friend item appended before
                    // CollectionChanged is subscribed. Those first additions therefore do not
                    // trigger OnChatMessageListCollectionChanged, and the explicit scroll below
                    // does the first scroll instead.
                    _chatViewModel.LoadChat();
                    // Runs after LoadChat, so the not-a-friend item lands at the end of the
                    // collection, below the loaded messages.
                    CheckIfNeedToAddNotAFriendItem();

                    ((INotifyCollectionChanged)_chatMessageListView.ItemsSource).CollectionChanged += OnChatMessageListCollectionChanged;

                    //Scroll To Bottom
                    if (_chatViewModel.ChatItemCollection.Count > 0)
                    {
                        // Passing null scrolls to the last Message or NotFriend item, with no
                        // animation, on the current thread and after the platform delay. This
                        // first scroll sets MessageListHelper.DidFinishInitialScroll, which
                        // OnListViewItemAppearing waits for before it does anything.
                        ScrollToChatItem(null, false, true, true);
                    }
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Reverses every subscription made in OnAppearing, then stops any recording and saves the
        /// draft. It runs on every disappearance, including when a child page is pushed over the
        /// chat.
        /// </summary>
        protected override void OnDisappearing()
        {
            RemoveScrollEventHandler();
            RemoveChatKeyboardVisibilityEventHandlers();
            RemoveChatKeyboardEventHandlers();
            RemoveChatItemEventHandlers();

            // Passing true stops the recording as a cancel, so leaving the page shows the
            // cancelled toast and does not send the clip.
            if (_chatViewModel.AudioManager.IsCurrentlyRecording)
            {
                StopRecordingAudio(true);
            }

            // Saves the composer text on every disappearance, and OnAppearing restores it on the
            // next first load of a chat page.
            ChatManager.Instance.UpdateDraftTextAndSaveToDatabase();

            // Left by back, no room is open any more; a page pushed over the chat keeps it open.
            if (!Application.Current.MainPage.Navigation.NavigationStack.Contains(this))
            {
                ChatManager.Instance.CurrentChatRoom = null;
            }

            LogManager.Instance.Log("ChatPage - DISAPPEARING");
        }

        /// <summary>
        /// Adds a NotFriend row only to one-to-one rooms that have no ChatRoomContact. Group and
        /// people-nearby rooms never get one. It is only called on first appearance, so it adds one
        /// row at most per page.
        /// </summary>
        private void CheckIfNeedToAddNotAFriendItem()
        {
            if(!_chatViewModel.ChatRoom.IsGroupChat && !_chatViewModel.ChatRoom.IsPeopleNearbyGroupChatRoom && _chatViewModel.ChatRoomContact == null)
            {
                _chatViewModel.ChatItemCollection.Add(new Models.ChatItemTemplate{Type = Models.ChatItemTemplateType.NotFriend});
            }
        }

        /// <summary>
        /// On Android a non-blank CustomBackground makes the page colour transparent. Otherwise,
        /// and on every other platform, the configured chat page colour is used. The recording
        /// label must be built before the containers, and the root chosen afterwards.
        /// </summary>
        private void CreateLayout()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                if (string.IsNullOrWhiteSpace(CustomBackground))
                {
                    BackgroundColor = Color.FromHex(Strings.Instance.ChatPageBackgroundColor);
                }
                else
                {
                    BackgroundColor = Color.Transparent;
                }
            }
            else
            {
                BackgroundColor = Color.FromHex(Strings.Instance.ChatPageBackgroundColor);
            }

            CreateRecordingVoiceLabel();
            CreatePageContainer();

            if (Device.RuntimePlatform == Device.iOS)
            {
                // Only iOS uses the absolute layout as root, because the iOS context menu is added
                // to _absLayout as an overlay.
                Content = _absLayout;
            }
            else
            {
                Content = _pageContainer;
            }
        }

        /// <summary>
        /// Builds outer stack, then inner stack, then list grid plus composer parts. Children are
        /// added top to bottom: list, chat area divider, chat area, menu divider, emoji menu,
        /// extras menu. This keeps the list above the composer and the menus below it.
        /// </summary>
        private void CreatePageContainer()
        {
            _pageContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0
            };

            _innerPageContainer = new StackLayout
            {

                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            if (Device.RuntimePlatform == Device.iOS)
            {
                // Adds App.iOSBottomHeight as bottom padding so the composer sits above that
                // reserved strip on iOS.
                _innerPageContainer.Padding = new Thickness(0, 0, 0, App.iOSBottomHeight);
            }

            _chatListContainer = new Grid
            {
                RowSpacing = 0,
                Margin = new Thickness(0),
            };

            if (Device.RuntimePlatform == Device.Android)
            {
                // Only Android lets the grid fill and expand. On iOS and UWP its height comes from
                // the HeightRequest values set by ResizeScreen and OnChatBoxHeightChanged.
                _chatListContainer.VerticalOptions = LayoutOptions.FillAndExpand;
            }

            CreateChatMessageList();
            _chatListContainer.Children.Add(_chatMessageListView);

            _innerPageContainer.Children.Add(_chatListContainer);
            _innerPageContainer.Children.Add(_chatKeyboard.ChatAreaDivider);
            _innerPageContainer.Children.Add(_chatKeyboard.ChatAreaContainer);
            _innerPageContainer.Children.Add(_chatKeyboard.MenuDivider);
            _innerPageContainer.Children.Add(_chatKeyboard.EmojiMenu);
            _innerPageContainer.Children.Add(_chatKeyboard.AddExtrasMenu);

            _pageContainer.Children.Add(_innerPageContainer);

            if (Device.RuntimePlatform == Device.iOS)
            {
                _absLayout = new AbsoluteLayout();
                // With AbsoluteLayoutFlags.All every value is proportional. Width and height of 1
                // fill the layout, and for a full-size child the proportional position 1,1
                // resolves to the top-left corner: x = (parent width − child width) × 1 = 0.
                _absLayout.Children.Add(_pageContainer, new Rectangle(1, 1, 1, 1), AbsoluteLayoutFlags.All);
            }

        }

        /// <summary>
        /// Uses RecycleElement caching and a ChatMessageTemplateSelector built from the view model.
        /// Every list state background uses the same zero-alpha ARGB colour, so no row highlight
        /// shows when pressed, selected or hovered.
        /// </summary>
        private void CreateChatMessageList()
        {
            _chatMessageListView = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
            {
                ItemTemplate = new ChatMessageTemplateSelector(_chatViewModel),
                BackgroundColor = Color.FromHex("#00FFFFFF"),
                DragBackground = Color.FromHex("#00FFFFFF"),
                PlaceholderBackground = Color.FromHex("#00FFFFFF"),
                PointerOverBackground = Color.FromHex("#00FFFFFF"),
                PressedBackground = Color.FromHex("#00FFFFFF"),
                SelectedBackground = Color.FromHex("#00FFFFFF"),
                SelectedPointerOverBackground = Color.FromHex("#00FFFFFF"),
                SelectedPressedBackground = Color.FromHex("#00FFFFFF"),
                IsPullToRefreshEnabled = false,
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true,
                Header = CreateChatMessageListHeader()

            };



            // ItemsSource is bound, not assigned. OnAppearing casts it to
            // INotifyCollectionChanged, so ChatItemCollection must implement that interface for
            // the subscription to work.
            _chatMessageListView.SetBinding(ListView.ItemsSourceProperty, "ChatItemCollection");
            _chatMessageListView.ItemTapped += OnListViewItemTapped;
            // ItemAppearing drives auto-scrolling to new messages and loading older messages when
            // the first row comes into view.
            _chatMessageListView.ItemAppearing += OnListViewItemAppearing;

            // On UWP the header built by CreateChatMessageListHeader, including the people-nearby
            // hint, is replaced by a button that loads older messages on demand.
            if (Device.RuntimePlatform == Device.UWP)
            {
                Button loadOlderMessagesButton = new Button
                {
                    Text = AppResources.LoadOlderMessagesButton,
                    FontAttributes = FontAttributes.Bold,
                    HeightRequest = 50
                };

                loadOlderMessagesButton.Clicked += (s, e) => {
                    _chatViewModel.LoadOlderMessages();
                };

                _chatMessageListView.Header = loadOlderMessagesButton;
            }

        }

        /// <summary>
        /// Returns one of three headers. People-nearby rooms get a padded hint holder containing
        /// the BeginTalking info item. Other non-iOS rooms get an empty view with 10 units of top
        /// padding. iOS gets an empty view whose top padding is 54 plus App.iOSStatusBarHeight.
        /// </summary>
        private ContentView CreateChatMessageListHeader()
        {
            if (_chatViewModel.ChatRoom.IsPeopleNearbyGroupChatRoom)
            {
                ContentView hintHolder = new ContentView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0),
                    Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 54 + App.iOSStatusBarHeight, 0, 0) 
                                                                   : new Thickness(0, 10, 0, 0)
                };

                hintHolder.Content = CommonTemplates.CreateChatMessageInfoItem(AppResources.BeginTalking);

                return hintHolder;
            }

            if (Device.RuntimePlatform != Device.iOS)
            {
                return new ContentView
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0, 10, 0, 0),
                };
            }

            return new ContentView
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0, 54 + App.iOSStatusBarHeight, 0, 0)
            };

        }

        /// <summary>
        /// Adds one primary toolbar button that opens the contact profile. Its icon is picked per
        /// platform, and iOS and UWP share the same image file. On any other platform it keeps only
        /// its text.
        /// </summary>
        private void CreateSingleChatAppBarButtons()
        {
            ToolbarItem viewProfileButton = new ToolbarItem
            {
                Text = AppResources.ViewProfile,
                Priority = 0, Order = ToolbarItemOrder.Primary
            };

            viewProfileButton.Clicked += OnViewSingleChatInfoButtonClicked;

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    viewProfileButton.Icon = (FileImageSource)ImageSource.FromFile("ic_person.png");
                    break;
                case Device.iOS:
                    viewProfileButton.Icon = (FileImageSource)ImageSource.FromFile("images/info.png");
                    break;
                case Device.UWP:
                    viewProfileButton.Icon = (FileImageSource)ImageSource.FromFile("images/info.png");
                    break;
            }

            ToolbarItems.Add(viewProfileButton);
        }

        /// <summary>
        /// The people-nearby button has no fixed icon. Its IconProperty is bound through
        /// PeopleNearbyChatToolbarIconConverter to
        /// GroupChatManagerReference.IsChattingWithPeopleNearby, so the icon follows that state
        /// while the page is open.
        /// </summary>
        private void CreatePeopleNearbyAppBarButtons()
        {
            ToolbarItem toolbarButton = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Text = AppResources.ChatInfo
            };

            toolbarButton.SetBinding(ToolbarItem.IconProperty, new Binding("GroupChatManagerReference.IsChattingWithPeopleNearby", converter: new Elronia.ValueConverters.PeopleNearbyChatToolbarIconConverter()));

            toolbarButton.Clicked += OnPeopleNearbyToolbarButtonClicked;

            ToolbarItems.Add(toolbarButton);
        }

        /// <summary>
        /// Same pattern as the single-chat button, with ic_info.png on Android. Tapping it opens
        /// the group info page.
        /// </summary>
        private void CreateGroupChatAppBarButtons()
        {
            ToolbarItem viewGroupChatInfoButton = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Text = AppResources.ChatInfo
            };

            viewGroupChatInfoButton.Clicked += OnViewGroupChatInfoButtonClicked;

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    viewGroupChatInfoButton.Icon = (FileImageSource)ImageSource.FromFile("ic_info.png");
                    break;
                case Device.iOS:
                    viewGroupChatInfoButton.Icon = (FileImageSource)ImageSource.FromFile("images/info.png");
                    break;
                case Device.UWP:
                    viewGroupChatInfoButton.Icon = (FileImageSource)ImageSource.FromFile("images/info.png");
                    break;
            }

            ToolbarItems.Add(viewGroupChatInfoButton);
        }

        /// <summary>
        /// The label starts at Scale .1. StartRecordingAudio adds it to the list grid and animates
        /// it to 1, and StopRecordingAudio removes it and resets the scale to .1. The
        /// TapToCancelTalking format receives a line break as its argument, and a single tap
        /// cancels the recording.
        /// </summary>
        private void CreateRecordingVoiceLabel()
        {
            _recordingVoiceLabel = new ExtendedLabel
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = string.Format(AppResources.TapToCancelTalking, Environment.NewLine),
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                BackgroundColor = Color.FromHex("#BBCC0000"),
                Padding = new Thickness(4, 16),
                Scale = .1,
                IsVisible = true
            };

            _recordingVoiceLabel.SingleTap += OnCancelRecordingAudioElementClicked;
        }

        #endregion

        #region Event Handlers

        private void AddScrollEventHandler()
        {
        }

        private void RemoveScrollEventHandler()
        {
        }

        /// <summary>
        /// Must stay in step with RemoveChatKeyboardEventHandlers. OnAppearing calls this each
        /// time, so a handler missing from the remove list would be attached again on every
        /// appearance and fire more than once.
        /// </summary>
        private void AddChatKeyboardEventHandlers()
        {
            _chatKeyboard.PhotosButtonClicked += OnPhotosButtonTapped;
            _chatKeyboard.CameraButtonClicked += OnCameraButtonTapped;
            _chatKeyboard.FileButtonClicked += OnFileButtonTapped;
            _chatKeyboard.VideoButtonClicked += OnVideoButtonTapped;
            _chatKeyboard.LocationButtonClicked += OnLocationButtonTapped;
            _chatKeyboard.RecordAudioButtonClicked += OnRecordAudioButtonClicked;
            _chatKeyboard.KeyboardOrMenuChanged += OnKeyboardOrMenuChanged;
            _chatKeyboard.SendMessageButtonClicked += OnSendMessageButtonTapped;
            _chatKeyboard.ChatBoxEditorHeightChanged += OnChatBoxHeightChanged;
            // Completed on the editor itself is subscribed directly rather than through a
            // ChatKeyboard event. Only UWP acts on it, in OnChatBoxCompleted.
            _chatKeyboard.ChatBoxEditor.Completed += OnChatBoxCompleted;
        }

        private void RemoveChatKeyboardEventHandlers()
        {
            _chatKeyboard.PhotosButtonClicked -= OnPhotosButtonTapped;
            _chatKeyboard.CameraButtonClicked -= OnCameraButtonTapped;
            _chatKeyboard.FileButtonClicked -= OnFileButtonTapped;
            _chatKeyboard.VideoButtonClicked -= OnVideoButtonTapped;
            _chatKeyboard.LocationButtonClicked -= OnLocationButtonTapped;
            _chatKeyboard.RecordAudioButtonClicked -= OnRecordAudioButtonClicked;
            _chatKeyboard.KeyboardOrMenuChanged -= OnKeyboardOrMenuChanged;
            _chatKeyboard.SendMessageButtonClicked -= OnSendMessageButtonTapped;
            _chatKeyboard.ChatBoxEditorHeightChanged -= OnChatBoxHeightChanged;
            _chatKeyboard.ChatBoxEditor.Completed -= OnChatBoxCompleted;
        }

        /// <summary>
        /// Subscribes to the shared ChatManager and ChatMessageTemplateHelper instances, which
        /// raise events for every template's taps. Each message kind has single-tap, long-press and
        /// right-tap handlers, except audio, which has a play-button click instead of a single tap.
        /// </summary>
        private void AddChatItemEventHandlers()
        {
            ChatManager.Instance.ThumbnailDownloaded += OnThumbnailDownloaded;

            ChatMessageTemplateHelper.Instance.ChatMessageSingleTap += OnChatMessageSingleTap;
            ChatMessageTemplateHelper.Instance.ChatMessageRightTap += OnChatMessageRightTap;
            ChatMessageTemplateHelper.Instance.ChatMessageLongPress += OnChatMessageLongPress;

            ChatMessageTemplateHelper.Instance.ChatImageFrameSingleTap += OnChatImageFrameSingleTap;
            ChatMessageTemplateHelper.Instance.ChatImageFrameLongPress += OnChatImageFrameLongPress;
            ChatMessageTemplateHelper.Instance.ChatImageFrameRightTap += OnChatImageFrameRightTap;

            ChatMessageTemplateHelper.Instance.ChatFileFrameSingleTap += OnChatFileFrameSingleTap;
            ChatMessageTemplateHelper.Instance.ChatFileFrameLongPress += OnChatFileFrameLongPress;
            ChatMessageTemplateHelper.Instance.ChatFileFrameRightTap += OnChatFileFrameRightTap;

            ChatMessageTemplateHelper.Instance.ChatVideoFrameSingleTap += OnChatVideoFrameSingleTap;
            ChatMessageTemplateHelper.Instance.ChatVideoFrameLongPress += OnChatVideoFrameLongPress;
            ChatMessageTemplateHelper.Instance.ChatVideoFrameRightTap += OnChatVideoFrameRightTap;

            ChatMessageTemplateHelper.Instance.ChatAudioPlayButtonClicked += OnChatAudioPlayButtonClick;
            ChatMessageTemplateHelper.Instance.ChatAudioFrameLongPress += OnChatAudioFrameLongPress;
            ChatMessageTemplateHelper.Instance.ChatAudioFrameRightTap += OnChatAudioFrameRightTap;

            ChatMessageTemplateHelper.Instance.ChatLocationFrameSingleTap += OnChatLocationFrameSingleTap;
            ChatMessageTemplateHelper.Instance.ChatLocationFrameLongPress += OnChatLocationFrameLongPress;
            ChatMessageTemplateHelper.Instance.ChatLocationFrameRightTap += OnChatLocationFrameRightTap;

            ChatMessageTemplateHelper.Instance.UrlTapped += OnUrlTapped;
        }

        /// <summary>
        /// Mirror of AddChatItemEventHandlers. If any line is missing here, the page would keep
        /// handling taps from the shared helper after it disappears.
        /// </summary>
        private void RemoveChatItemEventHandlers()
        {
            ChatManager.Instance.ThumbnailDownloaded -= OnThumbnailDownloaded;

            ChatMessageTemplateHelper.Instance.ChatMessageSingleTap -= OnChatMessageSingleTap;
            ChatMessageTemplateHelper.Instance.ChatMessageRightTap -= OnChatMessageRightTap;
            ChatMessageTemplateHelper.Instance.ChatMessageLongPress -= OnChatMessageLongPress;

            ChatMessageTemplateHelper.Instance.ChatImageFrameSingleTap -= OnChatImageFrameSingleTap;
            ChatMessageTemplateHelper.Instance.ChatImageFrameLongPress -= OnChatImageFrameLongPress;
            ChatMessageTemplateHelper.Instance.ChatImageFrameRightTap -= OnChatImageFrameRightTap;

            ChatMessageTemplateHelper.Instance.ChatFileFrameSingleTap -= OnChatFileFrameSingleTap;
            ChatMessageTemplateHelper.Instance.ChatFileFrameLongPress -= OnChatFileFrameLongPress;
            ChatMessageTemplateHelper.Instance.ChatFileFrameRightTap -= OnChatFileFrameRightTap;

            ChatMessageTemplateHelper.Instance.ChatVideoFrameSingleTap -= OnChatVideoFrameSingleTap;
            ChatMessageTemplateHelper.Instance.ChatVideoFrameLongPress -= OnChatVideoFrameLongPress;
            ChatMessageTemplateHelper.Instance.ChatVideoFrameRightTap -= OnChatVideoFrameRightTap;

            ChatMessageTemplateHelper.Instance.ChatAudioPlayButtonClicked -= OnChatAudioPlayButtonClick;
            ChatMessageTemplateHelper.Instance.ChatAudioFrameLongPress -= OnChatAudioFrameLongPress;
            ChatMessageTemplateHelper.Instance.ChatAudioFrameRightTap -= OnChatAudioFrameRightTap;

            ChatMessageTemplateHelper.Instance.ChatLocationFrameSingleTap -= OnChatLocationFrameSingleTap;
            ChatMessageTemplateHelper.Instance.ChatLocationFrameLongPress -= OnChatLocationFrameLongPress;
            ChatMessageTemplateHelper.Instance.ChatLocationFrameRightTap -= OnChatLocationFrameRightTap;

            ChatMessageTemplateHelper.Instance.UrlTapped -= OnUrlTapped;
        }

        /// <summary>
        /// KeyboardDidShow is used only on iOS, and both the add and the remove guard it with the
        /// same platform check so the subscription stays balanced.
        /// </summary>
        private void AddChatKeyboardVisibilityEventHandlers()
        {
            _chatKeyboard.KeyboardVisibility.KeyboardShowing += OnKeyboardShowing;
            _chatKeyboard.KeyboardVisibility.KeyboardHiding += OnKeyboardHiding;

            if (Device.RuntimePlatform == Device.iOS)
            {
                _chatKeyboard.KeyboardVisibility.KeyboardDidShow += OnKeyboardDidShow;
            }
        }

        private void RemoveChatKeyboardVisibilityEventHandlers()
        {
            _chatKeyboard.KeyboardVisibility.KeyboardShowing -= OnKeyboardShowing;
            _chatKeyboard.KeyboardVisibility.KeyboardHiding -= OnKeyboardHiding;

            if (Device.RuntimePlatform == Device.iOS)
            {
                _chatKeyboard.KeyboardVisibility.KeyboardDidShow -= OnKeyboardDidShow;
            }
        }

        /// <summary>
        /// Waits 100 ms on a one-shot timer (returning false stops it), then sets the list grid
        /// height on the main thread. Example, keyboard shown on iOS with page height 800, keyboard
        /// 300 and chat area 60: 800 − 300 − 60 + 5 = 445. With the keyboard hidden: 800 − 60 =
        /// 740.
        /// </summary>
        private void ResizeScreen(bool isKeyboardOrMenuShowing)
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(100), () => {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (isKeyboardOrMenuShowing)
                    {
                        int artificialSpaceToMove = 0;
                        if(Device.RuntimePlatform == Device.iOS)
                        {
                            artificialSpaceToMove = 5;
                        }
                        // Uses _keyboardHeight as last stored by OnKeyboardShowing. The 5 units
                        // are added only on iOS.
                        _chatListContainer.HeightRequest = _pageContainer.Height - _keyboardHeight - _chatKeyboard.ChatAreaContainer.Height + artificialSpaceToMove;   
                    }
                    else
                    {
                        _chatListContainer.HeightRequest = _pageContainer.Height - _chatKeyboard.ChatAreaContainer.Height;
                    }
                });

                return false;
            });

            // The flag set by OnSendMessageButtonTapped is cleared here. It is cleared right away,
            // not inside the timer callback.
            if (_didClickSend)
            {
                _didClickSend = false;
            }
        }

        /// <summary>
        /// Chooses the menu by platform. Android and non-desktop UWP await a modal action sheet
        /// guarded by _isChatMessageLongPressed. iOS shows the shared ContextMenuView at the
        /// pressed point. Desktop UWP hands the items to the platform context menu service. Every
        /// path offers Copy and Delete of the bound message.
        /// </summary>
        private async void HandleChatMessageOptions(View view, Point point)
        {
            try
            {
                // The template's view carries the ChatItemTemplate as its BindingContext. Every
                // handler in this page reads the message through that cast.
                ChatItemTemplate chatItem = (ChatItemTemplate)view.BindingContext;

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        {
                            if (_isChatMessageLongPressed)
                            {
                                return;
                            }

                            _isChatMessageLongPressed = true;
                            // DisplayActionSheet returns the text of the tapped button. Delete is
                            // passed as the destruction button and Copy as an extra button. Cancel
                            // returns the Cancel text, which matches neither branch, so nothing
                            // happens.
                            string selection = await DisplayActionSheet(AppResources.MessageOptions, AppResources.Cancel, AppResources.Delete, AppResources.Copy);
                            if (selection.Equals(AppResources.Delete))
                            {
                                _chatViewModel.DeleteChatMessage(chatItem.Message);
                            }
                            else if (selection.Equals(AppResources.Copy))
                            {
                                _chatViewModel.CopyChatMessageText(chatItem.Message.Message);
                            }

                            _isChatMessageLongPressed = false;
                            break;
                        }
                    case Device.iOS:
                        {
                            List<ContextMenuItem> items = new List<ContextMenuItem>();
                            items.Add(new ContextMenuItem(AppResources.Copy, delegate
                            {
                                _chatViewModel.CopyChatMessageText(chatItem.Message.Message);
                            }));

                            items.Add(new ContextMenuItem(AppResources.Delete, delegate
                            {
                                _chatViewModel.DeleteChatMessage(chatItem.Message);
                            }));

                            // The popup is created once at the pressed view's X and Y with a 50 by
                            // 50 rectangle and added to _absLayout, which only exists on iOS.
                            // Later presses keep that placement and only replace Items.
                            if (_popupMenu == null)
                            {
                                Rectangle newRect = new Rectangle()
                                {
                                    X = view.X,
                                    Y = view.Y,
                                    Width = 50,
                                    Height = 50
                                };
                                _popupMenu = new ContextMenuView
                                {
                                };
                                _popupMenu.Layout(view.Bounds);
                                _popupMenu.IsVisible = true;
                                _absLayout.Children.Add(_popupMenu, newRect);
                                _popupMenu.Items = items;
                            }
                            else
                            {
                                _popupMenu.Items = items;
                            }

                            // Before RequestMenu, the editor is given the menu as NextResponderiOS
                            // and the menu is told whether the editor currently has focus.
                            _chatKeyboard.ChatBoxEditor.NextResponderiOS = _popupMenu;
                            _popupMenu.IsKeyboardOpen = _chatKeyboard.ChatBoxEditor.IsFocused;
                            _popupMenu.RequestMenu(view, point);
                            
                            break;
                        }
                    case Device.UWP:
                        {
                            if(Device.Idiom == TargetIdiom.Desktop)
                            {
                                List<ContextMenuItem> items = new List<ContextMenuItem>();
                                items.Add(new ContextMenuItem(AppResources.Copy, delegate
                                {
                                    _chatViewModel.CopyChatMessageText(chatItem.Message.Message);
                                }));

                                items.Add(new ContextMenuItem(AppResources.Delete, delegate
                                {
                                    _chatViewModel.DeleteChatMessage(chatItem.Message);
                                }));
                                DependencyService.Get<ISpecificPlatformFunctions>().ShowContextMenu_UWP(items, point);
                            }
                            else
                            {
                                if (_isChatMessageLongPressed)
                                {
                                    return;
                                }

                                _isChatMessageLongPressed = true;
                                string selection = await DisplayActionSheet(AppResources.MessageOptions, AppResources.Cancel, AppResources.Delete, AppResources.Copy);
                                if (selection.Equals(AppResources.Delete))
                                {
                                    _chatViewModel.DeleteChatMessage(chatItem.Message);
                                }
                                else if (selection.Equals(AppResources.Copy))
                                {
                                    _chatViewModel.CopyChatMessageText(chatItem.Message.Message);
                                }

                                _isChatMessageLongPressed = false;
                            }
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                // The flag is reset here too, so a failed menu does not block all later long
                // presses on messages.
                LogManager.Instance.Log("ChatPage - HandleChatMessageOptions ERROR: " + e.Message);
                _isChatMessageLongPressed = false;
            }
        }

        /// <summary>
        /// Reads the ChatImage record from the database using the message's ChatImageId. Save and
        /// Copy are offered only when the record has a non-blank ImageFilePath, and Delete is
        /// always offered.
        /// </summary>
        private async void HandleChatImageOptions(View view, Point point)
        {
            try
            {
                if (_isChatImageLongPressed)
                {
                    return;
                }

                // Set before the database read, so a failure in the lookup goes to the catch
                // block, which clears it again.
                _isChatImageLongPressed = true;

                ChatItemTemplate chatItem = (ChatItemTemplate)view.BindingContext;
                ChatImage chatImage = App.ElroniaDB.GetChatImageById(chatItem.Message.ChatImageId);
                string selection = string.Empty;

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        {
                            if(string.IsNullOrWhiteSpace(chatImage.ImageFilePath))
                            {
                                // Without a local path the sheet offers only Delete. With a path
                                // it adds Save; Copy is not passed on Android.
                                selection = await DisplayActionSheet(AppResources.MessageOptions, AppResources.Cancel, AppResources.Delete);
                            }
                            else
                            {
                                selection = await DisplayActionSheet(AppResources.MessageOptions, AppResources.Cancel, AppResources.Delete, AppResources.Save);
                            }
                            
                            if (selection.Equals(AppResources.Delete))
                            {
                                _chatViewModel.DeleteChatMessage(chatItem.Message);
                            }
                            else if (selection.Equals(AppResources.Save))
                            {
                                _chatViewModel.SaveChatImage(chatImage);
                            }
                            else if (selection.Equals(AppResources.Copy))
                            {
                                _chatViewModel.CopyChatImage(chatImage);
                            }
                            break;
                        }
                    case Device.iOS:
                        {
                            List<ContextMenuItem> items = new List<ContextMenuItem>();
                            if(!string.IsNullOrWhiteSpace(chatImage.ImageFilePath))
                            {
                                items.Add(new ContextMenuItem(AppResources.Copy, delegate
                                {
                                    _chatViewModel.CopyChatImage(chatImage);
                                }));
                                items.Add(new ContextMenuItem(AppResources.Save, delegate
                                {
                                    _chatViewModel.SaveChatImage(chatImage);
                                }));
                            }

                            items.Add(new ContextMenuItem(AppResources.Delete, delegate
                            {
                                _chatViewModel.DeleteChatMessage(chatItem.Message);
                            }));

                            if (_popupMenu == null)
                            {
                                Rectangle newRect = new Rectangle()
                                {
                                    X = view.X,
                                    Y = view.Y,
                                    Width = 50,
                                    Height = 50
                                };
                                _popupMenu = new ContextMenuView
                                {
                                };
                                _popupMenu.Layout(view.Bounds);
                                _popupMenu.IsVisible = true;
                                _absLayout.Children.Add(_popupMenu, newRect);
                                _popupMenu.Items = items;
                            }
                            else
                            {
                                _popupMenu.Items = items;
                            }

                            _chatKeyboard.ChatBoxEditor.NextResponderiOS = _popupMenu;
                            _popupMenu.IsKeyboardOpen = _chatKeyboard.ChatBoxEditor.IsFocused;
                            _popupMenu.RequestMenu(view, point);

                            break;
                        }
                    case Device.UWP:
                        {
                            if(Device.Idiom == TargetIdiom.Desktop)
                            {
                                List<ContextMenuItem> items = new List<ContextMenuItem>();
                                if (!string.IsNullOrWhiteSpace(chatImage.ImageFilePath))
                                {
                                    items.Add(new ContextMenuItem(AppResources.Copy, delegate
                                    {
                                        _chatViewModel.CopyChatImage(chatImage);
                                    }));
                                    items.Add(new ContextMenuItem(AppResources.Save, delegate
                                    {
                                        _chatViewModel.SaveChatImage(chatImage);
                                    }));
                                }

                                items.Add(new ContextMenuItem(AppResources.Delete, delegate
                                {
                                    _chatViewModel.DeleteChatMessage(chatItem.Message);
                                }));
                                DependencyService.Get<ISpecificPlatformFunctions>().ShowContextMenu_UWP(items, point);
                            }
                            else
                            {
                                if (string.IsNullOrWhiteSpace(chatImage.ImageFilePath))
                                {
                                    selection = await DisplayActionSheet(AppResources.MessageOptions, AppResources.Cancel, AppResources.Delete);
                                }
                                else
                                {
                                    selection = await DisplayActionSheet(AppResources.MessageOptions, AppResources.Cancel, AppResources.Delete, AppResources.Save);
                                }

                                if (selection.Equals(AppResources.Delete))
                                {
                                    _chatViewModel.DeleteChatMessage(chatItem.Message);
                                }
                                else if (selection.Equals(AppResources.Save))
                                {
                                    _chatViewModel.SaveChatImage(chatImage);
                                }
                                else if (selection.Equals(AppResources.Copy))
                                {
                                    _chatViewModel.CopyChatImage(chatImage);
                                }
                            }

                            break;
                        }
                }

                // On iOS and desktop UWP the menu is shown without awaiting a choice, so the flag
                // is cleared straight after showing it. On Android and non-desktop UWP it is
                // cleared only after the user picks.
                _isChatImageLongPressed = false;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("ChatPage - HandleChatImageOptions ERROR: " + e.Message);
                _isChatImageLongPressed = false;
            }
        }

        /// <summary>
        /// Shared by file, video and audio messages. It loads the ChatFile by the message's
        /// ChatImageId. Android and UWP always offer Save and Delete. iOS offers Save only for
        /// ChatFileType.Video, otherwise only Delete. Save calls DownloadChatFile with true as its
        /// second argument.
        /// </summary>
        private async void HandleChatFileOptions(View view, Point point)
        {
            try
            {
                if (_isChatFileLongPressed)
                {
                    return;
                }

                _isChatFileLongPressed = true;
                ChatItemTemplate chatItem = (ChatItemTemplate)view.BindingContext;

                ChatFile chatFile = App.ElroniaDB.GetChatFileById(chatItem.Message.ChatImageId);
                string selection = string.Empty;

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        {
                            selection = await DisplayActionSheet(AppResources.MessageOptions, AppResources.Cancel, AppResources.Delete, AppResources.Save);

                            if (selection.Equals(AppResources.Delete))
                            {
                                _chatViewModel.DeleteChatMessage(chatItem.Message);
                            }
                            else if (selection.Equals(AppResources.Save))
                            {
                                // The download is awaited while _isChatFileLongPressed is still
                                // true, so further long presses on any file, video or audio
                                // message are ignored until it returns.
                                await ChatManager.Instance.DownloadChatFile(chatFile, true);
                            }

                            break;
                        }
                    case Device.iOS:
                        {
                            List<ContextMenuItem> items = new List<ContextMenuItem>();

                            // On iOS the Save entry exists only for video files; other file types
                            // get just Delete there.
                            if(chatFile.FileType == ChatFileType.Video)
                            {
                                items.Add(new ContextMenuItem(AppResources.Save, async delegate
                                {
                                    await ChatManager.Instance.DownloadChatFile(chatFile, true);
                                }));
                            }

                            items.Add(new ContextMenuItem(AppResources.Delete, delegate
                            {
                                _chatViewModel.DeleteChatMessage(chatItem.Message);
                            }));

                            if (_popupMenu == null)
                            {
                                Rectangle newRect = new Rectangle()
                                {
                                    X = view.X,
                                    Y = view.Y,
                                    Width = 50,
                                    Height = 50
                                };
                                _popupMenu = new ContextMenuView
                                {
                                };
                                _popupMenu.Layout(view.Bounds);
                                _popupMenu.IsVisible = true;
                                _absLayout.Children.Add(_popupMenu, newRect);
                                _popupMenu.Items = items;
                            }
                            else
                            {
                                _popupMenu.Items = items;
                            }

                            _chatKeyboard.ChatBoxEditor.NextResponderiOS = _popupMenu;
                            _popupMenu.IsKeyboardOpen = _chatKeyboard.ChatBoxEditor.IsFocused;
                            _popupMenu.RequestMenu(view, point);

                            break;
                        }
                    case Device.UWP:
                        {
                            if(Device.Idiom == TargetIdiom.Desktop)
                            {
                                List<ContextMenuItem> items = new List<ContextMenuItem>();
                                items.Add(new ContextMenuItem(AppResources.Save, async delegate
                                {
                                    await ChatManager.Instance.DownloadChatFile(chatFile, true);
                                }));

                                items.Add(new ContextMenuItem(AppResources.Delete, delegate
                                {
                                    _chatViewModel.DeleteChatMessage(chatItem.Message);
                                }));
                                DependencyService.Get<ISpecificPlatformFunctions>().ShowContextMenu_UWP(items, point);
                            }
                            else
                            {
                                selection = await DisplayActionSheet(AppResources.MessageOptions, AppResources.Cancel, AppResources.Delete, AppResources.Save);

                                if (selection.Equals(AppResources.Delete))
                                {
                                    _chatViewModel.DeleteChatMessage(chatItem.Message);
                                }
                                else if (selection.Equals(AppResources.Save))
                                {
                                    await ChatManager.Instance.DownloadChatFile(chatFile, true);
                                }
                            }

                            break;
                        }
                }

                // As in the image handler, this runs right after the menu is shown on iOS and
                // desktop UWP, and after the awaited choice elsewhere.
                _isChatFileLongPressed = false;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("ChatPage - HandleChatFileOptions ERROR: " + e.Message);
                _isChatFileLongPressed = false;
            }

        }

        /// <summary>
        /// Location messages only offer Delete, through the same per-platform menus and the same
        /// busy-flag pattern as the other option handlers.
        /// </summary>
        private async void HandleChatLocationOptions(View view, Point point)
        {
            try
            {
                if (_isChatLocationLongPressed)
                {
                    return;
                }

                _isChatLocationLongPressed = true;
                ChatItemTemplate chatItem = (ChatItemTemplate)view.BindingContext;

                ChatAudio chatAudio = App.ElroniaDB.GetChatAudioById(chatItem.Message.ChatImageId);
                string selection = string.Empty;

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        {
                            selection = await DisplayActionSheet(AppResources.MessageOptions, AppResources.Cancel, AppResources.Delete);

                            if (selection.Equals(AppResources.Delete))
                            {
                                _chatViewModel.DeleteChatMessage(chatItem.Message);
                            }
                            break;
                        }
                    case Device.iOS:
                        {
                            List<ContextMenuItem> items = new List<ContextMenuItem>();
                            items.Add(new ContextMenuItem(AppResources.Delete, delegate
                            {
                                _chatViewModel.DeleteChatMessage(chatItem.Message);
                            }));

                            if (_popupMenu == null)
                            {
                                Rectangle newRect = new Rectangle()
                                {
                                    X = view.X,
                                    Y = view.Y,
                                    Width = 50,
                                    Height = 50
                                };
                                _popupMenu = new ContextMenuView
                                {
                                };
                                _popupMenu.Layout(view.Bounds);
                                _popupMenu.IsVisible = true;
                                _absLayout.Children.Add(_popupMenu, newRect);
                                _popupMenu.Items = items;
                            }
                            else
                            {
                                _popupMenu.Items = items;
                            }

                            _chatKeyboard.ChatBoxEditor.NextResponderiOS = _popupMenu;
                            _popupMenu.IsKeyboardOpen = _chatKeyboard.ChatBoxEditor.IsFocused;
                            _popupMenu.RequestMenu(view, point);
                            
                            break;
                        }
                    case Device.UWP:
                        {
                            if(Device.Idiom == TargetIdiom.Desktop)
                            {
                                List<ContextMenuItem> items = new List<ContextMenuItem>();

                                items.Add(new ContextMenuItem(AppResources.Delete, delegate
                                {
                                    _chatViewModel.DeleteChatMessage(chatItem.Message);
                                }));
                                DependencyService.Get<ISpecificPlatformFunctions>().ShowContextMenu_UWP(items, point);
                            }
                            else
                            {
                                selection = await DisplayActionSheet(AppResources.MessageOptions, AppResources.Cancel, AppResources.Delete);

                                if (selection.Equals(AppResources.Delete))
                                {
                                    _chatViewModel.DeleteChatMessage(chatItem.Message);
                                }
                            }

                            break;
                        }
                }

                _isChatLocationLongPressed = false;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("ChatPage - HandleChatLocationOptions ERROR: " + e.Message);
                _isChatLocationLongPressed = false;
            }

        }

        /// <summary>
        /// Queued to the main thread after a UWP send. It moves the divider to EndAndExpand, forces
        /// a layout pass, then sets the divider back to End, while the chat area is left pinned at
        /// End.
        /// </summary>
        private void FixChatBoxHeightAfterSendClicked_UWP()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _chatKeyboard.ChatAreaContainer.VerticalOptions = LayoutOptions.End;
                _chatKeyboard.ChatAreaDivider.VerticalOptions = LayoutOptions.EndAndExpand;

                ForceLayout();

                _chatKeyboard.ChatAreaDivider.VerticalOptions = LayoutOptions.End;
            });
        }

        //Start Section For Chat View
        private void OnListViewItemTapped(object sender, EventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            // Clearing SelectedItem keeps no row selected after a tap. Tapping anywhere in the
            // list also closes menus and the keyboard.
            _chatKeyboard.HideAllMenusAndKeyboard();
        }

        private void OnThumbnailDownloaded(object sender, ThumbnailDownloadedEventArgs e)
        {
            // Hands the event arguments straight to the view model, which owns the item
            // collection.
            _chatViewModel.HandleThumbnailDownloaded(e);
        }

        /// <summary>
        /// A message with a URL takes priority: desktop opens it with Device.OpenUri, and other
        /// idioms push WebViewPage. Otherwise an incoming message in a group or people-nearby room
        /// opens the sender's profile. Incoming taps in one-to-one rooms and outgoing taps do
        /// nothing. Any exception shows the OpenUrlError alert, even when the failure was in the
        /// profile path.
        /// </summary>
        private async void OnChatMessageSingleTap(object sender, Point e)
        {
            _chatKeyboard.HideAllMenusAndKeyboard();

            try
            {
                ChatItemTemplate chatItem = (ChatItemTemplate)((View)sender).BindingContext;

                if (chatItem.Message.HasUrl)
                {
                    if (Device.Idiom == TargetIdiom.Desktop)
                    {
                        Device.OpenUri(new Uri(chatItem.Message.Url));
                    }
                    else
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new WebViewPage(chatItem.Message.Url));
                    }
                }
                else if (chatItem.Message.IsIncoming())
                {
                    if (_chatViewModel.ChatRoom.IsPeopleNearbyGroupChatRoom || _chatViewModel.ChatRoom.IsGroupChat)
                    {
                        // The sender is looked up first among the user's contacts by bare JID. The
                        // ContactInfoPage gets true as its second argument for a known contact,
                        // and false when the sender is found instead as a group member whose
                        // PhoneNumber equals the message's FromJidResource.
                        ElroniaContact friend = FriendManager.Instance.ContactList.Where(x => x.BareJid == chatItem.Message.FromJidBare).FirstOrDefault();
                        if (friend != null)
                        {
                            await Application.Current.MainPage.Navigation.PushAsync(new ContactInfoPage(friend, true, true, false, _chatViewModel.ChatRoom.id));
                        }
                        else
                        {
                            GroupChatMemberItem groupChatMemberItem = GroupChatManager.Instance.CurrentGroupChatMembers.Where(x => x.PhoneNumber == chatItem.Message.FromJidResource).FirstOrDefault();
                            if (groupChatMemberItem != null)
                            {
                                await Application.Current.MainPage.Navigation.PushAsync(new ContactInfoPage(groupChatMemberItem.ToElroniaContact(), false, true, false, _chatViewModel.ChatRoom.id));
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.OpenUrlError, "OK");
            }

        }

        /// <summary>
        /// Long press and right tap both route to HandleChatMessageOptions with the pressed point,
        /// so touch and mouse give the same menu.
        /// </summary>
        private void OnChatMessageLongPress(object sender, Point e)
        {
            View castedSender = (View)sender;
            HandleChatMessageOptions(castedSender, e);
        }

        private void OnChatMessageRightTap(object sender, Point e)
        {
            View castedSender = (View)sender;
            HandleChatMessageOptions(castedSender, e);
        }

        /// <summary>
        /// _isAwaitingFileOrImageToOpen is shared by image, file, video and audio taps, so only one
        /// open can be pending at a time. The image is looked up in the in-memory
        /// CurrentChatRoomChatImages, not the database that the long-press path uses.
        /// </summary>
        private async void OnChatImageFrameSingleTap(object sender, Point e)
        {
            if (_isAwaitingFileOrImageToOpen)
            {
                return;
            }

            _isAwaitingFileOrImageToOpen = true;

            try
            {
                _chatKeyboard.HideAllMenusAndKeyboard();

                ChatItemTemplate chatItem = (ChatItemTemplate)((ExtendedFrame)sender).BindingContext;
                int chatImageId = chatItem.Message.ChatImageId;

                ChatImage chatImage = ChatManager.Instance.CurrentChatRoomChatImages.Where(x => x.id == chatImageId).FirstOrDefault();

                // If the image is not in memory, an error alert is queued. The flag is cleared
                // before the early return, so the next tap can try again.
                if (chatImage == null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, "There was an error trying to open the photo", "OK");
                    });

                    _isAwaitingFileOrImageToOpen = false;
                    return;
                }
                else
                {
                    bool urlIsValid = false;
                    string url = string.Empty;

                    // The API base is prefixed only when ImageUrl does not already start with it.
                    // Example: "files/a.jpg" becomes base + "/files/a.jpg", while a URL that
                    // already begins with base + "/" is used unchanged.
                    string serverUrl = Strings.Instance.ElroniaApiUrl + "/";
                    if (chatImage.ImageUrl.StartsWith(serverUrl))
                    {
                        serverUrl = string.Empty;
                    }

                    url = serverUrl + chatImage.ImageUrl;

                    // Offline, no check is made and urlIsValid stays false, so the viewer still
                    // opens.
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        // urlIsValid is true when URLExistsAsync reports false. That branch treats
                        // the message as deleted.
                        urlIsValid = !await ElroniaAPI.URLExistsAsync(url);
                    }

                    // In the deleted branch the local small-image and image paths are blanked, the
                    // record is written back with AddChatImage, and the deleted alert is shown.
                    // All of this is queued on the main thread.
                    if (urlIsValid)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (!string.IsNullOrWhiteSpace(chatImage.SmallImageFilePath))
                            {
                                chatImage.SmallImageFilePath = string.Empty;
                            }

                            if (!string.IsNullOrWhiteSpace(chatImage.ImageFilePath))
                            {
                                chatImage.ImageFilePath = string.Empty;
                            }

                            App.ElroniaDB.AddChatImage(chatImage);
                            await Application.Current.MainPage.DisplayAlert(AppResources.Error, "This message has been deleted", "OK");
                        });
                    }
                    else
                    {
                        // Marks the view model before the viewer opens. It is set on every
                        // platform path below, including the UWP paths that do not push a page.
                        _chatViewModel.IsNavigatingForward = true;

                        // The GIF test lower-cases ImageUrl, so ".GIF" also matches. Android and
                        // iOS push ViewGifPage modally. UWP desktop uses
                        // IImageManager.OpenImage_UWP, and UWP phone the image gallery.
                        if (!string.IsNullOrWhiteSpace(chatImage.ImageUrl) && chatImage.ImageUrl.ToLower().EndsWith(".gif"))
                        {
                            switch (Device.RuntimePlatform)
                            {
                                case Device.Android:
                                    await Application.Current.MainPage.Navigation.PushModalAsync(new ViewGifPage(chatImage));
                                    break;
                                case Device.iOS:
                                    await Application.Current.MainPage.Navigation.PushModalAsync(new ViewGifPage(chatImage));
                                    break;
                                case Device.UWP:
                                    if(Device.Idiom == TargetIdiom.Desktop)
                                    {
                                        DependencyService.Get<IImageManager>().OpenImage_UWP(chatImage);
                                    }
                                    else
                                    {
                                        DependencyService.Get<ISpecificPlatformFunctions>().OpenImageGallery(_chatViewModel.ChatRoom.FriendJidBare, chatImageId);
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            switch (Device.RuntimePlatform)
                            {
                                case Device.Android:
                                    // Non-GIF images open the platform gallery, keyed by the
                                    // room's FriendJidBare and the image id.
                                    DependencyService.Get<ISpecificPlatformFunctions>().OpenImageGallery(_chatViewModel.ChatRoom.FriendJidBare, chatImageId);
                                    break;
                                case Device.iOS:
                                    DependencyService.Get<ISpecificPlatformFunctions>().OpenImageGallery(_chatViewModel.ChatRoom.FriendJidBare, chatImageId);
                                    break;
                                case Device.UWP:
                                    if(Device.Idiom == TargetIdiom.Desktop)
                                    {
                                        DependencyService.Get<IImageManager>().OpenImage_UWP(chatImage);
                                    }
                                    else
                                    {
                                        DependencyService.Get<ISpecificPlatformFunctions>().OpenImageGallery(_chatViewModel.ChatRoom.FriendJidBare, chatImageId);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatPage - OnChatImageFrameSingleTap ERROR: " + ex.Message);
            }

            // Placed after the catch, so the flag is cleared even when an exception was logged.
            _isAwaitingFileOrImageToOpen = false;
        }

        private void OnChatImageFrameLongPress(object sender, Point e)
        {
            View castedSender = (View)sender;
            HandleChatImageOptions(castedSender, e);
        }

        private void OnChatImageFrameRightTap(object sender, Point e)
        {
            View castedSender = (View)sender;
            HandleChatImageOptions(castedSender, e);
        }

        /// <summary>
        /// Uses the same URL-existence check as images. A file that still exists is downloaded with
        /// DownloadChatFile. Android opens PDFs in WebViewPage(fullPath, true, true) and images in
        /// WebViewPage(fullPath). Everything else, and every file on iOS and UWP, goes to
        /// IFileIO.OpenFile.
        /// </summary>
        private async void OnChatFileFrameSingleTap(object sender, Point e)
        {
            if (_isAwaitingFileOrImageToOpen)
            {
                return;
            }

            _isAwaitingFileOrImageToOpen = true;

            try
            {
                //Hide all elements and Keyboard
                _chatKeyboard.HideAllMenusAndKeyboard();

                ChatItemTemplate chatItem = (ChatItemTemplate)((ExtendedFrame)sender).BindingContext;

                //Try Download File
                ChatFile chatFile = ChatManager.Instance.CurrentChatRoomChatFiles.Where(x => x.id == chatItem.Message.ChatImageId).FirstOrDefault();

                // A file missing from CurrentChatRoomChatFiles is skipped silently, unlike the
                // image path, which shows an alert.
                if (chatFile != null)
                {
                    bool urlIsValid = false;
                    string url = string.Empty;

                    string serverUrl = Strings.Instance.ElroniaApiUrl + "/";
                    if (chatFile.FileUrl.StartsWith(serverUrl))
                    {
                        serverUrl = string.Empty;
                    }

                    url = serverUrl + chatFile.FileUrl;

                    if (CrossConnectivity.Current.IsConnected)
                    {
                        urlIsValid = !await ElroniaAPI.URLExistsAsync(url);
                    }

                    if (urlIsValid)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (!string.IsNullOrWhiteSpace(chatFile.FilePath))
                            {
                                chatFile.FilePath = string.Empty;
                            }

                            if (!string.IsNullOrWhiteSpace(chatFile.ThumbnailURL))
                            {
                                chatFile.ThumbnailURL = string.Empty;
                            }

                            App.ElroniaDB.AddChatFile(chatFile);
                            await Application.Current.MainPage.DisplayAlert(AppResources.Error, "This message has been deleted", "OK");
                        });
                    }
                    else
                    {
                        // Opening happens only when DownloadChatFile returns true and FilePath is
                        // non-blank afterwards. Otherwise the tap ends without a message.
                        if (await ChatManager.Instance.DownloadChatFile(chatFile))
                        {
                            if (!string.IsNullOrWhiteSpace(chatFile.FilePath))
                            {
                                if (chatFile.FileType == ChatFileType.PDF && Device.RuntimePlatform == Device.Android)
                                {
                                    // IFileManager turns the stored relative FilePath into a full
                                    // path before it is handed to the web view.
                                    string fullPath = DependencyService.Get<IFileManager>().GetFullFilePath(chatFile.FilePath);
                                    await Application.Current.MainPage.Navigation.PushAsync(new WebViewPage(fullPath, true, true));
                                }
                                else if (chatFile.FileType == ChatFileType.Image && Device.RuntimePlatform == Device.Android)
                                {
                                    string fullPath = DependencyService.Get<IFileManager>().GetFullFilePath(chatFile.FilePath);
                                    await Application.Current.MainPage.Navigation.PushAsync(new WebViewPage(fullPath));
                                }
                                else
                                {
                                    DependencyService.Get<IFileIO>().OpenFile(chatFile.FilePath);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatPage - OnChatFileFrameSingleTap ERROR: " + ex.Message);
            }

            _isAwaitingFileOrImageToOpen = false;
        }

        private void OnChatFileFrameLongPress(object sender, Point e)
        {
            View castedSender = (View)sender;
            HandleChatFileOptions(castedSender, e);
        }

        private void OnChatFileFrameRightTap(object sender, Point e)
        {
            View castedSender = (View)sender;
            HandleChatFileOptions(castedSender, e);
        }

        /// <summary>
        /// Videos run the same deleted check as files, but a video that still exists is not
        /// downloaded here. VideoPlayerWebViewPage is pushed with animation and given the ChatFile.
        /// </summary>
        private async void OnChatVideoFrameSingleTap(object sender, Point e)
        {
            if (_isAwaitingFileOrImageToOpen)
            {
                return;
            }

            _isAwaitingFileOrImageToOpen = true;

            try
            {
                //Hide all elements and Keyboard
                _chatKeyboard.HideAllMenusAndKeyboard();

                ChatItemTemplate chatItem = (ChatItemTemplate)((ExtendedFrame)sender).BindingContext;

                //Try Download File
                ChatFile chatVideo = ChatManager.Instance.CurrentChatRoomChatFiles.Where(x => x.id == chatItem.Message.ChatImageId).FirstOrDefault();

                if (chatVideo != null)
                {
                    bool urlIsValid = false;
                    string url = string.Empty;

                    string serverUrl = Strings.Instance.ElroniaApiUrl + "/";
                    if (chatVideo.FileUrl.StartsWith(serverUrl))
                    {
                        serverUrl = string.Empty;
                    }

                    url = serverUrl + chatVideo.FileUrl;

                    if (CrossConnectivity.Current.IsConnected)
                    {
                        urlIsValid = !await ElroniaAPI.URLExistsAsync(url);
                    }

                    if (urlIsValid)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (!string.IsNullOrWhiteSpace(chatVideo.FilePath))
                            {
                                chatVideo.FilePath = string.Empty;
                            }

                            if (!string.IsNullOrWhiteSpace(chatVideo.ThumbnailURL))
                            {
                                chatVideo.ThumbnailURL = string.Empty;
                            }

                            App.ElroniaDB.AddChatFile(chatVideo);
                            await Application.Current.MainPage.DisplayAlert(AppResources.Error, "This message has been deleted", "OK");
                        });
                    }
                    else
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new VideoPlayerWebViewPage(chatVideo),true);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatPage - OnChatVideoFrameSingleTap ERROR: " + ex.Message);
            }

            _isAwaitingFileOrImageToOpen = false;
        }

        /// <summary>
        /// Video long presses and right taps reuse the file menu, which on iOS is the only case
        /// that includes Save.
        /// </summary>
        private void OnChatVideoFrameLongPress(object sender, Point e)
        {
            View castedSender = (View)sender;
            HandleChatFileOptions(castedSender, e);
        }

        private void OnChatVideoFrameRightTap(object sender, Point e)
        {
            View castedSender = (View)sender;
            HandleChatFileOptions(castedSender, e);
        }

        /// <summary>
        /// Toggles playback for one audio message. If any clip is loading or playing and this item
        /// is not the one Playing, the tap is ignored. A clip with no FilePath is downloaded first.
        /// Example: a first tap on a new clip sets Loading, downloads, then starts and sets
        /// Playing. The next tap sees Playing and stops, setting NotPlaying.
        /// </summary>
        private async void OnChatAudioPlayButtonClick(object sender, EventArgs e)
        {
            if (_isAwaitingFileOrImageToOpen)
            {
                return;
            }

            _isAwaitingFileOrImageToOpen = true;

            try
            {
                //Hide all elements and Keyboard
                _chatKeyboard.HideAllMenusAndKeyboard();

                ChatItemTemplate chatItem = (ChatItemTemplate)((View)sender).BindingContext;

                // IsMediaLoadingOrPlaying is one flag for the whole view model, so only the item
                // that is currently Playing can respond while it is set.
                if(_chatViewModel.IsMediaLoadingOrPlaying && chatItem.MediaState != ChatMediaState.Playing)
                {
                    _isAwaitingFileOrImageToOpen = false;
                    return;
                }

                // Null entries in CurrentChatRoomChatFiles are skipped by the filter.
                ChatFile chatAudio = ChatManager.Instance.CurrentChatRoomChatFiles.Where(x => x != null && x.id == chatItem.Message.ChatImageId).FirstOrDefault();

                bool didDownloadForFirstTime = false;

                string url = string.Empty;
                string serverUrl = Strings.Instance.ElroniaApiUrl + "/";
                if (chatAudio.FileUrl.StartsWith(serverUrl))
                {
                    serverUrl = string.Empty;
                }

                url = serverUrl + chatAudio.FileUrl;

                if (chatAudio != null)
                {
                    //Check to see if file is rendered
                    bool urlIsValid = false;

                    if (CrossConnectivity.Current.IsConnected)
                    {
                        urlIsValid = !await ElroniaAPI.URLExistsAsync(url);
                    }

                    if (urlIsValid)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (!string.IsNullOrWhiteSpace(chatAudio.FilePath))
                            {
                                chatAudio.FilePath = string.Empty;
                            }

                            if (!string.IsNullOrWhiteSpace(chatAudio.ThumbnailURL))
                            {
                                chatAudio.ThumbnailURL = string.Empty;
                            }

                            App.ElroniaDB.AddChatFile(chatAudio);
                            await Application.Current.MainPage.DisplayAlert(AppResources.Error, "This message has been deleted", "OK");
                        });
                    }
                    else
                    {
                        //Download the file
                        if (string.IsNullOrWhiteSpace(chatAudio.FilePath))
                        {
                            // The busy flag and Loading state are set before the download starts,
                            // so taps on other clips are ignored while it runs.
                            _chatViewModel.IsMediaLoadingOrPlaying = true;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                chatItem.MediaState = ChatMediaState.Loading;
                            });

                            await chatAudio.DownloadFileAsync();
                            // Marks that this tap downloaded the file, so playback starts below
                            // even though MediaState is Loading rather than NotPlaying.
                            didDownloadForFirstTime = true;
                        }

                        // A path that is still blank after the download attempt means there is
                        // nothing to play. The busy flag and state are reset, and a read error is
                        // shown.
                        if (string.IsNullOrWhiteSpace(chatAudio.FilePath))
                        {
                            _chatViewModel.IsMediaLoadingOrPlaying = false;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                chatItem.MediaState = ChatMediaState.NotPlaying;
                                Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.FileReadError, "OK");
                            });
                        }
                        else
                        {
                            if (chatItem.MediaState == ChatMediaState.NotPlaying || didDownloadForFirstTime)
                            {
                                _chatViewModel.IsMediaLoadingOrPlaying = true;
                                // The finished handler is attached before playback starts, and it
                                // is detached only when the user stops playback by tapping again.
                                _chatViewModel.AudioManager.AudioPlayer.OnFinishedPlaying += AudioPlayer_OnFinishedPlaying;
                                await _chatViewModel.AudioManager.StartPlayingAudio(chatAudio);

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    chatItem.MediaState = ChatMediaState.Playing;
                                });
                            }
                            else if (chatItem.MediaState == ChatMediaState.Playing)
                            {
                                _chatViewModel.IsMediaLoadingOrPlaying = false;
                                _chatViewModel.AudioManager.AudioPlayer.OnFinishedPlaying -= AudioPlayer_OnFinishedPlaying;
                                _chatViewModel.AudioManager.StopPlayingAudio();

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    chatItem.MediaState = ChatMediaState.NotPlaying;
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatPage - OnChatAudioPlayButtonClick ERROR: " + ex.ToString());
            }

            _isAwaitingFileOrImageToOpen = false;
        }

        /// <summary>
        /// Clears the shared busy flag, then resets the first item whose message ChatImageId equals
        /// the finished file's id back to NotPlaying on the main thread. If no such item exists,
        /// only the flag changes.
        /// </summary>
        private void AudioPlayer_OnFinishedPlaying(object sender, ChatFile chatFile)
        {
            try
            {
                _chatViewModel.IsMediaLoadingOrPlaying = false;
                ChatItemTemplate chatItem = _chatViewModel.ChatItemCollection.Where(x => x != null
                                                                                         && x.Message != null
                                                                                         && x.Message.ChatImageId == chatFile.id)
                                                                             .FirstOrDefault();

                if (chatItem != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        chatItem.MediaState = ChatMediaState.NotPlaying;
                    });
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatPage - AudioPlayer_OnFinishedPlaying ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Audio long presses and right taps reuse the file menu: Save and Delete on Android and
        /// UWP, and only Delete on iOS.
        /// </summary>
        private void OnChatAudioFrameLongPress(object sender, Point e)
        {
            View castedSender = (View)sender;
            HandleChatFileOptions(castedSender, e);
        }

        private void OnChatAudioFrameRightTap(object sender, Point e)
        {
            View castedSender = (View)sender;
            HandleChatFileOptions(castedSender, e);
        }

        /// <summary>
        /// Asks for when-in-use location permission first, and does nothing if it is refused. The
        /// address comes from FileInfomation, the ChatLocation object from the message JSON, and
        /// the coordinates from the message's own latitude and longitude fields.
        /// </summary>
        private async void OnChatLocationFrameSingleTap(object sender, Point e)
        {
            try
            {
                //Hide all elements and Keyboard
                _chatKeyboard.HideAllMenusAndKeyboard();

                bool hasPermission = await PermissionManager.CheckPermission<Permissions.LocationWhenInUse>(AppResources.AllowAccessLocation);
                if (hasPermission)
                {
                    ChatItemTemplate chatItem = (ChatItemTemplate)((View)sender).BindingContext;
                    string addressName = chatItem.Message.FileInfomation;

                    ChatLocation chatLocation = Newtonsoft.Json.JsonConvert.DeserializeObject<ChatLocation>(chatItem.Message.Message);
                    double latitude = chatItem.Message.LocationLatitude;
                    double longtitude = chatItem.Message.LocationLongtitude;

                    if (!string.IsNullOrWhiteSpace(addressName))
                    {
                        try
                        {
                            // The header is first looked for with a trailing newline, then without
                            // one. If found, the location is marked live and the address becomes
                            // the text after the last header. Example: "Live Location\nAbc" splits
                            // into "" and "Abc", giving "Abc".
                            string liveLocationHeader = "Live Location\n";
                            if(!addressName.Contains(liveLocationHeader))
                            {
                                liveLocationHeader = "Live Location";
                            }

                            if (addressName.Contains(liveLocationHeader))
                            {
                                chatLocation.isLive = true;
                                addressName = addressName.Split(new string[] { liveLocationHeader}, StringSplitOptions.None).Last();
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Instance.Log("ChatPage - OnChatLocationFrameSingleTap addressSplit ERROR: " + ex.Message);
                        }
                    }

                    // Only MapType.Google uses a page that takes a GoogleMaps Position, and
                    // MapType.Baidu has its own page. Every other value, including Default and
                    // unknown values, opens OpenStreetMapsPage with a Point of latitude and
                    // longitude.
                    switch (MapsHelper.GetMapViewToShow())
                    {
                        case Models.MapType.Apple:
                            await Application.Current.MainPage.Navigation.PushAsync(new OpenStreetMapsPage(new Point(latitude, longtitude), addressName, chatLocation));
                            break;
                        case Models.MapType.Baidu:
                            await Application.Current.MainPage.Navigation.PushAsync(new BaiduMapsPage(new Point(latitude, longtitude), addressName, chatLocation));
                            break;
                        case Models.MapType.Bing:
                            await Application.Current.MainPage.Navigation.PushAsync(new OpenStreetMapsPage(new Point(latitude, longtitude), addressName, chatLocation));
                            break;
                        case Models.MapType.Google:
                            await Application.Current.MainPage.Navigation.PushAsync(new GoogleMapViewPage(new Position(latitude, longtitude), addressName, chatLocation));
                            break;
                        case Models.MapType.OpenStreetMap:
                            await Application.Current.MainPage.Navigation.PushAsync(new OpenStreetMapsPage(new Point(latitude, longtitude), addressName, chatLocation));
                            break;
                        case Models.MapType.Default:
                        default:
                            {
                                await Application.Current.MainPage.Navigation.PushAsync(new OpenStreetMapsPage(new Point(latitude, longtitude), addressName, chatLocation));
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatPage - OnChatLocationFrameSingleTap ERROR: " + ex.ToString());
            }
        }

        private void OnChatLocationFrameLongPress(object sender, Point e)
        {
            View castedSender = (View)sender;
            HandleChatLocationOptions(castedSender, e);
        }

        private void OnChatLocationFrameRightTap(object sender, Point e)
        {
            View castedSender = (View)sender;
            HandleChatLocationOptions(castedSender, e);
        }

        /// <summary>
        /// Opens the bound message's Url: externally on desktop, or in a pushed WebViewPage on
        /// other idioms. A failure, such as a malformed Url rejected by the Uri constructor, is
        /// logged and shown as the OpenUrlError alert.
        /// </summary>
        private async void OnUrlTapped(object sender, EventArgs e)
        {
            try
            {
                //Hide all elements and Keyboard
                _chatKeyboard.HideAllMenusAndKeyboard();

                ChatItemTemplate chatItem = (ChatItemTemplate)((View)sender).BindingContext;
                string url = chatItem.Message.Url;

                if (Device.Idiom == TargetIdiom.Desktop)
                {
                    Device.OpenUri(new Uri(url));
                }
                else
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new WebViewPage(url));
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatPage - OnUrlTapped ERROR: " + ex.Message);

                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.OpenUrlError, "OK");
            }
        }

        /// <summary>
        /// Stores the keyboard height for the resize code. Only iOS and UWP resize here. Non-iOS
        /// platforms scroll now, queued through the dispatcher, while iOS waits for KeyboardDidShow
        /// to scroll.
        /// </summary>
        private void OnKeyboardShowing(object sender, double e)
        {
            _isKeyboardShowing = true;
            _keyboardHeight = e;

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    ResizeScreen(true);
                    break;
                case Device.UWP:
                    ResizeScreen(true);
                    break;
            }

            if (Device.RuntimePlatform != Device.iOS)
            {
                ScrollToChatItem(null, false, false, false);
            }
        }

        /// <summary>
        /// Acts only after a matching KeyboardShowing. It clears the one-scroll allowance and
        /// restores the list height on iOS and UWP.
        /// </summary>
        private void OnKeyboardHiding(object sender, EventArgs e)
        {
            if (_isKeyboardShowing)
            {
                _isKeyboardShowing = false;
                _didScrollAfterKeyboardAppeared = false;

                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        ResizeScreen(false);
                        break;
                    case Device.UWP:
                        ResizeScreen(false);
                        break;
                }
            }

        }

        /// <summary>
        /// Subscribed only on iOS. It passes the height to the editor and then does the scroll that
        /// OnKeyboardShowing skips on iOS.
        /// </summary>
        private void OnKeyboardDidShow(object sender, double e)
        {
            _chatKeyboard.ChatBoxEditor.OnKeyboardAppeared(e);

            ScrollToChatItem(null, false, false, false);
        }

        /// <summary>
        /// This and the next four handlers forward the extras-menu buttons to the view model with
        /// no page state involved.
        /// </summary>
        private void OnPhotosButtonTapped(object sender, EventArgs e)
        {
            _chatViewModel.HandlePhotosButtonTapped();
        }

        private void OnCameraButtonTapped(object sender, EventArgs e)
        {
            _chatViewModel.HandleCameraButtonTapped();
        }

        private void OnFileButtonTapped(object sender, EventArgs e)
        {
            _chatViewModel.HandleFileButtonTapped();
        }

        private void OnVideoButtonTapped(object sender, EventArgs e)
        {
            _chatViewModel.HandleVideoButtonTapped();
        }

        private void OnLocationButtonTapped(object sender, EventArgs e)
        {
            _chatViewModel.HandleLocationButtonTapped();
        }

        /// <summary>
        /// One button both starts and stops recording. Stopping here passes false, so the clip is
        /// sent rather than cancelled.
        /// </summary>
        private void OnRecordAudioButtonClicked(object sender, EventArgs e)
        {
            try
            {
                if (_chatViewModel.AudioManager.IsCurrentlyRecording)
                {
                    StopRecordingAudio(false);
                }
                else
                {
                    StartRecordingAudio();
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatPage - OnRecordAudioButtonClicked ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Tapping the recording label cancels the clip. It does nothing when no recording is
        /// running.
        /// </summary>
        private void OnCancelRecordingAudioElementClicked(object sender, Point e)
        {
            try
            {
                if (_chatViewModel.AudioManager.IsCurrentlyRecording)
                {
                    StopRecordingAudio(true);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("Chatpage - OnCancelRecordingAudioElementClicked ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Each recording gets a fresh message id. Only when StartRecording reports success is the
        /// label shown, the keyboard told, and a 60-second one-shot timer started. Otherwise an
        /// error toast appears.
        /// </summary>
        private async void StartRecordingAudio()
        {
            try
            {
                string thisCurrentAudioRecordingId = Utils.GenerateChatMessageID();
                if (await _chatViewModel.AudioManager.StartRecording(thisCurrentAudioRecordingId))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            // Adding the label to the list grid places it over the messages, since
                            // both share the grid's single cell. It then scales up over 150 ms.
                            _chatListContainer.Children.Add(_recordingVoiceLabel);
                            await _recordingVoiceLabel.ScaleTo(1, 150);

                            _chatKeyboard.StartedRecordingAudio();
                        }
                        catch { }
                    });

                    // The timer stops the recording only if the same id is still current. Example:
                    // A starts at 0 s and is stopped at 10 s, then B starts at 20 s. At 60 s, A's
                    // timer sees B's id and leaves B running.
                    Device.StartTimer(TimeSpan.FromSeconds(60), () => {
                        try
                        {
                            if (_chatViewModel.AudioManager.CurrentAudioRecordingID == thisCurrentAudioRecordingId)
                            {
                                StopRecordingAudio(false);
                            }
                        }
                        catch { }
                        return false;
                    });
                }
                else
                {
                    LogManager.Instance.Log("ChatViewModel - StartRecordingAudio - startedRecording = false, showing 'Error' toast");
                    DeviceControlManager.Instance.ShowToast(AppResources.Error, 2);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatPage - StartRecordingAudio ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Always awaits StopRecording first. A cancel shows the cancelled toast whatever file came
        /// back. A null file or blank path shows the unable-to-record toast. Otherwise the clip is
        /// sent to the room with its duration and a random file name. The label and keyboard are
        /// then restored in every case.
        /// </summary>
        private async void StopRecordingAudio(bool didCancel)
        {
            try
            {
                AudioFile audioFile = await _chatViewModel.AudioManager.StopRecording();

                if (didCancel)
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.RecordingCancelled, 2);
                }
                else if (audioFile == null || string.IsNullOrWhiteSpace(audioFile.FilePath))
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.UnableToRecordAudio, 2);
                }
                else
                {
                    // Wraps the recorded path in FileResult and passes the duration in
                    // milliseconds, two empty strings, and a generated random file name.
                    ChatManager.Instance.SendFile(new FileResult(audioFile.FilePath),
                        _chatViewModel.ChatRoom,
                        audioFile.DurationMS,
                        string.Empty,
                        string.Empty,
                        Utils.GenerateRandomFileName(""));
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // Removal and scale reset happen on the main thread after the stop
                        // finishes, so the next start can animate the label from .1 again.
                        _chatListContainer.Children.Remove(_recordingVoiceLabel);
                        _recordingVoiceLabel.Scale = .1;

                        _chatKeyboard.StoppedRecordingAudio();
                    }
                    catch { }
                });
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatPage - OnAudioButtonLongPressEnd ERROR: " + ex.ToString());
            }
        }

        private void OnAudioButtonLongPressStart(object sender, Point e)
        {
        }

        private void OnAudioButtonLongPressEnd(object sender, Point e)
        {
        }

        private void OnAudioButtonPressStart(object sender, EventArgs e)
        {
        }

        private void OnAudioButtonPressEnd(object sender, EventArgs e)
        {
        }

        private void OnUserProfileButtonTapped(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// _didClickSend is set before the blank check, so a blank send still sets it, and
        /// ResizeScreen clears it. Blank or whitespace text is not sent and the composer keeps it.
        /// Otherwise the text is sent with the chat subject and the composer is cleared.
        /// </summary>
        private void OnSendMessageButtonTapped(object sender, EventArgs e)
        {
            _didClickSend = true;

            try
            {
                string chatMessageToSend = _chatKeyboard.ChatBoxText;

                if (string.IsNullOrWhiteSpace(chatMessageToSend))
                {
                    return;
                }

                ChatManager.Instance.SendMessage(Strings.Instance.XmppSubjectChat,
                                                            chatMessageToSend,
                                                            _chatViewModel.ChatRoom);

                _chatKeyboard.ChatBoxText = string.Empty;

                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        // On iOS and UWP the editor is refocused after sending, unless the emoji
                        // menu is open, so typing can continue.
                        if (!_chatKeyboard.EmojiMenu.IsVisible)
                        {
                            _chatKeyboard.ChatBoxEditor.Focus();
                        }
                        break;
                    case Device.UWP:
                        // UWP first corrects the composer layout after the text is cleared, then
                        // applies the same refocus rule.
                        FixChatBoxHeightAfterSendClicked_UWP();

                        if (!_chatKeyboard.EmojiMenu.IsVisible)
                        {
                            _chatKeyboard.ChatBoxEditor.Focus();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatPage - OnSendMessageButtonTapped ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Only UWP treats Completed (the editor's submit) as a send, queued on the main thread
        /// with a null EventArgs. The iOS case does nothing, and Android has no case.
        /// </summary>
        private void OnChatBoxCompleted(object sender, EventArgs e)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    break;
                case Device.UWP:
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        OnSendMessageButtonTapped(this, null);
                    });
                    break;
            }
        }

        private void OnKeyboardOrMenuChanged(object sender, EventArgs e)
        {
            // Scrolls to the newest item whenever the keyboard or a menu changes. It is queued to
            // the main thread with the platform delay, and is subject to the
            // one-scroll-per-keyboard rule.
            ScrollToChatItem(null, false, false, true);
        }

        /// <summary>
        /// On iOS the editor container returns to automatic height (-1) while the reported height
        /// is below the editor's MaxHeight and the container has a height, and is fixed at
        /// MaxHeight otherwise. Example for the list: 800 page − 300 keyboard − 60 container − 8 =
        /// 432. UWP subtracts the chat area's measured height instead.
        /// </summary>
        private void OnChatBoxHeightChanged(object sender, double containerHeight)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    if (containerHeight < _chatKeyboard.ChatBoxEditor.MaxHeight && _chatKeyboard.ChatBoxEditorContaineriOS.Height > -1)
                    {
                        _chatKeyboard.ChatBoxEditorContaineriOS.HeightRequest = -1;
                    }
                    else
                    {
                        _chatKeyboard.ChatBoxEditorContaineriOS.HeightRequest = _chatKeyboard.ChatBoxEditor.MaxHeight;
                    }
                    _chatListContainer.HeightRequest = _pageContainer.Height - _keyboardHeight - containerHeight - 8;
                    break;
                case Device.UWP:
                    _chatListContainer.HeightRequest = _pageContainer.Height - _keyboardHeight - _chatKeyboard.ChatAreaContainer.Height;
                    break;
            }

            // Runs on every platform, including Android where no height is changed, so the last
            // message stays in view as the composer grows.
            ScrollToChatItem(null, false, false, false);
        }

        /// <summary>
        /// Only an Add at the end of the list scrolls. Example: 20 items and a new one at index 20
        /// gives Count 21 = 20 + 1, so it scrolls. Older messages inserted at index 0 into 40 items
        /// give 40 ≠ 1, so it does not.
        /// </summary>
        private void OnChatMessageListCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.Action == NotifyCollectionChangedAction.Add
                                        && ((IEnumerable<object>)sender).Count() == e.NewStartingIndex + 1)
                {
                    bool shouldDelay = true;
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        shouldDelay = false;
                    }
                    // forceScroll bypasses the one-scroll-per-keyboard limit so new messages
                    // always come into view. Android skips the delay, and the scroll runs on the
                    // thread that raised the event.
                    ScrollToChatItem(null, true, true, shouldDelay, true);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Does nothing until the first scroll has finished, or while older messages are loading.
        /// Rows without a message are only marked as appeared. A new row that is the last message
        /// triggers a forced scroll. The first row in the collection starts loading older messages.
        /// </summary>
        private void OnListViewItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (!_chatViewModel.MessageListHelper.DidFinishInitialScroll)
            {
                return;
            }

            try
            {
                ChatItemTemplate item = (ChatItemTemplate)e.Item;

                if (item == null)
                {
                    return;
                }

                if (item.Message == null)
                {
                    item.HasAppeared = true;
                    return;
                }

                if (_chatViewModel.MessageListHelper.IsAwaitingLoadingOlderMessages)
                {
                    return;
                }

                //Scroll to new chats items
                if (!item.HasAppeared)
                {
                    item.HasAppeared = true;

                    //Scroll to bottom
                    ChatItemTemplate lastChatItem = _chatMessageListView.ItemsSource.Cast<ChatItemTemplate>().Where(x => x != null && x.Message != null).LastOrDefault();
                    if (lastChatItem != null && lastChatItem.Message.id == item.Message.id)
                    {
                        ScrollToChatItem(lastChatItem, true, true, true);
                    }
                }

                //Check to see if it's the first message and needs to load older messages
                if (item == _chatViewModel.ChatItemCollection.ElementAt(0))
                {
                    _chatViewModel.MessageListHelper.CurrentFirstMessage = item;
                    _chatViewModel.LoadOlderMessages();
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Runs HandleScroll directly when the caller says it is already on the main thread, and
        /// otherwise queues it with BeginInvokeOnMainThread. The optional forceScroll is passed
        /// through unchanged.
        /// </summary>
        private void ScrollToChatItem(ChatItemTemplate chatItem, bool shouldAnimate, bool isOnMainThread, bool shouldDelay, bool forceScroll = false)
        {
            if(isOnMainThread)
            {
                HandleScroll(chatItem, shouldAnimate, shouldDelay, forceScroll);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    HandleScroll(chatItem, shouldAnimate, shouldDelay, forceScroll);
                });
            }
        }

        /// <summary>
        /// A null item means the last Message or NotFriend row. While the keyboard is up, only the
        /// first unforced scroll runs. Android scrolls with MakeVisible and the requested
        /// animation, iOS with MakeVisible and never animated, and UWP to End. The first completed
        /// scroll marks the initial scroll as done.
        /// </summary>
        private async void HandleScroll(ChatItemTemplate chatItem, bool shouldAnimate, bool shouldDelay, bool forceScroll)
        {
            try
            {
                if (chatItem == null)
                {
                    chatItem = _chatMessageListView.ItemsSource.Cast<ChatItemTemplate>().Where(x => x.Type == ChatItemTemplateType.Message || x.Type == ChatItemTemplateType.NotFriend).LastOrDefault();
                }

                if (chatItem != null)
                {
                    if (!forceScroll && _isKeyboardShowing)
                    {
                        if (_didScrollAfterKeyboardAppeared)
                        {
                            return;
                        }
                        else
                        {
                            _didScrollAfterKeyboardAppeared = true;
                        }
                    }

                    // Marking the target as appeared stops OnListViewItemAppearing from triggering
                    // a second scroll when that row comes into view.
                    chatItem.HasAppeared = true;

                    switch (Device.RuntimePlatform)
                    {
                        case Device.Android:
                            {
                                //TASK.DELAY HACK - Needed to add a delay here because when device is in Landscape Mode, it's scolling earlier than the _chatMessageListView renders, which adds too much offset for some reason
                                if (shouldDelay)
                                {
                                   await Task.Delay(150);
                                }

                                _chatMessageListView.ScrollTo(chatItem, ScrollToPosition.MakeVisible, shouldAnimate);
                            }
                            break;
                        case Device.iOS:
                            {
                                //TASK.DELAY HACK - Needed to add a delay here because when device is in Landscape Mode, it's scolling earlier than the _chatMessageListView renders, which adds too much offset for some reason
                                if (shouldDelay)
                                {
                                    await Task.Delay(150);
                                }

                                _chatMessageListView.ScrollTo(chatItem, ScrollToPosition.MakeVisible, false);
                                break;
                            }
                        case Device.UWP:
                            {

                                //TASK.DELAY HACK - Needed to add a delay here to make the _chatMessageListView render all the rows first 
                                if (shouldDelay)
                                {
                                    await Task.Delay(500);
                                }

                                _chatMessageListView.ScrollTo(chatItem, ScrollToPosition.End, shouldAnimate);
                                break;
                            }
                    }


                    // This is the only place that sets DidFinishInitialScroll. It also records the
                    // first Message-type item as CurrentFirstMessage, which older-message loading
                    // uses.
                    if (!_chatViewModel.MessageListHelper.DidFinishInitialScroll)
                    {
                        _chatViewModel.MessageListHelper.DidFinishInitialScroll = true;
                        _chatViewModel.MessageListHelper.CurrentFirstMessage = _chatViewModel.ChatItemCollection.Where(x => x.Type == ChatItemTemplateType.Message).FirstOrDefault();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        //End Section For Chat View

        //Start Section For Events
        private async void OnViewSingleChatInfoButtonClicked(object sender, EventArgs e)
        {
            // A known ChatRoomContact opens ContactInfoPage with true as its second argument.
            // Otherwise a contact is built from the room and opened with false. If that build
            // returns null, nothing opens. Failures are logged and shown as ViewProfileError.
            try
            {
                ElroniaContact specificContact = _chatViewModel.ChatRoomContact;
                if (specificContact == null)
                {
                    specificContact = FriendManager.Instance.CreateContactFromChatRoom(_chatViewModel.ChatRoom);

                    if (specificContact != null)
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new ContactInfoPage(specificContact, false, true, false, _chatViewModel.ChatRoom.id));
                    }
                }
                else
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new ContactInfoPage(specificContact, true, true, false, _chatViewModel.ChatRoom.id));
                }

            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatPage - ViewProfileCommand error: " + ex.ToString());
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.ViewProfileError, "OK");
            }
        }

        /// <summary>
        /// Shows a bottom action sheet with one action, chosen by the current state: ClearLocation
        /// while chatting with people nearby, StartChatting otherwise. Exceptions from either call
        /// are swallowed, so a failure gives no feedback.
        /// </summary>
        private void OnPeopleNearbyToolbarButtonClicked(object sender, EventArgs e)
        {
            var actionConfig = new Acr.UserDialogs.ActionSheetConfig();
            actionConfig.UseBottomSheet = true;

            if (GroupChatManager.Instance.IsChattingWithPeopleNearby)
            {
                actionConfig.Add(AppResources.ClearLocation, async () =>
                {
                    try
                    {
                        await GroupChatManager.Instance.StopChattingWithPeopleNearby();
                    }
                    catch(Exception ex)
                    {

                    }
                });
            }
            else
            {
                actionConfig.Add(AppResources.StartChatting, async () =>
                {
                    try
                    {
                        await GroupChatManager.Instance.StartChattingWithPeopleNearby();
                    }
                    catch (Exception ex)
                    {

                    }
                });
            }

            actionConfig.Cancel = new Acr.UserDialogs.ActionSheetOption(AppResources.Cancel);
            Acr.UserDialogs.UserDialogs.Instance.ActionSheet(actionConfig);
        }

        private async void OnViewGroupChatInfoButtonClicked(object sender, EventArgs e)
        {
            // Opens the info page for ChatManager.Instance.CurrentChatRoom rather than the view
            // model's room. The two only match while this page's room is the current one.
            await Application.Current.MainPage.Navigation.PushAsync(new GroupChatInfoPage(ChatManager.Instance.CurrentChatRoom));
        }
        //End Section For Events

        #endregion
    }
}
