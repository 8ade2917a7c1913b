/*
 * Builds an email list row as a grid. The left column holds a brand-coloured frame with one bound
 * text item, spanning all three rows. The right column holds a header line over a subject line and
 * a message line; the header carries sender, folder, attachment count and time. The caller
 * supplies the property path for each field, so the cell works with any item type exposing those
 * properties. Every label and the avatar frame bind their opacity to the read flag through
 * EmailHasBeenReadConverter. Sender and subject also bind a spannable string when a path for it is
 * given.
 */
using Elronia.CustomRenderers;
using Elronia.Managers.EmailManagers;
using Elronia.ValueConverters;
using Elronia.ValueConverters.EmailValueConverters;
using Xamarin.Forms;

namespace Elronia.Templates
{
    public class EmailListViewCell : ViewCell
    {
        /// <summary>
        /// Each argument is a binding path on the item, not a value. spinnerSearchString is also a
        /// path and is optional.
        /// </summary>
        public EmailListViewCell(
            string senderBindingPropertyName,
            string subjectBindingPropertyName,
            string messageBindingPropertyName,
            string timeBindingPropertyName,
            string folderNameBindingPropertyName,
            string attachmentsCountBindingPropertyName,
            string fromFirstBindingPropertyName,
            string hasBeenReadPropertyName,
            string spinnerSearchString = null)
        {
            View = GetEmailListViewCell(
                senderBindingPropertyName,
                subjectBindingPropertyName,
                messageBindingPropertyName,
                timeBindingPropertyName,
                folderNameBindingPropertyName,
                attachmentsCountBindingPropertyName,
                fromFirstBindingPropertyName,
                hasBeenReadPropertyName,
                spinnerSearchString);
        }

        /// <summary>
        /// Creates all views and wires their bindings, then arranges them. Platform switches run
        /// after the labels exist so they can override fonts, colours and the grid's margin.
        /// </summary>
        private  Grid GetEmailListViewCell(
            string senderBindingPropertyName,
            string subjectBindingPropertyName,
            string messageBindingPropertyName,
            string timeBindingPropertyName,
            string folderNameBindingPropertyName,
            string attachmentsCountBindingPropertyName,
            string fromFirstBindingPropertyName,
            string hasBeenReadPropertyName,
            string spinnerSearchString
        )
        {
            // The avatar and padding values are unboxing casts from resources, so the keys must
            // hold doubles.
            var avatarSize = (double)Application.Current.Resources["AvatarSize"];
            var verticalPadding = (double)Application.Current.Resources["CellVerticalPadding"];
            // This margin is applied to the avatar frame, leaving a 16 gap before the text on
            // Android and 8 elsewhere.
            var avatarPadding = Device.RuntimePlatform == Device.Android ? new Thickness(0, 0, 16, 0) : new Thickness(0, 0, 8, 0);

            var layout = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0,
            };

            // iOS fixes the row height to avatar plus padding. UWP instead puts half the padding
            // inside a height equal to the avatar. For example, with avatar 48 and padding 8, UWP
            // gives 4 above and below within 48.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    layout.Padding = 0;
                    break;
                case Device.iOS:
                    layout.Padding = 0;
                    layout.HeightRequest = avatarSize + verticalPadding;
                    break;
                case Device.UWP:
                    layout.BackgroundColor = Color.Transparent;
                    layout.Padding = new Thickness(0, verticalPadding / 2);
                    layout.HeightRequest = avatarSize;
                    break;
            }

            // Three equal star rows split the height evenly between header, subject and message.
            var rows = new RowDefinitionCollection();
            rows.Add(new RowDefinition{Height = GridLength.Star });
            rows.Add(new RowDefinition{Height = GridLength.Star });
            rows.Add(new RowDefinition{Height = GridLength.Star });

            var columns = new ColumnDefinitionCollection();
            columns.Add(new ColumnDefinition { Width = GridLength.Auto });
            // The second column uses the default star width and takes all space left after the
            // auto-sized avatar column.
            columns.Add(new ColumnDefinition());

            layout.RowDefinitions = rows;
            layout.ColumnDefinitions = columns;

            var title = new ExtendedLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 16, 0),
                IgnoreCustomEvents = true,
                LineBreakMode = LineBreakMode.TailTruncation,
            };

            // The sender name is shown through EmailFormNameConverter rather than raw.
            title.SetBinding(Label.TextProperty, new Binding(senderBindingPropertyName, BindingMode.OneWay, new EmailFormNameConverter()));
            // Opacity follows the read flag, and the name of the Opacity property is passed as the
            // converter parameter. The same pattern repeats for each element below.
            title.SetBinding(Label.OpacityProperty, new Binding(hasBeenReadPropertyName, BindingMode.OneWay,new EmailHasBeenReadConverter(), Label.OpacityProperty.PropertyName));
            // Without a search path the sender is plain bound text only.
            if (spinnerSearchString != null)
            {
                title.HasSpannableStringBuilder = true;
                title.SetBinding(ExtendedLabel.SpannableStringProperty, spinnerSearchString);
            }

            // The folder and attachment labels get per-platform icon fonts in the switch below, so
            // their converters' output is drawn in those fonts.
            var folderName = new ExtendedLabel
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(4, 0),
                FontSize = 13,
            };

            folderName.SetBinding(Label.TextProperty, new Binding(folderNameBindingPropertyName, BindingMode.OneWay, new EmailFolderNameConverter()));
            folderName.SetBinding(Label.OpacityProperty, new Binding(hasBeenReadPropertyName, BindingMode.OneWay,new EmailHasBeenReadConverter(), Label.OpacityProperty.PropertyName));

            var attachmentCount = new ExtendedLabel
            {
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 13,
            };

            // BindingMode.Default behaves like the OneWay used elsewhere, because Label.Text
            // defaults to one-way.
            attachmentCount.SetBinding(Label.TextProperty, new Binding(attachmentsCountBindingPropertyName, BindingMode.Default, new EmailAttachmentLabelConverter()));
            attachmentCount.SetBinding(Label.OpacityProperty, new Binding(hasBeenReadPropertyName, BindingMode.OneWay, new EmailHasBeenReadConverter(), Label.OpacityProperty.PropertyName));

            // The minimum width of 70 limits how far the horizontal header can shrink the time
            // label when the sender name is long.
            var date = new ExtendedLabel
            {
                FontSize = 11,
                Margin = 0,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                MinimumWidthRequest = 70,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            date.SetBinding(Label.TextProperty, new Binding(timeBindingPropertyName, BindingMode.OneWay, new EmailMessageTimeConverter()));
            date.SetBinding(Label.OpacityProperty, new Binding(hasBeenReadPropertyName, BindingMode.OneWay, new EmailHasBeenReadConverter(), Label.OpacityProperty.PropertyName));


            // The subject and message use the lighter text colour from resources, so they read as
            // secondary to the sender.
            var subject = new ExtendedLabel

            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                IgnoreCustomEvents = true,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = (Color)Application.Current.Resources["LightTextColor"],
            };
            subject.SetBinding(Label.TextProperty, subjectBindingPropertyName);
            subject.SetBinding(Label.OpacityProperty, new Binding(hasBeenReadPropertyName, BindingMode.OneWay, new EmailHasBeenReadConverter(), Label.OpacityProperty.PropertyName));

            // The subject shares the same optional search path as the sender, so both get
            // spannable text together.
            if (spinnerSearchString != null)
            {
                subject.HasSpannableStringBuilder = true;
                subject.SetBinding(ExtendedLabel.SpannableStringProperty, spinnerSearchString);
            }

            var message = new ExtendedLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                IgnoreCustomEvents = true,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = (Color) Application.Current.Resources["LightTextColor"],
            };
            message.SetBinding(Label.TextProperty, messageBindingPropertyName);
            message.SetBinding(Label.OpacityProperty, new Binding(hasBeenReadPropertyName, BindingMode.OneWay, new EmailHasBeenReadConverter(), Label.OpacityProperty.PropertyName));


            // Android and iOS take their date colours from different resource keys and differ in
            // margin. UWP leaves message and subject at default sizes and sets the date to 11.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:

                    attachmentCount.FontFamily = "materialicons-regular.ttf";
                    folderName.FontFamily = "materialicons-regular.ttf";
                    title.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
                    message.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                    subject.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                    date.TextColor = (Color)Application.Current.Resources["LatestMessageTextColor"];
                    date.FontSize = 12;
                    // Android uses the full vertical padding as margin, while iOS and UWP use
                    // half.
                    layout.Margin = new Thickness(16, verticalPadding);
                    break;
                case Device.iOS:
                    attachmentCount.FontFamily = "Ionicons";
                    folderName.FontFamily = "Ionicons";
                    title.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
                    title.FontAttributes = FontAttributes.Bold;
                    message.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                    subject.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                    date.TextColor = (Color)Application.Current.Resources["LatestMessageTimeColor"];
                    date.FontSize = 12;
                    layout.Margin = new Thickness(8, verticalPadding / 2);
                    break;
                case Device.UWP:
                    attachmentCount.FontFamily = "Segoe MDL2 Assets";
                    folderName.FontFamily = "Segoe MDL2 Assets";
                    title.Style = Device.Styles.ListItemTextStyle;
                    date.FontSize = 11;
                    layout.Margin = new Thickness(8, verticalPadding / 2);
                    break;
            }

            // The sender label expands from the start and the other labels are end-aligned,
            // pushing them right. With zero spacing, folderName's 4 margin is the only gap between
            // them.
            var headerLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = 0,
                Spacing = 0,
            };

            headerLayout.Children.Add(title);
            headerLayout.Children.Add(folderName);
            headerLayout.Children.Add(attachmentCount);
            headerLayout.Children.Add(date);

            // The icon shows the text from the fromFirst path in white at size 24, centred in the
            // frame.
            var emailIcon = new ExtendedLabel
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = 0,
                Padding = 0,
                IgnoreCustomEvents = true,
                TextColor = Color.White,
                FontSize = 24
            };
            emailIcon.SetBinding(Label.TextProperty, fromFirstBindingPropertyName);

            // The frame is top-aligned on Android and centred elsewhere. Its corner radius is cast
            // to float, so that resource must be stored as a float, not a double.
            var avatarHolder = new ExtendedFrame()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = Device.RuntimePlatform == Device.Android ? LayoutOptions.Start : LayoutOptions.Center,
                IgnoreCustomEvents = true,
                WidthRequest = (double)Application.Current.Resources["SmallAvatarSize"],
                HeightRequest = (double)Application.Current.Resources["SmallAvatarSize"],
                Elevation = 0,
                HasShadow = false,
                OutlineThickness = 0,
                Padding = 0,
                Margin = avatarPadding,
                BorderWidth = 0,
                CornerRadius = (float)Application.Current.Resources["SmallAvatarBorderRadius"],
                Content = emailIcon,
                BackgroundColor = Color.FromHex(Strings.Instance.BrandColor)
            };

            avatarHolder.SetBinding(Label.OpacityProperty, new Binding(hasBeenReadPropertyName, BindingMode.OneWay, new EmailHasBeenReadConverter(), Label.OpacityProperty.PropertyName));

            // The arguments run from column 0 to 1 and row 0 to 3, so the avatar spans all three
            // rows. The other views use (column, row) placement in column 1.
            layout.Children.Add(avatarHolder, 0, 1, 0, 3);
            layout.Children.Add(headerLayout, 1,0);
            layout.Children.Add(subject, 1,1);
            layout.Children.Add(message, 1,2);

            // On UWP desktop the side padding widens. For example, the earlier UWP padding of (0,
            // 4) becomes (8, 4, 16, 4).
            if (Device.RuntimePlatform == Device.UWP && Device.Idiom == TargetIdiom.Desktop)
            {
                var p = layout.Padding;
                layout.Padding = new Thickness(p.Left + 8, p.Top, p.Right + 16, p.Bottom);
                layout.VerticalOptions = LayoutOptions.CenterAndExpand;

            }

            return layout;
        }

    }
}
