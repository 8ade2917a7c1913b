/*
 * Builds the chat input bar for a chat page and the two pop-up panels below it: an emoji picker
 * and an "add extras" attachment menu. It also manages the state that moves between typing, voice
 * recording and either panel. The constructor first loads platform-specific colors, icon files and
 * sizes, then builds every view. The host page places the exposed views itself and subscribes to
 * the public events. Button handlers and the editor's focus and text events keep one mode active
 * at a time. Visibility changes run through main-thread dispatches, so they apply after the
 * calling handler returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elronia.Data;
using Elronia.Interfaces;
using Elronia.CustomRenderers;
using Elronia.Managers;
using Xamarin.Forms;
using Xamarin.Essentials;

using AppResources = Elronia.Resx.AppResources;

namespace Elronia.Templates
{
    
    /// <summary>
    /// Not a view itself; it creates plain Xamarin.Forms views and exposes them through read-only
    /// properties, so the owning page decides where ChatAreaDivider, ChatAreaContainer,
    /// MenuDivider, EmojiMenu and AddExtrasMenu go. All configuration is fixed at construction; the
    /// only runtime inputs are the public methods and the user's taps.
    /// </summary>
    public class ChatKeyboard
    {
        // Size properties
        private int CHAT_BAR_ICON_SIZE;
        private int SEND_MESSAGE_ICON_SIZE;
        private int ADD_EXTRAS_MENU_ICON_SIZE;

        // Color properties
        private Color CHAT_BAR_BACKGROUND_COLOR;
        private Color CHATBOX_PLACEHOLDER_COLOR;

        private Color ICON_COLOR;
        private Color ICON_BACKGROUND_COLOR;

        private Color EXTRAS_ICON_COLOR;
        private Color EXTRAS_ICON_BACKGROUND_COLOR;

        private Color MENU_BACKGROUND_COLOR;
        private Color CHAT_AREA_DIVIDER_COLOR;

        private Color SEND_MESSAGE_BUTTON_ICON_COLOR;
        private Color SEND_MESSAGE_BUTTON_BACKGROUND_COLOR;

        // Icon properties
        private string ICON_FONT_FAMILY = string.Empty;

        /// <summary>
        /// These are image files passed to ExtendedButton.CustomImage, except BACKSPACE_ICON, which
        /// is a font glyph. KEYBOARD_ICON also serves as the alternate face of the microphone,
        /// emoji and add-extras buttons while their mode or menu is active.
        /// </summary>
        private string KEYBOARD_ICON = string.Empty;
        private string MICROPHONE_ICON = string.Empty;
        private string EMOJI_ICON = string.Empty;
        private string ADD_EXTRAS_ICON = string.Empty;
        private string SEND_MESSAGE_ICON = string.Empty;
        private string BACKSPACE_ICON = string.Empty;

        /// <summary>
        /// Images for the large action buttons in the add-extras grid.
        /// </summary>
        private string PHOTOS_ICON = string.Empty;
        private string CAMERA_ICON = string.Empty;
        private string FILE_ICON = string.Empty;
        private string VIDEO_ICON = string.Empty;
        private string LOCATION_ICON = string.Empty;
        private string USER_PROFILE_ICON = string.Empty;

        // Misc properties
        private List<string> _emojiList;

        /// <summary>
        /// Tracks which of the add-extras and send buttons is showing: false means add-extras is
        /// shown, true means send is shown. OnChatBoxEditorTextChanged flips it only when the text
        /// goes from empty to non-empty or back.
        /// </summary>
        private bool _canSendMessage;
        /// <summary>
        /// When true, each interactive control gets its IsEnabled bound to
        /// GroupChatManagerReference.IsChattingWithPeopleNearby, so the whole bar greys out with
        /// that flag.
        /// </summary>
        private bool _isPeopleNearbyChatRoom;
        /// <summary>
        /// Read by the microphone, emoji and add-extras handlers to leave record mode. It is
        /// written inside ToggleMicrophone's main-thread dispatch, so it changes only once that
        /// queued action runs.
        /// </summary>
        private bool _isRecordAudioButtonVisible;
        private bool _isEmojiMenuVisible;
        private bool _isAddExtrasMenuVisible;
        private bool _isRecording;

        /// <summary>
        /// Evaluated at field initialisation as screen width minus 180. For example, a 400-wide
        /// screen gives 220, which the editor and the record button then use as their WidthRequest
        /// base.
        /// </summary>
        private readonly double _chatInputWidth = App.ScreenWidth - 144 - 24 - 12;

        // Event handlers
        public event EventHandler<double> ChatBoxEditorHeightChanged;
        /// <summary>
        /// Carries no text. Subscribers read ChatBoxText themselves, and OnSendMessageButtonClicked
        /// raises this event from a main-thread dispatch.
        /// </summary>
        public event EventHandler<EventArgs> SendMessageButtonClicked;
        public event EventHandler<EventArgs> PhotosButtonClicked;
        public event EventHandler<EventArgs> CameraButtonClicked;
        public event EventHandler<EventArgs> FileButtonClicked;
        public event EventHandler<EventArgs> VideoButtonClicked;
        public event EventHandler<EventArgs> LocationButtonClicked;
        public event EventHandler<EventArgs> RecordAudioButtonClicked;
        public event EventHandler<EventArgs> UserProfileButtonClicked;
        /// <summary>
        /// Raised with this as sender and null args, only when the emoji or add-extras menu is
        /// shown, never when one is hidden.
        /// </summary>
        public event EventHandler<EventArgs> KeyboardOrMenuChanged;

        public bool iOSPressedSendButton { get; set; }

        // UI Components
        private ContentView ChatAreaDividerProperty;
        public ContentView ChatAreaDivider
        {
            get { return ChatAreaDividerProperty; }
        }

        private ContentView MenuDividerProperty;
        public ContentView MenuDivider
        {
            get { return MenuDividerProperty; }
        }

        /// <summary>
        /// The horizontal chat bar; which children it holds and in what order depends on the
        /// platform (see CreateChatAreaContainer).
        /// </summary>
        private StackLayout ChatAreaContainerProperty;
        public StackLayout ChatAreaContainer
        {
            get { return ChatAreaContainerProperty; }
        }

        /// <summary>
        /// Created only on iOS, where this wrapper rather than the editor sits in the bar; it is
        /// null on other platforms.
        /// </summary>
        private ContentView ChatBoxEditorContaineriOSProperty;
        public ContentView ChatBoxEditorContaineriOS
        {
            get { return ChatBoxEditorContaineriOSProperty; }
        }

        private ChatboxEditor ChatBoxEditorProperty;
        public ChatboxEditor ChatBoxEditor
        { 
            get { return ChatBoxEditorProperty; }
        }

        /// <summary>
        /// Reads and writes the editor directly, so this is the live input text. Writing it goes
        /// through the editor's TextChanged path like typing does.
        /// </summary>
        public string ChatBoxText
        {
            get { return ChatBoxEditorProperty.Text; }
            set { ChatBoxEditorProperty.Text = value; }
        }

        private ExtendedFrame RecordAudioButtonContainerProperty;
        /// <summary>
        /// Swapped with the editor by ToggleMicrophone. Its text and colors are switched by
        /// StartedRecordingAudio and StoppedRecordingAudio.
        /// </summary>
        public ExtendedButton RecordAudioButtonProperty;

        /// <summary>
        /// Each chat bar button sits inside an ExtendedContentView container. On Android and iOS,
        /// the container's SingleTap is wired to the same handler as the inner button's Clicked.
        /// </summary>
        private ExtendedContentView MicrophoneButtonContainerProperty;
        public ContentView MicrophoneButtonContainer
        {
            get { return MicrophoneButtonContainerProperty; }
        }

        private ExtendedContentView EmojiButtonContainerProperty;
        public ContentView EmojiButtonContainer
        {
            get { return EmojiButtonContainerProperty; }
        }

        private ExtendedContentView AddExtrasButtonContainerProperty;
        public ContentView AddExtrasButtonContainer
        {
            get { return AddExtrasButtonContainerProperty; }
        }

        private ExtendedContentView SendMessageButtonContainerProperty;
        public ContentView SendMessageButtonContainer
        {
            get { return SendMessageButtonContainerProperty; }
        }

        private ExtendedButton MicrophoneButtonProperty;
        public ExtendedButton MicrophoneButton
        {
            get { return MicrophoneButtonProperty; }
        }

        private ExtendedButton EmojiButtonProperty;
        public ExtendedButton EmojiButton
        {
            get { return EmojiButtonProperty; }
        }

        private ExtendedButton AddExtrasButtonProperty;
        public ExtendedButton AddExtrasButton
        {
            get { return AddExtrasButtonProperty; }
        }

        /// <summary>
        /// Typed as View because iOS uses a SendMessageButtonWebView while Android and UWP use an
        /// ExtendedButton.
        /// </summary>
        private View SendMessageButtonProperty;
        public View SendMessageButton
        {
            get { return SendMessageButtonProperty; }
        }

        /// <summary>
        /// The outer panel the host places and the toggles show or hide. EmojiContainer, inside it,
        /// holds the scrolling emoji rows and the backspace button.
        /// </summary>
        private StackLayout EmojiMenuProperty;
        public StackLayout EmojiMenu
        {
            get { return EmojiMenuProperty; }
        }

        /// <summary>
        /// Outer panel for the attachment grid; hidden until ToggleAddExtras(true) runs.
        /// </summary>
        private StackLayout AddExtrasMenuProperty;
        public StackLayout AddExtrasMenu
        {
            get { return AddExtrasMenuProperty; }
        }

        private StackLayout EmojiContainerProperty;
        public StackLayout EmojiContainer
        {
            get { return EmojiContainerProperty; }
        }

        private StackLayout AddExtrasContainerProperty;
        public StackLayout AddExtrasContainer
        {
            get { return AddExtrasContainerProperty; }
        }

        /// <summary>
        /// Fetched once from DependencyService in the constructor; DependencyService.Get returns
        /// null when no platform implementation is registered.
        /// </summary>
        private IKeyboardVisibility KeyboardVisibilityProperty;
        public IKeyboardVisibility KeyboardVisibility
        {
            get { return KeyboardVisibilityProperty;}
        }

        private double _prevHeight;

        /// <summary>
        /// Order matters here: the flag must be set before CreateLayout because every Create*
        /// method checks it to add IsEnabled bindings.
        /// </summary>
        public ChatKeyboard(bool isPeopleNearbyChatRoom)
        {
            _isPeopleNearbyChatRoom = isPeopleNearbyChatRoom;

            KeyboardVisibilityProperty = DependencyService.Get<IKeyboardVisibility>();

            // Must precede CreateLayout; otherwise the views would be built with default colors
            // and empty icon strings.
            InitializeIconsAndColors();
            CreateLayout();
        }

        /// <summary>
        /// Drops every subscriber of all ten public events at once, so this instance stops
        /// referencing the page's handlers. After this call no event reaches any listener until the
        /// page subscribes again.
        /// </summary>
        public void ClearEventHandlers()
        {
            ChatBoxEditorHeightChanged = null;
            SendMessageButtonClicked = null;
            PhotosButtonClicked = null;
            CameraButtonClicked = null;
            FileButtonClicked = null;
            VideoButtonClicked = null;
            LocationButtonClicked = null;
            RecordAudioButtonClicked = null;
            UserProfileButtonClicked = null;
            KeyboardOrMenuChanged = null;
        }

        /// <summary>
        /// Dismisses input without changing the microphone mode: it unfocuses the editor and hides
        /// whichever menu is open. Errors are only logged.
        /// </summary>
        public void HideAllMenusAndKeyboard()
        {
            try
            {
                if (ChatBoxEditorProperty.IsFocused)
                {
                    ChatBoxEditorProperty.Unfocus();
                }

                // IsVisible reflects the state before any queued toggle has run, so calling this
                // twice in a row can queue a second identical hide, which sets the same values
                // again.
                if (AddExtrasMenu.IsVisible)
                {
                    ToggleAddExtras(false);
                }

                if (EmojiMenu.IsVisible)
                {
                    ToggleEmojis(false);
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"ChatKeyboard - HideAllMenus ERROR: {e.Message}");
            }
        }

        /// <summary>
        /// Android, iOS and UWP each get their own font, sizes and icon paths. On any other
        /// RuntimePlatform the icon strings stay empty, sizes stay 0 and MENU_BACKGROUND_COLOR
        /// keeps its default.
        /// </summary>
        private void InitializeIconsAndColors()
        {
            CHAT_AREA_DIVIDER_COLOR = Color.FromHex(Strings.Instance.ChatAreaDividerColor);
            CHAT_BAR_BACKGROUND_COLOR = Color.FromHex(Strings.Instance.ChatBarBackgroundColor);
            CHATBOX_PLACEHOLDER_COLOR = Color.FromHex(Strings.Instance.EntryPlaceholderColor);

            ICON_COLOR = Color.FromHex(Strings.Instance.ChatActionButtonImageColor);
            ICON_BACKGROUND_COLOR = Color.FromHex(Strings.Instance.ChatActionButtonBackgroundColor);

            EXTRAS_ICON_COLOR = Color.FromHex(Strings.Instance.SendMessageButtonImageColor);
            EXTRAS_ICON_BACKGROUND_COLOR = Color.FromHex(Strings.Instance.AccentColor);

            SEND_MESSAGE_BUTTON_ICON_COLOR = Color.FromHex(Strings.Instance.SendMessageButtonImageColor);
            SEND_MESSAGE_BUTTON_BACKGROUND_COLOR = Color.FromHex(Strings.Instance.SendMessageButtonBackgroundColor);

            // The first eight colors above are shared by every platform; only the menu background
            // differs, using the nav bar color on iOS.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    MENU_BACKGROUND_COLOR = Color.FromHex(Strings.Instance.ChatBarBackgroundColor);

                    ICON_FONT_FAMILY = "materialicons-regular.ttf";
                    CHAT_BAR_ICON_SIZE = 24;
                    SEND_MESSAGE_ICON_SIZE = 18;
                    ADD_EXTRAS_MENU_ICON_SIZE = 36;

                    PHOTOS_ICON = "photos2.png";
                    CAMERA_ICON = "camera.png";
                    FILE_ICON = "file3.png";
                    VIDEO_ICON = "video.png";
                    LOCATION_ICON = "location3.png";
                    USER_PROFILE_ICON = "profile.png";

                    KEYBOARD_ICON = "showkeyboard.png";
                    MICROPHONE_ICON = "microphonematerial.png";
                    EMOJI_ICON = "emojimaterial.png";
                    ADD_EXTRAS_ICON = "addextrasmaterial.png";
                    SEND_MESSAGE_ICON = "send.png";
                    // The backspace glyph differs per platform because each platform renders it
                    // with a different ICON_FONT_FAMILY.
                    BACKSPACE_ICON = "\uE14A";
                    break;
                case Device.iOS:
                    MENU_BACKGROUND_COLOR = Color.FromHex(Strings.Instance.NavBarColor);

                    ICON_FONT_FAMILY = "Ionicons";
                    CHAT_BAR_ICON_SIZE = 24;
                    SEND_MESSAGE_ICON_SIZE = 18;
                    ADD_EXTRAS_MENU_ICON_SIZE = 36;

                    PHOTOS_ICON = "images/photos.png";
                    CAMERA_ICON = "images/camera.png";
                    FILE_ICON = "images/file_1.png";
                    VIDEO_ICON = "images/video.png";
                    LOCATION_ICON = "images/location_1.png";
                    USER_PROFILE_ICON = "images/profile.png";

                    KEYBOARD_ICON = "images/show-keyboard.png";
                    MICROPHONE_ICON = "images/microphone.png";
                    EMOJI_ICON = "images/emoji.png";
                    ADD_EXTRAS_ICON = "images/add-extras.png";
                    SEND_MESSAGE_ICON = "images/send.png";
                    BACKSPACE_ICON = "\uF3BE";
                    break;
                case Device.UWP:
                    MENU_BACKGROUND_COLOR = Color.FromHex(Strings.Instance.ChatBarBackgroundColor);

                    ICON_FONT_FAMILY = "Segoe MDL2 Assets";
                    CHAT_BAR_ICON_SIZE = 24;
                    SEND_MESSAGE_ICON_SIZE = 24;
                    ADD_EXTRAS_MENU_ICON_SIZE = 36;

                    PHOTOS_ICON = "images/photos.png";
                    // On UWP the desktop idiom gets different camera and keyboard images from
                    // other idioms; every other icon is the same for both.
                    CAMERA_ICON = Device.Idiom == TargetIdiom.Desktop ? "images/webcam.png" : "images/camera.png";
                    FILE_ICON = "images/file_1.png";
                    VIDEO_ICON = "images/video.png";
                    LOCATION_ICON = "images/location_1.png";
                    USER_PROFILE_ICON = "images/profile.png";

                    KEYBOARD_ICON = Device.Idiom == TargetIdiom.Desktop ? "images/hidemenu.png" : "images/showkeyboard.png";
                    MICROPHONE_ICON = "images/microphone.png";
                    EMOJI_ICON = "images/emoji.png";
                    ADD_EXTRAS_ICON = "images/addextras.png";
                    SEND_MESSAGE_ICON = "images/sendoutline.png";
                    BACKSPACE_ICON = "\uE750";
                    break;
            }
        }

        /// <summary>
        /// Builds the dividers, then the chat bar, then both menus. The menus go last because their
        /// handlers write into ChatBoxEditorProperty, which the chat bar step creates.
        /// </summary>
        private void CreateLayout()
        {
            CreateChatAreaDivider();
            CreateMenuDivider();
            CreateChatAreaContainer();
            CreateEmojisMenu();
            CreateAddExtrasMenu();
        }

        private void CreateChatAreaDivider()
        {
            // Hairline height: 0.75 on iOS, 0.5 elsewhere; the same rule applies to MenuDivider.
            ChatAreaDividerProperty = new ContentView
            {
                HeightRequest = Device.RuntimePlatform == Device.iOS ? 0.75 : 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = CHAT_AREA_DIVIDER_COLOR
            };
        }

        private void CreateMenuDivider()
        {
            MenuDividerProperty = new ContentView
            {
                IsVisible = false,
                HeightRequest = Device.RuntimePlatform == Device.iOS ? 0.75 : 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = CHAT_AREA_DIVIDER_COLOR
            };
        }

        private void CreateChatAreaContainer()
        {
            // Spacing, padding and margin start at zero, so the buttons' own margins control all
            // gaps; iOS later adds 4 vertical padding.
            ChatAreaContainerProperty = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = CHAT_BAR_BACKGROUND_COLOR,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Spacing = 0
            };

            // The editor must be created before the switch below, because on iOS
            // CreateChatBoxEditor also builds the wrapper that gets added to the bar.
            CreateChatBoxEditor();
            CreateRecordAudioButton();

            CreateMicrophoneButtonContainer();
            CreateEmojiButtonContainer();
            CreateAddExtrasButtonContainer();
            CreateSendMessageButtonContainer();

            // Resulting order: Android is microphone, editor, record button, then emoji, extras
            // and send. iOS is the same with the editor wrapper in place of the editor. UWP is the
            // editor, then emoji, extras and send.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    ChatAreaContainerProperty.Children.Add(MicrophoneButtonContainerProperty);
                    ChatAreaContainerProperty.Children.Add(ChatBoxEditorProperty);
                    ChatAreaContainerProperty.Children.Add(RecordAudioButtonProperty);
                    break;
                case Device.iOS:
                    ChatAreaContainerProperty.Children.Add(MicrophoneButtonContainerProperty);
                    ChatAreaContainerProperty.Padding=  new Thickness(0, 4);
                    ChatAreaContainerProperty.Children.Add(ChatBoxEditorContaineriOSProperty);
                    ChatAreaContainerProperty.Children.Add(RecordAudioButtonProperty);
                    break;
                case Device.UWP:
                    // UWP puts neither the microphone container nor the record button in the bar,
                    // so record mode has no visible control there.
                    ChatAreaContainerProperty.Children.Add(ChatBoxEditorProperty);
                    break;
            }

            // The last three slots are the same on every platform. Add-extras and send share one
            // position in practice, because only one of them is visible at a time.
            ChatAreaContainerProperty.Children.Add(EmojiButtonContainerProperty);
            ChatAreaContainerProperty.Children.Add(AddExtrasButtonContainerProperty);
            ChatAreaContainerProperty.Children.Add(SendMessageButtonContainerProperty);
        }

        /// <summary>
        /// Builds the tap-to-talk button, hidden until ToggleMicrophone(true). It also builds a
        /// bordered frame that takes this button as its Content.
        /// </summary>
        private void CreateRecordAudioButton()
        {
            RecordAudioButtonProperty = new ExtendedButton
            {
                WidthRequest = _chatInputWidth - 4,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Text = AppResources.TapToTalk,
                Elevation = 0,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                IsVisible = false,
                HasLongPressEvent = true
            };

            RecordAudioButtonContainerProperty = new ExtendedFrame
            {
                Margin = new Thickness(2),
                Padding = new Thickness(0),
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                BorderColor = ICON_COLOR,
                BorderWidth = 2,
                Content = RecordAudioButtonProperty,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };

            if (_isPeopleNearbyChatRoom)
            {
                // The path resolves against the BindingContext that the button inherits once it is
                // placed on a page; this class sets no BindingContext itself.
                RecordAudioButtonProperty.SetBinding(VisualElement.IsEnabledProperty, "GroupChatManagerReference.IsChattingWithPeopleNearby");
            }

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    RecordAudioButtonProperty.BackgroundColor = CHAT_BAR_BACKGROUND_COLOR;
                    RecordAudioButtonProperty.TextColor = ICON_COLOR;
                    RecordAudioButtonProperty.HeightRequest = 40;
                    RecordAudioButtonProperty.Margin = new Thickness(0);
                    RecordAudioButtonProperty.Padding = new Thickness(4, 0, 4, 0);
                    break;
                case Device.iOS:
                    RecordAudioButtonProperty.BackgroundColor = ICON_BACKGROUND_COLOR;
                    RecordAudioButtonProperty.TextColor = ICON_COLOR;
                    RecordAudioButtonProperty.CornerRadius = 18;
                    RecordAudioButtonProperty.HeightRequest = 36;
                    RecordAudioButtonProperty.Margin = new Thickness(0);
                    RecordAudioButtonProperty.Padding = new Thickness(4, 0, 0, 0);
                    RecordAudioButtonProperty.WidthRequest += 4;
                    break;
                case Device.UWP:
                    RecordAudioButtonProperty.BackgroundColor = ICON_BACKGROUND_COLOR;
                    RecordAudioButtonProperty.TextColor = ICON_COLOR;
                    RecordAudioButtonProperty.Margin = new Thickness(8, 2, 0, 2);
                    RecordAudioButtonProperty.VerticalOptions = LayoutOptions.CenterAndExpand;
                    break;
            }

            // Forwards the button's own sender and args to RecordAudioButtonClicked; starting and
            // stopping the recording is left to subscribers.
            RecordAudioButtonProperty.Clicked += (s, e) =>
            {
                RecordAudioButtonClicked?.Invoke(s, e);
            };
        }

        /// <summary>
        /// Creates the text input, applies platform margins and line limits, and hooks the focus,
        /// text and height events that drive the menu and button state.
        /// </summary>
        private void CreateChatBoxEditor()
        {
            ChatBoxEditorProperty = new ChatboxEditor
            {
                WidthRequest = _chatInputWidth,
                Keyboard = Keyboard.Chat,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Placeholder = AppResources.ChatboxPlaceholder
            };

            if (_isPeopleNearbyChatRoom)
            {
                ChatBoxEditorProperty.SetBinding(VisualElement.IsEnabledProperty, "GroupChatManagerReference.IsChattingWithPeopleNearby");
            }

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    ChatBoxEditorProperty.Margin = new Thickness(2, 2, 2, 2);
                    ChatBoxEditorProperty.PlaceholderColor = CHATBOX_PLACEHOLDER_COLOR;
                    ChatBoxEditorProperty.MaxLines = 5;
                    break;
                case Device.iOS:
                    ChatBoxEditorProperty.Margin = new Thickness(2, 0, 2, 0);
                    ChatBoxEditorProperty.Text = "";
                    ChatBoxEditorProperty.PlaceholderColor = CHATBOX_PLACEHOLDER_COLOR;
                    ChatBoxEditorProperty.MaxLines = 10;
                    // iOS widens the editor by 8, so a 220 base becomes 228.
                    ChatBoxEditorProperty.WidthRequest += 8;

                    // On iOS the editor is wrapped in this ContentView, and ToggleMicrophone must
                    // hide and show the wrapper as well as the editor.
                    ChatBoxEditorContaineriOSProperty = new ContentView()
                    {
                        Margin = new Thickness(0),
                        Padding = new Thickness(0),
                        Content = ChatBoxEditorProperty,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                    };
                    break;
                case Device.UWP:
                    ChatBoxEditorProperty.Margin = new Thickness(4, 2, 0, 2);
                    ChatBoxEditorProperty.TextColor = Color.Black;
                    ChatBoxEditorProperty.VerticalOptions = LayoutOptions.CenterAndExpand;
                    ChatBoxEditorProperty.MaxLines = 5;
                    break;
            }

            // nameof yields the plain path "ReturnKey", so the return key type binds to that
            // property on whatever BindingContext the editor inherits, not to ChatManager.Instance
            // directly.
            ChatBoxEditorProperty.SetBinding(ChatboxEditor.ReturnTypeProperty, nameof(Managers.ChatManager.Instance.ReturnKey));
            // All four handlers stay attached for the lifetime of this object; ClearEventHandlers
            // does not detach them.
            ChatBoxEditorProperty.Focused += OnChatBoxEditorFocused;
            ChatBoxEditorProperty.Unfocused += OnChatBoxEditorUnfocused;
            ChatBoxEditorProperty.TextChanged += OnChatBoxEditorTextChanged;
            ChatBoxEditorProperty.HeightChanged += OnChatBoxEditorHeightChanged;
        }

        private void HandleChatAreaContainerResize_iOS()
        {
            double _newEditorHeight = ChatBoxEditorProperty.Height > 80.5 ? 80.5 : ChatBoxEditorProperty.Height;
            double _newChatAreaContainerHeight = _newEditorHeight + ChatBoxEditorProperty.Margin.Top + ChatBoxEditorProperty.Margin.Bottom;

            if (ChatAreaContainerProperty.Height > _newChatAreaContainerHeight)
            {
                if (_prevHeight < _newEditorHeight)
                {
                    ChatAreaContainerProperty.HeightRequest = _newChatAreaContainerHeight;
                }
                else
                {
                    ChatAreaContainerProperty.VerticalOptions = LayoutOptions.EndAndExpand;
                }
            }

            _prevHeight = _newEditorHeight;
        }

        private void CreateSendMessageButtonContainer()
        {
            // Starts hidden; OnChatBoxEditorTextChanged shows it and hides
            // AddExtrasButtonContainer when the text becomes non-empty.
            SendMessageButtonContainerProperty = new ExtendedContentView
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.End,
                Padding = new Thickness(0)
            };

            if (_isPeopleNearbyChatRoom)
            {
                SendMessageButtonContainerProperty.SetBinding(VisualElement.IsEnabledProperty, "GroupChatManagerReference.IsChattingWithPeopleNearby");
            }

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    SendMessageButtonContainerProperty.VerticalOptions = LayoutOptions.FillAndExpand;
                    // Both the container's SingleTap and the inner button's Clicked route to
                    // OnSendMessageButtonClicked.
                    SendMessageButtonContainerProperty.SingleTap += OnSendMessageButtonClicked;

                    // Android uses a 32×32 round button: corner radius 16 is half the size, and it
                    // has a light elevation.
                    SendMessageButtonProperty = new ExtendedButton
                    {
                        HorizontalContentAlignment = TextAlignment.Center,
                        VerticalContentAlignment = TextAlignment.Center,
                        TextColor = SEND_MESSAGE_BUTTON_ICON_COLOR,
                        ImageTintColor = SEND_MESSAGE_BUTTON_ICON_COLOR,
                        BackgroundColor = SEND_MESSAGE_BUTTON_BACKGROUND_COLOR,
                        BorderWidth = 0,
                        IsTabStop = false,
                        VerticalOptions = LayoutOptions.Center,
                        FontAttributes = FontAttributes.Bold,
                        CustomImage = SEND_MESSAGE_ICON,
                        WidthRequest = 32,
                        HeightRequest = 32,
                        CornerRadius = 16,
                        Margin = new Thickness(6, 8),
                        Padding = new Thickness(6),
                        Elevation = 1
                    };

                    (SendMessageButtonProperty as ExtendedButton).Clicked += OnSendMessageButtonClicked;
                    break;
                case Device.iOS:
                    SendMessageButtonContainerProperty.VerticalOptions = LayoutOptions.EndAndExpand;
                    SendMessageButtonContainerProperty.Margin = new Thickness(0, 0, 0, 4);
                    SendMessageButtonContainerProperty.SingleTap += OnSendMessageButtonClicked;

                    // iOS uses a web-view-based control built from the icon path and platform
                    // name. Taps arrive through that control's own SendMessageButtonClicked event
                    // instead of Clicked.
                    SendMessageButtonProperty = new SendMessageButtonWebView(SEND_MESSAGE_ICON, Device.iOS)
                    {
                        IsTabStop = false,
                        WidthRequest = 32,
                        HeightRequest = 32,
                        Margin = new Thickness(3, 0, 3, 0)
                    };

                    (SendMessageButtonProperty as SendMessageButtonWebView).SendMessageButtonClicked += OnSendMessageButtonClicked;
                    break;
                case Device.UWP:
                    SendMessageButtonContainerProperty.VerticalOptions = LayoutOptions.EndAndExpand;
                    SendMessageButtonContainerProperty.SingleTap += OnSendMessageButtonClicked;

                    // UWP uses a square 48×48 button with no corner radius or elevation.
                    SendMessageButtonProperty = new ExtendedButton
                    {
                        HorizontalContentAlignment = TextAlignment.Center,
                        VerticalContentAlignment = TextAlignment.Center,
                        TextColor = SEND_MESSAGE_BUTTON_ICON_COLOR,
                        ImageTintColor = SEND_MESSAGE_BUTTON_ICON_COLOR,
                        BackgroundColor = SEND_MESSAGE_BUTTON_BACKGROUND_COLOR,
                        BorderWidth = 0,
                        IsTabStop = false,
                        VerticalOptions = LayoutOptions.Center,
                        FontAttributes = FontAttributes.Bold,
                        CustomImage = SEND_MESSAGE_ICON,
                        WidthRequest = 48,
                        HeightRequest = 48,
                        Margin = new Thickness(0),
                        Padding = new Thickness(6)
                    };

                    (SendMessageButtonProperty as ExtendedButton).Clicked += OnSendMessageButtonClicked;
                    break;
            }

            // The IsEnabled binding is set on both the container and the inner button, so either
            // one being disabled blocks its own tap path.
            if (_isPeopleNearbyChatRoom)
            {
                SendMessageButtonProperty.SetBinding(VisualElement.IsEnabledProperty, "GroupChatManagerReference.IsChattingWithPeopleNearby");
            }

            SendMessageButtonContainerProperty.Content = SendMessageButtonProperty;
        }

        /// <summary>
        /// Shared builder for the microphone, emoji and add-extras buttons. It returns an icon-only
        /// button whose size depends on the platform: 36 on Android, 32 and round on iOS, 48 and
        /// square on UWP.
        /// </summary>
        private ExtendedButton CreateChatBarButton(string icon)
        {
            var button = new ExtendedButton
            {
                HorizontalContentAlignment = TextAlignment.Center,
                VerticalContentAlignment = TextAlignment.Center,
                CustomImage = icon,
                BackgroundColor = ICON_BACKGROUND_COLOR,
                TextColor = ICON_COLOR,
                BorderWidth = 0,
                IsTabStop = false
            };

            // Each chat bar button is bound here as well as its container, because the container's
            // SingleTap and the button's Clicked are separate entry points.
            if (_isPeopleNearbyChatRoom)
            {
                button.SetBinding(VisualElement.IsEnabledProperty, "GroupChatManagerReference.IsChattingWithPeopleNearby");
            }

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    button.VerticalOptions = LayoutOptions.Center;
                    button.WidthRequest = 36;
                    button.HeightRequest = 36;
                    button.ImageTintColor = ICON_COLOR;
                    button.Margin = new Thickness(1, 4);
                    button.Padding = new Thickness(0);
                    button.Elevation = 0;
                    break;
                case Device.iOS:
                    button.VerticalOptions = LayoutOptions.Center;
                    button.WidthRequest = 32;
                    button.HeightRequest = 32;
                    button.CornerRadius = 16;
                    button.Margin = new Thickness(3, 0, 3, 0);
                    button.Padding = new Thickness(4);
                    break;
                case Device.UWP:
                    button.WidthRequest = 48;
                    button.HeightRequest = 48;
                    button.CornerRadius = 0;
                    button.Margin = new Thickness(0);
                    button.Padding = new Thickness(6);
                    break;
            }

            return button;
        }

        /// <summary>
        /// Wraps the microphone button. On UWP no SingleTap is attached, and the container is not
        /// added to the bar there.
        /// </summary>
        private void CreateMicrophoneButtonContainer()
        {
            MicrophoneButtonContainerProperty = new ExtendedContentView
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };

            if (_isPeopleNearbyChatRoom)
            {
                MicrophoneButtonContainerProperty.SetBinding(VisualElement.IsEnabledProperty, "GroupChatManagerReference.IsChattingWithPeopleNearby");
            }

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    MicrophoneButtonContainerProperty.VerticalOptions = LayoutOptions.FillAndExpand;
                    MicrophoneButtonContainerProperty.SingleTap += OnMicrophoneButtonClicked;
                    break;
                case Device.iOS:
                    MicrophoneButtonContainerProperty.VerticalOptions = LayoutOptions.EndAndExpand;
                    MicrophoneButtonContainerProperty.Margin = new Thickness(0, 0, 0, 4);
                    MicrophoneButtonContainerProperty.SingleTap += OnMicrophoneButtonClicked;
                    break;
                case Device.UWP:
                    MicrophoneButtonContainerProperty.VerticalOptions = LayoutOptions.EndAndExpand;
                    break;
            }

            // The button's CustomImage is later swapped between MICROPHONE_ICON and KEYBOARD_ICON
            // by ToggleMicrophone.
            MicrophoneButtonProperty = CreateChatBarButton(MICROPHONE_ICON);
            MicrophoneButtonProperty.Clicked += OnMicrophoneButtonClicked;
            MicrophoneButtonContainerProperty.Content = MicrophoneButtonProperty;
        }

        /// <summary>
        /// Same container pattern as the microphone. ToggleEmojis swaps this button's image between
        /// EMOJI_ICON and KEYBOARD_ICON.
        /// </summary>
        private void CreateEmojiButtonContainer()
        {
            EmojiButtonContainerProperty = new ExtendedContentView()
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };

            if (_isPeopleNearbyChatRoom)
            {
                EmojiButtonContainerProperty.SetBinding(VisualElement.IsEnabledProperty, "GroupChatManagerReference.IsChattingWithPeopleNearby");
            }

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    EmojiButtonContainerProperty.VerticalOptions = LayoutOptions.FillAndExpand;
                    EmojiButtonContainerProperty.Margin = new Thickness(0, 0, 0, 0);
                    EmojiButtonContainerProperty.SingleTap += OnEmojiButtonClicked;
                    break;
                case Device.iOS:
                    EmojiButtonContainerProperty.VerticalOptions = LayoutOptions.EndAndExpand;
                    EmojiButtonContainerProperty.Margin = new Thickness(0, 0, 0, 4);
                    EmojiButtonContainerProperty.SingleTap += OnEmojiButtonClicked;
                    break;
                case Device.UWP:
                    EmojiButtonContainerProperty.VerticalOptions = LayoutOptions.EndAndExpand;
                    break;
            }

            EmojiButtonProperty = CreateChatBarButton(EMOJI_ICON);
            EmojiButtonProperty.Clicked += OnEmojiButtonClicked;
            EmojiButtonContainerProperty.Content = EmojiButtonProperty;
        }

        /// <summary>
        /// Starts with FillAndExpand; iOS and UWP then change it to EndAndExpand. It is visible
        /// from the start, being the default partner of the hidden send button.
        /// </summary>
        private void CreateAddExtrasButtonContainer()
        {
            AddExtrasButtonContainerProperty = new ExtendedContentView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };

            if (_isPeopleNearbyChatRoom)
            {
                AddExtrasButtonContainerProperty.SetBinding(VisualElement.IsEnabledProperty, "GroupChatManagerReference.IsChattingWithPeopleNearby");
            }

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    AddExtrasButtonContainerProperty.VerticalOptions = LayoutOptions.FillAndExpand;
                    AddExtrasButtonContainerProperty.SingleTap += OnAddExtrasButtonClicked;
                    break;
                case Device.iOS:
                    AddExtrasButtonContainerProperty.VerticalOptions = LayoutOptions.EndAndExpand;
                    AddExtrasButtonContainerProperty.Margin = new Thickness(0, 0, 0, 4);
                    AddExtrasButtonContainerProperty.SingleTap += OnAddExtrasButtonClicked;
                    break;
                case Device.UWP:
                    AddExtrasButtonContainerProperty.VerticalOptions = LayoutOptions.EndAndExpand;
                    break;
            }

            AddExtrasButtonProperty = CreateChatBarButton(ADD_EXTRAS_ICON);
            AddExtrasButtonProperty.Clicked += OnAddExtrasButtonClicked;
            AddExtrasButtonContainerProperty.Content = AddExtrasButtonProperty;
        }

        /// <summary>
        /// Hidden by default and given the platform menu background; ToggleEmojis controls its
        /// visibility.
        /// </summary>
        private void CreateEmojisMenu()
        {
            EmojiMenuProperty = new StackLayout
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = MENU_BACKGROUND_COLOR,
                Margin = new Thickness(0)
            };

            CreateEmojiContainer();

            EmojiMenuProperty.Children.Add(EmojiContainerProperty);
        }

        /// <summary>
        /// Lays the emoji list into at most three horizontal rows inside a horizontal ScrollView,
        /// adds a backspace button below, and wires every emoji to append its text to the editor.
        /// </summary>
        private void CreateEmojiContainer()
        {
            _emojiList = new Emojis().EmojiList;

            var numRows = 3;
            // This is ceiling division. For example, 100 emojis give 33 + 1 = 34 per row, filled
            // as 34, 34 and 32; 99 give exactly 33 per row.
            var numPerRow = (_emojiList.Count / numRows) + ((_emojiList.Count % numRows) > 0 ? 1 : 0);

            var iconSize = 48;

            EmojiContainerProperty = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin= new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0
            };

            // The height is 48 × (3 + 2) = 240, so the three rows get extra vertical room inside
            // the scroller.
            var scrollView = new ScrollView()
            {
                HeightRequest = iconSize * (numRows + 2),
                Orientation = ScrollOrientation.Horizontal
            };

            var _stackForScroll = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0)
            };

            int emojiCounter = 0;

            for (int index = 0; index < numRows; index++)
            {
                var currentStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0)
                };

                for (int innerIndex = 0; innerIndex < numPerRow; innerIndex++)
                {
                    // Stops the row early once the list runs out, which makes the last row shorter
                    // when the count does not divide by three.
                    if (emojiCounter >= _emojiList.Count)
                    {
                        break;
                    }

                    var emojiButton = new ExtendedButton
                    {
                        Text = _emojiList.ElementAt(emojiCounter),
                        FontSize = 24,
                        HorizontalContentAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalContentAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        BackgroundColor = Color.Transparent,
                        Margin = new Thickness(0),
                        Padding = new Thickness(5, 0, 5, 0),
                        Elevation = 0
                    };

                    // Each emoji button appends its own Text, read from the sender, so one shared
                    // lambda body serves every button.
                    emojiButton.Clicked += (s, e) =>
                    {
                        try
                        {
                            // The emoji is appended to the end of the text. This assignment goes
                            // through OnChatBoxEditorTextChanged, which saves the draft and shows
                            // the send button.
                            ChatBoxEditorProperty.Text += ((ExtendedButton)s).Text;
                        }
                        catch (Exception se)
                        {
                            LogManager.Instance.Log($"ChatKeyboard - OnEmojiSingleTap ERROR: {se.Message}");
                        }
                    };

                    currentStack.Children.Add(emojiButton);
                    emojiCounter++;
                }

                // Empty rows are not added. With an empty list numPerRow is 0, the first row stays
                // empty, and the loop then breaks.
                if (currentStack.Children.Count > 0)
                {
                    _stackForScroll.Children.Add(currentStack);
                }

                if (emojiCounter >= _emojiList.Count)
                {
                    break;
                }
            }

            // Right-aligned below the scroller; it shows BACKSPACE_ICON as a glyph in
            // ICON_FONT_FAMILY rather than as an image.
            var backSpaceButton = new ExtendedButton
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                HorizontalContentAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                VerticalContentAlignment = TextAlignment.Center,
                FontSize = 24,
                Text = BACKSPACE_ICON,
                WidthRequest = iconSize,
                HeightRequest = iconSize,
                FontFamily = ICON_FONT_FAMILY,
                Margin = new Thickness(0),
                Elevation = 0
            };

            // iOS uses the icon background color for this glyph, matching the iOS extras labels;
            // Android and UWP use ICON_COLOR.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    backSpaceButton.TextColor = ICON_COLOR;
                    break;
                case Device.iOS:
                    backSpaceButton.TextColor = ICON_BACKGROUND_COLOR;
                    break;
                case Device.UWP:
                    backSpaceButton.TextColor = ICON_COLOR;
                    break;
            }
            
            // Deletes either one character or a whole two-character emoji from the end of the
            // text. Every failure is only logged.
            backSpaceButton.Clicked += (s, e) =>
            {
                try
                {
                    if (string.IsNullOrEmpty(ChatBoxEditorProperty.Text))
                    {
                        return;
                    }

                    // A single remaining character cannot form a two-character emoji, so the text
                    // is simply cleared.
                    if (ChatBoxEditorProperty.Text.Length <= 1)
                    {
                        ChatBoxEditorProperty.Text = "";
                    }
                    else
                    {
                        // Takes the last two UTF-16 chars. Only list entries that are exactly two
                        // chars long can equal this tail.
                        string lastCharacter = ChatBoxEditorProperty.Text.Substring(ChatBoxEditorProperty.Text.Length - 2, 2);

                        // If no entry matches, one char is removed, so "abc" becomes "ab". If one
                        // matches, both chars are removed.
                        if (string.IsNullOrWhiteSpace(_emojiList.Where(x => x.Equals(lastCharacter)).FirstOrDefault()))
                        {
                            ChatBoxEditorProperty.Text = ChatBoxEditorProperty.Text.Substring(0, ChatBoxEditorProperty.Text.Length - 1);
                        }
                        else
                        {
                            // The text is exactly one matched emoji, so removing two chars leaves
                            // it empty.
                            if (ChatBoxEditorProperty.Text.Length == 2)
                            {
                                ChatBoxEditorProperty.Text = "";
                            }
                            else
                            {
                                ChatBoxEditorProperty.Text = ChatBoxEditorProperty.Text.Substring(0, ChatBoxEditorProperty.Text.Length - 2);
                            }
                        }
                    }
                }
                catch (Exception se)
                {
                    LogManager.Instance.Log($"ChatKeyboard - backSpaceButton clicked ERROR: {se.Message}");
                }
            };

            scrollView.Content = _stackForScroll;

            EmojiContainerProperty.Children.Add(scrollView);
            EmojiContainerProperty.Children.Add(backSpaceButton);
        }

        /// <summary>
        /// Same outer shape as EmojiMenu: hidden, bottom-aligned, with the menu background color.
        /// </summary>
        private void CreateAddExtrasMenu()
        {
            AddExtrasMenuProperty = new StackLayout
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = MENU_BACKGROUND_COLOR,
                Margin = new Thickness(0)
            };

            CreateAddExtrasContainer();

            AddExtrasMenuProperty.Children.Add(AddExtrasContainerProperty);
        }

        /// <summary>
        /// Builds a padded horizontal stack holding a 2-row, 3-column grid of large action buttons
        /// with labels. Any exception is logged with its full text, and the stack is left as built
        /// so far.
        /// </summary>
        private void CreateAddExtrasContainer()
        {
            try
            {
                AddExtrasContainerProperty = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0),
                    Padding = new Thickness(8),
                    Spacing = 0
                };

                // Both rows size to their content, and all three columns take equal star widths.
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0)
                };

                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                AddExtrasContainerProperty.Children.Add(grid);

                // Grid.Children.Add takes column then row. Photos, Camera and File fill row 0;
                // Video and Location go in row 1 at columns 0 and 1.
                grid.Children.Add(CreateExtrasAreaItemContainer(PHOTOS_ICON, false, AppResources.Photos, (s, e) =>
                {
                    PhotosButtonClicked?.Invoke(s, e);
                }), 0, 0);

                grid.Children.Add(CreateExtrasAreaItemContainer(CAMERA_ICON, false, AppResources.Camera, (s, e) =>
                {
                    CameraButtonClicked?.Invoke(s, e);
                }), 1, 0);

                grid.Children.Add(CreateExtrasAreaItemContainer(FILE_ICON, false, AppResources.File, (s, e) =>
                {
                    FileButtonClicked?.Invoke(s, e);
                }), 2, 0);

                // UWP skips Video, leaving cell (0,1) empty. Location still sits in column 1.
                if (Device.RuntimePlatform != Device.UWP)
                {
                    grid.Children.Add(CreateExtrasAreaItemContainer(VIDEO_ICON, false, AppResources.Video, (s, e) =>
                    {
                        VideoButtonClicked?.Invoke(s, e);
                    }), 0, 1);
                }

                grid.Children.Add(CreateExtrasAreaItemContainer(LOCATION_ICON, false, AppResources.Location, (s, e) =>
                {
                    LocationButtonClicked?.Invoke(s, e);
                }), 1, 1);
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"ChatKeyboard - CreateAddExtrasContainer ERROR: {e.ToString()}");
            }
        }

        /// <summary>
        /// Stacks a large action button over a caption. The binding path is passed to the button
        /// only in people-nearby rooms, and null is passed otherwise. On any exception it logs and
        /// returns null.
        /// </summary>
        private StackLayout CreateExtrasAreaItemContainer(string icon, bool useOriginalImage, string labelText, EventHandler onButtonClickedHandler)
        {
            try
            {
                var itemContainer = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Spacing = 0
                };

                if (_isPeopleNearbyChatRoom)
                {
                    itemContainer.Children.Add(CommonTemplates.CreateLargeActionButton(EXTRAS_ICON_COLOR, EXTRAS_ICON_BACKGROUND_COLOR, icon, useOriginalImage, "GroupChatManagerReference.IsChattingWithPeopleNearby", onButtonClickedHandler));
                }
                else
                {
                    itemContainer.Children.Add(CommonTemplates.CreateLargeActionButton(EXTRAS_ICON_COLOR, EXTRAS_ICON_BACKGROUND_COLOR, icon, useOriginalImage, null, onButtonClickedHandler));
                }

                itemContainer.Children.Add(CreateExtrasAreaLabel(labelText));

                return itemContainer;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"ChatKeyboard - CreateExtrasAreaItemContainer ERROR: {e.ToString()}");
                return null;
            }
        }

        /// <summary>
        /// A small centered caption whose color depends on the platform; iOS also makes it bold. It
        /// returns null after logging if construction throws.
        /// </summary>
        private Label CreateExtrasAreaLabel(string text)
        {
            try
            {
                var label = new Label()
                {
                    Text = text,
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 4, 0, 8)
                };

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        label.TextColor = ICON_COLOR;
                        break;
                    case Device.iOS:
                        label.FontAttributes = FontAttributes.Bold;
                        label.TextColor = ICON_BACKGROUND_COLOR;
                        break;
                    case Device.UWP:
                        label.TextColor = ICON_COLOR;
                        break;
                }

                return label;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"ChatKeyboard - CreateExtrasAreaLabel ERROR: {e.ToString()}");
                return null;
            }
        }

        /// <summary>
        /// Giving the editor focus closes any open menu, so the on-screen keyboard and a menu are
        /// not left open together.
        /// </summary>
        private void OnChatBoxEditorFocused(object sender, FocusEventArgs e)
        {
            if (AddExtrasMenu.IsVisible)
            {
                ToggleAddExtras(false);
            }

            if (EmojiMenu.IsVisible)
            {
                ToggleEmojis(false);
            }
        }

        private void OnChatBoxEditorUnfocused(object sender, FocusEventArgs e)
        {

        }

        private void OnChatBoxEditorHeightChanged(object sender, double containerHeight)
        {
            ChatBoxEditorHeightChanged?.Invoke(sender, containerHeight);
        }

        /// <summary>
        /// Saves every edit as the chat draft, then swaps add-extras and send only on the
        /// empty/non-empty transition tracked by _canSendMessage. A null Text throws on Length and
        /// falls into the empty catch, leaving the buttons as they were.
        /// </summary>
        private void OnChatBoxEditorTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var newText = ((ChatboxEditor)sender).Text;

                ChatManager.Instance.SetDraftText(newText);

                // Typing a further character while send is already shown changes nothing, and
                // deleting down to one character keeps send visible; only reaching length 0 swaps
                // back.
                if (_canSendMessage)
                {
                    if (newText.Length == 0)
                    {
                        AddExtrasButtonContainer.IsVisible = true;
                        SendMessageButtonContainer.IsVisible = false;
                        _canSendMessage = false;
                    }
                }
                else
                {
                    if (newText.Length > 0)
                    {
                        AddExtrasButtonContainer.IsVisible = false;
                        SendMessageButtonContainer.IsVisible = true;
                        _canSendMessage = true;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Clears focus and both menus, then toggles record mode. Entering record mode first awaits
        /// a microphone permission check, and the button appears only when that check returns true.
        /// This is async void, so all errors are caught and logged here.
        /// </summary>
        private async void OnMicrophoneButtonClicked(object sender, EventArgs e)
        {
            try
            {
                if (ChatBoxEditorProperty.IsFocused)
                {
                    ChatBoxEditorProperty.Unfocus();
                }

                if (AddExtrasMenu.IsVisible)
                {
                    ToggleAddExtras(false);
                }

                if (EmojiMenu.IsVisible)
                {
                    ToggleEmojis(false);
                }

                // Leaving record mode needs no permission, so only the show path awaits the check.
                if (_isRecordAudioButtonVisible)
                {
                    ToggleMicrophone(false);
                }
                else
                {
                    var microphoneDetails =
                        await PermissionManager.CheckPermission<Permissions.Microphone>(AppResources.AllowAccessMicrophone, "");
                    
                    if(microphoneDetails)
                    {
                        ToggleMicrophone(true);
                    }
                }
            }
            catch(Exception ex)
            {
                LogManager.Instance.Log($"ChatKeyboard - OnMicrophoneButtonClicked ERROR: {ex.Message}");
            }
        }

        /// <summary>
        /// Emoji handler: it unfocuses the editor and leaves record mode and the extras menu. It
        /// then either closes the emoji menu and refocuses the editor, or opens it.
        /// </summary>
        private void OnEmojiButtonClicked(object sender, EventArgs e)
        {
            try
            {
                if (ChatBoxEditorProperty.IsFocused)
                {
                    ChatBoxEditorProperty.Unfocus();
                }

                if (_isRecordAudioButtonVisible)
                {
                    ToggleMicrophone(false);
                }

                if (AddExtrasMenu.IsVisible)
                {
                    ToggleAddExtras(false);
                }

                // Closing the emoji menu hands input back to the keyboard by refocusing the
                // editor. The focus handler then finds the menu still visible until the queued
                // hide runs.
                if (EmojiMenu.IsVisible)
                {
                    ToggleEmojis(false);
                    ChatBoxEditorProperty.Focus();
                }
                else
                { 
                    // The show runs 200 ms after the unfocus request, on a thread-pool task. This
                    // works because ToggleEmojis dispatches its changes to the main thread itself.
                    Task.Run(async () =>
                    {
                        await Task.Delay(200);
                        ToggleEmojis(true);
                    });
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"ChatKeyboard - OnEmojiButtonClicked ERROR: {ex.Message}");
            }
        }

        /// <summary>
        /// Mirrors the emoji handler for the attachment menu, except that the menu opens
        /// immediately with no delay.
        /// </summary>
        private void OnAddExtrasButtonClicked(object sender, EventArgs e)
        {
            try
            {
                if (ChatBoxEditorProperty.IsFocused)
                {
                    ChatBoxEditorProperty.Unfocus();
                }

                if (_isRecordAudioButtonVisible)
                {
                    ToggleMicrophone(false);
                }

                if (EmojiMenu.IsVisible)
                {
                    ToggleEmojis(false);
                }

                if (AddExtrasMenu.IsVisible)
                {
                    ToggleAddExtras(false);
                    ChatBoxEditorProperty.Focus();
                }
                else
                {
                    ToggleAddExtras(true);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"ChatKeyboard - OnAddExtrasTapped ERROR: {ex.Message}");
            }
        }

        /// <summary>
        /// Both the container tap and the button click end here; subscribers are invoked on the
        /// main thread with the original sender and args.
        /// </summary>
        private void OnSendMessageButtonClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                SendMessageButtonClicked?.Invoke(sender, e);
            });
        }

        /// <summary>
        /// Swaps the editor, or its iOS wrapper, with the record button and changes the microphone
        /// icon. Everything runs in a queued main-thread action, so the flag and the views change
        /// together, after the caller returns.
        /// </summary>
        private void ToggleMicrophone(bool shouldShowRecordButton)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (shouldShowRecordButton)
                    {
                        _isRecordAudioButtonVisible = true;
                        RecordAudioButtonProperty.IsVisible = true;
                        ChatBoxEditorProperty.IsVisible = false;
                        MicrophoneButtonProperty.CustomImage = KEYBOARD_ICON;

                        // On iOS the wrapper is what sits in the bar, so hiding only the editor
                        // would leave an empty wrapper in its slot.
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            ChatBoxEditorContaineriOSProperty.IsVisible = false;
                        }
                    }
                    else
                    {
                        _isRecordAudioButtonVisible = false;
                        RecordAudioButtonProperty.IsVisible = false;
                        ChatBoxEditorProperty.IsVisible = true;
                        MicrophoneButtonProperty.CustomImage = MICROPHONE_ICON;

                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            ChatBoxEditorContaineriOSProperty.IsVisible = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log($"ChatKeyboard - OnToggleMicrophone ERROR: {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Shows or hides the emoji panel together with MenuDivider and swaps the emoji button
        /// icon. Only the show path raises KeyboardOrMenuChanged.
        /// </summary>
        private void ToggleEmojis(bool shouldShowMenu)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Hiding here also hides MenuDivider. The handlers close the other menu before
                    // opening this one, so the divider never belongs to a second open menu.
                    EmojiMenu.IsVisible = shouldShowMenu;

                    if (shouldShowMenu)
                    {
                        _isEmojiMenuVisible = true;
                        MenuDividerProperty.IsVisible = true;
                        EmojiButton.CustomImage = KEYBOARD_ICON;
                        KeyboardOrMenuChanged?.Invoke(this, null);
                    }
                    else
                    {
                        _isEmojiMenuVisible = false;
                        MenuDividerProperty.IsVisible = false;
                        EmojiButton.CustomImage = EMOJI_ICON;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log($"ChatKeyboard - ToggleEmojiButton ERROR: {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Same pattern as ToggleEmojis for the attachment menu and AddExtrasButton's icon,
        /// including the shared MenuDivider and the KeyboardOrMenuChanged event raised on show.
        /// </summary>
        private void ToggleAddExtras(bool shouldShowMenu)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    AddExtrasMenu.IsVisible = shouldShowMenu;

                    if (shouldShowMenu)
                    {
                        _isAddExtrasMenuVisible = true;
                        MenuDividerProperty.IsVisible = true;
                        AddExtrasButton.CustomImage = KEYBOARD_ICON;
                        KeyboardOrMenuChanged?.Invoke(this, null);
                    }
                    else
                    {
                        _isAddExtrasMenuVisible = false;
                        MenuDividerProperty.IsVisible = false;
                        AddExtrasButton.CustomImage = ADD_EXTRAS_ICON;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log($"ChatKeyboard - ToggleAddExtrasButton ERROR: {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Switches the record button to its "finish" text and the send button's colors, then
        /// disables every other chat bar button and container so nothing else can be tapped
        /// mid-recording. These calls do not dispatch to the main thread, so callers should invoke
        /// them there.
        /// </summary>
        public void StartedRecordingAudio()
        {
            RecordAudioButtonProperty.Text = AppResources.TapToFinishTalking;
            RecordAudioButtonProperty.TextColor = SEND_MESSAGE_BUTTON_ICON_COLOR;
            RecordAudioButtonProperty.BackgroundColor = SEND_MESSAGE_BUTTON_BACKGROUND_COLOR;
            // Both the inner control and its container are disabled, because each has its own tap
            // path into the same handler.
            SendMessageButtonProperty.IsEnabled = false;
            SendMessageButtonContainerProperty.IsEnabled = false;
            EmojiButtonProperty.IsEnabled = false;
            EmojiButtonContainerProperty.IsEnabled = false;
            MicrophoneButtonProperty.IsEnabled = false;
            MicrophoneButtonContainerProperty.IsEnabled = false;
            AddExtrasButtonProperty.IsEnabled = false;
            AddExtrasButtonContainerProperty.IsEnabled = false;
        }

        /// <summary>
        /// Counterpart of StartedRecordingAudio. It restores the tap-to-talk text and icon colors
        /// and re-enables each control that StartedRecordingAudio disabled.
        /// </summary>
        public void StoppedRecordingAudio()
        {
            RecordAudioButtonProperty.Text = AppResources.TapToTalk;
            RecordAudioButtonProperty.BackgroundColor = ICON_BACKGROUND_COLOR;
            RecordAudioButtonProperty.TextColor = ICON_COLOR;
            SendMessageButtonProperty.IsEnabled = true;
            SendMessageButtonContainerProperty.IsEnabled = true;
            EmojiButtonProperty.IsEnabled = true;
            EmojiButtonContainerProperty.IsEnabled = true;
            MicrophoneButtonProperty.IsEnabled = true;
            MicrophoneButtonContainerProperty.IsEnabled = true;
            AddExtrasButtonProperty.IsEnabled = true;
            AddExtrasButtonContainerProperty.IsEnabled = true;
        }
    }
}
