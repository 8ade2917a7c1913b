using System;
using System.Linq;
using System.Threading.Tasks;
using Elronia.Data;
using Elronia.Droid.DependencyServices;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models.Json;
using Elronia.Templates;
using Elronia.ViewModels;
using EvriRiaAppServer;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;

namespace Elronia.Tests
{
    // Registration against the AppServer that stubs/servers/start runs: it writes each SMS code to its log
    // (stubs/servers/log/appserver.log, or APPSERVER_LOG), where the person registering would read it.
    [Collection(nameof(ElroniaDatabaseTests))]
    public class RegistrationTests
    {
        static RegistrationTests()
        {
            Forms.Init(new Android.App.Activity(), null);
            DependencyService.Register<ISQLite, SQLite_Droid>();
            DependencyService.Register<ICryptoHelper, CryptoHelper_Droid>();
            DependencyService.Register<IToastNotification, ToastNotification_Droid>();
        }

        // A new user asks for a code for country code + number, a wrong code is refused, and the code
        // sent stores the user with the server's password: the user is verified (the chat may connect).
        [Fact]
        public async Task ANewUserRegistersWithTheSmsCode()
        {
            App.ElroniaDB = ElroniaDatabaseTests.NewDatabase();
            App.User = null;

            string number = Random.Shared.NextInt64(2_000_000_000, 9_999_999_999).ToString();
            Assert.True(await new NewRegistrationViewModel("1", number).SendSmsCode());
            string code = AppServerLog.SmsCodeSentTo("1" + number);

            var verification = new VerifyPinCodeViewModel("1", number);
            string wrongCode = ((int.Parse(code) + 1) % 1_000_000).ToString("D6");
            Assert.False(await verification.VerifyPinCode(wrongCode));
            Assert.Null(App.User);

            Assert.True(await verification.VerifyPinCode(code));
            var stored = App.User;
            Assert.True(stored.id > 0); // the row is in the database
            Assert.Equal("1" + number, stored.JidUser);
            Assert.Equal("1" + number + "@" + Strings.Instance.ElroniaDomainName, stored.JidBare);
            Assert.Equal("1", stored.CountryCode);
            Assert.True(ChatManager.Instance.Verification.IsVerified);
            string password = App.User.GetDecryptedPassword(Strings.Instance.ElroNiaPasswordDesKey);
            Assert.False(string.IsNullOrWhiteSpace(password));
            Assert.NotEqual(stored.Password, password);
        }

        // The desktop's login: it shows "token: <id>" from GetUWPLoginBarcode and asks CheckLogin until a phone allows
        // it. A signed-in phone scans the code with Login UWP and confirms: CheckLogin then answers with that phone's user.
        [Fact]
        public async Task APhoneScanningTheDesktopsCodeSignsTheDesktopIn()
        {
            var api = new ElroniaAPI();
            string barcode = await api.CallFunction("GetUWPLoginBarcode", "{\"getbarcode\":" + JsonConvert.SerializeObject(new getbarcode { apikey = Strings.Instance.ElroNiaApiKey }) + "}");
            Assert.True(ScanQRLoginViewModel_UWP.IsMyQRCodeJsonData(barcode, out var code));
            async Task<CheckLogin> CheckLogin() => JsonConvert.DeserializeObject<CheckLogin>(JsonConvert.DeserializeObject<CheckLogin_Result>(
                await api.CallFunction("CheckLogin", "{\"barcode\":" + JsonConvert.DeserializeObject<UWPLoginQRCode_Result>(barcode) + "}")).ToString());
            Assert.Equal("0", (await CheckLogin()).errcode);

            var phone = new Peer("phone");
            string number = ChatTests.NewPhone();
            phone.Text("Register", number);
            phone.Call("Scan", "token: " + code.anonymous_id, true);
            phone.WaitFor("Shows", "LoginSuccessPage");
            var login = await CheckLogin();
            Assert.Equal(("1", number, phone.Text("EncryptedPassword")), (login.errcode, login.phone, login.password));
            phone.Call("Stop");
        }

        // The number's length must be the country's (852: 8 digits, 86: 11, 1: 10, 886: 9); any
        // length passes for other codes; anything but digits is dropped; both parts are needed.
        [Fact]
        public void NextIsEnabledOnlyForANumberOfTheCountrysLength()
        {
            // This test's thread is Forms' main thread, where the bindings write the view model's values back to the
            // entries (from another thread they would be posted and race with the test's own writes).
            Forms.Init(new Android.App.Activity(), null);
            // The three values of the app's resource dictionary that the template reads.
            Application.Current = new Application();
            Application.Current.Resources["PhoneEntryTextSize"] = 18d;
            Application.Current.Resources["EntryPlaceholderColor"] = Color.Gray;
            Application.Current.Resources["SeparatorColor"] = Color.Gray;

            var viewModel = new NewRegistrationViewModel();
            var template = new PhoneNumberEntryTemplate();
            template.HasValidInputChanged += viewModel.OnHasValidInputChanged;
            template.CountryCodeEntry.BindingContext = viewModel;
            template.PhoneNumberEntry.BindingContext = viewModel;

            bool Accepts(string countryCode, string number)
            {
                template.CountryCodeEntry.Text = countryCode;
                template.PhoneNumberEntry.Text = number;
                return viewModel.IsNextButtonEnabled;
            }

            Assert.True(Accepts("852", "91234567"));
            Assert.False(Accepts("852", "9123456"));
            Assert.True(Accepts("86", "13912345678"));
            Assert.False(Accepts("86", "1391234567"));
            Assert.True(Accepts("1", "2025550123"));
            Assert.False(Accepts("886", "91234567"));
            Assert.True(Accepts("44", "7911"));
            Assert.False(Accepts("", "91234567"));

            Assert.True(Accepts("+852", "9123-4567"));
            Assert.Equal("852", viewModel.CountryCode);
            Assert.Equal("91234567", viewModel.PhoneNumber);
            Assert.Equal("85291234567", viewModel.FullPhoneNumber);
        }
    }
}
