/*
 * Drives an embedded web view through the QQ mail mobile site to sign in, reach the POP3/SMTP
 * settings and read an authorization code, which is then passed with the mailbox username to the
 * email manager. The constructor creates the view model and builds the layout. Each finished page
 * load runs NavigatedEnd, which checks the URL and injects JavaScript to move the flow on. Scripts
 * run either through the web view's Eval, which returns nothing, or through the view model's
 * EvaluateJavascript, which is bound to the web view and returns a string. The step button's Text
 * acts as the state marker: GuidButtonClick compares it with resource strings to pick the next
 * action, and each action sets the text that selects the one after it.
 */
namespace Elronia.Views.EmailViews
{
    using Elronia.CustomRenderers;
    using Elronia.Managers;
    using Elronia.Resx;
    using Elronia.ViewModels.EmailViewModels;

    using Xamarin.Forms;

    /// <summary>
    /// QQ邮箱 授权码 记录
    /// </summary>
    public partial class QQEmailLoginPage : ContentPage
    {
        /// <summary>
        /// Binding context of the page; its EvaluateJavascript member is the path the web view's
        /// EvaluateJavaScript property is bound to, and every script whose result is read goes
        /// through it.
        /// </summary>
        private readonly QQEmailLoginViewModel _qqEmailLoginViewModel;

        private StackLayout _loginPageStackLayout;

        private StackLayout progressStackLayout;

        private Grid grid;

        private ExtendedWebView _extendedWebView;

        private ProgressBar _progressBar;

        private Label _noteLabel;

        private Button _guidButton;

        private string _stepTwo;

        public QQEmailLoginPage()
        {
            try
            {
                // Any exception here, including one from CreateLayout, is logged and swallowed, so
                // the page can still be shown with partial or no content.
                this.InitializeComponent();
                this._qqEmailLoginViewModel = new QQEmailLoginViewModel();
                this.BindingContext = this._qqEmailLoginViewModel;
                this.CreateLayout();
            }
            catch(System.Exception ex)
            {
                LogManager.Instance.Log("QQEmailLoginPage Call error" + ex.ToString());
            }
        }

        protected override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // Animates the bar from its starting value of 0.2, set in CreateLayout, to 0.9
                // over 900 ms; it stops short of full and acts as a busy indicator until
                // NavigatedEnd hides it.
                await this._progressBar.ProgressTo(0.9, 900, Easing.SpringIn);
            }
            catch (System.Exception ex)
            {
                LogManager.Instance.Log("QQEmailLoginPage OnAppearing Error:" + ex.ToString());
            }
        }

        private void CreateLayout()
        {
            try
            {
                // Layout from top to bottom: a status strip holding the progress bar and then a
                // row with the note label and step button, above a grid that holds the web view.
                this._loginPageStackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Margin = new Thickness(0, 0, 0, 0),
                    Spacing = 0,
                };

                this.progressStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical
                };

                this._progressBar = new ProgressBar
                {
                    Progress = 0.2,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    IsVisible = true
                };
                this.progressStackLayout.Children.Add(this._progressBar);

                var reLoadStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                this._noteLabel = new Label
                {
                    IsVisible = true,
                    Text = AppResources.LoadingWithEllipsis,
                    Margin = new Thickness(5, 10, 5, 10)
                };
                                
                reLoadStackLayout.Children.Add(this._noteLabel);
                
                {
                    // The step button starts hidden; NavigatedEnd shows it once the settings page
                    // has been requested, and from then on its Text selects what GuidButtonClick
                    // does.
                    this._guidButton = new Button
                    {
                        IsVisible = false,
                        BackgroundColor = Color.FromHex(Strings.Instance.BrandColor),
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        Margin = new Thickness(0, 3, 5, 3)
                    };

                    if (Device.RuntimePlatform.Equals("iOS"))
                    {
                        this._guidButton.TextColor = Color.White;
                    }

                    this._guidButton.Clicked += this.GuidButtonClick;
                    reLoadStackLayout.Children.Add(this._guidButton);
                }
                this.progressStackLayout.Children.Add(reLoadStackLayout);

                this._loginPageStackLayout.Children.Add(this.progressStackLayout);
                this.grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };
                // The star row takes the remaining height for the web view placed at (0,0); the
                // auto row has no child here and so takes no space.
                this.grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                this.grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                this._extendedWebView = new ExtendedWebView
                {
                    Source = "https://mail.qq.com/"
                };

                // Binds by path to the view model's EvaluateJavascript, which ties the scripts
                // awaited through the view model to this web view.
                this._extendedWebView.SetBinding(ExtendedWebView.EvaluateJavaScriptProperty,
                    nameof(this._qqEmailLoginViewModel.EvaluateJavascript));

                // Navigating shows the busy state when each load starts, and Navigated runs the
                // scripted flow when it ends; NavigatedEnd removes both once the POP3/SMTP section
                // already has text.
                this._extendedWebView.Navigated += this.NavigatedEnd;
                this._extendedWebView.Navigating += this.NavigatingWebView;
                this.grid.Children.Add(this._extendedWebView, 0, 0);

                this._loginPageStackLayout.Children.Add(this.grid);

                this.Content = this._loginPageStackLayout;
            }
            catch(System.Exception ex)
            {
                LogManager.Instance.Log("QQEmailLoginPage CreateLayout" + ex.ToString());
            }
        }

        private void NavigatingWebView(object sender, WebNavigatingEventArgs e)
        {
            try
            {
                // Restores the busy state at the start of every load, undoing NavigatedEnd hiding
                // the bar; the bar's progress value is not reset.
                this._progressBar.IsVisible = true;
                this._noteLabel.Text = AppResources.LoadingWithEllipsis;
            }
            catch (System.Exception ex)
            {
                LogManager.Instance.Log("QQEmailLoginPage NavigatingWebView Error:" + ex.ToString());
            }
        }

        /// <summary>
        /// 打开QQ邮箱 进行 登录 授权码 操作
        /// </summary>
        private async void NavigatedEnd(object sender, WebNavigatedEventArgs e)
        {
            try
            {
                this._progressBar.IsVisible = false;
                // QQ 手机移动网页版 入口
                if (e.Url == "http://w.mail.qq.com/cgi-bin/loginpage?f=xhtml")
                {
                    this._noteLabel.Text = AppResources.QQLogin;
                    // 点击 QQ登录 按钮
                    this._extendedWebView.Eval("document.getElementsByTagName('a')[1].click();");
                }

                // These checks are separate ifs, not else-ifs, so one URL can match several of
                // them: the mobile login-page URL above also contains "login", so that page also
                // gets the username filled in.
                if (e.Url.Contains("login"))
                {
                    // 自动 输入 QQ 账号
                    this._noteLabel.Text = AppResources.QQLogin;
                    // Takes the username from CredentialViewModel.CurrentMailBoxUser, which must
                    // be non-null when a login page loads, and writes it into the field with id
                    // 'u'.
                    var username = CredentialViewModel.CurrentMailBoxUser.Username;
                    var u = string.Format("document.getElementById('u').value= '{0}';", username);
                    await this._qqEmailLoginViewModel.EvaluateJavascript(u);
                }

                if (e.Url.Contains("#today"))
                {
                    // 展示 邮箱 默认页面
                    this._noteLabel.Text = AppResources.LoadingWithEllipsis;
                    // Clicks the third link in the page footer; whichever URL check matches the
                    // page that opens handles it on the next Navigated event.
                    this._extendedWebView.Eval("document.getElementsByClassName('qm_footer_links')[0].children[2].click();");
                }

                if (e.Url.Contains("frame_html"))
                {
                    this._noteLabel.IsVisible = false;

                    var message = "window.frames['mainFrame'].window.document.getElementById('div_pop3_smtp').children[0].innerText;";
                    // Reads the text of the POP3/SMTP section in the main frame. Non-empty text
                    // ends the automatic flow: both handlers are detached, so later loads neither
                    // show the busy state nor run these checks.
                    var alearyOpen = await this._qqEmailLoginViewModel
                        .EvaluateJavascript(message);
                    if (!string.IsNullOrEmpty(alearyOpen))
                    {
                        this._extendedWebView.Navigated -= this.NavigatedEnd;
                        this._extendedWebView.Navigating -= this.NavigatingWebView;
                        return;
                    }

                    // 点击 邮箱设置 按钮 进入安全设置页
                    var jsSetting =
                        "window.frames['mainFrame'].window.location.href=document.getElementById('frame_html_setting').href.replace('setting1', 'setting4');";

                    // Otherwise the main frame is sent to the settings link with 'setting1'
                    // replaced by 'setting4', and the button appears with the GetAuthorizationCode
                    // text, which selects the first branch of GuidButtonClick.
                    await this._qqEmailLoginViewModel.EvaluateJavascript(jsSetting);
                    this._guidButton.IsVisible = true;
                    this._guidButton.Text = AppResources.GetAuthorizationCode;

                }
            }
            catch(System.Exception ex)
            {
                LogManager.Instance.Log("QQEmailLoginPage NavigatedEnd error" + ex.ToString());
            }
        }

        /// <summary>
        /// 授权码按钮 点击这一块未经过证实
        /// 网络不稳定状态下 获取的结果不可知性。存在获取的按钮显示错误 内容显示已开启，但点击之后发现未开启等的情况
        /// 需要对某些信息进行模拟。
        /// </summary>
        private async void GuidButtonClick(object sender, System.EventArgs e)
        {
            try
            {
                // The button text is the state. GetAuthorizationCode toggles POP3/SMTP and
                // positions the security dialog, Apply confirms the open-dialog, QQSendSMSButton
                // does nothing, and SignIn reads the code and registers the account. The text is
                // compared with localized resources, so it must only ever be set from those same
                // resources.
                if (this._guidButton.Text == AppResources.GetAuthorizationCode)
                {
                    var document =
                        "document.body";
                    await this._qqEmailLoginViewModel.EvaluateJavascript(document);

                    var message = "window.frames['mainFrame'].window.document.getElementById('div_pop3_smtp').children[0].innerText;";
                    var alearyOpen = await this._qqEmailLoginViewModel
                        .EvaluateJavascript(message);

                    // Branches on the section text. If it shows enabled (已开启), the fifth child of
                    // the first tip infobar is clicked; if it shows closed (已关闭), the section's
                    // second child is clicked. For any other non-empty text, whether that infobar
                    // exists decides between the same two clicks, and empty text clicks nothing.
                    if (alearyOpen.Contains("已开启"))
                    {
                        // 返回关闭状态
                        string popClose =
                            "window.frames['mainFrame'].window.document.getElementsByClassName('infobar infobar_tip')[0].children[4].click();";
                        this._extendedWebView.Eval(popClose);
                    }
                    else if (alearyOpen.Contains("已关闭"))
                    {
                        string popClose =
                            "window.frames['mainFrame'].window.document.getElementById('div_pop3_smtp').children[1].click();";
                        this._extendedWebView.Eval(popClose);
                    }
                    else if (!string.IsNullOrEmpty(alearyOpen))
                    {
                        var infobar = "window.frames['mainFrame'].window.document.getElementsByClassName('infobar infobar_tip')[0]";
                        var infobarValue = await this._qqEmailLoginViewModel.EvaluateJavascript(infobar);
                        if (string.IsNullOrEmpty(infobarValue))
                        {
                            var open = "window.frames['mainFrame'].window.document.getElementById('div_pop3_smtp').children[1].click();";
                            this._extendedWebView.Eval(open);
                        }
                        else
                        {
                            var close = "window.frames['mainFrame'].window.document.getElementsByClassName('infobar infobar_tip')[0].children[4].click();";
                            this._extendedWebView.Eval(close);
                        }
                    }
                    // Then decides which security dialog to work with. If security-dialog_QMDialog
                    // has no text, security-dialogOpen_QMDialog is moved to top 200px and left
                    // 80px and the button becomes Apply. Otherwise security-dialog_QMDialog gets
                    // the same position, the SMS instructions are shown and the button becomes
                    // QQSendSMSButton.
                    var message1 = "document.getElementById('security-dialog_QMDialog').innerText;";
                    var messages = await this._qqEmailLoginViewModel
                        .EvaluateJavascript(message1);
                    if (string.IsNullOrEmpty(messages))
                    {
                        var stepOne =
                            "document.getElementById('security-dialogOpen_QMDialog').style.top = '200px';";
                        await this._qqEmailLoginViewModel.EvaluateJavascript(stepOne);

                        var stepTwo =
                            "document.getElementById('security-dialogOpen_QMDialog').style.left = '80px';";
                        await this._qqEmailLoginViewModel.EvaluateJavascript(stepTwo);

                        this._noteLabel.IsVisible = true;
                        this._noteLabel.Text = AppResources.ApplySecurityProtection;
                        this._guidButton.Text = AppResources.Apply;
                        return;
                    }
                    else
                    {
                        var stepOne =
                            "document.getElementById('security-dialog_QMDialog').style.top='200px';";

                        await this._qqEmailLoginViewModel.EvaluateJavascript(stepOne);

                        var stepTwo =
                            "document.getElementById('security-dialog_QMDialog').style.left='80px';";

                        var secondStep= await this._qqEmailLoginViewModel.EvaluateJavascript(stepTwo);
                        this._stepTwo = secondStep.ToString();
                    }
                    this._noteLabel.IsVisible = true;

                    this._noteLabel.Text = AppResources.QQSendSMSMain + AppResources.QQSendSMSSub;
                    this._guidButton.Text = AppResources.QQSendSMSButton;
                }
                else if (this._guidButton.Text == AppResources.QQSendSMSButton)
                {
                    // A tap while the SMS prompt is shown has no effect.
                    return;
                }
                else if (this._guidButton.Text == AppResources.SignIn)
                {
                    // Greys out and disables the button while the code is read and submitted, so
                    // repeated taps cannot submit it twice; both failure branches below restore
                    // the brand color and enable it again.
                    this._guidButton.BackgroundColor = Color.Gray;
                    this._guidButton.IsEnabled = false;
                    this._noteLabel.Text = AppResources.LoadingWithEllipsis;
                    string number =
                            "document.getElementsByClassName('securePwd_cnt_left_num')[0].innerText;";
                    string result= await this._qqEmailLoginViewModel.EvaluateJavascript(number);
                    if (!string.IsNullOrEmpty(result))
                    {
                        var userName = CredentialViewModel.CurrentMailBoxUser.Username;
                        // Strips every double-quote character from the returned text, so a result
                        // of "\"abcd\"" becomes abcd before it goes to ExecuteAuthoUser together
                        // with the username.
                        result = result.Replace("\"", "");
                        bool status= Managers.EmailManagers.EmailMessageManager.Instance.ExecuteAuthoUser(userName, result,this.Navigation);
                        if (status == true)
                        {
                            // On success the page is popped first, then IsSigning is set,
                            // CurrentMailBoxUser is cleared and UpdateMasterDetail is broadcast;
                            // the username has already been read above, before it is cleared.
                            await this.Navigation.PopAsync();
                            CredentialViewModel.IsSigning = true;
                            CredentialViewModel.CurrentMailBoxUser = null;
                            MessagingCenter.Send<object>(this, "UpdateMasterDetail");
                        }
                        else
                        {
                            this._guidButton.BackgroundColor = Color.FromHex(Strings.Instance.BrandColor);
                            this._guidButton.IsEnabled = true;
                        }
                    }
                    else
                    {
                        this._guidButton.BackgroundColor = Color.FromHex(Strings.Instance.BrandColor);
                        this._guidButton.IsEnabled = true;
                        DeviceControlManager.Instance.ShowToast(AppResources.QQConfirmTapError, 2.5);
                    }
                }
                else if (this._guidButton.Text == AppResources.Apply)
                {
                    // Clicks the confirm control of the open-dialog and updates the note; the
                    // button keeps the Apply text, so another tap clicks confirm again.
                    var applyBindPhone = "document.getElementById('security-dialogOpen_QMDialog_confirm').click();";
                    this._extendedWebView.Eval(applyBindPhone);
                    this._noteLabel.Text = AppResources.ApplyBindPhoneNumber;
                }
            }
            catch (System.Exception ex)
            {
                LogManager.Instance.Log("QQEmailLoginPage GuidButtonClicked Error:" + ex.ToString());
            }
        }
    }
}
