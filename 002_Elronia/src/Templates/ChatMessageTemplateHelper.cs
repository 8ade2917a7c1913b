/*
 * Builds chat-bubble views in code for Xamarin.Forms and binds them to a per-row binding context
 * that exposes a Message object and, for audio, a MediaState value. GetMessageLayout is the only
 * public builder. It assembles an optional link preview, a body chosen by MessageType, and a
 * timestamp-and-tick row into one frame, then places that frame in a horizontal row pushed to one
 * side for incoming or outgoing messages, optionally under a sender-name label. The private
 * helpers each build one of these pieces. Gestures on the pieces are re-raised through the public
 * events of the single shared instance, so every subscriber hears about every bubble built and
 * must use the sender to tell them apart.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Elronia;
using Elronia.Models;
using Elronia.Helpers;
using Elronia.CustomRenderers;
using Elronia.ValueConverters;
using Xamarin.Essentials;
using Vellaren.CustomRenderers;

namespace Elronia.Templates
{
    /// <summary>
    /// Singleton template factory; callers reach it through Instance and subscribe once to its
    /// events, which are raised for gestures on any bubble it has produced.
    /// </summary>
    public class ChatMessageTemplateHelper
    {
        /// <summary>
        /// Created eagerly when the type is first used, so the colour properties below are read
        /// from Strings.Instance at that moment and not re-read later.
        /// </summary>
        private static ChatMessageTemplateHelper _instance = new ChatMessageTemplateHelper();

        /// <summary>
        /// Private so that Instance stays the only object; every event subscription and every
        /// layout call therefore shares one set of handlers.
        /// </summary>
        private ChatMessageTemplateHelper()
        {

        }

        public static ChatMessageTemplateHelper Instance
        {
            get { return _instance; }
        }

        // Chat
        // message
        public event EventHandler<Point> ChatMessageSingleTap;
        /// <summary>
        /// Raised from the frame of a Text bubble; each gesture event below passes on the sender
        /// and the Point argument of the underlying view's gesture unchanged.
        /// </summary>
        public event EventHandler<Point> ChatMessageRightTap;
        public event EventHandler<Point> ChatMessageLongPress;
        // image
        public event EventHandler<Point> ChatImageSingleTap;
        public event EventHandler<Point> ChatImageRightTap;
        /// <summary>
        /// The image events in this group are declared alongside the frame-level ones;
        /// GetMessageLayout wires image gestures to the ChatImageFrame events.
        /// </summary>
        public event EventHandler<Point> ChatImageLongPress;
        // image frame
        public event EventHandler<Point> ChatImageFrameSingleTap;
        public event EventHandler<Point> ChatImageFrameLongPress;
        /// <summary>
        /// Image-frame events are raised from the bubble frame of Image messages; RightTap is
        /// hooked up only when running on UWP.
        /// </summary>
        public event EventHandler<Point> ChatImageFrameRightTap;
        // file frame
        public event EventHandler<Point> ChatFileFrameSingleTap;
        public event EventHandler<Point> ChatFileFrameLongPress;
        /// <summary>
        /// Raised from File bubbles; single tap and long press on every platform, right tap only on
        /// UWP.
        /// </summary>
        public event EventHandler<Point> ChatFileFrameRightTap;
        // video frame
        public event EventHandler<Point> ChatVideoSingleTap;
        public event EventHandler<Point> ChatVideoRightTap;
        public event EventHandler<Point> ChatVideoLongPress;
        public event EventHandler<Point> ChatVideoFrameSingleTap;
        public event EventHandler<Point> ChatVideoFrameLongPress;
        /// <summary>
        /// The ChatVideoFrame events are raised from Video bubbles, with right tap wired only on
        /// UWP.
        /// </summary>
        public event EventHandler<Point> ChatVideoFrameRightTap;
        // audio frame
        public event EventHandler<Point> ChatAudioSingleTap;
        public event EventHandler<Point> ChatAudioRightTap;
        public event EventHandler<Point> ChatAudioLongPress;
        /// <summary>
        /// Unlike the Point events, this one carries the Clicked arguments of the audio play
        /// button, with the button as sender, so a handler has to find the message through the
        /// button's binding context.
        /// </summary>
        public event EventHandler<EventArgs> ChatAudioPlayButtonClicked;
        public event EventHandler<Point> ChatAudioFrameSingleTap;
        public event EventHandler<Point> ChatAudioFrameLongPress;
        /// <summary>
        /// For Audio bubbles only long press is wired on every platform, and right tap only on UWP;
        /// there is no frame single tap, so taps go to the play button instead.
        /// </summary>
        public event EventHandler<Point> ChatAudioFrameRightTap;
        // location frame
        public event EventHandler<Point> ChatLocationSingleTap;
        public event EventHandler<Point> ChatLocationRightTap;
        public event EventHandler<Point> ChatLocationLongPress;
        public event EventHandler<Point> ChatLocationFrameSingleTap;
        public event EventHandler<Point> ChatLocationFrameLongPress;
        /// <summary>
        /// Location frame events come either from the bubble frame, from the Bing preview image, or
        /// from the Google map; the map variants build the Point as (latitude, longitude) rather
        /// than screen coordinates.
        /// </summary>
        public event EventHandler<Point> ChatLocationFrameRightTap;

        /// <summary>
        /// Raised with null event args when either the link-preview frame or its URL label is
        /// tapped; the sender is the tapped view.
        /// </summary>
        public event EventHandler UrlTapped;

        /// <summary>
        /// Each colour is parsed once from a hex string in Strings.Instance when the singleton is
        /// built; GroupChatNameColor is also used for the people-nearby name label.
        /// </summary>
        public Color GroupChatNameColor { get; private set; } = Color.FromHex(Strings.Instance.GroupChatNameColor);
        public Color IncomingBackgroundColor { get; private set; } = Color.FromHex(Strings.Instance.FriendMessageBackgroundColor);
        public Color IncomingTextColor { get; private set; } = Color.FromHex(Strings.Instance.FriendMessageTextColor);
        public Color IncomingTimeColor { get; private set; } = Color.FromHex(Strings.Instance.FriendMessageTimeColor);
        public Color OutgoingBackgroundColor { get; private set; } = Color.FromHex(Strings.Instance.MyMessageBackgroundColor);
        public Color OutgoingTextColor { get; private set; } = Color.FromHex(Strings.Instance.MyMessageTextColor);
        public Color OutgoingTimeColor { get; private set; } = Color.FromHex(Strings.Instance.MyMessageTimeColor);

        /// <summary>
        /// Returns a ContentView for the delivery-state icon shown beside outgoing media bubbles.
        /// For Image, Video, File and Audio its Content is bound to Message.ImageState through
        /// ChatImageStateConverter, so the icon changes as that state changes. Any other type gets
        /// an empty, unbound view.
        /// </summary>
        private ContentView GetMediaMessageStateIcon(MessageType type)
        {
            // End/Center with a margin of 10 keeps the icon vertically centred against the bubble
            // and spaced away from it in the horizontal row.
            ContentView stateIconContent = new ContentView
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = 10
            };
            switch(type)
            {
                case MessageType.Image:
                case MessageType.Video:
                case MessageType.File:
                case MessageType.Audio:
                    stateIconContent.SetBinding(ContentView.ContentProperty, new Binding
                    {
                        Path = "Message.ImageState",
                        Converter = new ChatImageStateConverter()
                    });
                    break;
            }
            return stateIconContent;
        }

        /// <summary>
        /// Builds the bottom row of every bubble: a timestamp and, for outgoing non-nearby
        /// messages, a delivery tick. Both labels go into the same single Grid cell (row 0, column
        /// 0), because Children.Add without indexes uses the first cell. The tick is end-aligned
        /// over the right side of the timestamp's area, which is why the timestamp gets a wide
        /// right margin only when the tick is shown.
        /// </summary>
        private Grid GetTimeAndCheckMarkContainer(Color timeColor, TextAlignment textAlignment, MessageType type, bool isGroupChatMessage, bool isIncoming, bool isPeopleNearbyMessage)
        {
            Grid container = new Grid()
            {
                HorizontalOptions = LayoutOptions.End,
                RowSpacing = 0,
                ColumnSpacing = 0,
            };
            // Platform padding: Android lets the row fill the bubble's height, iOS adds 2 units of
            // top spacing, and UWP clears padding and margin; other platforms keep the Grid
            // defaults.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    container.VerticalOptions = LayoutOptions.FillAndExpand;
                    container.Padding = 0;
                    container.Margin = 0;
                    break;
                case Device.iOS:
                    container.Padding = new Thickness(0, 2, 0, 0);
                    break;
                case Device.UWP:
                    container.Padding = 0;
                    container.Margin = 0;
                    break;
            }

            ColumnDefinitionCollection colDef = new ColumnDefinitionCollection
            {
                new ColumnDefinition
                {
                    Width = GridLength.Auto
                },
                new ColumnDefinition
                {
                    Width = GridLength.Auto
                }
            };
            container.ColumnDefinitions = colDef;
            // Right margin is 4 when no tick follows (incoming or people-nearby), and 20
            // otherwise. For example, an outgoing text bubble reserves 20 units at the right so
            // the 12-point tick, itself 4 units in from the edge, sits beside the time instead of
            // on top of it.
            ExtendedLabel timeLabel = new ExtendedLabel()
            {
                FontSize = 10,
                HeightRequest = 18,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(8, 0, (isIncoming|| isPeopleNearbyMessage) ? 4 : 20, 0),
                HorizontalTextAlignment = textAlignment,
                VerticalTextAlignment = TextAlignment.End,
                TextColor = timeColor,
                IgnoreCustomEvents = true,
                IsSelectable = Device.RuntimePlatform == Device.UWP && Device.Idiom == TargetIdiom.Desktop
            };
            // The timestamp text comes from Message.TimeStamp formatted by
            // ChatMessageTimeConverter, and it stays in sync with the message through the binding.
            timeLabel.SetBinding(Label.TextProperty, new Binding
            {
                Path = "Message.TimeStamp",
                Converter = new ChatMessageTimeConverter()
            });

            // The tick label has no text of its own; its glyph is bound to Message.CheckmarkIcon
            // and is drawn in an icon font chosen per platform below.
            ExtendedLabel checkmarkIconLabel = new ExtendedLabel()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.End,
                FontSize = 12,
                HeightRequest = 18,
                Margin = new Thickness(8, 0, 4, 0),
                IgnoreCustomEvents = true,
            };

            checkmarkIconLabel.SetBinding(Label.TextProperty, new Binding
            {
                Path = "Message.CheckmarkIcon"
            });

            // Tick colour follows Message.NetworkState; timeColor is handed to the converter as
            // its parameter so the converter has the timestamp colour available when choosing a
            // colour for the state.
            checkmarkIconLabel.SetBinding(Label.TextColorProperty, new Binding
            {
                Path = "Message.NetworkState",
                Converter = new ChatMessageTickColorConverter(),
                ConverterParameter = timeColor
            });

            // Icon fonts are named differently per platform: a font file on Android, a family name
            // on iOS, and a path#family pair on UWP. On iOS and UWP, image bubbles also change how
            // the row is drawn, because this row is laid over the photo.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    checkmarkIconLabel.FontFamily = "ionicons.ttf";
                    break;
                case Device.iOS:
                    checkmarkIconLabel.FontFamily = "Ionicons";
                    if(type == MessageType.Image)
                    {
                        // On iOS the photo is the frame's background, so a text shadow keeps white
                        // time and tick readable over light parts of the image.
                        timeLabel.HasTextShadow = true;
                        checkmarkIconLabel.HasTextShadow = true;
                    }
                    break;
                case Device.UWP:
                    checkmarkIconLabel.FontFamily = "Assets/Fonts/ionicons.ttf#Ionicons";
                    if(type == MessageType.Image)
                    {
                        // On UWP image bubbles the row is centred vertically and pushed to the
                        // bottom-right corner of the overlay strip built in GetMessageLayout.
                        timeLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                        timeLabel.VerticalTextAlignment = TextAlignment.Center;
                        checkmarkIconLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                        checkmarkIconLabel.VerticalTextAlignment = TextAlignment.Center;
                        container.HorizontalOptions = LayoutOptions.EndAndExpand;
                        container.VerticalOptions = LayoutOptions.End;
                        container.Margin = 0;
                    }
                    break;
            }

            container.Children.Add(timeLabel);

            // Incoming messages don't necessarily need the tick state
            if (!isIncoming && !isPeopleNearbyMessage)
            {
                container.Children.Add(checkmarkIconLabel);
            }

            return container;
        }

        /// <summary>
        /// Builds the round audio play button. Its glyph is bound to the binding context's
        /// MediaState (not under Message) through PlayButtonTextConverter, so the icon changes as
        /// playback state changes without rebuilding the bubble. Click handling is attached by the
        /// caller.
        /// </summary>
        private ExtendedButton GetPlayButton(Color buttonColor, Color iconColor)
        {
            int buttonSize = 28;
            int cornerRadius = buttonSize;
            double iconSize = 14;
            string fontFamily = string.Empty;
            // Somehow Android requires different dimension;
            switch(Device.RuntimePlatform)
            {
                case Device.Android:
                    buttonSize = 28;
                    cornerRadius = buttonSize;
                    iconSize = 14;
                    fontFamily = "ionicons.ttf";
                    break;
                case Device.iOS:
                    buttonSize = 32;
                    cornerRadius = buttonSize / 2;
                    iconSize = 17;
                    fontFamily = "Ionicons";
                    break;
                case Device.UWP:
                    buttonSize = 28;
                    cornerRadius = buttonSize;
                    iconSize = 14;
                    fontFamily = "Assets/Fonts/ionicons.ttf#Ionicons";
                    break;
            }

            // Shadow and elevation are cleared so the button sits flat inside the bubble; padding
            // 0 keeps the 14–17 point glyph centred in the small square.
            ExtendedButton playButton = new ExtendedButton
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HorizontalContentAlignment = TextAlignment.Center,
                VerticalContentAlignment = TextAlignment.Center,
                WidthRequest = buttonSize,
                HeightRequest = buttonSize,
                CornerRadius = cornerRadius,
                TextColor = iconColor,
                BackgroundColor = buttonColor,
                ShadowOpacity = 0,
                ShadowColor = Color.Transparent,
                Elevation = 0,
                FontFamily = fontFamily,
                FontSize = iconSize,
                Padding = 0
            };
            playButton.SetBinding(Button.TextProperty, new Binding
            {
                Path = "MediaState",
                Converter = new PlayButtonTextConverter()
            });

            return playButton;
        }
        
        /// <summary>
        /// Sender label for incoming group-chat bubbles, built from Message.FromJidResource through
        /// GroupChatDisplayNameConverter; the 20-unit left indent lines it up with the bubble
        /// below.
        /// </summary>
        private ExtendedLabel GetGroupChatNameLabel(Color textColor)
        {
            ExtendedLabel label = new ExtendedLabel
            {
                FontSize = 12,
                TextColor = textColor,
                Margin = new Thickness(20, 0, 0, 0)
            };
            label.SetBinding(Label.TextProperty, new Binding
            {
                Path = "Message.FromJidResource",
                Converter = new GroupChatDisplayNameConverter()
            });

            return label;
        }

        /// <summary>
        /// Same shape as the group-chat name label, but it shows Message.GroupChatDisplayName
        /// directly with no converter.
        /// </summary>
        private ExtendedLabel GetPeopleNearbyNameLabel(Color textColor)
        {
            ExtendedLabel label = new ExtendedLabel
            {
                FontSize = 12,
                TextColor = textColor,
                Margin = new Thickness(20, 0, 0, 0)
            };
            label.SetBinding(Label.TextProperty, new Binding
            {
                Path = "Message.GroupChatDisplayName"
            });
            return label;
        }

        /// <summary>
        /// Builds the link-preview block shown above the body of messages with a URL: a title row
        /// with a link icon, then the URL in small text. Background and title colours depend on
        /// direction: link colour on incoming bubbles and white on outgoing ones, which sit on the
        /// outgoing background.
        /// </summary>
        private ExtendedFrame GetUrlContainer(Color timeColor, bool isIncoming)
        {
            var m = new Thickness(4);
            var p = new Thickness(4);
            var c = isIncoming ? Color.FromHex(Strings.Instance.UrlLinkBackgroundColorIncoming) : Color.FromHex(Strings.Instance.UrlLinkBackgroundColorOutgoing);
            ExtendedFrame frame = new ExtendedFrame
            {
                Margin = m,
                Padding = p,
                CornerRadius = 4f,
                BackgroundColor = c
            };
            // Taps on the whole preview and on the URL label both raise UrlTapped with null args;
            // the handler has to read the URL from the sender's binding context.
            frame.SingleTap += (s, e) => { UrlTapped?.Invoke(s, null); };

            // Only iOS turns off the frame shadow here; other platforms keep the ExtendedFrame
            // default.
            if (Device.RuntimePlatform == Device.iOS)
            {
                frame.HasShadow = false;
            }
            StackLayout mainContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Padding = 0,
                Spacing = 0
            };
            StackLayout titleAndIconContainer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 0,
                Margin = 0,
                Spacing = 0
            };
            // The title shares the list-item text size from the application resources and
            // truncates at the end, so a long page title stays on one line next to the icon.
            Label titleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = isIncoming ? Color.FromHex(Strings.Instance.UrlLinkColor) : Color.White,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = (double)Application.Current.Resources["ListItemTextSize"]
            };
            titleLabel.SetBinding(Label.TextProperty, new Binding { Path = "Message.UrlTitle" });

            ExtendedLabel linkIconLabel = new ExtendedLabel()
            {
                TextColor = isIncoming ? Color.FromHex(Strings.Instance.UrlLinkColor) : Color.White,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IgnoreCustomEvents = true,
                HasTextShadow = false
            };
            // The icon glyph and font differ per platform. Android and iOS use the same glyph from
            // the icon font, while UWP uses a system symbol font and also shows a pointer cursor
            // over the preview.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    linkIconLabel.FontFamily = "ionicons.ttf";
                    linkIconLabel.Text = "\uf39c";
                    break;
                case Device.iOS:
                    linkIconLabel.FontFamily = "Ionicons";
                    linkIconLabel.Text = "\uf39c";
                    break;
                case Device.UWP:
                    linkIconLabel.FontFamily = "Segoe MDL2 Assets";
                    linkIconLabel.Text = "\ue8ad";
                    frame.HoverCursor = Cursor.Pointer;
                    break;
            }

            // The URL is drawn in the bubble's time colour at 10 points on desktop and 8
            // elsewhere; UWPMaxWidth caps it at 225 units there so long addresses truncate instead
            // of widening the bubble.
            ExtendedLabel urlLabel = new ExtendedLabel
            {
                TextColor = timeColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                UWPMaxWidth = 225,
                FontSize = Device.Idiom == TargetIdiom.Desktop ? 10 : 8,
                IgnoreCustomEvents = true,
                HasTextShadow = false
            };
            urlLabel.SetBinding(Label.TextProperty, new Binding { Path = "Message.Url" });
            urlLabel.SingleTap += (s, e) => { UrlTapped?.Invoke(s, null); };

            titleAndIconContainer.Children.Add(titleLabel);
            titleAndIconContainer.Children.Add(linkIconLabel);

            mainContainer.Children.Add(titleAndIconContainer);
            mainContainer.Children.Add(urlLabel);

            frame.Content = mainContainer;

            return frame;
        }

        /// <summary>
        /// Assembles a complete chat row. The bubble frame is either the one passed in or a new
        /// one. A link preview is added when hasUrl is true, then the body for the given type, then
        /// the timestamp row, and the result is wrapped for direction and group or nearby labels. A
        /// frame passed in has its styling overwritten, its Content replaced and new gesture
        /// handlers added on top of any it already had.
        /// </summary>
        public ContentView GetMessageLayout(
            LayoutOptions horizontalOptions, 
            TextAlignment textAlignment, 
            Color backgroundColor, 
            Color textColor, 
            Color timeColor, 
            MessageType type, 
            bool isIncoming,
            bool isGroupChatMessage,
            bool hasUrl,
            bool isPeopleNearbyMessage,
            ExtendedFrame frame = null)
        {
            // The outermost view sets vertical spacing between rows: 4 above and 6 below on iOS,
            // 10 below elsewhere.
            var content = new ContentView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 4, 0, 6) : new Thickness(0, 0, 0, 10)
            };
            // Any exception while building is caught below. Since content.Content is only assigned
            // at the very end, a failure returns this view empty, with just its margins.
            try
            {
                // Horizontal row that holds the optional state icon and the bubble;
                // horizontalOptions chooses which side of the screen the bubble hugs.
                StackLayout outerContainer = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = horizontalOptions,
                    Spacing = 0,
                    Margin = new Thickness(0, 0, 0, 4)
                };
                if (frame == null)
                {
                    frame = new ExtendedFrame();
                }
                // Frame styling is reapplied unconditionally, so a caller-supplied frame always
                // ends up with these colours, padding and shadow settings.
                frame.HorizontalOptions = horizontalOptions;
                frame.BackgroundColor = backgroundColor;
                frame.HasShadow = false;
                frame.Padding = new Thickness(4);
                frame.ShadowColor = Device.RuntimePlatform == Device.Android ? Color.Default : Color.Black;
                // Corner radius per platform: 4 on Android, 12 on iOS, and square on UWP. UWP also
                // gets a one-unit black outline and a slight gradient, incoming going 2.5% darker
                // top to bottom and outgoing 15% lighter bottom to top, both computed from
                // backgroundColor.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        frame.CornerRadius = 4;
                        break;
                    case Device.iOS:
                        frame.CornerRadius = 12;
                        frame.OutlineThickness = 0;
                        break;
                    case Device.UWP:
                        frame.CornerRadius = 0;
                        frame.OutlineThickness = 1;
                        frame.OutlineColor = Color.Black;
                        if (isIncoming)
                        {
                            frame.BackgroundGradientColor = Utils.GetDarkerColor(backgroundColor, 0.025);
                            frame.BackgroundGradientDirection = GradientDirection.TopToBottom;
                        }
                        else
                        {
                            frame.BackgroundGradientColor = Utils.GetLighterColor(backgroundColor, 0.15);
                            frame.BackgroundGradientDirection = GradientDirection.BottomToTop;
                        }
                        break;
                }

                // Vertical stack inside the bubble. The preview, then the body, then the time row
                // are added in that order, which fixes their top-to-bottom layout.
                StackLayout messageAndStateContainer = new StackLayout()
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = 0,
                    Spacing = 0
                };

                if (hasUrl)
                {
                    messageAndStateContainer.Children.Add(GetUrlContainer(timeColor, isIncoming));
                }
                // Primary content and event assignment. 
                // The separate sections are for ease of reading...it's just a large switch case scenario.
                switch (type)
                {
                    // Plain text: the label is bound to Message.Message and wraps by word.
                    // Gestures are taken from the frame rather than the label, which is marked to
                    // ignore custom events, so a tap anywhere on the bubble counts.
                    case MessageType.Text:
                        ExtendedLabel messageLabel = new ExtendedLabel()
                        {
                            LineBreakMode = LineBreakMode.WordWrap,
                            Margin = new Thickness(4, 4, 4, 0),
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Start,
                            TextColor = textColor,
                            IgnoreCustomEvents = true,
                            FontSize = (double)Application.Current.Resources["ListItemTextSize"],
                            IsSelectable = Device.RuntimePlatform == Device.UWP && Device.Idiom == TargetIdiom.Desktop
                        };
                        frame.SingleTap += (s, e) =>
                        {
                            ChatMessageSingleTap?.Invoke(s, e);
                        };
                        frame.RightTap += (s, e) =>
                        {
                            ChatMessageRightTap?.Invoke(s, e);
                        };
                        frame.LongPress += (s, e) =>
                        {
                            ChatMessageLongPress?.Invoke(s, e);
                        };
                        messageLabel.SetBinding(Label.TextProperty, "Message.Message");
                        messageAndStateContainer.Children.Add(messageLabel);
                        break;
                    // Images are laid out per platform. Android puts a fixed 125×125 image inside
                    // the frame, while iOS and UWP draw the picture as the frame's background
                    // image, so the time row floats over it. All three resolve the picture from
                    // Message.ChatImageId through ChatImageConverter.
                    case MessageType.Image:
                        switch(Device.RuntimePlatform)
                        {
                            // For android, don't load the image into the frame to maintian the aspect ratio of the image.
                            case Device.Android:
                                ExtendedImage chatImage = new ExtendedImage()
                                {
                                    Margin = 0,
                                    WidthRequest = 125,
                                    HeightRequest = 125,
                                    IgnoreCustomEvents = true,
                                };
                                frame.SingleTap += (s, e) =>
                                {
                                    ChatImageFrameSingleTap?.Invoke(s, e);
                                };
                                frame.LongPress += (s, e) =>
                                {
                                    ChatImageFrameLongPress?.Invoke(s, e);
                                };
                                chatImage.SetBinding(Image.SourceProperty, new Binding
                                {
                                    Path = "Message.ChatImageId",
                                    Converter = new ChatImageConverter()
                                });
                                messageAndStateContainer.Children.Add(chatImage);
                                break;
                            case Device.iOS:
                                frame.SingleTap += (s, e) =>
                                {
                                    ChatImageFrameSingleTap?.Invoke(s, e);
                                };
                                frame.LongPress += (s, e) =>
                                {
                                    ChatImageFrameLongPress?.Invoke(s, e);
                                };
                                // On iOS the frame is fixed at 165×165 and the stack is pushed to
                                // the bottom so only the time row overlays the lower edge of the
                                // photo.
                                frame.HeightRequest = 165;
                                frame.WidthRequest = 165;
                                frame.SetBinding(ExtendedFrame.BackgroundImageProperty, new Binding
                                {
                                    Path = "Message.ChatImageId",
                                    Converter = new ChatImageConverter()
                                });
                                messageAndStateContainer.VerticalOptions = LayoutOptions.EndAndExpand;
                                // timeColor is changed before GetTimeAndCheckMarkContainer runs
                                // below, so the timestamp (and the tick converter's parameter)
                                // become white over the picture.
                                timeColor = Color.White;
                                break;
                            case Device.UWP:
                                frame.SingleTap += (s, e) =>
                                {
                                    ChatImageFrameSingleTap?.Invoke(s, e);
                                };
                                frame.LongPress += (s, e) =>
                                {
                                    ChatImageFrameLongPress?.Invoke(s, e);
                                };
                                frame.RightTap += (s, e) =>
                                {
                                    ChatImageFrameRightTap?.Invoke(s, e);
                                };
                                // UWP uses a 140×140 frame with no padding. The stack becomes a
                                // full-width strip at the bottom with a fixed translucent
                                // background, so the white time and tick read against it.
                                frame.HeightRequest = 140;
                                frame.WidthRequest = 140;
                                frame.HoverCursor = Cursor.Pointer;
                                frame.SetBinding(ExtendedFrame.BackgroundImageProperty, new Binding
                                {
                                    Path = "Message.ChatImageId",
                                    Converter = new ChatImageConverter()
                                });
                                messageAndStateContainer.VerticalOptions = LayoutOptions.End;
                                messageAndStateContainer.BackgroundColor = Color.FromHex("#BB000000");
                                messageAndStateContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
                                frame.Padding = 0;
                                timeColor = Color.White;
                                break;
                        }
                        break;
                    // Files show a 120×120 thumbnail, the file name and a size line, all three
                    // bound to Message.ChatImageId with a different converter each; the frame is
                    // fixed at 180 wide so long names wrap inside it.
                    case MessageType.File:
                        {
                            frame.SingleTap += (s, e) =>
                            {
                                ChatFileFrameSingleTap?.Invoke(s, e);
                            };
                            frame.LongPress += (s, e) =>
                            {
                                ChatFileFrameLongPress?.Invoke(s, e);
                            };
                            frame.WidthRequest = 180;
                            ExtendedImage chatFileThumbnail = new ExtendedImage()
                            {
                                Margin = 0,
                                WidthRequest = 120,
                                HeightRequest = 120,
                                IgnoreCustomEvents = true
                            };
                            chatFileThumbnail.SetBinding(Image.SourceProperty, new Binding
                            {
                                Path = "Message.ChatImageId",
                                Converter = new ChatFileThumbnailConverter()
                            });
                            ExtendedLabel chatFileName = new ExtendedLabel()
                            {
                                LineBreakMode = LineBreakMode.WordWrap,
                                Margin = new Thickness(4, 4, 4, 0),
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.Start,
                                TextColor = textColor,
                                IgnoreCustomEvents = true,
                                FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"],
                                IsSelectable = Device.RuntimePlatform == Device.UWP && Device.Idiom == TargetIdiom.Desktop
                            };
                            chatFileName.SetBinding(Label.TextProperty, new Binding
                            {
                                Path = "Message.ChatImageId",
                                Converter = new ChatFileNameConverter()
                            });
                            ExtendedLabel chatFileInfo = new ExtendedLabel()
                            {
                                Margin = new Thickness(4, 4, 4, 0),
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.Start,
                                TextColor = textColor,
                                IgnoreCustomEvents = true,
                                FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"],
                                IsSelectable = Device.RuntimePlatform == Device.UWP && Device.Idiom == TargetIdiom.Desktop
                            };
                            chatFileInfo.SetBinding(Label.TextProperty, new Binding
                            {
                                Path = "Message.ChatImageId",
                                Converter = new ChatFileSizeConverter()
                            });
                            messageAndStateContainer.Children.Add(chatFileThumbnail);
                            messageAndStateContainer.Children.Add(chatFileName);
                            messageAndStateContainer.Children.Add(chatFileInfo);
                            // iOS pushes the content to the bottom of the bubble. UWP adds
                            // right-tap, a pointer cursor and zero padding so the stack spans the
                            // full width; Android keeps the defaults.
                            switch (Device.RuntimePlatform)
                            {
                                case Device.iOS:
                                    messageAndStateContainer.VerticalOptions = LayoutOptions.EndAndExpand;
                                    break;
                                case Device.UWP:
                                    frame.RightTap += (s, e) =>
                                    {
                                        ChatFileFrameRightTap?.Invoke(s, e);
                                    };
                                    frame.HoverCursor = Cursor.Pointer;
                                    frame.Padding = 0;
                                    messageAndStateContainer.VerticalOptions = LayoutOptions.End;
                                    messageAndStateContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
                                    break;
                            }
                        }
                        break;
                    // Videos show a 160×160 thumbnail with a play overlay of the same size stacked
                    // in one grid cell; the overlay is added second so it draws above the
                    // thumbnail.
                    case MessageType.Video:
                        {
                            int frameWidthRequest = 160;
                            int frameHeightRequest = 160;
                            frame.SingleTap += (s, e) =>
                            {
                                ChatVideoFrameSingleTap?.Invoke(s, e);
                            };
                            frame.LongPress += (s, e) =>
                            {
                                ChatVideoFrameLongPress?.Invoke(s, e);
                            };
                            frame.WidthRequest = frameWidthRequest;
                            ExtendedImage chatVideoThumbnail = new ExtendedImage()
                            {
                                Aspect = Aspect.AspectFill,
                                Margin = 0,
                                WidthRequest = frameWidthRequest,
                                HeightRequest = frameHeightRequest,
                                IgnoreCustomEvents = true,
                            };
                            chatVideoThumbnail.SetBinding(Image.SourceProperty, new Binding
                            {
                                Path = "Message.ChatImageId",
                                Converter = new ChatFileThumbnailConverter()
                            });
                            

                            // The overlay file is "playvideo.png" on Android and
                            // "images/playvideo.png" on iOS and UWP, which keep images in a
                            // subfolder.
                            string prefix = string.Empty;
                            switch (Device.RuntimePlatform)
                            {
                                case Device.iOS:
                                    messageAndStateContainer.VerticalOptions = LayoutOptions.EndAndExpand;
                                    prefix = "images/";
                                    break;
                                case Device.UWP:
                                    frame.RightTap += (s, e) =>
                                    {
                                        ChatVideoFrameRightTap?.Invoke(s, e);
                                    };
                                    frame.HoverCursor = Cursor.Pointer;
                                    frame.Padding = 0;
                                    messageAndStateContainer.VerticalOptions = LayoutOptions.End;
                                    messageAndStateContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
                                    prefix = "images/";
                                    break;
                            }

                            string videoSource = prefix + "playvideo.png";

                            Image playVideo = new Image()
                            {
                                Margin = 0,
                                WidthRequest = frameWidthRequest,
                                HeightRequest = frameHeightRequest,
                                Source = ImageSource.FromFile(videoSource)
                            };
                            Grid videoContainer = new Grid();
                            videoContainer.ColumnDefinitions.Add(new ColumnDefinition());
                            videoContainer.RowDefinitions.Add(new RowDefinition());
                            videoContainer.Children.Add(chatVideoThumbnail);
                            videoContainer.Children.Add(playVideo);
                            messageAndStateContainer.Children.Add(videoContainer);
                        }
                        break;
                    // Audio bubbles show a play button and a duration label. Button colours are
                    // swapped by direction: incoming gets a brand-coloured button with a white
                    // icon, while outgoing gets the incoming-bubble background with a
                    // brand-coloured icon, so the button stands out from whichever bubble colour
                    // it sits on.
                    case MessageType.Audio:
                        {
                            int frameWidthRequest = 136;
                            frame.LongPress += (s, e) =>
                            {
                                ChatAudioFrameLongPress?.Invoke(s, e);
                            };
                            Color buttonColor, iconColor;
                            if(isIncoming)
                            {
                                buttonColor = Color.FromHex(Strings.Instance.BrandColor);
                                iconColor = Color.White;
                            }
                            else
                            {
                                buttonColor = Color.FromHex(Strings.Instance.FriendMessageBackgroundColor);
                                iconColor = Color.FromHex(Strings.Instance.BrandColor);
                            }
                            StackLayout audioContainer = new StackLayout()
                            {
                                Orientation = StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Start,
                            };
                            ExtendedButton playButton = GetPlayButton(buttonColor, iconColor);
                            // The button's Clicked is forwarded to ChatAudioPlayButtonClicked;
                            // this is the audio bubble's only tap path, since the frame forwards
                            // long press (and right tap on UWP) but not single tap.
                            playButton.Clicked += (s, e) =>
                            {
                                ChatAudioPlayButtonClicked?.Invoke(s, e);
                            };
                            Label durationLabel = new Label
                            {
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.Center,
                                FontSize = 14,
                                TextColor = timeColor
                            };
                            // Duration text is derived from Message.ChatImageId by
                            // ChatMessageDurationConverter and uses timeColor, so it matches the
                            // timestamp below it.
                            durationLabel.SetBinding(Label.TextProperty, new Binding() { Path = "Message.ChatImageId", Converter = new ChatMessageDurationConverter() });

                            audioContainer.Children.Add(playButton);
                            audioContainer.Children.Add(durationLabel);
                            messageAndStateContainer.Children.Add(audioContainer);
                            // Android and iOS pin the inner stack to 136 wide so the button,
                            // duration and time row keep one width; UWP instead stretches it and
                            // adds right-tap.
                            switch (Device.RuntimePlatform)
                            {
                                case Device.Android:
                                    messageAndStateContainer.WidthRequest = frameWidthRequest;
                                    break;
                                case Device.iOS:
                                    messageAndStateContainer.WidthRequest = frameWidthRequest;
                                    messageAndStateContainer.VerticalOptions = LayoutOptions.EndAndExpand;
                                    break;
                                case Device.UWP:
                                    frame.RightTap += (s, e) =>
                                    {
                                        ChatAudioFrameRightTap?.Invoke(s, e);
                                    };
                                    messageAndStateContainer.VerticalOptions = LayoutOptions.End;
                                    messageAndStateContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
                                    break;
                            }
                        }
                        break;
                    // Location bubbles show a map preview of the kind chosen by
                    // MapsHelper.GetMapViewForChatMessage, followed by a text line bound to
                    // Message.FileInfomation. A map kind other than Bing or Google adds no
                    // preview, only the text.
                    case MessageType.Location:
                        {
                            frame.SingleTap += (s, e) =>
                            {
                                ChatLocationFrameSingleTap?.Invoke(s, e);
                            };
                            frame.LongPress += (s, e) =>
                            {
                                ChatLocationFrameLongPress?.Invoke(s, e);
                            };
                            Models.MapType chatMapType = MapsHelper.GetMapViewForChatMessage();
                            switch(chatMapType)
                            {
                                case Models.MapType.Bing:
                                    // The placeholder asset path differs only on Android, which
                                    // takes the bare file name; the same image serves for loading,
                                    // for errors and as the converter parameter.
                                    FileImageSource defaultMapImage = null;
                                    switch (Device.RuntimePlatform)
                                    {
                                        case Device.Android:
                                            defaultMapImage = (FileImageSource)ImageSource.FromFile("default_map_image.jpg");
                                            break;
                                        case Device.iOS:
                                            defaultMapImage = (FileImageSource)ImageSource.FromFile("images/default_map_image.jpg");
                                            break;
                                        case Device.UWP:
                                            defaultMapImage = (FileImageSource)ImageSource.FromFile("images/default_map_image.jpg");
                                            break;
                                    }
                                    // The Bing preview is a cached static image 240×160 kept for
                                    // up to 365 days. Its own tap and long press are forwarded to
                                    // the same location events as the frame, so either one reaches
                                    // the subscriber.
                                    ExtendedCachedImage chatMapImage = new ExtendedCachedImage()
                                    {
                                        CacheDuration = TimeSpan.FromDays(365),
                                        ErrorPlaceholder = defaultMapImage,
                                        LoadingPlaceholder = defaultMapImage,
                                        Margin = new Thickness(4),
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.FillAndExpand,
                                        WidthRequest = 240,
                                        HeightRequest = 160,
                                    };
                                    // BingMapsImageMessageConverter builds the image source from
                                    // the message text in Message.Message, with the default map
                                    // image handed to it as the parameter.
                                    chatMapImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding
                                    {
                                        Path = "Message.Message",
                                        Converter = new BingMapsImageMessageConverter(),
                                        ConverterParameter = defaultMapImage
                                    });
                                    chatMapImage.SingleTap += (s, e) =>
                                    {
                                        ChatLocationFrameSingleTap?.Invoke(s, e);
                                    };
                                    chatMapImage.LongPress += (s, e) =>
                                    {
                                        ChatLocationFrameLongPress?.Invoke(s, e);
                                    };
                                    messageAndStateContainer.VerticalOptions = LayoutOptions.FillAndExpand;
                                    messageAndStateContainer.Children.Add(chatMapImage);
                                    frame.VerticalOptions = LayoutOptions.FillAndExpand;
                                    break;
                                case Models.MapType.Google:
                                    // The Google preview is a live map in a grey frame capped at
                                    // 192 high. Every zoom, scroll, rotate, tilt and toolbar
                                    // option is turned off, so it behaves as a fixed preview of
                                    // Message.LocationPoint through BindableMapSpanProperty.
                                    ExtendedFrame googleMapFrame = new ExtendedFrame()
                                    {
                                        BackgroundColor = Color.FromHex("#E8EAED"),
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        Padding = new Thickness(0),
                                        Margin = new Thickness(4),
                                        HasShadow = false
                                    };
                                    int height = 192;
                                    googleMapFrame.HeightRequest = height;
                                    googleMapFrame.MaxHeight = height;
                                    ExtendedGoogleMap chatGoogleMapImage = new ExtendedGoogleMap()
                                    {
                                        MapType = Xamarin.Forms.GoogleMaps.MapType.Street,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        HeightRequest = height,
                                    };
                                    chatGoogleMapImage.UiSettings.ZoomControlsEnabled = false;
                                    chatGoogleMapImage.UiSettings.ZoomGesturesEnabled = false;
                                    chatGoogleMapImage.UiSettings.MapToolbarEnabled = false;
                                    chatGoogleMapImage.UiSettings.ScrollGesturesEnabled = false;
                                    chatGoogleMapImage.UiSettings.RotateGesturesEnabled = false;
                                    chatGoogleMapImage.UiSettings.TiltGesturesEnabled = false;
                                    chatGoogleMapImage.SetBinding(ExtendedGoogleMap.BindableMapSpanProperty, new Binding
                                    {
                                        Path = "Message.LocationPoint"
                                    });
                                    // Map clicks report geographic coordinates, so the Point is
                                    // filled as X = latitude and Y = longitude; handlers of the
                                    // location events must expect that form from this source.
                                    chatGoogleMapImage.MapClicked += (s, e) =>
                                    {
                                        ChatLocationFrameSingleTap?.Invoke(s, new Point(e.Point.Latitude, e.Point.Longitude));
                                    };
                                    chatGoogleMapImage.MapLongClicked += (s, e) =>
                                    {
                                        ChatLocationFrameLongPress?.Invoke(s, new Point(e.Point.Latitude, e.Point.Longitude));
                                    };
                                    googleMapFrame.Content = chatGoogleMapImage;
                                    messageAndStateContainer.Children.Add(googleMapFrame);
                                    break;
                            }

                            // Location information below the image.
                            ExtendedLabel chatFileInfo = new ExtendedLabel()
                            {
                                LineBreakMode = LineBreakMode.WordWrap,
                                Margin = new Thickness(4, 4, 4, 0),
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.Start,
                                TextColor = textColor,
                                IgnoreCustomEvents = true,
                                FontSize = (double)Application.Current.Resources["ListItemTextSize"],
                                IsSelectable = Device.RuntimePlatform == Device.UWP && Device.Idiom == TargetIdiom.Desktop
                            };
                            chatFileInfo.SetBinding(Label.TextProperty, new Binding
                            {
                                Path = "Message.FileInfomation"
                            });
                            messageAndStateContainer.Children.Add(chatFileInfo);
                            // The location bubble stretches to the available width in every layer
                            // (stack, row and, per platform, frame), unlike other types, which
                            // size to their content.
                            messageAndStateContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
                            outerContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
                            switch (Device.RuntimePlatform)
                            {
                                case Device.Android:
                                case Device.iOS:
                                    frame.HorizontalOptions = LayoutOptions.FillAndExpand;
                                    break;
                                // On UWP the frame is instead fixed at 300 wide, with zero
                                // padding, right-tap and a pointer cursor, and the info label is
                                // left-aligned.
                                case Device.UWP:
                                    frame.RightTap += (s, e) =>
                                    {
                                        ChatLocationFrameRightTap?.Invoke(s, e);
                                    };
                                    frame.HoverCursor = Cursor.Pointer;
                                    frame.Padding = 0;
                                    frame.WidthRequest = 300;
                                    messageAndStateContainer.VerticalOptions = LayoutOptions.EndAndExpand;
                                    chatFileInfo.HorizontalOptions = LayoutOptions.Start;
                                    break;
                            }
                        }
                        break;
                    default:
                        break;
                }

                // Second section of the message container, where the user's timestamp and state are added
                Grid timeAndCheckmarkContainer = GetTimeAndCheckMarkContainer(timeColor, textAlignment, type, isGroupChatMessage, isIncoming, isPeopleNearbyMessage);
                messageAndStateContainer.Children.Add(timeAndCheckmarkContainer);
                frame.Content = messageAndStateContainer;

                // Third section gets added into the grid...handles whitespace and text color in empty bubble area.
                // The container itself is sized for the message and it's flush with the side of the screen, so we need
                // to add padding to offset it from the edge.
                if (isIncoming)
                {
                    outerContainer.Margin = new Thickness(0, 0, 36, 0);
                    if(Device.Idiom == TargetIdiom.Desktop)
                    {
                        frame.Margin = new Thickness(frame.Margin.Left + 16, frame.Margin.Top, frame.Margin.Right, frame.Margin.Bottom);
                    }
                    else
                    {
                        frame.Margin = new Thickness(frame.Margin.Left + 12, frame.Margin.Top, frame.Margin.Right, frame.Margin.Bottom);
                    }
                    outerContainer.Children.Add(frame);
                }
                else
                {
                    // Outgoing bubbles mirror this: 36 units free on the left, and the frame's
                    // right margin grows by 16 on desktop or 12 elsewhere.
                    outerContainer.Margin = new Thickness(36, 0, 0, 0);
                    // Include the message status image for media types.
                    switch (type)
                    {
                        case MessageType.Image:
                        case MessageType.Video:
                        case MessageType.File:
                        case MessageType.Audio:
                            // The state icon is added before the frame so it appears on the
                            // bubble's left, the side facing the middle of the screen; text and
                            // location messages get no icon.
                            outerContainer.Children.Add(GetMediaMessageStateIcon(type));
                            break;
                    }
                    if (Device.Idiom == TargetIdiom.Desktop)
                    {
                        frame.Margin = new Thickness(frame.Margin.Left, frame.Margin.Top, frame.Margin.Right + 16, frame.Margin.Bottom);
                    }
                    else
                    {
                        frame.Margin = new Thickness(frame.Margin.Left, frame.Margin.Top, frame.Margin.Right + 12, frame.Margin.Bottom);
                    }
                    outerContainer.Children.Add(frame);
                }

                // Group chat is checked first, so an incoming message flagged as both group and
                // people-nearby gets the group sender label. Outgoing messages never get a name
                // row.
                if (isGroupChatMessage && isIncoming)
                {
                    // Display the sender name for group chat messages
                    Grid groupChatContainer = new Grid() 
                    { 
                        RowSpacing = 0,
                        ColumnSpacing = 0,
                    };
                    groupChatContainer.Margin = new Thickness(0, 2, 0, 4);
                    RowDefinitionCollection rowDef = new RowDefinitionCollection();
                    rowDef.Add(new RowDefinition { Height = GridLength.Auto });
                    rowDef.Add(new RowDefinition { Height = GridLength.Auto });
                    groupChatContainer.RowDefinitions = rowDef;
                    // Two Auto rows stack the sender name (row 0) above the bubble row (row 1),
                    // each taking only its own height.
                    groupChatContainer.Children.Add(GetGroupChatNameLabel(GroupChatNameColor), 0, 0);
                    groupChatContainer.Children.Add(outerContainer, 0, 1);

                    content.Content = groupChatContainer;
                }
                else if (isPeopleNearbyMessage && isIncoming)
                {
                    // Same two-row layout as group chat, but the name comes from
                    // GetPeopleNearbyNameLabel while still using GroupChatNameColor.
                    Grid peopleNearbyContainer = new Grid()
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 0,
                    };
                    peopleNearbyContainer.Margin = new Thickness(0, 2, 0, 4);
                    RowDefinitionCollection rowDef = new RowDefinitionCollection();
                    rowDef.Add(new RowDefinition { Height = GridLength.Auto });
                    rowDef.Add(new RowDefinition { Height = GridLength.Auto });
                    peopleNearbyContainer.RowDefinitions = rowDef;
                    peopleNearbyContainer.Children.Add(GetPeopleNearbyNameLabel(GroupChatNameColor), 0, 0);
                    peopleNearbyContainer.Children.Add(outerContainer, 0, 1);

                    content.Content = peopleNearbyContainer;
                }
                else
                {
                    //  Normal chat.
                    content.Content = outerContainer;
                }
            }
            catch(Exception)
            {

            }
            return content;
        }
    }
}
