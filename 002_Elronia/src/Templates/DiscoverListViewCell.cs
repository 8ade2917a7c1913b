/*
 * Builds a horizontal list row with an avatar on the left and a title stacked over a description
 * on the right. Every element binds by property name to the row's context: IconImageSource, Title,
 * Description and DescriptionColor. Sizes and text sizes come from application resources, so those
 * keys must exist and hold doubles. A final platform switch overrides fonts and margins, and on
 * UWP desktop it widens the padding.
 */
using Elronia.CustomRenderers;
using Xamarin.Forms;

namespace Elronia.Templates
{
    public class DiscoverListViewCell : ViewCell
    {
        public DiscoverListViewCell()
        {
            View = CreateDiscoverListViewCell();
        }

        StackLayout CreateDiscoverListViewCell()
        {
            // These are unboxing casts, so a missing key or a resource stored as anything other
            // than a double throws here.
            var avatarSize = (double)Application.Current.Resources["SmallAvatarSize"];
            var verticalPadding = (double)Application.Current.Resources["CellVerticalPadding"];
            // This is the right-hand gap between avatar and text: 16 on Android, 8 elsewhere.
            var avatarPadding = Device.RuntimePlatform == Device.Android ? new Thickness(0, 0, 16, 0) : new Thickness(0, 0, 8, 0);
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = Device.RuntimePlatform == Device.Android ? new Thickness(16, verticalPadding / 2) : new Thickness(8, verticalPadding / 2),
                Padding = 0,
                Spacing = 0,
            };
            // On iOS and UWP the row gets a fixed height. For example, an avatar of 40 with
            // padding 8 requests 48. Android sizes to content.
            if (Device.RuntimePlatform != Device.Android)
                layout.HeightRequest = avatarSize + verticalPadding;

            // The avatar's source is bound to the IconImageSource property of the context, and it
            // is vertically centred at the start of the row.
            var avatar = CommonTemplates.GetAvatarImage(avatarSize, LayoutOptions.Start, LayoutOptions.CenterAndExpand, avatarPadding, "IconImageSource");

            var title = new ExtendedLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IgnoreCustomEvents = true,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = Device.RuntimePlatform == Device.Android ? new Thickness(0) : new Thickness(4),
            };
            title.SetBinding(Label.TextProperty, "Title");

            var description = new ExtendedLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IgnoreCustomEvents = true,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = Device.RuntimePlatform == Device.Android ? new Thickness(0) : new Thickness(4),
            };
            description.SetBinding(Label.TextProperty, "Description");
            description.SetBinding(Label.TextColorProperty, "DescriptionColor");

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    title.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
                    description.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                    // This replaces the margin set at construction. Android uses the full vertical
                    // padding above and below, so padding 8 gives 8 rather than 4.
                    layout.Margin = new Thickness(16, verticalPadding);
                    break;
                case Device.iOS:
                    title.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
                    title.FontAttributes = FontAttributes.Bold;
                    description.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                    layout.Margin = new Thickness(8, verticalPadding / 2);
                    break;
                case Device.UWP:
                    // UWP styles the title with the platform list item style instead of a resource
                    // size, and fixes the description at 11.
                    title.Style = Device.Styles.ListItemTextStyle;
                    description.FontSize = 11;
                    layout.Margin = new Thickness(8, verticalPadding / 2);
                    if (Device.Idiom == TargetIdiom.Desktop)
                    {
                        // Padding was set to 0 above, so the result here is (8, 0, 16, 0), which
                        // adds room on the left and more on the right on desktop.
                        var p = layout.Padding;
                        layout.Padding = new Thickness(p.Left + 8, p.Top, p.Right + 16, p.Bottom);
                    }
                    break;
            }

            // The labels stack vertically with no spacing and fill the width left after the
            // avatar.
            var labelHolder = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                        title,
                        description
                }
            };

            // Children are added in this order so the avatar sits left of the labels.
            layout.Children.Add(avatar);
            layout.Children.Add(labelHolder);

            return layout;
        }
    }
}
