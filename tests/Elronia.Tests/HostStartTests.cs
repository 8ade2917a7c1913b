using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Elronia.Data;
using Elronia.Droid.DependencyServices;
using Elronia.Helpers;
using Elronia.Host;
using Elronia.Interfaces;
using Elronia.Models;
using Elronia.Resx;
using Xamarin.Forms;
using Xunit;

namespace Elronia.Tests
{
    // The program's start: the host launches MainActivity, and with a fresh data folder the app shows registration.
    // The app keeps its state in statics (App, the managers, Forms), so the phone runs in its own AssemblyLoadContext,
    // apart from the other tests' copies; the data folder is process-wide (XDG_DOCUMENTS_DIR), so it runs in the
    // collection of the tests that open a database, and puts the variable back afterwards.
    [Collection(nameof(ElroniaDatabaseTests))]
    public class HostStartTests
    {
        sealed class PhoneContext : AssemblyLoadContext
        {
            public PhoneContext() : base("phone") { }

            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }

        static Type LoadHost() => new PhoneContext().LoadFromAssemblyPath(typeof(AndroidHost).Assembly.Location).GetType(typeof(AndroidHost).FullName);

        static string NewDataFolder() =>
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "elronia-host-" + Guid.NewGuid().ToString("N"))).FullName;

        static object Start(Type host, string data) => host.GetMethod(nameof(AndroidHost.Start)).Invoke(null, new object[] { data });

        static string Show(Type host, object phone) => (string)host.GetMethod(nameof(AndroidHost.Show)).Invoke(phone, null);

        static string Front(Type host, object phone) => host.GetProperty(nameof(AndroidHost.FrontPage)).GetValue(phone).GetType().Name;

        [Fact]
        public void AFreshDataFolderStartsOnTheRegistrationPage()
        {
            var data = NewDataFolder();
            var host = LoadHost();
            try
            {
                var phone = Start(host, data);

                Assert.Equal("NewRegistrationPage", Front(host, phone));
                Assert.Contains(AppResources.RegistrationPageTitle, Show(host, phone));
                Assert.True(File.Exists(Path.Combine(data, "Elronia.db3")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
            }
        }

        // Settings on a Xiaomi phone (where it offers Log Out) of a user with a chat: Clear Data takes the chat away and
        // keeps the user and the app's own rooms; Log Out shows registration, and so does the next start.
        [Fact]
        public void SettingsClearsTheChatsAndLogsOut()
        {
            var data = NewDataFolder();
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", data);
            Forms.Init(new Android.App.Activity(), null);
            DependencyService.Register<ISQLite, SQLite_Droid>();
            var db = new ElroniaDatabase();
            string me = "12025550123@" + Strings.Instance.ElroniaDomainName;
            db.AddUser(new User { JidUser = "12025550123", JidBare = me, CountryCode = "1", DisplayName = "Mia Chan" });
            int room = db.AddChatRoom(new ChatRoom { FriendJidBare = "anna@" + Strings.Instance.ElroniaDomainName, RoomName = "Anna Lee", MyJidBare = me });
            db.AddMessage(new ChatMessage { ChatRoomId = room, Message = "hello", XmppMessageId = "m1", TimeStamp = "1700000000000", Subject = string.Empty });
            Elronia.Stubs.PhoneHost.SetPermission("Contacts", true); // granted when the user registered
            var host = LoadHost();
            AssemblyLoadContext.GetLoadContext(host.Assembly).LoadFromAssemblyName(new AssemblyName("Android")).GetType("Android.OS.Build").GetProperty("Manufacturer").SetValue(null, "Xiaomi");
            try
            {
                var phone = Start(host, data);
                string Run(params string[] lines)
                {
                    foreach (var line in lines) host.GetMethod(nameof(AndroidHost.Run)).Invoke(phone, new object[] { line });
                    return Show(host, phone);
                }
                Assert.Contains("Anna Lee", Run());

                string chats = Run("tap " + AppResources.MePageTitle, "tap " + AppResources.Settings, "tap " + AppResources.ClearData, "answer " + AppResources.Yes, "back", "tap " + AppResources.ChatHistoryPageTitle);
                Assert.DoesNotContain("Anna Lee", chats);
                Assert.Contains(AppResources.GroupChatHistory, chats);

                Run("tap " + AppResources.MePageTitle, "tap " + AppResources.Settings, "tap " + AppResources.Logout, "answer " + AppResources.Confirm);
                Assert.Equal("NewRegistrationPage", Front(host, phone));
                var again = LoadHost();
                Assert.Equal("NewRegistrationPage", Front(again, Start(again, data)));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
            }
        }

        // The language that Settings stores applies at the next start: Cantonese (zh-HK) shows its own wording where
        // it has one and the Traditional Chinese table for the rest, through the satellite assemblies.
        [Fact]
        public void TheStoredLanguageIsTheOneTheAppShows()
        {
            var data = NewDataFolder();
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", data);
            Settings.LanguageSetting = "zh-HK"; // Strings.Instance.CantoneseLangCode
            var host = LoadHost();
            try
            {
                string screen = Show(host, Start(host, data));
                Assert.Contains("註冊", screen);
                Assert.Contains("我們會傳送含驗證碼的短訊至此號碼。", screen);
                Assert.Contains("香港 852", screen); // CountryCodes finds the phone's country by the code at the end of its name
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
            }
        }
    }
}
