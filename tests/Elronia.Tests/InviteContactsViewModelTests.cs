using System;
using System.IO;
using System.Linq;
using Elronia.Data;
using Elronia.Droid.DependencyServices;
using Elronia.Host;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Elronia.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace Elronia.Tests
{
    // Invite Contacts opened from the app: InviteContactsPage reads the view model's list in its constructor, on the
    // phone's UI thread (the e-mail addresses of "Invite by E-mail", and "Deselect All" selecting everyone), so the
    // list is full by then. FriendManager and App.ElroniaDB are statics, so this runs in the database collection.
    [Collection(nameof(ElroniaDatabaseTests))]
    public class InviteContactsViewModelTests
    {
        [Fact]
        public void TheContactsToInviteAreListedAtOnceAndAllSelected()
        {
            string home = Path.Combine(Path.GetTempPath(), "elronia-invite-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);

            var viewModel = new UiThread().Invoke(() =>
            {
                Forms.Init(new Android.App.Activity(), null); // main-thread calls go to this UI thread, after this work
                DependencyService.Register<ISQLite, SQLite_Droid>();
                App.ElroniaDB = new ElroniaDatabase();
                App.User = new User { JidUser = "15550000001", JidBare = "15550000001@" + Strings.Instance.ElroniaDomainName };

                // The contacts as the contact list loads them: one from the phone book that does not use the app, one user.
                App.ElroniaDB.AddElroniaContact(new ElroniaContact { MobileNumber = "15550000002", BareJid = "15550000002@" + Strings.Instance.ElroniaDomainName,
                                                                     DisplayName = "Nina", ContactBookEmail = "nina@corp-mail.example", IsNotElroniaUser = true });
                App.ElroniaDB.AddElroniaContact(new ElroniaContact { MobileNumber = "15550000003", BareJid = "15550000003@" + Strings.Instance.ElroniaDomainName,
                                                                     DisplayName = "Ulla", IsNotElroniaUser = false });
                FriendManager.Instance.UpdateAndSortContactList(App.ElroniaDB.GetContacts());

                var built = new InviteContactsViewModel(false);
                Assert.Equal(new[] { "nina@corp-mail.example" }, built.ContactList.Select(x => x.Contact.ContactBookEmail));
                built.SelectAllContacts();
                return built;
            });
            Assert.True(viewModel.ContactList.All(x => x.IsSelected));
            Assert.True(viewModel.InviteButtonEnabled);
        }
    }
}
