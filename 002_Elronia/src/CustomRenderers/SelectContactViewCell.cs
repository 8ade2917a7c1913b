/*
 * Builds a contact row for a selection list, with an avatar and a stack holding the name above the
 * bio, and no button. It reads the same resource keys and follows the same platform rules as
 * ContactListViewCell. The whole tree is built once in the constructor, and every label is bound
 * against the cell's BindingContext.
 */
using Interfaces.PushNotification;
using Elronia.Resx;
using Elronia.Templates;
using Elronia.ValueConverters;
using Elronia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
    public class SelectContactViewCell : ViewCell
    {
        public SelectContactViewCell(SelectContactViewModel selectContactViewModel)
        {
            View = GetContactListViewCell(selectContactViewModel);
        }

        StackLayout GetContactListViewCell(SelectContactViewModel selectContactViewModel)
        {
            // Both lookups are unboxing casts, so each key must exist in the application resources
            // and hold a double, or building the cell throws.
            double avatarSize = (double)Application.Current.Resources["SmallAvatarSize"];
            double cellVerticalPadding = (double)Application.Current.Resources["CellVerticalPadding"];
            // Passed as the avatar image's margin: 16 units of right-side space on Android and 8
            // elsewhere.
            Thickness avatarImageMargin = Device.RuntimePlatform == Device.Android ? new Thickness(0, 0, 16, 0) : new Thickness(0, 0, 8, 0);

            Color textColor = Color.Default;

            // This margin is replaced in the switch on Android, iOS and UWP and stays in effect
            // only on other platforms.
            StackLayout rootStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = Device.RuntimePlatform == Device.Android ? new Thickness(16, cellVerticalPadding / 2) : new Thickness(8, cellVerticalPadding / 2),
                Padding = 0,
                Spacing = 0
            };

            // Only non-Android rows get a fixed height of avatar plus padding, for example 40 + 8
            // = 48.
            if (Device.RuntimePlatform != Device.Android)
            {
                rootStackLayout.HeightRequest = avatarSize + cellVerticalPadding;
            }

            var labelStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = 0,
                Spacing = 0
            };

            var displayNameLabel = new ExtendedLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IgnoreCustomEvents = true,
                TextColor = textColor,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // Binds to the whole item through the converter, so the name is worked out again when
            // the binding context changes rather than when a single property of the item changes.
            displayNameLabel.SetBinding(Label.TextProperty, new Binding(".", converter: new AliasAndDisplayNameConverter()));

            var bioLabel = new ExtendedLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IgnoreCustomEvents = true,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            bioLabel.SetBinding(Label.TextProperty, "Bio");

            // Android uses the full padding above and below, so with 8 it gets 8 where iOS and UWP
            // get 4. Unlisted platforms keep the default fonts and the initializer's margin.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    displayNameLabel.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
                    bioLabel.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                    bioLabel.TextColor = (Color)Application.Current.Resources["LatestMessageTextColor"];
                    rootStackLayout.Margin = new Thickness(16, cellVerticalPadding);
                    break;
                case Device.iOS:
                    displayNameLabel.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
                    displayNameLabel.FontAttributes = FontAttributes.Bold;
                    bioLabel.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                    bioLabel.TextColor = (Color)Application.Current.Resources["LatestMessageTextColor"];
                    rootStackLayout.Margin = new Thickness(8, cellVerticalPadding / 2);
                    break;
                case Device.UWP:
                    displayNameLabel.Style = Device.Styles.ListItemTextStyle;
                    bioLabel.Style = Device.Styles.ListItemDetailTextStyle;
                    rootStackLayout.Margin = new Thickness(8, cellVerticalPadding / 2);

                    if (Device.Idiom == TargetIdiom.Desktop)
                    {
                        // UWP needs a bit more left padding
                        var currentPadding = rootStackLayout.Padding;
                        rootStackLayout.Padding = new Thickness(currentPadding.Left + 8, currentPadding.Top, currentPadding.Right + 16, currentPadding.Bottom);
                    }

                    break;
            }

            // Add the name and bio label to the stacklayout.
            labelStackLayout.Children.Add(displayNameLabel);
            labelStackLayout.Children.Add(bioLabel);

            // Add the avatar and the label stacklayout to the root stacklayout.
            rootStackLayout.Children.Add(CommonTemplates.GetAvatarImage(avatarSize, LayoutOptions.Start, LayoutOptions.CenterAndExpand, avatarImageMargin, "AvatarImageSource"));
            rootStackLayout.Children.Add(labelStackLayout);

            if (Device.RuntimePlatform == Device.UWP && Device.Idiom == TargetIdiom.Desktop)
            {
                // UWP needs a bit more left padding
                var currentPadding = rootStackLayout.Padding;
                rootStackLayout.Padding = new Thickness(currentPadding.Left + 8, currentPadding.Top, currentPadding.Right + 16, currentPadding.Bottom);
            }

            return rootStackLayout;
        }
    }
}
