/*
 * Builds the layout of one email list row. A square avatar on the left spans both rows and shows
 * the sender's first letter. To its right, the top line holds the sender and the time, and the
 * bottom line holds the subject. The caller passes property names instead of values, so every
 * label is bound by path to the cell's binding context and works with any item type that exposes
 * those properties. Every visible part binds its opacity to the read flag through
 * EmailHasBeenReadConverter. Sizes and colors come from application resources, and two platform
 * switches tune padding, height, fonts and margins.
 */
using Xamarin.Forms;
using Elronia.Resx;
using Elronia.ValueConverters;
using Elronia.CustomRenderers;

namespace Elronia.Templates
{
    public class SpreadEmailListViewCell : ViewCell
    {
        /// <summary>
        /// Each string is a binding path. A name the item does not have leaves the label without a
        /// value rather than throwing.
        /// </summary>
        public SpreadEmailListViewCell(string senderBindingPropertyName, string subjectBindingPropertyName, string timeBindingPropertyName, string hasBeenReadPropertyName)
        {
            View = GetSpreadEmailListViewCell(senderBindingPropertyName, subjectBindingPropertyName, timeBindingPropertyName, hasBeenReadPropertyName);
        }

        private Grid GetSpreadEmailListViewCell(string senderBindingPropertyName, string subjectBindingPropertyName, string timeBindingPropertyName, string hasBeenReadPropertyName)
        {
            // The resource lookups throw if a key is missing, and the casts throw if a key holds
            // anything other than a double.
            double smallAvatarSize = (double)Application.Current.Resources["AvatarSize"];
            var cellPadding = (double)Application.Current.Resources["CellVerticalPadding"];
            // Android leaves a 16-unit gap between the avatar and the text, while every other
            // platform leaves 8.
            Thickness avatarMargin = Device.RuntimePlatform == "Android" ? new Thickness(0, 0, 16, 0) : new Thickness(0, 0, 8, 0);

            //設置grid格式及行列
            var grid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0,
            };

            // On iOS the row height is avatar size plus padding, for example 40 + 8 = 48. UWP
            // instead splits cellPadding above and below, so 8 gives 4 each, and requests only the
            // avatar height.
            switch (Device.RuntimePlatform)
            {
                case "Android":
                    grid.Padding = 0;
                    break;
                case "iOS":
                    grid.Padding = 0;
                    grid.HeightRequest = smallAvatarSize + cellPadding;
                    break;
                case "UWP":
                    grid.BackgroundColor = Color.Transparent;
                    grid.Padding = new Thickness(0, cellPadding / 2);
                    grid.HeightRequest = smallAvatarSize;
                    break;
                default:
                    break;
            }

            //行列標題尺寸
            grid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto }
            };

            grid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition()
            };

            //寄件者
            var senderLabel = new ExtendedLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = (Device.RuntimePlatform == "Android" ? 0 : 4),
                IgnoreCustomEvents = true,
                LineBreakMode = LineBreakMode.TailTruncation,
            };

            senderLabel.SetBinding(Label.TextProperty, senderBindingPropertyName);
            // The converter turns the read flag into an opacity. The property name "Opacity" is
            // passed as its parameter.
            senderLabel.SetBinding(ExtendedLabel.OpacityProperty, new Binding(hasBeenReadPropertyName, BindingMode.Default, new EmailHasBeenReadConverter(), ExtendedLabel.OpacityProperty.PropertyName));

            if (Device.RuntimePlatform == "UWP")
            {
                senderLabel.Style = Device.Styles.ListItemTextStyle;
            }

            //時間
            var timeLabel = new ExtendedLabel
            {
                FontSize = 11,
                Margin = 0,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                MinimumWidthRequest = 70
            };

            // The time is shown through ChatMessageTimeConverter instead of as its raw value.
            timeLabel.SetBinding(Label.TextProperty, new Binding(timeBindingPropertyName, converter: new ChatMessageTimeConverter()));
            timeLabel.SetBinding(ExtendedLabel.OpacityProperty, new Binding(hasBeenReadPropertyName, BindingMode.Default, new EmailHasBeenReadConverter(), ExtendedLabel.OpacityProperty.PropertyName));

            //主旨
            var subjectLabel = new ExtendedLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = (Device.RuntimePlatform == "Android" ? 0 : 4),
                IgnoreCustomEvents = true,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = (Color)Application.Current.Resources["LightTextColor"]
            };

            subjectLabel.SetBinding(Label.TextProperty, subjectBindingPropertyName);
            subjectLabel.SetBinding(ExtendedLabel.OpacityProperty, new Binding(hasBeenReadPropertyName, BindingMode.Default, new EmailHasBeenReadConverter(), ExtendedLabel.OpacityProperty.PropertyName));

            //字體、Padding設置
            switch (Device.RuntimePlatform)
            {
                case "Android":
                    senderLabel.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
                    subjectLabel.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                    timeLabel.TextColor = (Color)Application.Current.Resources["LatestMessageTextColor"];
                    timeLabel.FontSize = 12;
                    grid.Margin = new Thickness(16, cellPadding);
                    break;
                case "iOS":
                    senderLabel.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
                    senderLabel.FontAttributes = FontAttributes.Bold;
                    subjectLabel.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                    timeLabel.TextColor = (Color)Application.Current.Resources["LatestMessageTimeColor"];
                    timeLabel.FontSize = 12;
                    grid.Margin = new Thickness(8, cellPadding / 2);
                    break;
                case "UWP":
                    grid.Margin = new Thickness(8, cellPadding / 2);
                    timeLabel.FontSize = 11;
                    break;
                default:
                    break;
            }

            //」》上半
            var firstLineStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = 0,
                Spacing = 0
            };

            // Holds only the subject label and fills row 1 of the grid.
            var secondGrid = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = 0,
                Spacing = 0
            };

            // The sender expands from the start and the time expands to the end, which pushes the
            // time to the right edge. The time keeps at least 70 units of width, and a long sender
            // name is cut with tail truncation.
            firstLineStack.Children.Add(senderLabel);
            firstLineStack.Children.Add(timeLabel);

            secondGrid.Children.Add(subjectLabel);

            //頭像文字
            var firstLetterLabel = new ExtendedLabel
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                Margin = 0,
                Padding = 0,
                IgnoreCustomEvents = true,
                TextColor = Color.White,
                FontSize = 24
            };
            // The avatar letter comes from the same sender path, passed through
            // FirstLetterValueConverter.
            firstLetterLabel.SetBinding(Label.TextProperty, new Binding(senderBindingPropertyName, converter: new FirstLetterValueConverter()));

            //頭像
            var avatar = new ExtendedFrame
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IgnoreCustomEvents = true,
                WidthRequest = (double)Application.Current.Resources["SmallAvatarSize"],
                HeightRequest = (double)Application.Current.Resources["SmallAvatarSize"],
                Elevation = 0,
                HasShadow = false,
                OutlineThickness = 0,
                Padding = new Thickness(0),
                Margin = avatarMargin,
                BorderWidth = 0,
                CornerRadius = (float)Application.Current.Resources["SmallAvatarBorderRadius"],
                Content = firstLetterLabel,
                BackgroundColor = Color.FromHex(Strings.Instance.BrandColor)
            };
            // The avatar frame is sized by SmallAvatarSize, while the iOS and UWP row heights use
            // AvatarSize. It is filled with the brand color and fades with the read flag like the
            // labels do.
            avatar.SetBinding(ExtendedLabel.OpacityProperty, new Binding(hasBeenReadPropertyName, BindingMode.Default, new EmailHasBeenReadConverter(), ExtendedLabel.OpacityProperty.PropertyName));

            // The arguments are left, right, top and bottom. The avatar therefore takes column 0
            // and spans rows 0 and 1.
            grid.Children.Add(avatar, 0, 1, 0, 2);
            // Top line goes in column 1, row 0; the subject stack below goes in column 1, row 1.
            grid.Children.Add(firstLineStack, 1, 0);
            grid.Children.Add(secondGrid, 1, 1);

            // Desktop UWP adds to the padding set earlier: 8 on the left and 16 on the right. For
            // example, (0, 4) becomes (8, 4, 16, 4).
            if (Device.RuntimePlatform == "UWP" && Device.Idiom == TargetIdiom.Desktop)
            {
                var padding = grid.Padding;
                grid.Padding = new Thickness(padding.Left + 8, padding.Top, padding.Right + 16, padding.Bottom);
                grid.VerticalOptions = LayoutOptions.CenterAndExpand;
            }

            // The constructor assigns the returned grid to View.
            return grid;
        }
    }
}
