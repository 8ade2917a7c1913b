/*
 * Builds a help page for one topic string: a bold title, a thin divider and a body of up to three
 * text-and-screenshot steps, all inside a vertical scroll view. The constructor calls
 * CreateLayout, which calls GuiderLayout for the body. GuiderLayout picks texts and image files by
 * matching the string against a fixed set of mail domains and localized topic titles. It uses
 * SetLabelToLink to make a step that opens another page of this same type, and
 * CreateEmailLogoGrid, AddLogoCell and GetGridCell for one topic's logo table. A pinch recognizer
 * on the body drives OnPinchUpdated, which scales and moves the page's Content and keeps its state
 * in the four fields between gestures.
 */
using System;
using Elronia.Extensions;
using Elronia.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Views.EmailViews
{
    public partial class ShowUserGuiderPage : ContentPage
    {
        /// <summary>
        /// Translation reached at the end of the last pinch. It is saved on Completed and is the
        /// base from which the next gesture computes its target position.
        /// </summary>
        private double xOffset;
        private double yOffset;
        /// <summary>
        /// Zoom accumulated across Running updates. It starts at 0.1 and is not reloaded from
        /// Content.Scale when a gesture starts, so the first update builds on this value.
        /// </summary>
        private double currentScale = 0.1;
        /// <summary>
        /// Content.Scale captured when a pinch starts. It weights each update's change and sizes
        /// the mapping from the pinch origin to content coordinates.
        /// </summary>
        private double startScale = 0.1;

        /// <summary>
        /// item is both the topic key for the body and the default title text. CreateLayout assigns
        /// Content after InitializeComponent, so the code-built layout is what the page holds.
        /// </summary>
        public ShowUserGuiderPage(string item)
        {
            InitializeComponent();
            CreateLayout(item);
        }

        /// <summary>
        /// Stacks the title label, the divider and GuiderLayout's body in that order, then wraps
        /// the stack in a scroll view and a padded container that becomes Content.
        /// </summary>
        private void CreateLayout(string item)
        {
            var scrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var stack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var titleLabel = new Label
            {
                Text = item,
                Margin = new Thickness(10),
                FontSize = (double)Application.Current.Resources["ListItemTextSize"],
                FontAttributes = FontAttributes.Bold
            };

            // Mail-domain items get a shared note from resources as their title instead of the raw
            // domain. These thirteen names are the same ones GuiderLayout handles in its
            // spam-folder branches.
            if (item == "163.com" || item == "126.com" || item == "yeah.net" || item == "qq.com" || item == "foxmail.com"
                || item == "yahoo.com" || item == "gmail.com" || item == "hotmail.com" || item == "outlook.com"
                || item == "sina.com" || item == "aol.com" || item == "corp-mail.example" || item == "corp-mail-hk.example")
            {
                titleLabel.Text = AppResources.NoteSpreadEmail;
            }
            stack.Children.Add(titleLabel);

            // A view 0.5 units high, with the SeparatorColor resource as its background, draws the
            // divider under the title.
            var separator = new ContentView
            {
                HeightRequest = 0.5,
                BackgroundColor = (Color)Application.Current.Resources["SeparatorColor"]
            };
            stack.Children.Add(separator);

            // The body is built per item, so a topic that GuiderLayout does not match still gets
            // its empty label and image slots here.
            stack.Children.Add(GuiderLayout(item));

            scrollView.Content = stack;

            var container = new ContentView { Content = scrollView };
            // On iOS the shared App.iOSNavPagePadding is applied; every other platform gets zero
            // padding.
            container.Padding = Device.RuntimePlatform.Equals("iOS") ? App.iOSNavPagePadding : new Thickness(0);
            Content = container;
        }

        /// <summary>
        /// Handles the three pinch phases in order. Started records the base scale and anchors,
        /// Running recomputes scale and translation, and Completed stores the translation for the
        /// next gesture.
        /// </summary>
        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                startScale = Content.Scale;
                // With the anchor at the top-left corner, scaling grows the content right and
                // down, and the translation below shifts it so the pinch point stays roughly in
                // place.
                Content.AnchorX = 0;
                Content.AnchorY = 0;
            }
            if (e.Status == GestureStatus.Running)
            {
                // Each update adds its change weighted by the start scale, then the floor keeps
                // the zoom at 0.5 or more. Example: with startScale 1 and currentScale 0.1, an
                // update with e.Scale 1.2 adds 0.2 to give 0.3, which the floor raises to 0.5.
                currentScale += (e.Scale - 1) * startScale;
                currentScale = Math.Max(0.5, currentScale);

                // Maps the normalized pinch origin into the content's own fraction, first by
                // subtracting the content's current offset as a fraction of the page, then by
                // rescaling by page size over scaled content size. Example: Width 400,
                // Content.Width 400, startScale 1, Content.X 0, xOffset 0 and ScaleOrigin.X 0.5
                // give renderedX 0, deltaWidth 1 and originX 0.5.
                double renderedX = (Content.X + xOffset) / Width;
                double deltaWidth = Width / (Content.Width * startScale);
                double originX = (e.ScaleOrigin.X - renderedX) * deltaWidth;

                // The vertical mapping mirrors the horizontal one, except that Content.Y is
                // weighted by 0.3 before the offset is added.
                double renderedY = (Content.Y * 0.3 + yOffset) / Height;
                double deltaHeight = Height / (Content.Height * startScale);
                double originY = (e.ScaleOrigin.Y - renderedY) * deltaHeight;

                // Moves the content left or up by the origin fraction of the size added since the
                // gesture began. Continuing the example, with currentScale 1.5, targetX = 0 - 0.5
                // * 400 * 0.5 = -100.
                double targetX = xOffset - originX * Content.Width * (currentScale - startScale);
                double targetY = yOffset - originY * Content.Height * (currentScale - startScale);

                // Clamp gets the bounds -(size * (scale - 1)) and 0. At width 400 and scale 1.5
                // that range is -200 to 0, so the -100 target above passes unchanged. The scale is
                // applied after the translation.
                Content.TranslationX = targetX.Clamp(-Content.Width * (currentScale - 1), 0);
                Content.TranslationY = targetY.Clamp(-Content.Height * (currentScale - 1), 0);
                Content.Scale = currentScale;
            }
            if (e.Status == GestureStatus.Completed)
            {
                // Saving the final translation lets the next gesture start from where this one
                // left the content.
                xOffset = Content.TranslationX;
                yOffset = Content.TranslationY;
            }
        }

        /// <summary>
        /// Returns a padded vertical stack for item. Each topic branch is a separate if that fills
        /// only the texts and file names its steps use. The shared tail then adds all three label
        /// and image pairs in fixed order and loads every image from its file name. An item that
        /// matches no branch still gets these controls, with null text and empty file names.
        /// </summary>
        private StackLayout GuiderLayout(string item)
        {
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10)
            };

            // The recognizer sits on this inner stack, but the handler transforms the page's
            // Content, so the whole scroll container scales.
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            layout.GestureRecognizers.Add(pinchGesture);

            Image firstImage = GetImage();
            Image secondImage = GetImage();
            // Only the middle image has its margin replaced, with 15 units above and below instead
            // of GetImage's 5.
            secondImage.Margin = new Thickness(0, 15, 0, 15);
            Image thirdImage = GetImage();

            // Empty strings are the default for any step a topic leaves unset. They are still
            // passed to ImageSource.FromFile at the end.
            string firstImageFile = "";
            string secondImageFile = "";
            string thirdImageFile = "";

            Label firstLabel = GetLabel();
            Label secondLabel = GetLabel();
            Label thirdLabel = GetLabel();

            // Both flags come from Device.RuntimePlatform. On a platform that is neither, the
            // branches that test them leave the file names empty; only the notification branch
            // below uses an else.
            bool isAndroid = Device.RuntimePlatform.Equals("Android");
            bool isIOS = Device.RuntimePlatform.Equals("iOS");

            // Mail-domain branches: each sets one instruction line in firstLabel and a single
            // screenshot, named bare on Android and under images/ on iOS.
            if (item == "qq.com" || item == "foxmail.com")
            {
                firstLabel.Text = "登录网页版邮箱，进入“垃圾箱”文件夹，选择邮件，点击“这不是垃圾邮件”即可";
                if (isAndroid) firstImageFile = "qqspamemailnote.png";
                if (isIOS) firstImageFile = "images/qqspamemailnote.png";
            }
            if (item == "163.com" || item == "126.com" || item == "yeah.net")
            {
                firstLabel.Text = "登录网页版邮箱，进入“垃圾邮件”文件夹，点击“不是垃圾邮件”即可";
                if (isAndroid) firstImageFile = "netEase163_spam.png";
                if (isIOS) firstImageFile = "images/netEase163_spam.png";
            }
            if (item == "yahoo.com")
            {
                firstLabel.Text = "登录网页版邮箱，进入“垃圾箱”文件夹，点击“不是垃圾邮件”即可";
                if (isAndroid) firstImageFile = "yahoo_spam.png";
                if (isIOS) firstImageFile = "images/yahoo_spam.png";
            }
            if (item == "sina.com")
            {
                firstLabel.Text = "登录网页版邮箱，进入“垃圾箱”文件夹，点击“这不是垃圾邮件”即可";
                if (isAndroid) firstImageFile = "sina_spam.png";
                if (isIOS) firstImageFile = "images/sina_spam.png";
            }
            if (item == "outlook.com" || item == "hotmail.com")
            {
                firstLabel.Text = "登录网页版邮箱，进入“垃圾邮件”文件夹，点击“不是垃圾邮件”即可";
                if (isAndroid) firstImageFile = "hotmail_spam.png";
                if (isIOS) firstImageFile = "images/hotmail_spam.png";
            }
            if (item == "aol.com")
            {
                firstLabel.Text = "登录网页版邮箱，进入“Spam”文件夹，点击“Not Spam”即可";
                if (isAndroid) firstImageFile = "aol_spam.png";
                if (isIOS) firstImageFile = "images/aol_spam.png";
            }
            if (item == "gmail.com")
            {
                firstLabel.Text = "登录网页版邮箱，进入“垃圾邮件”文件夹，点击“这不是垃圾邮件”即可";
                if (isAndroid) firstImageFile = "gmail_spam.png";
                if (isIOS) firstImageFile = "images/gmail_spam.png";
            }
            if (item == "corp-mail.example" || item == "corp-mail-hk.example")
            {
                firstLabel.Text = "登录网页版邮箱，进入“垃圾邮件”文件夹，把邮件移到收件箱即可";
                if (isAndroid) firstImageFile = "reasonablespamfolder.png";
                if (isIOS) firstImageFile = "images/reasonablespamfolder.png";
            }
            // Topic branches compare against localized resource strings, so item must equal the
            // resource text in the current culture to match.
            if (item == AppResources.HowAddFriend)
            {
                firstLabel.Text = AppResources.HowAddFriend1;
                // Only the first and third labels get text in this branch, while all three images
                // get files.
                thirdLabel.Text = AppResources.HowAndFriend3;
                if (isAndroid)
                {
                    firstImageFile = "addFriend1.jpg";
                    secondImageFile = "addFriend2.jpg";
                    thirdImageFile = "addFriend3.jpg";
                }
                if (isIOS)
                {
                    firstImageFile = "images/addfriendone.jpg";
                    secondImageFile = "images/addFriend2.jpg";
                    thirdImageFile = "images/addFriend3.jpg";
                }
            }
            if (item == AppResources.HowInviteFriend)
            {
                firstLabel.Text = AppResources.HowInviteFriend1;
                secondLabel.Text = AppResources.HowInviteFriend2;
                thirdLabel.Text = AppResources.HowInviteFriend3;
                if (isAndroid)
                {
                    firstImageFile = "invitefriend1.jpg";
                    secondImageFile = "invitefriend2.jpg";
                    thirdImageFile = "invitefriend3.jpg";
                }
                if (isIOS)
                {
                    firstImageFile = "images/invitefriend1.jpg";
                    secondImageFile = "images/invitefriend2.jpg";
                    thirdImageFile = "images/invitefriend3.jpg";
                }
            }
            if (item == AppResources.HowDeleteFriend)
            {
                firstLabel.Text = AppResources.HowDeleteFriend1;
                secondLabel.Text = AppResources.HowDeleteFriend2;
                if (isAndroid)
                {
                    firstImageFile = "deletefriend1.jpg";
                    secondImageFile = "deletefriend2.jpg";
                }
                if (isIOS)
                {
                    firstImageFile = "images/deletefriend1.jpg";
                    secondImageFile = "images/deletefriend2.jpg";
                }
            }
            // This branch sets text only, so all three images keep empty file names.
            if (item == AppResources.HowSortContact)
            {
                firstLabel.Text = AppResources.HowSortContact1;
            }
            if (item == AppResources.HowChatFriend)
            {
                firstLabel.Text = AppResources.HowDeleteFriend1;
                secondLabel.Text = AppResources.HowChatFriend1;
                if (isAndroid)
                {
                    firstImageFile = "deletefriend1.jpg";
                    secondImageFile = "chatwithFriend.jpg";
                }
                if (isIOS)
                {
                    firstImageFile = "images/deletefriend1.jpg";
                    secondImageFile = "images/chatwithfriend.jpg";
                }
            }
            if (item == AppResources.HowCreateGroup)
            {
                firstLabel.Text = AppResources.HowCreateGroup1;
                if (isAndroid) firstImageFile = "creategroup.jpg";
                if (isIOS) firstImageFile = "images/creategroup1.jpg";
            }
            if (item == AppResources.HowGroupInformationFriend)
            {
                firstLabel.Text = AppResources.HowCheckGroupInfo1;
                secondLabel.Text = AppResources.HowCheckGroupInfo2;
                if (isAndroid)
                {
                    firstImageFile = "checkgroupinfo1.jpg";
                    secondImageFile = "checkgroupinfo2.jpg";
                }
                if (isIOS)
                {
                    firstImageFile = "images/checkgroupinfo1.jpg";
                    secondImageFile = "images/checkgroupinfo2.jpg";
                }
            }
            if (item == AppResources.HowCopyDeleteMessage)
            {
                // Link topics turn the first step into a tappable link to a prerequisite topic and
                // put this topic's own text in the second step. SetLabelToLink returns the same
                // label it was given, so the reassignment keeps the reference.
                firstLabel = SetLabelToLink(firstLabel, AppResources.HowChatFriend);
                secondLabel.Text = AppResources.HowCopyDeleteMessage1;
            }
            if (item == AppResources.HowAddFriendGroup)
            {
                firstLabel = SetLabelToLink(firstLabel, AppResources.HowGroupInformationFriend);
                secondLabel.Text = AppResources.HowAddFriendGroup1;
                // The only screenshot goes to the second slot, so it appears under this topic's
                // own text rather than under the link.
                if (isAndroid) secondImageFile = "addfriendgroup.jpg";
                if (isIOS) secondImageFile = "images/addfriendgroup.jpg";
            }
            if (item == AppResources.HowDeleteLeaveGroup)
            {
                firstLabel = SetLabelToLink(firstLabel, AppResources.HowGroupInformationFriend);
                secondLabel.Text = AppResources.HowDeleteLeaveGroup1;
                if (isAndroid) secondImageFile = "leavegroup.jpg";
                if (isIOS) secondImageFile = "images/leavegroup.jpg";
            }
            if (item == AppResources.HowRejoinGroup)
            {
                firstLabel.Text = AppResources.HowRejoinGroup1;
                secondLabel.Text = AppResources.HowRejoinGroup2;
                thirdLabel.Text = AppResources.HowRejoinGroup3;
                if (isAndroid)
                {
                    firstImageFile = "rejoingroup1.jpg";
                    secondImageFile = "rejoingroup2.jpg";
                    thirdImageFile = "rejoingroup3.jpg";
                }
                if (isIOS)
                {
                    firstImageFile = "images/rejoingroup1.jpg";
                    secondImageFile = "images/rejoingroup2.jpg";
                    thirdImageFile = "images/rejoingroup3.jpg";
                }
            }
            if (item == AppResources.HowSearchFriend)
            {
                firstLabel.Text = AppResources.HowSearchFriend1;
                if (isAndroid) firstImageFile = "searchFriend.jpg";
                if (isIOS) firstImageFile = "images/searchfriend.jpg";
            }
            if (item == AppResources.HowCanReciveSpreadEmail)
            {
                firstLabel.Text = AppResources.GetSpreadEmail1;
                secondLabel.Text = AppResources.GetSpreadEmail2;
                if (isAndroid)
                {
                    firstImageFile = "spreademail1.jpg";
                    secondImageFile = "spreademail2.jpg";
                }
                if (isIOS)
                {
                    firstImageFile = "images/spreademail1.jpg";
                    secondImageFile = "images/spreademail2.jpg";
                }
            }
            if (item == AppResources.HowLoginMultipleEmail)
            {
                firstLabel.Text = AppResources.HowLoginMutipleEmail1;
                secondLabel.Text = AppResources.HowLoginMutipleEmail2;
                if (isAndroid)
                {
                    firstImageFile = "loginmultipleemail1.jpg";
                    secondImageFile = "loginmultipleemail2.jpg";
                }
                if (isIOS)
                {
                    firstImageFile = "images/loginmultipleemail1.jpg";
                    secondImageFile = "images/loginmultipleemail2.jpg";
                }
            }
            // This topic adds firstLabel and the logo grid at once, so both come before the image
            // and label slots; its images keep empty file names.
            if (item == AppResources.HowKnowLoginEmails)
            {
                firstLabel.Text = AppResources.HowKnowLoginEmails1;
                Grid logoGrid = CreateEmailLogoGrid();
                layout.Children.Add(firstLabel);
                layout.Children.Add(logoGrid);
            }
            if (item == AppResources.HowWriteNewEmail)
            {
                firstLabel.Text = AppResources.HowWriteNewEmail1;
                if (isAndroid) firstImageFile = "writeemail1.jpg";
                if (isIOS) firstImageFile = "images/writeemail1.jpg";
            }
            if (item == AppResources.HowSendEmail)
            {
                firstLabel = SetLabelToLink(firstLabel, AppResources.HowWriteNewEmail);
                secondLabel.Text = AppResources.HowSendEmail1;
                if (isAndroid) secondImageFile = "sendemail1.jpg";
                if (isIOS) secondImageFile = "images/sendemail1.jpg";
            }
            if (item == AppResources.HowReplyForwardEmail)
            {
                firstLabel.Text = AppResources.HowReplyForwardEmail1;
                secondLabel.Text = AppResources.HowReplyForwardEmail2;
                if (isAndroid)
                {
                    firstImageFile = "replyForwardEmail1.jpg";
                    secondImageFile = "replyForwardEmail2.jpg";
                }
                if (isIOS)
                {
                    firstImageFile = "images/replyforwardemail1.jpg";
                    secondImageFile = "images/replyforwardemail2.jpg";
                }
            }
            if (item == AppResources.HowSearchEmail)
            {
                firstLabel.Text = AppResources.HowSearchEmail1;
                if (isAndroid) firstImageFile = "searchemail1.jpg";
                if (isIOS) firstImageFile = "images/searchemail1.jpg";
            }
            // Android takes bare names here, and every other platform gets the "images/" paths.
            if (item == AppResources.HowGetNewEmailNotification)
            {
                firstLabel.Text = AppResources.HowGetNewEmailMessage1;
                if (isAndroid)
                {
                    firstImageFile = "getnewemailnotification1.jpg";
                    secondImageFile = "getnewemailnotification2.jpg";
                    thirdImageFile = "getnewemailnotification3.jpg";
                }
                else
                {
                    firstImageFile = "images/getnewemailnotification1.jpg";
                    secondImageFile = "images/getnewemailnotification2.jpg";
                    thirdImageFile = "images/getnewemailnotification3.jpg";
                }
            }

            // The Contains check stops the logo-grid topic's firstLabel from being added a second
            // time. Every other topic adds it here, as the first child.
            if (!layout.Children.Contains(firstLabel)) layout.Children.Add(firstLabel);
            layout.Children.Add(firstImage);
            layout.Children.Add(secondLabel);
            layout.Children.Add(secondImage);
            layout.Children.Add(thirdLabel);
            layout.Children.Add(thirdImage);

            // Sources are set after the images are placed, and each one is built from a file name
            // that may still be empty.
            firstImage.Source = ImageSource.FromFile(firstImageFile);
            secondImage.Source = ImageSource.FromFile(secondImageFile);
            thirdImage.Source = ImageSource.FromFile(thirdImageFile);

            return layout;
        }

        /// <summary>
        /// Blank step label with 10-unit vertical margins; its text is set by GuiderLayout.
        /// </summary>
        private Label GetLabel()
        {
            return new Label { Margin = new Thickness(0, 10, 0, 10) };
        }

        /// <summary>
        /// Blank step image with 5-unit vertical margins; its source is set after layout.
        /// </summary>
        private Image GetImage()
        {
            return new Image { Margin = new Thickness(0, 5, 0, 5) };
        }

        /// <summary>
        /// sign is both the link text and the target topic. The handler captures it and pushes a
        /// new page for that topic with sign as its title, so what the pushed page shows depends on
        /// sign matching one of GuiderLayout's branches. AccentColor must be a hex string that
        /// Color.FromHex accepts.
        /// </summary>
        private Label SetLabelToLink(Label label, string sign)
        {
            label.Text = sign;
            label.FontAttributes = FontAttributes.Bold;
            label.TextColor = Color.FromHex(Strings.Instance.AccentColor);

            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += async (sender, e) =>
            {
                await Navigation.PushAsync(new ShowUserGuiderPage(sign) { Title = sign });
            };
            label.GestureRecognizers.Add(tapGesture);

            return label;
        }

        /// <summary>
        /// Builds a grid of three star-sized rows and three star-sized columns, sharing space
        /// equally, and fills it with eight logos. AddLogoCell takes the column before the row, so
        /// the first two rows are full, the third row holds two cells and column 2 of row 2 stays
        /// empty.
        /// </summary>
        private Grid CreateEmailLogoGrid()
        {
            var grid = new Grid
            {
                Margin = new Thickness(8),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Each call passes the Android file name first and the iOS and UWP path second, then
            // the label text and the cell position.
            AddLogoCell(grid, "outlook.png", "images/outlook.png", AppResources.MicrosoftEmail, 0, 0);
            AddLogoCell(grid, "qq_mail.png", "images/qq.png", AppResources.QQEmail, 1, 0);
            AddLogoCell(grid, "yahoo_mail.png", "images/yahoo.png", AppResources.Yahoo, 2, 0);
            AddLogoCell(grid, "gmail.png", "images/gmail.png", "Gmail", 0, 1);
            AddLogoCell(grid, "wangyi.png", "images/wangyi.png", AppResources.WangYiEmail, 1, 1);
            AddLogoCell(grid, "sina.png", "images/sina.png", AppResources.SinaMail, 2, 1);
            AddLogoCell(grid, "aol_email.png", "images/aol_email.png", AppResources.AolEmail, 0, 2);
            AddLogoCell(grid, "email139.png", "images/email139.png", AppResources.Email139, 1, 2);

            return grid;
        }

        /// <summary>
        /// Builds a 50 by 50 logo and a centered name label, then places them as one cell at column
        /// and row.
        /// </summary>
        private void AddLogoCell(Grid grid, string androidFile, string otherFile, string name, int column, int row)
        {
            var logo = new Image
            {
                WidthRequest = 50,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // Android uses androidFile, and iOS and UWP share otherFile. On any other platform the
            // logo gets no source.
            switch (Device.RuntimePlatform)
            {
                case "Android":
                    logo.Source = ImageSource.FromFile(androidFile);
                    break;
                case "iOS":
                case "UWP":
                    logo.Source = ImageSource.FromFile(otherFile);
                    break;
            }

            var nameLabel = new Label
            {
                Text = name,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // Grid.Children.Add takes the left column, then the top row.
            grid.Children.Add(GetGridCell(logo, nameLabel), column, row);
        }

        /// <summary>
        /// Stacks the image above its name with no spacing and 8 units of padding.
        /// </summary>
        private StackLayout GetGridCell(Image image, Label name)
        {
            var cell = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = new Thickness(8)
            };
            cell.Children.Add(image);
            cell.Children.Add(name);
            // The label's text becomes the cell's binding context, so bindings inside the cell
            // resolve against the logo's name.
            cell.BindingContext = name.Text;
            return cell;
        }
    }
}
