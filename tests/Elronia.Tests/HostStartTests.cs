using System;
using System.IO;
using Elronia.Host;
using Elronia.Views;
using Xunit;

namespace Elronia.Tests
{
    /// <summary>The program's start: the host launches MainActivity, and with a fresh data folder the app shows registration.</summary>
    public class HostStartTests
    {
        [Fact]
        public void AFreshDataFolderStartsOnTheRegistrationPage()
        {
            var data = Path.Combine(Path.GetTempPath(), "elronia-host-" + Guid.NewGuid().ToString("N"));

            var host = AndroidHost.Start(data);

            Assert.IsType<NewRegistrationPage>(host.FrontPage);
            Assert.Contains(Resx.AppResources.RegistrationPageTitle, host.Show());
            Assert.True(File.Exists(Path.Combine(data, "Elronia.db3")));
        }
    }
}
