using Xamarin.Forms;
using Elronia.Templates;
using Elronia.ValueConverters;
using Elronia.CustomRenderers;

namespace Elronia.CustomRenderers
{
    public class ChatHistoryListViewCell : ViewCell
    {
        #region Constructor

        public ChatHistoryListViewCell()
        {
            View = GetChatHistoryListViewCell();
        }

        #endregion

        #region Methods

        private Grid GetChatHistoryListViewCell()
        {
            var isUwpDesktop = Device.RuntimePlatform == "UWP" && Device.Idiom != TargetIdiom.Desktop;

            var avatarSize = (double)Application.Current.Resources["AvatarSize"];
            var cellVerticalPadding = (double)Application.Current.Resources["CellVerticalPadding"];
            var gridMargin = Device.RuntimePlatform == "Android" ? new Thickness(0, 0, 16, 0) : new Thickness(0, 0, 8, 0);

            var chatHistoryListViewCellGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0
            };

            switch (Device.RuntimePlatform)
            {
                case "Android":
                {
                    chatHistoryListViewCellGrid.Padding = 0;
                    break;
                }
                case "iOS":
                {
                    chatHistoryListViewCellGrid.Padding = 0;
                    chatHistoryListViewCellGrid.HeightRequest = avatarSize + cellVerticalPadding;
                    
                    break;
                }
                case "UWP":
                {
                    chatHistoryListViewCellGrid.BackgroundColor = Color.Transparent;
                    chatHistoryListViewCellGrid.Padding = new Thickness(0, cellVerticalPadding/2);
                    chatHistoryListViewCellGrid.HeightRequest = avatarSize;
                    break;
                }
            }

            var rowDefinitionCollection = new RowDefinitionCollection
            {
                new RowDefinition {Height = GridLength.Auto},
                new RowDefinition {Height = GridLength.Auto}
            };

            var columnDefinitionCollection = new ColumnDefinitionCollection
            {
                new ColumnDefinition {Width = GridLength.Auto},
                new ColumnDefinition()
            };

            chatHistoryListViewCellGrid.RowDefinitions = rowDefinitionCollection;
            chatHistoryListViewCellGrid.ColumnDefinitions = columnDefinitionCollection;

            var roomLabel = new ExtendedLabel {HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center, Margin = (Device.RuntimePlatform == "Android" || (isUwpDesktop) ? 0 : 4),IgnoreCustomEvents=true,LineBreakMode= LineBreakMode.TailTruncation};
            roomLabel.SetBinding(Label.TextProperty, new MultiBinding { Bindings = { new Binding("."), new Binding("RoomName"), new Binding("AliasName") }, Converter = new AliasAndDisplayNameConverter() });

            if (Device.RuntimePlatform == "UWP")
            {
                roomLabel.Style = Device.Styles.ListItemTextStyle;
            }

            var latestMessageTimeLabel = new ExtendedLabel {FontSize = 11, Margin = 0, HorizontalTextAlignment = TextAlignment.End, HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center,MinimumWidthRequest=70 };
            latestMessageTimeLabel.SetBinding(Label.TextProperty, "LatestMessageTimeFormatted");

            var latestMessageTextLabel = new ExtendedLabel {HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center, Margin = (Device.RuntimePlatform == "Android" || (isUwpDesktop) ? 0 : 4),IgnoreCustomEvents = true,LineBreakMode=LineBreakMode.TailTruncation };
            latestMessageTextLabel.SetBinding(VisualElement.StyleProperty, new Binding("LatestMessageOptionalText", converter: new LatestMessageConverter()));

            View lastMessageUnreadLabel = null;

            switch (Device.RuntimePlatform)
            {

                case "Android":
                {
                        lastMessageUnreadLabel = GetUnreadMessageIcon();
                        roomLabel.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
                        latestMessageTextLabel.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                        latestMessageTimeLabel.TextColor = (Color)Application.Current.Resources["LatestMessageTextColor"];
                        chatHistoryListViewCellGrid.Margin = new Thickness(16, cellVerticalPadding);
                        latestMessageTimeLabel.FontSize = 12;
                        break;
                }
                case "iOS":
                {
                        lastMessageUnreadLabel = GetUnreadMessageIcon();
                        roomLabel.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
                        latestMessageTextLabel.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                        latestMessageTimeLabel.TextColor = (Color)Application.Current.Resources["LatestMessageTimeColor"];
                        chatHistoryListViewCellGrid.Margin = new Thickness(8, cellVerticalPadding / 2);
                        latestMessageTimeLabel.FontSize = 12;
                        roomLabel.FontAttributes = FontAttributes.Bold;
                        break;
                }
                case "UWP":
                {
                    lastMessageUnreadLabel = GetUnreadMessageIcon();
                    chatHistoryListViewCellGrid.Margin = new Thickness(8, cellVerticalPadding / 2);
                    latestMessageTextLabel.HorizontalOptions = LayoutOptions.Start;
                    latestMessageTimeLabel.FontSize = 11;

                    break;
                }
                default:break;
            }


            var roomLabelLayout = new StackLayout {Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Margin = 0,Padding=0,Spacing=0};
            var latestMessageLabelLayout = new StackLayout {Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Margin = 0, Padding = 0, Spacing = 0 };

            roomLabelLayout.Children.Add(roomLabel);
            roomLabelLayout.Children.Add(latestMessageTimeLabel);
            latestMessageLabelLayout.Children.Add(latestMessageTextLabel);
            latestMessageLabelLayout.Children.Add(lastMessageUnreadLabel);

            var avatarImage = CommonTemplates.GetAvatarImage(avatarSize, LayoutOptions.Start, LayoutOptions.CenterAndExpand, gridMargin, nameof(Elronia.Models.ChatRoom.RoomImageSource));

            switch (Device.RuntimePlatform)
            {
                case "Android":
                {
                        chatHistoryListViewCellGrid.Children.Add(avatarImage, 0, 1, 0, 2);
                        chatHistoryListViewCellGrid.Children.Add(roomLabelLayout, 1, 0);
                        chatHistoryListViewCellGrid.Children.Add(latestMessageLabelLayout, 1, 1);
                        break;
                }
                case "iOS":
                {
                        var avatarLayout = new StackLayout { Margin = 0, Padding = 0, Spacing = 0 };
                        avatarLayout.Children.Add(avatarImage);

                        chatHistoryListViewCellGrid.Children.Add(avatarLayout, 0, 1, 0, 2);
                        chatHistoryListViewCellGrid.Children.Add(roomLabelLayout, 1, 0);
                        chatHistoryListViewCellGrid.Children.Add(latestMessageLabelLayout, 1, 1);

                        break ;
                }
                case "UWP":
                {
                        var avatarLayout = new StackLayout { Margin = 0, Padding = 0, Spacing = 0 };
                        avatarLayout.Children.Add(avatarImage);
                        chatHistoryListViewCellGrid.Children.Add(avatarLayout, 0, 1, 0, 2);
                        chatHistoryListViewCellGrid.Children.Add(roomLabelLayout, 1, 0);
                        chatHistoryListViewCellGrid.Children.Add(new ContentView { Content = latestMessageLabelLayout,Margin=0,Padding=0 },1,1);

                        if (Device.Idiom == TargetIdiom.Desktop)
                        {
                            var padding = chatHistoryListViewCellGrid.Padding;

                            chatHistoryListViewCellGrid.Padding = new Thickness(padding.Left + 8, padding.Top, padding.Right + 16, padding.Bottom);
                            chatHistoryListViewCellGrid.VerticalOptions = LayoutOptions.CenterAndExpand;
                        }
                        break ;

                }
            }

            return chatHistoryListViewCellGrid;
        }

        private View GetUnreadMessageIcon()
        {
            switch (Device.RuntimePlatform)
            {
                case "Android":
                {
                    var lastMessageUnreadLabel = new ExtendedButton
                    {
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.End,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.White,
                        BackgroundColor = (Color)Application.Current.Resources["CancelColor"],
                        Margin = 0,
                        Padding = 0,
                        BorderWidth = 0,
                        WidthRequest = 20.0,
                        HeightRequest = 20.0,
                        BorderRadius = 20,
                        FontSize = 10,
                        Elevation = 1
                    };

                    lastMessageUnreadLabel.SetBinding(VisualElement.IsVisibleProperty, "HasUnreadMessages");
                    lastMessageUnreadLabel.SetBinding(Button.TextProperty, "UnreadMessageCount");

                    return lastMessageUnreadLabel;
                }
                case "iOS":
                {
                    var lastMessageUnreadLabel = new ExtendedButton
                    {
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.End,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.White,
                        BackgroundColor = (Color) Application.Current.Resources["CancelColor"],
                        Margin = 0,
                        Padding = 0,
                        BorderWidth = 0,
                        WidthRequest = 18.0,
                        HeightRequest = 18.0,
                        BorderRadius = 9,
                        FontSize = 11
                    };

                    lastMessageUnreadLabel.SetBinding(VisualElement.IsVisibleProperty, "HasUnreadMessages");
                    lastMessageUnreadLabel.SetBinding(Button.TextProperty, "UnreadMessageCount");

                    return lastMessageUnreadLabel;
                }
                case "UWP":
                {
                    var lastMessageUnreadLabel = new ExtendedFrame
                    {
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        VerticalOptions = LayoutOptions.End,
                        BackgroundColor = (Color)Application.Current.Resources["CancelColor"],
                        HeightRequest = 20,
                        MinimumWidthRequest = 20,
                        WidthRequest = 20,
                        BorderRadius = 20,
                        BorderWidth=1,
                        Margin=0,
                        Padding=0,
                        IgnoreCustomEvents=true
                    };

                    lastMessageUnreadLabel.SetBinding(VisualElement.IsVisibleProperty, "HasUnreadMessages");

                    var lastMessageUnreadCount = new ExtendedLabel
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        FontAttributes = FontAttributes.Bold,
                        FontSize = 11,
                        Margin = 0,
                        Padding = 0,
                        TextColor = Color.White,
                        IgnoreCustomEvents=true
                    };

                    lastMessageUnreadCount.SetBinding(VisualElement.IsVisibleProperty, "HasUnreadMessages");
                    lastMessageUnreadCount.SetBinding(Label.TextProperty, "UnreadMessageCount");

                    lastMessageUnreadLabel.Content = lastMessageUnreadCount;

                    return lastMessageUnreadLabel;
                }
                default:return null;
            }
        }


        #endregion
    }
}
