/*
 * Shows a static help page built in code: a heading and an instruction label with fixed text, plus
 * a button. The button pushes an EmailWebViewBrowserPage on a fixed web address, titled with the
 * GetAuthorizationCode resource.
 */
using System;

using Xamarin.Forms;
using Elronia.Views.EmailViews;
using Xamarin.Forms.Xaml;
using Elronia.Resx;

namespace Elronia.Views.EmailViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginSinaImapOpenPage : ContentPage
    {
        public LoginSinaImapOpenPage()
        {
            InitializeComponent();

            CreateLayout();
        }

        void CreateLayout()
        {
            // The ScrollView lets the instructions scroll when the screen is too short.
            ScrollView sv = new ScrollView()
            {
                Orientation = ScrollOrientation.Vertical
            };

            StackLayout slMain = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(8, 10, 8, 10)
            };

            // On iOS the top margin becomes 78 instead of 10.
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                slMain.Margin = new Thickness(8, 78, 8, 10);
            }

            Label lableNoticeHow = new Label()
            {
                Text = "新浪邮箱如何开启IMAP服务"
            };
            slMain.Children.Add(lableNoticeHow);

            Label lableNotice = new Label()
            {
                Text = "登录邮箱后，在\"邮箱设置->帐户\"中，或\"我的应用->IMAP\"中，选择IMAP状态为\"启用\"，保存设置，即可开启IMAP服务。",
                FontSize = 12
            };
            slMain.Children.Add(lableNotice);

            Button startSetup = new Button
            {
                BackgroundColor = Xamarin.Forms.Color.FromHex(Strings.Instance.ConfirmationColor),
                Text = AppResources.Configure,
                TextColor = Xamarin.Forms.Color.White
            };

            slMain.Children.Add(startSetup);

            // Each click pushes a new browser page; PushAsync needs this page to sit inside a
            // NavigationPage.
            startSetup.Clicked += async (s, e) =>
            {
                string url = "http://mail.sina.cn/?vt=4/";
                await Navigation.PushAsync(new EmailWebViewBrowserPage(url) { Title = AppResources.GetAuthorizationCode });
            };

            sv.Content = slMain;
            // Build the page.
            this.Content = sv;
        }
    }
}
