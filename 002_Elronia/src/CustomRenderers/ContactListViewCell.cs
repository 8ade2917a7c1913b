/*
 * Builds one contact row for a list: an avatar image, a vertical stack with the name above the
 * bio, and an invite button when a view model is given. The constructor builds the whole tree once
 * and assigns it to View. Each label and button property is bound against the cell's
 * BindingContext, the contact item, except the button's command, which comes from the view model.
 * Sizes, colours and styles are read from Application.Current.Resources, and margins and fonts are
 * then adjusted for the running platform.
 */
using System.Runtime.CompilerServices;
using Elronia.Resx;
using Elronia.Templates;
using Elronia.ValueConverters;
using Elronia.ViewModels;
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
    public class ContactListViewCell : ViewCell
    {
        /// <summary>
        /// With the default null the row has only the avatar and the two labels; pass a view model
        /// to add the invite button.
        /// </summary>
        public ContactListViewCell(ContactsViewModel contactsViewModel = null)
        {
            this.View = GetContactListViewCell(contactsViewModel);
        }

        StackLayout GetContactListViewCell(ContactsViewModel contactsViewModel)
        {
            // Both lookups are unboxing casts, so each key must exist in the application resources
            // and hold a double, or building the cell throws.
            double avatarSize = (double)Application.Current.Resources["SmallAvatarSize"];
            double cellVerticalPadding = (double)Application.Current.Resources["CellVerticalPadding"];
            // Passed as the avatar image's margin: 16 units of right-side space on Android and 8
            // on other platforms.
            Thickness labelMargin = Device.RuntimePlatform == Device.Android ? new Thickness(0, 0, 16, 0) : new Thickness(0, 0, 8, 0);

            Color textColor = Color.Default;

            // The switch below replaces this margin on Android, iOS and UWP, so it stays in effect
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

            // Android rows size to their content, while other platforms get a fixed height of
            // avatar plus padding, for example 40 + 8 = 48.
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

            var nameLabel = new ExtendedLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IgnoreCustomEvents = true,
                TextColor = textColor,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // The name is made from the whole contact, and made again when its name or alias changes.
            nameLabel.SetBinding(Label.TextProperty, new MultiBinding { Bindings = { new Binding("."), new Binding("DisplayName"), new Binding("Alias") }, Converter = new AliasAndDisplayNameConverter() });

            // The name label gets its colour here, but the bio gets one only on Android and iOS,
            // from the LatestMessageTextColor resource.
            var bioLabel = new ExtendedLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IgnoreCustomEvents = true,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            bioLabel.SetBinding(Label.TextProperty, "Bio");

            // Android doubles the vertical margin: with a CellVerticalPadding of 8 it gets 8 above
            // and below, while iOS and UWP get 4. Platforms not listed keep the default fonts and
            // the initializer's margin.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    nameLabel.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
                    bioLabel.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                    bioLabel.TextColor = (Color)Application.Current.Resources["LatestMessageTextColor"];
                    rootStackLayout.Margin = new Thickness(16, cellVerticalPadding);
                    break;
                case Device.iOS:
                    nameLabel.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
                    nameLabel.FontAttributes = FontAttributes.Bold;
                    bioLabel.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                    bioLabel.TextColor = (Color)Application.Current.Resources["LatestMessageTextColor"];
                    rootStackLayout.Margin = new Thickness(8, cellVerticalPadding / 2);
                    break;
                case Device.UWP:
                    nameLabel.Style = Device.Styles.ListItemTextStyle;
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
            labelStackLayout.Children.Add(nameLabel);
            labelStackLayout.Children.Add(bioLabel);

            // Add the avatar and the label stacklayout to the root stacklayout.
            rootStackLayout.Children.Add(CommonTemplates.GetAvatarImage(avatarSize, LayoutOptions.Start, LayoutOptions.CenterAndExpand, labelMargin, "AvatarImageSource"));
            rootStackLayout.Children.Add(labelStackLayout);

            if (contactsViewModel != null)
            {
                var extendedButton = new ExtendedButton
                {
                    Style = (Style)Application.Current.Resources["ButtonStyle"],
                    Text = AppResources.Invite,
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // The button shows only for contacts who are not users, and it is disabled once
                // the contact has been invited.
                extendedButton.SetBinding(Button.IsEnabledProperty, "HasNotBeenInvited");
                extendedButton.SetBinding(Button.IsVisibleProperty, "IsNotElroniaUser");
                // The command has an explicit source, the view model, while the other button
                // bindings resolve against the row's contact, which also supplies the MobileNumber
                // parameter.
                extendedButton.SetBinding(Button.CommandProperty, new Binding { Source = contactsViewModel, Path = "FriendManagerReference.InviteContactCommand" });
                extendedButton.SetBinding(Button.CommandParameterProperty, "MobileNumber");

                rootStackLayout.Children.Add(extendedButton);
            }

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
