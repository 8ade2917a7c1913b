using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Elronia.Helpers;
using Elronia.Host;
using Elronia.Resx;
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

        [Fact]
        public void AFreshDataFolderStartsOnTheRegistrationPage()
        {
            var data = Path.Combine(Path.GetTempPath(), "elronia-host-" + Guid.NewGuid().ToString("N"));
            var host = LoadHost();
            try
            {
                var phone = host.GetMethod(nameof(AndroidHost.Start)).Invoke(null, new object[] { data });

                Assert.Equal("NewRegistrationPage", host.GetProperty(nameof(AndroidHost.FrontPage)).GetValue(phone).GetType().Name);
                Assert.Contains(AppResources.RegistrationPageTitle, (string)host.GetMethod(nameof(AndroidHost.Show)).Invoke(phone, null));
                Assert.True(File.Exists(Path.Combine(data, "Elronia.db3")));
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
            var data = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "elronia-host-" + Guid.NewGuid().ToString("N"))).FullName;
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", data);
            Settings.LanguageSetting = "zh-HK"; // Strings.Instance.CantoneseLangCode
            var host = LoadHost();
            try
            {
                var phone = host.GetMethod(nameof(AndroidHost.Start)).Invoke(null, new object[] { data });

                string screen = (string)host.GetMethod(nameof(AndroidHost.Show)).Invoke(phone, null);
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
