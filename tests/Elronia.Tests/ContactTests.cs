using System;
using System.IO;
using System.Linq;
using System.Threading;
using Elronia.CustomRenderers;
using Elronia.Data;
using Elronia.Droid.DependencyServices;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Elronia.ViewModels;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace Elronia.Tests
{
    // The contact jobs and the app search, with users registered at the AppServer and connected to the chat
    // server, each on its own Peer as in ChatTests.
    [Collection(nameof(ElroniaDatabaseTests))]
    public class ContactTests
    {
        internal static Peer Registered(string name, out string phone)
        {
            var peer = new Peer(name, typeof(ContactsUser));
            phone = ChatTests.NewPhone();
            peer.Text("Register", phone);
            peer.WaitFor("IsConnected");
            return peer;
        }

        // A adds B by number on Add Friend: B is found to be an app user and is A's friend on the AppServer. Contact
        // Info's delete removes B from A's contacts and from A's friends there. A adds a number that is nobody's yet and
        // invites it from Contact Info: the AppServer sends the SMS with A's name.
        [Fact]
        public void AContactAddedByNumberIsInvitedOrDeletedFromContactInfo()
        {
            var a = Registered("a", out string phoneA);
            Registered("b", out string phoneB).Call("Stop");

            Assert.True((int)a.Call("AddByNumber", phoneB.Substring(1), "User " + phoneB) > 0);
            a.WaitFor("HasContact", phoneB, "User " + phoneB + ", user");
            a.WaitFor("IsFriend", phoneB, true);
            a.Call("DeleteInContactInfo", phoneB);
            Assert.True((bool)a.Call("HasContact", phoneB, null));
            a.WaitFor("IsFriend", phoneB, false);

            string phoneC = ChatTests.NewPhone();
            Assert.True((int)a.Call("AddByNumber", phoneC.Substring(1), "Cee") > 0);
            a.Call("InviteInContactInfo", phoneC);
            a.WaitFor("IsInvited", phoneC);
            Assert.Contains("SMS to " + phoneC + ": User " + phoneA + " (" + phoneA + ") invites you", AppServerLog.Text());
            a.Call("Stop");
        }

        // My QR Code holds my number and name; A scanning B's code adds B as a contact under that name and shows B's
        // Contact Info.
        [Fact]
        public void ScanningAnotherUsersQRCodeAddsThemAsAContact()
        {
            var a = Registered("a", out _);
            var b = Registered("b", out string phoneB);
            var code = JObject.Parse(b.Text("MyQRCode"));
            Assert.Equal(phoneB, (string)code["phonenum"]);
            Assert.Equal("User " + phoneB, (string)code["displayname"]);

            a.Call("Scan", code.ToString(), false);
            a.WaitFor("HasContact", phoneB, "User " + phoneB + ", user");
            a.WaitFor("Shows", "ContactInfoPage");
            a.Call("Stop");
            b.Call("Stop");
        }

        // A new name and bio saved on My Profile, then a new avatar, show on B's Contact Info of A.
        [Fact]
        public void AnEditedProfileReachesAnotherUsersContactInfo()
        {
            var a = Registered("a", out string phoneA);
            var b = Registered("b", out _);
            Assert.True((int)b.Call("AddContact", phoneA) > 0);

            a.Call("SaveProfile", "Anna " + phoneA, "Bio of " + phoneA);
            b.WaitFor("ContactInfoShows", phoneA, "Anna " + phoneA, "Bio of " + phoneA, "");

            string picture = Path.Combine(Path.GetTempPath(), "avatar-" + phoneA + ".png");
            using (var bitmap = new SKBitmap(64, 64))
            {
                bitmap.Erase(SKColors.Teal);
                File.WriteAllBytes(picture, SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }
            string avatarUrl = a.Text("ChangeAvatar", picture);
            b.WaitFor("ContactInfoShows", phoneA, "Anna " + phoneA, "Bio of " + phoneA, avatarUrl);
            a.Call("Stop");
            b.Call("Stop");
        }

        // B adds A, then registers again on a fresh phone: A, restored from B's roster, is stored under A's name (vCard).
        [Fact]
        public void AContactRestoredOnAFreshPhoneGetsItsName()
        {
            var a = Registered("a", out string phoneA);
            var b = Registered("b", out string phoneB);
            Assert.True((int)b.Call("AddContact", phoneA) > 0);
            b.WaitFor("SeesOnline", phoneA);
            b.Call("Stop");

            var again = new Peer("b-again", typeof(ContactsUser));
            again.Text("Register", phoneB);
            again.WaitFor("HasContact", phoneA, "User " + phoneA + ", user");
            a.Call("Stop");
            again.Call("Stop");
        }

        // A's phone book holds B, an app user, and a number that is nobody's. With no chat connection (the Contacts tab
        // loads at the app's start, before it), B is an app user under B's own name and the other number keeps Invite.
        // B's new name on My Profile reaches A's next load.
        [Fact]
        public void ThePhoneBooksAppUsersAndTheirNamesAreKnownBeforeTheChatConnects()
        {
            var a = Registered("a", out _);
            var b = Registered("b", out string phoneB);
            string other = ChatTests.NewPhone();
            a.Call("Stop");

            var contacts = (string[])a.Call("SyncPhoneBook", new[] { "+" + phoneB, "+" + other }, false);
            Assert.Equal(new[] { phoneB + " app user", other + " invite friend" + other + "@corp-mail.example" }, contacts.OrderBy(x => x != phoneB + " app user"));
            Assert.True((bool)a.Call("HasContact", phoneB, "User " + phoneB + ", user"));
            Assert.Equal("User " + phoneB + ", stored User " + phoneB, a.Call("ChatName", phoneB));

            b.Call("SaveProfile", "Bea " + phoneB, "");
            a.Call("SyncPhoneBook", new string[0], false);
            Assert.True((bool)a.Call("HasContact", phoneB, "Bea " + phoneB + ", user"));
            Assert.Equal("Bea " + phoneB + ", stored Bea " + phoneB, a.Call("ChatName", phoneB));
            b.Call("Stop");
        }

        // The app's search finds contacts and one-to-one chats whose name (or a word of it) starts with the text typed.
        [Fact]
        public void SearchFindsContactsAndChatsByTheStartOfTheirNames()
        {
            Forms.Init(new Android.App.Activity(), null);
            DependencyService.Register<ISQLite, SQLite_Droid>();
            App.ElroniaDB = ElroniaDatabaseTests.NewDatabase();
            App.User = new User { JidUser = "15550000001", JidBare = "15550000001@" + Strings.Instance.ElroniaDomainName };
            foreach (var (phone, name) in new[] { ("15550000002", "Anna Lee"), ("15550000003", "Bob Stone") })
                App.ElroniaDB.AddElroniaContact(new ElroniaContact { MobileNumber = phone, BareJid = phone + "@" + Strings.Instance.ElroniaDomainName, DisplayName = name });
            FriendManager.Instance.UpdateAndSortContactList(App.ElroniaDB.GetContacts());
            var room = new ChatRoom { FriendJidBare = "15550000004@" + Strings.Instance.ElroniaDomainName, RoomName = "Leo", MyJidBare = App.User.JidBare };
            App.ElroniaDB.AddChatRoom(room);
            ChatManager.Instance.LoadChatRooms(true);

            var search = new SearchAppViewModel();
            string[] Found(string text)
            {
                search.FilterList(null, text);
                return search.Results.Select(x => x.Title).OrderBy(x => x).ToArray();
            }
            Assert.Equal(new[] { "Anna Lee", "Leo" }, Found("Le"));
            Assert.Equal(new[] { "Bob Stone" }, Found("sto"));
            Assert.Empty(Found("nna"));
        }

        // The Contacts tab's row of a contact stored as invited (the app started again): its Invite button is disabled.
        [Fact]
        public void AnInvitedContactsRowHasInviteDisabled()
        {
            Forms.Init(new Android.App.Activity(), null);
            DependencyService.Register<ISQLite, SQLite_Droid>();
            App.ElroniaDB = ElroniaDatabaseTests.NewDatabase();
            App.ElroniaDB.AddElroniaContact(new ElroniaContact { MobileNumber = "15550000002", DisplayName = "Nina", IsNotElroniaUser = true, HasNotBeenInvited = false });
            FriendManager.Instance.UpdateAndSortContactList(App.ElroniaDB.GetContacts());
            Screen.Show();

            var cell = new ContactListViewCell(new ContactsViewModel()) { BindingContext = FriendManager.Instance.ContactList.Single() };
            Assert.False(((StackLayout)cell.View).Children.OfType<Button>().Single().IsEnabled);
        }
    }

    /// <summary>A ServicesUser that also works the contact pages' view models and the scanner as the pages do.</summary>
    public class ContactsUser : ServicesUser
    {
        static ElroniaContact Listed(string phone) => FriendManager.Instance.ContactList.First(x => x.MobileNumber == phone);

        // The name of the one-to-one chat with the contact, in the chat history and as stored (made on first use).
        public string ChatName(string phone) => ChatManager.Instance.GetOrCreateChatRoomWithContact(Listed(phone)).RoomName
            + ", stored " + App.ElroniaDB.GetChatRoomByJidBare(Listed(phone).BareJid).RoomName;

        public int AddByNumber(string number, string name) => new AddContactViewModel { PhoneNumber = number, DisplayName = name }.AddContact();

        /// <summary>Whether the stored contact shows as "name, user" (or "not a user"); null: it is not a contact.</summary>
        public bool HasContact(string phone, string shown)
        {
            var contact = App.ElroniaDB.GetContactByPhone(phone);
            return (contact == null ? null : contact.DisplayName + (contact.IsElroNiaUser ? ", user" : ", not a user")) == shown;
        }

        public bool SeesOnline(string phone) => App.XmppHelper.IsUserOnline(phone + "@" + Strings.Instance.ElroniaDomainName);

        public bool IsFriend(string phone, bool friend) => new ElroniaAPI().GetMyFriends().Result.friends.Any(x => x.phone == phone) == friend;

        public void DeleteInContactInfo(string phone) => Assert.True(new ContactInfoViewModel(Listed(phone), true, false, false).HandleDeleteContact());

        public void InviteInContactInfo(string phone) => new ContactInfoViewModel(Listed(phone), true, false, false).HandleInviteToElroNia();

        public bool IsInvited(string phone) => App.ElroniaDB.GetContactByPhone(phone).HasBeenInvited;

        public string MyQRCode() => new MyQRCodeViewModel().QRCodeJsonData;

        public void SaveProfile(string name, string bio)
        {
            var profile = new MyProfileViewModel(false, false) { DisplayName = name, Bio = bio };
            var saved = new ManualResetEventSlim();
            profile.FinishedSavingProfile += (s, e) => saved.Set();
            profile.SaveProfile();
            Assert.True(saved.Wait(TimeSpan.FromSeconds(10)));
        }

        /// <summary>Picks the picture as the new avatar (My Profile's action sheet, then the gallery); its URL.</summary>
        public string ChangeAvatar(string picture)
        {
            Answer("action sheet", AppResources.ChoosePhotos);
            Answer("pick photo", picture);
            Assert.True(new MyProfileViewModel(false, false).ChangeAvatar().Result);
            return App.User.AvatarUrl;
        }

        /// <summary>Opens Contact Info of the contact (it asks for the contact's vCard) and tells whether it shows this name,
        /// bio and avatar (none, or the picture at this URL, downloaded).</summary>
        public bool ContactInfoShows(string phone, string name, string bio, string avatarUrl)
        {
            var contact = new ContactInfoViewModel(Listed(phone), true, false, false).Contact;
            return contact.DisplayName == name && contact.Bio == bio && (avatarUrl == "" ? string.IsNullOrEmpty(contact.AvatarUrl)
                : contact.AvatarUrl == ChatUrlManager.Instance.TryAddElroNiaDomainToImageUrl(avatarUrl) && File.Exists(contact.AvatarFilePath));
        }
    }
}
