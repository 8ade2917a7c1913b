/*
 * Shows a QR-code login screen. It asks the server for a one-time login code, draws it as a
 * 150×150 QR image beside numbered instructions, and then polls the server until another device
 * confirms the login, the code expires or the user leaves the page. CreateLayout is started from
 * the constructor and drives the whole flow. GetQRLoginCodeAsync fills the view model's
 * QRCodeData, ExpireTime and QRCodeJsonData, and CheckLogin reads QRCodeJsonData on every poll.
 * The view model's IsValid flag and the isRegister field are the shared state that end the polling
 * loop, and a confirmed login stores the user locally before the view model opens the profile
 * page.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Elronia.CustomRenderers;
using Elronia.ViewModels;
using ZXing.Net.Mobile.Forms;
using ZXing;
using Newtonsoft.Json;
using Elronia.Models.Json;
using Elronia.Managers;

namespace Elronia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanQRLoginPage_UWP : ExtendedContentPage
    {
        /// <summary>
        /// Acts as the binding context and holds the code state that the fetch, the polling loop
        /// and CheckLogin share.
        /// </summary>
        ScanQRLoginViewModel_UWP _scanQRLoginViewModel_UWP;
        /// <summary>
        /// Set to true by every handler that replaces the main page, so this instance's polling
        /// loop stops instead of going on querying the server behind the new page.
        /// </summary>
        bool isRegister;
        public ScanQRLoginPage_UWP()
        {
            InitializeComponent();

            _scanQRLoginViewModel_UWP = new ScanQRLoginViewModel_UWP();
            this.BindingContext = _scanQRLoginViewModel_UWP;
            this.Title = _scanQRLoginViewModel_UWP.Title;

            // CreateLayout is async void and is not awaited, so the constructor returns at once.
            // The page has no Content until the code request finishes, and errors inside it are
            // only logged.
            CreateLayout();
        }

        async void CreateLayout()
        {
            try
            {
                var pageContainer = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 3,
                    Margin = 20
                };

                // Spacer shown in place of the QR image once the code is no longer valid. It reads
                // IsValid before the flag is set to true below, so its first visibility follows
                // the view model's starting value.
                var emptyLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 100,
                    IsVisible = !_scanQRLoginViewModel_UWP.IsValid
                };

                var qrcodeView = new ZXingBarcodeImageView
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                };
                qrcodeView.BarcodeFormat = BarcodeFormat.QR_CODE;
                qrcodeView.BarcodeOptions.Width = 150;
                qrcodeView.BarcodeOptions.Height = 150;

                // Marking the code valid before the fetch is what lets the polling loop start. The
                // refresh button created below reads IsValid after this line, so it starts hidden.
                this._scanQRLoginViewModel_UWP.IsValid = true;
                qrcodeView.IsVisible = _scanQRLoginViewModel_UWP.IsValid;

                // An empty result means the request failed or the response was not recognised. The
                // image then gets a placeholder value, and the loop below shows the failure dialog
                // on its first pass.
                _scanQRLoginViewModel_UWP.QRCodeData = await GetQRLoginCodeAsync();
                if (string.IsNullOrWhiteSpace(_scanQRLoginViewModel_UWP.QRCodeData)) {
                    qrcodeView.BarcodeValue = "invaild";
                } else {
                    qrcodeView.BarcodeValue = _scanQRLoginViewModel_UWP.QRCodeData;
                }

                var refreshButton = new ExtendedButton
                {
                    Text = Resx.AppResources.Refresh,
                    Style = (Style)Application.Current.Resources["ButtonStyle"],
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    IsVisible = !_scanQRLoginViewModel_UWP.IsValid
                };

                var instructionLabel = new Label();
                FormattedString formattedInstructionLabel = new FormattedString();
                // The instructions are built from spans so the menu name, its symbols and the
                // login entry can be bold. Line breaks come from the newlines at the end of the
                // first span and of the LoginUWP span.
                formattedInstructionLabel.Spans.Add(new Span
                {
                    Text = "1. " + Resx.AppResources.ScanQRLogin1 + "\n",
                    FontSize = 20,
                });
                formattedInstructionLabel.Spans.Add(new Span
                {
                    Text = "2. " + Resx.AppResources.ScanQRLogin2,
                    FontSize = 20,
                });
                formattedInstructionLabel.Spans.Add(new Span
                {
                    Text = Resx.AppResources.Menu,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 20,
                });
                formattedInstructionLabel.Spans.Add(new Span
                {
                    Text = " ( ┇ / + )",
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 20,
                });
                formattedInstructionLabel.Spans.Add(new Span
                {
                    Text = Resx.AppResources.ScanQRLogin3 + ", " + Resx.AppResources.ScanQRLogin4,
                    FontSize = 20,
                });
                formattedInstructionLabel.Spans.Add(new Span
                {
                    Text = Resx.AppResources.LoginUWP + "\n",
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 20,
                });
                formattedInstructionLabel.Spans.Add(new Span
                {
                    Text = "3. " + Resx.AppResources.ScanQRLogin5,
                    FontSize = 20,
                });
                instructionLabel.FormattedText = formattedInstructionLabel;
                instructionLabel.HorizontalTextAlignment = TextAlignment.Start;

                var helperLabel = new Label
                {
                    Text = Resx.AppResources.LoginHelp,
                    TextColor = Color.LightGreen,
                    FontSize = 15,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                // A single tap on the help text opens the helper page.
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.NumberOfTapsRequired = 1;
                tapGestureRecognizer.Tapped += OnHelperTapped;
                helperLabel.GestureRecognizers.Add(tapGestureRecognizer);

                var registerButton = new ExtendedButton
                {
                    Text = Resx.AppResources.UsePinCodeLogin,
                    Style = (Style)Application.Current.Resources["ButtonStyle"],
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                registerButton.Clicked += OnRegisterItemClicked;

                refreshButton.Clicked += OnRefreshClicked;
                // The order of these Add calls sets the top-to-bottom order on screen.
                pageContainer.Children.Add(instructionLabel);
                pageContainer.Children.Add(helperLabel);
                pageContainer.Children.Add(qrcodeView);
                pageContainer.Children.Add(emptyLayout);
                pageContainer.Children.Add(refreshButton);
                pageContainer.Children.Add(registerButton);

                this.Content = pageContainer;

                var success = false;
                // Each pass runs its blocking waits inside Task.Run, so the UI thread stays free,
                // and the await brings control back here before the conditions are checked again.
                // The loop ends on a confirmed login, on an invalid or expired code, or when a
                // handler sets isRegister.
                while (!success && _scanQRLoginViewModel_UWP.IsValid && !isRegister)
                {
                    await Task.Run(() =>
                    {
                        // A missing code ends polling at once: IsValid is cleared, so the loop
                        // condition fails after this pass.
                        if (string.IsNullOrWhiteSpace(_scanQRLoginViewModel_UWP.QRCodeData))
                        {
                            _scanQRLoginViewModel_UWP.IsValid = false;
                            // The dialog has to run on the main thread. Confirm replaces the main
                            // page with a fresh instance of this page, which requests a new code,
                            // and Cancel opens the registration page instead.
                            Device.BeginInvokeOnMainThread(async () => 
                            {
                                if (await App.Current.MainPage.DisplayAlert(Resx.AppResources.Error, Resx.AppResources.FailedToGetQR, Resx.AppResources.Confirm, Resx.AppResources.Cancel))
                                {
                                    var navigationPage = new NavigationPage(new ScanQRLoginPage_UWP());
                                    isRegister = true;

                                    switch (Device.RuntimePlatform)
                                    {
                                        case Device.Android:
                                            navigationPage.BarBackgroundColor = Color.FromHex(Strings.Instance.NavBarColor);
                                            navigationPage.BarTextColor = Color.FromHex(Strings.Instance.NavBarTextColor);
                                            break;
                                        case Device.iOS:
                                            break;
                                        case Device.UWP:
                                            break;
                                    }

                                    App.Current.MainPage = navigationPage;
                                }
                                else
                                {
                                    var navigationPage = new NavigationPage(new NewRegistrationPage(null, null));
                                    isRegister = true;

                                    switch (Device.RuntimePlatform)
                                    {
                                        case Device.Android:
                                            navigationPage.BarBackgroundColor = Color.FromHex(Strings.Instance.NavBarColor);
                                            navigationPage.BarTextColor = Color.FromHex(Strings.Instance.NavBarTextColor);
                                            break;
                                        case Device.iOS:
                                            break;
                                        case Device.UWP:
                                            break;
                                    }

                                    App.Current.MainPage = navigationPage;
                                }
                            });
                            // Returns from this pass only. The loop then stops because IsValid is
                            // now false.
                            return;
                        }

                        var cts = new CancellationTokenSource();
                        // Wait(3000) only limits how long this pass blocks. If CheckLogin takes
                        // longer, the pass moves on while that call keeps running, and it can
                        // still set success, which a later loop check will see.
                        Task.Run(async () =>
                        {
                            try
                            {
                                success = await CheckLogin();
                            }
                            catch (Exception ex)
                            {
                                LogManager.Instance.Log("ScanQRLoginPage_UWP - CheckLogin Error: " + ex.ToString());
                            }
                        }).Wait(3000, cts.Token);

                        // Fixed pause between polls. With a fast server a pass takes about the
                        // request time plus 100 ms, and with a stalled one about 3.1 s.
                        Task.Run(() =>
                        {
                        }).Wait(TimeSpan.FromMilliseconds(100));

                        // ExpireTime is a DateTime in binary form taken from the server response,
                        // compared with local time. A result above zero means the current time is
                        // past the expiry.
                        if (DateTime.Now.CompareTo(DateTime.FromBinary(_scanQRLoginViewModel_UWP.ExpireTime)) > 0)
                        {
                            // Hides the QR image and shows the spacer and the refresh button.
                            // Clearing IsValid stops the loop once this main-thread update has
                            // run.
                            Device.BeginInvokeOnMainThread(() => 
                            {
                                _scanQRLoginViewModel_UWP.IsValid = false;
                                qrcodeView.IsVisible = _scanQRLoginViewModel_UWP.IsValid;
                                refreshButton.IsVisible = !_scanQRLoginViewModel_UWP.IsValid;
                                emptyLayout.IsVisible = !_scanQRLoginViewModel_UWP.IsValid;
                            });
                        }
                    });
                }

                // Reached only after the loop exits. A loop ended by expiry, by a missing code or
                // by navigation does nothing here.
                if (success)
                {
                    _scanQRLoginViewModel_UWP.GoToProfilePage();
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ScanQRLoginPage_UWP - CreateLayout Error: " + ex.ToString());
            }
        }

        async void OnHelperTapped(object sender, EventArgs e)
        {
            // Pushes the help page onto the navigation stack of the current main page.
            await Application.Current.MainPage.Navigation.PushAsync(new UwpLoginHelperPage());
        }

        void OnRefreshClicked(object sender, EventArgs e)
        {
            // Refreshing replaces the whole main page with a new instance, which fetches a new
            // code. Setting isRegister stops this instance's loop.
            var navigationPage = new NavigationPage(new ScanQRLoginPage_UWP());
            isRegister = true;

            // Only Android gets custom bar colours; the other platforms keep their defaults.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    navigationPage.BarBackgroundColor = Color.FromHex(Strings.Instance.NavBarColor);
                    navigationPage.BarTextColor = Color.FromHex(Strings.Instance.NavBarTextColor);
                    break;
                case Device.iOS:
                    break;
                case Device.UWP:
                    break;
            }

            App.Current.MainPage = navigationPage;
        }

        async Task<string> GetQRLoginCodeAsync()
        {
            // Stays empty on any failure, and the caller treats empty as "no code".
            string result = "";
            try
            {
                var response = "";

                ElroniaAPI api = new ElroniaAPI();
                EvriRiaAppServer.getbarcode getbarcodeParam = new EvriRiaAppServer.getbarcode
                {
                    apikey = Strings.Instance.ElroNiaApiKey
                };
                string getbarcodeData = JsonConvert.SerializeObject(getbarcodeParam);
                // The serialized getbarcode object is wrapped under a "getbarcode" key to form the
                // request body.
                response = await api.CallFunction("GetUWPLoginBarcode", "{\"getbarcode\":" + getbarcodeData + "}", 15);

                UWPLoginQRCode tempCode = null;
                // The view model state is updated only when IsMyQRCodeJsonData accepts the
                // response and yields the parsed code.
                if (!string.IsNullOrWhiteSpace(response) && ScanQRLoginViewModel_UWP.IsMyQRCodeJsonData(response, out tempCode))
                {
                    // The QR content is "token: " followed by the anonymous id. The raw response
                    // is kept because CheckLogin sends it back on every poll.
                    result = "token: " + tempCode.anonymous_id;
                    _scanQRLoginViewModel_UWP.ExpireTime = tempCode.expireTime;

                    _scanQRLoginViewModel_UWP.QRCodeJsonData = response;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ScanQRLoginPage_UWP - GetQRLoginCodeAsync Error: " + ex.ToString());
            }

            return result;
        }

        async Task<bool> CheckLogin()
        {
            bool success = false;
            ElroniaAPI api = new ElroniaAPI();

            // The stored response is parsed and its ToString text becomes the "barcode" value.
            // Exceptions in this method are not caught until the profile step; the polling loop
            // logs them.
            UWPLoginQRCode_Result resultUWPLoginQRCode_Result = JsonConvert.DeserializeObject<UWPLoginQRCode_Result>(this._scanQRLoginViewModel_UWP.QRCodeJsonData);
            var qrcodedata = resultUWPLoginQRCode_Result.ToString();

            var response = await api.CallFunction("CheckLogin", "{\"barcode\":" + qrcodedata + "}", 15);

            // The response is nested: the outer result's ToString text is parsed again as
            // CheckLogin to reach phone, password and errcode.
            CheckLogin_Result result = JsonConvert.DeserializeObject<CheckLogin_Result>(response);
            CheckLogin checkCodeResult = JsonConvert.DeserializeObject<CheckLogin>(result.ToString());
            var fullPhoneNumber = checkCodeResult.phone;

            // "1" is the only errcode treated as success. Any other value returns false, and the
            // loop keeps polling until expiry.
            if (checkCodeResult.errcode.Equals("1"))
            {
                success = true;

                // The bare JID joins the phone number and the configured domain, for example phone
                // P and domain D give "P@D".
                var bareJid = String.Format("{0}@{1}", fullPhoneNumber, Strings.Instance.ElroniaDomainName);
                // These defaults stand if the profile request fails: the name falls back to the
                // phone number and the rest stays empty.
                var email = string.Empty;
                var avatarUrl = string.Empty;
                var avatarFilePath = string.Empty;
                var lastAvatarSaveUtc = string.Empty;
                var name = fullPhoneNumber;
                var bio = string.Empty;
                try
                {
                    // The password is decrypted only for this request body, which is built by
                    // string concatenation. The stored user below keeps the value exactly as the
                    // server returned it.
                    var postData = "{" + "\"info\":" + "{" + "\"apikey\":\"" + Strings.Instance.ElroNiaApiKey + "\"," + "\"jid\":\"" + bareJid + "\"," + "\"password\":\"" + DependencyService.Get<Interfaces.ICryptoHelper>().DesDecrypt(checkCodeResult.password, Strings.Instance.ElroNiaPasswordDesKey) + "\"" + "}" + "}";
                    var json = await api.CallFunction("GetUserProfile", postData, 15);
                    if (!string.IsNullOrWhiteSpace(json))
                    {
                        Vellaren.Models.Json.GetUserProfile_Result result2 = JsonConvert.DeserializeObject<Vellaren.Models.Json.GetUserProfile_Result>(json);
                        // The same nested result pattern: the inner JSON comes from the outer
                        // object's ToString.
                        Vellaren.Models.Json.GetUserProfileResult userProfile = JsonConvert.DeserializeObject<Vellaren.Models.Json.GetUserProfileResult>(result2.ToString());
                        email = userProfile.email;
                        name = userProfile.name;
                        bio = userProfile.bio;

                        if (!string.IsNullOrWhiteSpace(userProfile.avatarurl))
                        {
                            avatarUrl = ChatUrlManager.Instance.TryAddElroNiaDomainToImageUrl(userProfile.avatarurl);
                            avatarFilePath = DependencyService.Get<Interfaces.IImageManager>().SaveUrlImage(avatarUrl, false);

                            // If the avatar could not be saved locally, all three avatar fields
                            // are cleared, so the stored user never points to a missing file.
                            if (string.IsNullOrWhiteSpace(avatarFilePath))
                            {
                                avatarUrl = string.Empty;
                                avatarFilePath = string.Empty;
                                lastAvatarSaveUtc = string.Empty;
                            }
                            else
                            {
                                lastAvatarSaveUtc = userProfile.lastavatarsaveutc;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A profile failure is logged and does not undo the login; the defaults set
                    // above are used.
                    LogManager.Instance.Log("ScanQRLoginPage_UWP - Error getting user profile: " + ex.ToString());
                }

                // The id is 0 here, as the inline note says; the local database receives the user
                // through AddUser below.
                var user = new Models.User
                {
                    id = 0, // Unknown id
                    DisplayName = name,
                    Email = email,
                    JidBare = bareJid,
                    JidUser = fullPhoneNumber,
                    Password = checkCodeResult.password,
                    AvatarFilePath = avatarFilePath,
                    AvatarUrl = avatarUrl,
                    LastAvatarSaveTimeStampUtc = lastAvatarSaveUtc,
                    Bio = bio
                };

                // Persists the user and makes it the current one. The polling loop then calls
                // GoToProfilePage once it sees success.
                App.ElroniaDB.AddUser(user);
                App.User = user;
            }
            else
            {
                success = false;
            }
            return success;
        }

        void OnRegisterItemClicked(object sender, EventArgs e)
        {
            // Opens registration with both arguments null and stops this page's polling through
            // isRegister.
            var navigationPage = new NavigationPage(new NewRegistrationPage(null, null));
            isRegister = true;

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    navigationPage.BarBackgroundColor = Color.FromHex(Strings.Instance.NavBarColor);
                    navigationPage.BarTextColor = Color.FromHex(Strings.Instance.NavBarTextColor);
                    break;
                case Device.iOS:
                    break;
                case Device.UWP:
                    break;
            }

            App.Current.MainPage = navigationPage;
        }
    }
}
