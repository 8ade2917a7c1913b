/*
 * Builds a scrollable help page in code that tells the user how to recover a message wrongly filed
 * as spam, for the mail service behind one address. The constructor stores the address before
 * CreateLayout runs, because the layout asks the email utilities for that address's service type.
 * That type picks the instruction texts and the screenshot. SettingPhotoZoom opens the chosen
 * screenshot in an image viewer page.
 */
using System;
using Elronia.Helpers.EmailHelpers;
using Elronia.Models.EmailModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Elronia.Views.EmailViews
{
    using EmailHelpers = Elronia.Helpers.EmailHelpers;
    public partial class HandleSpamFolderEmailsPage : ContentPage
    {
        /// <summary>
        /// Must be set before CreateLayout, which reads it to choose the instructions.
        /// </summary>
        public string emailAddress;
        /// <summary>
        /// Kept as a field so SettingPhotoZoom can read the screenshot source chosen in
        /// CreateLayout.
        /// </summary>
        public Image image;
        public HandleSpamFolderEmailsPage(string email)
        {
            InitializeComponent();
            emailAddress = email;
           CreateLayout();
        }

        void CreateLayout()
        {
            ScrollView scroll = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,

                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // On iOS the stack gets App.iOSNavPagePadding; other platforms get zero padding.
            StackLayout sLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = Device.RuntimePlatform == Device.iOS ? App.iOSNavPagePadding : 0
            };
            Label help = new Label { Margin = new Thickness(5, 10, 5, 10),FontSize = (double)Application.Current.Resources["ListItemTextSize"],FontAttributes = FontAttributes.Bold };
            ContentView stackSeparator = new ContentView { HeightRequest = 0.5, BackgroundColor = (Color)Application.Current.Resources["SeparatorColor"]};
            Label first = new Label { Margin = new Thickness(5) };
           
            Label sencond = new Label { Margin = new Thickness(5) };
            Label third = new Label { Margin = new Thickness(5) };
            image = new Image { Margin = new Thickness(5) };
            // The service type drives every text and the image. If it matches neither pair below,
            // the heading and the three step labels stay empty and the image has no source, yet
            // all of them are still added to the page.
            string emailserviceType = EmailHelpers.Utils.Instance.GetEmailType(emailAddress);
            if (emailserviceType == "qq.com" || emailserviceType == "foxmail.com")
            {
                // Android loads the picture by bare file name and iOS from the images folder; on
                // any other platform the image keeps no source.
                if (Device.RuntimePlatform.Equals("Android"))
                {
                    image.Source = ImageSource.FromFile("qqspamemailnote.png");
                }
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    image.Source = ImageSource.FromFile("images/qqspamemailnote.png");
                }
                help.Text = "登录QQ的网页版邮箱，电子邮件被误判的处理步骤：";
                first.Text = "1.登录你的邮箱后，点击左侧的“垃圾箱”；";
                sencond.Text = "2.在垃圾箱中，找到误判的邮件，在邮件的前端选择，“打勾”；";
                third.Text = "3.点击上方菜单中的“这不是垃圾邮件”即可。";
            }else if (emailserviceType == "corpmail.example" || emailserviceType =="corpmail-hk.example")
            {
                if (Device.RuntimePlatform.Equals("Android"))
                {
                    image.Source = ImageSource.FromFile("reasonablespamfolder.png");
                }
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    image.Source = ImageSource.FromFile("images/reasonablespamfolder.png");
                }
                help.Text = "在Outlook中登录你的邮箱，电子邮件被误判的处理步骤：";
                first.Text = "1.登录你的邮箱后，点击左侧菜单中“垃圾邮件”；";
                sencond.Text = "2.在垃圾箱中，找到误判的邮件，在邮件的前端提醒的信息中右击出现菜单";
                third.Text = "3.在出现的菜单中点击“Move to Inbox”即可";
            }
            

            // Children are added in display order: heading, thin separator line, three steps, then
            // the screenshot.
            scroll.Content = sLayout;
            sLayout.Children.Add(help);
            sLayout.Children.Add(stackSeparator);
            sLayout.Children.Add(first);
            sLayout.Children.Add(sencond);
            sLayout.Children.Add(third);
            sLayout.Children.Add(image);
            this.Content = scroll;
        }


        /// <summary>
        /// Does nothing when no screenshot was chosen; otherwise it wraps the source's string form
        /// as an attachment path and pushes the viewer page.
        /// </summary>
        async void SettingPhotoZoom(object sender,EventArgs e)
        {
            ImageSource imageSource = image.Source;
            if (imageSource == null)
            {
                return;
            }
            EmailAttachments att = new EmailAttachments
            {
                FilePath = imageSource.ToString()

            };
            await Application.Current.MainPage.Navigation.PushAsync(new EmailImageViewPage(att));
        }
    }
}
