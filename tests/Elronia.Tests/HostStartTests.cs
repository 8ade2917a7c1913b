using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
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

        [Fact]
        public void AFreshDataFolderStartsOnTheRegistrationPage()
        {
            var data = Path.Combine(Path.GetTempPath(), "elronia-host-" + Guid.NewGuid().ToString("N"));
            var host = new PhoneContext().LoadFromAssemblyPath(typeof(AndroidHost).Assembly.Location).GetType(typeof(AndroidHost).FullName);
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
    }
}
