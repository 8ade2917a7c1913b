/*
 * Builds a help page in code that explains how to turn on POP/IMAP access for a NetEase mailbox,
 * with two step screenshots and a button that opens a web page for getting an authorization code.
 * The value passed to the constructor is used only by GetCode, which maps it to one of three web
 * addresses. The constructor, CreateLayout and GetCode each catch their own exceptions and write
 * them to LogManager instead of letting them reach the caller. A failure therefore leaves the page
 * unfinished or makes the button tap do nothing.
 */
using System;
using FFImageLoading.Forms;
using Elronia.Managers;
using Elronia.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Views.EmailViews
{
    public partial class LoginHelpWangYiPage : ContentPage
    {
        /// <summary>
        /// GetCode compares this against the exact strings 163.com, 126.com and yeah.net to pick a
        /// URL.
        /// </summary>
        string _emailAddress;
        public LoginHelpWangYiPage(string emailAddress)
        {
            // The value is stored first, so GetCode still has it if InitializeComponent or
            // CreateLayout throws; the exception is logged and the page is still constructed.
            try
            {
                _emailAddress = emailAddress;
                InitializeComponent();
                CreateLayout();
            }catch(Exception ex)
            {
                LogManager.Instance.Log("LoginHelpWangYiPage constructor Error:" + ex.ToString());
            }
        }

        void CreateLayout()
        {
            try
            {


                ScrollView scroll = new ScrollView
                {
                    Orientation = ScrollOrientation.Vertical,
                    Padding = 0,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };

                StackLayout sLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Style = (Style)Application.Current.Resources["RegistrationPageContainer"],
                    Margin = new Thickness(8, 10,8,10)
                };

                Label help = new Label { Text = $"{AppResources.NeteaseMail}邮箱开通流程"};
                sLayout.Children.Add(help);

                Label first = new Label { Text = "1.登录网页版邮箱，点\"设置-POP/IMAP服务\"", FontSize= 14 };
                sLayout.Children.Add(first);

                // Images start with bare file names, which Android uses; iOS replaces them below
                // with paths under images/.
                Image stepOne = new Image { Source = ImageSource.FromFile("stepOne.png") };
                sLayout.Children.Add(stepOne);
                Label sencond = new Label
                {
                    Text = "2.勾选相关协议服务，并选择\"收取全部邮箱\", 若提示\"请设置授权码已开启服务\",点击\"确认\"并按指示设置授权码",
                    FontSize = 14
                };
                sLayout.Children.Add(sencond);

                Image stepTwo = new Image { Source = ImageSource.FromFile("stepTwo.png") };
                sLayout.Children.Add(stepTwo);

                Label three = new Label { Text = "在密码框里面输入授权码进行验证", FontSize = 14 };
                sLayout.Children.Add(three);

                Button _btngetCode = new Button { Text = AppResources.GetLoginCode, TextColor = Color.White };
                _btngetCode.BackgroundColor = Color.FromHex(Strings.Instance.ConfirmationColor);
                // On iOS the button's taps go through a TapGestureRecognizer, and elsewhere
                // through Clicked; both paths call GetCode, so it must keep its (object,
                // EventArgs) signature.
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    TapGestureRecognizer tapped2 = new TapGestureRecognizer();
                    tapped2.Tapped += GetCode;
                    _btngetCode.GestureRecognizers.Add(tapped2);
                }
                else
                {
                    _btngetCode.Clicked += GetCode;
                }
                sLayout.Children.Add(_btngetCode);


                // Only the sources change here; the same Image objects were already added to the
                // stack above.
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    stepOne.Source = ImageSource.FromFile("images/stepOne.png");
                    stepTwo.Source = ImageSource.FromFile("images/stepTwo.png");
                }

               // The page content is set last, so if anything above throws, the catch logs it and
               // the page's content is not replaced.
               scroll.Content = sLayout;
            this.Content = scroll;
            }
            catch (Exception exception)
            {
                LogManager.Instance.Log("LoginHelpWangYiPage CreateLayout Error:" + exception.ToString());
            }
       }
        /// <summary>
        /// Picks a URL by exact match on the stored value; for any other value uri stays empty and
        /// is still passed to the browser page.
        /// </summary>
        async void GetCode(object sender, EventArgs e)
        {
            try
            {
                string uri = string.Empty;

                if (_emailAddress == "163.com")
                {
                    uri = "http://smart.mail.163.com/";
                }
                if (_emailAddress == "126.com")
                {
                    uri = "http://smart.mail.126.com/";
                }
                if (_emailAddress == "yeah.net")
                {
                    uri = "http://smart.mail.yeah.net/?dv=smart";
                }
                // iOS passes false as the second EmailWebViewBrowserPage argument and returns
                // early; Android uses the one-argument constructor, and other platforms push
                // nothing.
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    await Navigation.PushAsync(new EmailWebViewBrowserPage(uri, false) { Title= AppResources.GetAuthorizationCode });
                    return;
                }
                if (Device.RuntimePlatform.Equals("Android"))
                {
                    await Navigation.PushAsync(new EmailWebViewBrowserPage(uri) { Title = AppResources.GetAuthorizationCode });
                }
            }catch(Exception ex)
            {
                LogManager.Instance.Log("LoginHelpWangYiPage GetCode Error:" + ex.ToString());
            }
        }
    }
}
