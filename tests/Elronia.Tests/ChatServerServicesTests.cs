using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Elronia.Droid;
using Elronia.Droid.DependencyServices.EmailServices;
using Elronia.Helpers;
using Elronia.Interfaces.EmailInterfaces;
using Elronia.Managers;
using Elronia.Managers.EmailManagers;
using Elronia.Models;
using Elronia.Models.EventArgs;
using Elronia.Resx;
using Elronia.Stubs;
using Elronia.ViewModels;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using Plugin.CurrentActivity;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace Elronia.Tests
{
    // The chat server's own services (stubs/servers/prosody/modules/mod_elronia.lua) through XMPPHelper_Droid, each
    // user on its own Peer, as in ChatTests.
    [Collection("ElroniaDatabaseTests")]
    public class ChatServerServicesTests
    {
        static Peer Started(string name, out string jid)
        {
            var peer = new Peer(name, typeof(ServicesUser));
            jid = peer.Text("Start", ChatTests.NewPhone(), "pw-" + name);
            peer.WaitFor("IsConnected");
            return peer;
        }

        static string Phone(string jid) => jid.Split('@')[0];

        // The operator's command stubs/servers/prosody/official (prosody's admin shell: it runs as root).
        static void Official(params string[] args)
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "servers"))) dir = dir.Parent;
            var start = new ProcessStartInfo(Path.Combine(dir.FullName, "stubs", "servers", "prosody", "official")) { RedirectStandardOutput = true };
            foreach (var arg in args) start.ArgumentList.Add(arg);
            using var official = Process.Start(start);
            Assert.StartsWith("OK:", official.StandardOutput.ReadToEnd());
        }

        // A has B as a friend and B has D: D is recommended to A through B, and A not to D (an approved request makes
        // no friend). B shares a position close to a point and D one 111 km away: A looking for people near that point
        // finds B and not D.
        [Fact]
        public void FriendsOfFriendsAreRecommendedAndPeopleNearbyAreTheNearOnes()
        {
            var a = Started("a", out string jidA);
            var b = Started("b", out string jidB);
            var d = Started("d", out string jidD);

            Assert.True((int)a.Call("AddContact", Phone(jidB)) > 0);
            Assert.True((int)b.Call("AddContact", Phone(jidD)) > 0);
            a.WaitFor("IsRecommended", jidD, jidB);
            Assert.False((bool)a.Call("IsRecommended", jidB, jidA)); // a friend already
            Assert.False((bool)d.Call("IsRecommended", jidA, jidB)); // B approved D's request: D is not B's friend

            double lat = Random.Shared.Next(-60, 60) + Random.Shared.NextDouble(), lng = Random.Shared.Next(-170, 170) + Random.Shared.NextDouble();
            Assert.True((bool)b.Call("ShareLocation", lat + 0.001, lng));
            Assert.True((bool)d.Call("ShareLocation", lat + 1, lng));
            var nearby = (string[])a.Call("PeopleNearby", lat, lng);
            Assert.Contains(jidB, nearby);
            Assert.DoesNotContain(jidD, nearby);

            foreach (var peer in new[] { a, b, d }) peer.Call("Stop");
        }

        // An address saved is listed, and gone once removed. The messages A and B exchanged are in A's archive. Each
        // chat message A sends gets the server's receipt, also when B is offline and no receipt of B's can come.
        [Fact]
        public void AddressesAreSavedAndRemovedTheArchiveHasTheChatAndEachMessageGetsAServerReceipt()
        {
            var a = Started("a", out string jidA);
            var b = Started("b", out string jidB);

            double lat = 22.3 + Random.Shared.NextDouble(), lng = 114.1 + Random.Shared.NextDouble();
            string address = (string)a.Call("Describe", lat, lng, "Home " + Phone(jidA));
            Assert.True((bool)a.Call("AddAddress", lat, lng, "Home " + Phone(jidA)));
            Assert.Contains(address, (string[])a.Call("Addresses"));
            Assert.True((bool)a.Call("RemoveAddress", lat, lng));
            Assert.DoesNotContain(address, (string[])a.Call("Addresses"));

            string id = a.Text("SendText", jidB, "hello B");
            b.WaitFor("HasMessage", id, jidA, "hello B");
            string reply = b.Text("SendText", jidA, "hello A");
            a.WaitFor("HasMessage", reply, jidB, "hello A");
            var archive = (string[])a.Call("Archive", jidB);
            Assert.Contains(jidA + ": hello B", archive);
            Assert.Contains(jidB + ": hello A", archive);

            b.Call("Stop");
            b.WaitFor("HasDisconnected");
            string offline = a.Text("SendText", jidB, "are you there?");
            a.WaitFor("HasNetworkState", offline, nameof(NetworkState.ReceivedByServer));
            a.Call("Stop");
        }

        // A new user's phone book holds two app users (one number written with a space) and one number that is
        // not: Refresh on the Contacts tab marks the two as app users and offers the third an invitation, with the
        // phone book's e-mail address.
        [Fact]
        public void ThePhoneBooksAppUsersAreMarkedOnRefresh()
        {
            var a = ContactTests.Registered("a", out string phoneA);
            var b = ContactTests.Registered("b", out string phoneB);
            var c = ContactTests.Registered("c", out _);
            string other = ChatTests.NewPhone();

            var contacts = (string[])c.Call("SyncPhoneBook", new[] { "+" + phoneA, "+1 " + phoneB.Substring(1), "+" + other }, true);
            Assert.Equal(3, contacts.Length);
            Assert.Contains(phoneA + " app user", contacts);
            Assert.Contains(phoneB + " app user", contacts);
            Assert.Contains(other + " invite friend" + other + "@corp-mail.example", contacts);

            foreach (var peer in new[] { a, b, c }) peer.Call("Stop");
        }

        // Firebase issues A's phone its token: the app's own service registers it with the chat server, which pushes
        // B's message to A while A has no session; A's phone shows it as the app's notification.
        [Fact]
        public void TheTokenIsRegisteredAndAMessageToAUserWithNoSessionIsPushed()
        {
            var a = new Peer("a", typeof(ServicesUser));
            a.Call("Install");
            string jidA = a.Text("Start", ChatTests.NewPhone(), "pw-a");
            a.WaitFor("IsConnected");
            a.Call("StartFirebase");
            a.WaitFor("IsPushRegistered");
            a.Call("Stop");
            a.WaitFor("HasDisconnected");

            var b = Started("b", out string jidB);
            b.Text("SendText", jidA, "hello A");
            a.WaitFor("HasNotice", "notification: User " + Phone(jidB) + ": hello A");
            b.Call("Stop");
        }

        // E-mail verification and colleagues. A asks for a code for its address: a wrong code is refused, the
        // code mailed to the address verifies it and puts it on the newsletter list. B signs in to a mailbox of the same
        // domain, which verifies that address too: each finds the other among the colleagues.
        [Fact]
        public void VerifiedAddressesOfOneDomainAreOnTheNewsletterListAndFindEachOther()
        {
            var a = Started("a", out string jidA);
            var b = Started("b", out string jidB);

            var asked = DateTimeOffset.UtcNow.AddSeconds(-1);
            a.Call("RequestVerificationCode", Alice);
            string code = CodeMailedTo(Alice, "alicepass", asked);
            Assert.False((bool)a.Call("EnterVerificationCode", ((int.Parse(code) + 1) % 1_000_000).ToString("D6")));
            Assert.True((bool)a.Call("HasNotice", AppResources.Error + ", " + AppResources.TryAgain));
            Assert.True((bool)a.Call("EnterVerificationCode", code));
            a.WaitFor("IsOnNewsletterList");

            Assert.True((bool)b.Call("SignInToMailbox", "bob@corp-mail.example", "bobpass"));
            a.WaitFor("FindsColleague", jidB);
            b.WaitFor("FindsColleague", jidA);
            a.Call("Stop");
            b.Call("Stop");
        }

        const string Alice = "alice@corp-mail.example";

        // The newest verification code that the chat server mailed to the address since that time.
        static string CodeMailedTo(string address, string password, DateTimeOffset since)
        {
            using var imap = new ImapClient();
            imap.Connect("imap.corp-mail.example", 993, true);
            imap.Authenticate(address, password);
            imap.Inbox.Open(FolderAccess.ReadOnly);
            for (var end = DateTime.UtcNow.AddSeconds(20); DateTime.UtcNow < end; Thread.Sleep(200))
            {
                var mails = imap.Inbox.Search(SearchQuery.SubjectContains("Your verification code").And(SearchQuery.DeliveredAfter(since.UtcDateTime.Date)));
                var code = mails.Select(id => imap.Inbox.GetMessage(id)).Where(m => m.Date >= since).OrderBy(m => m.Date)
                    .Select(m => Regex.Match(m.TextBody, "code is (\\d+)").Groups[1].Value).LastOrDefault();
                if (code != null) return code;
                imap.Inbox.Check();
            }
            throw new TimeoutException("no verification code arrived");
        }

        // A new user subscribes to the official account's feed: an item the official account publishes reaches its
        // Subscription room. Its address, confirmed as its own, goes on the newsletter list: the campaign the official
        // account sends reaches its "E-mail" room. Once the address is taken off the list, no later campaign reaches it.
        [Fact]
        public void TheOfficialAccountsFeedItemAndCampaignReachTheUser()
        {
            var a = Started("a", out string jidA);
            string title = "News for " + Phone(jidA), address = "n" + Phone(jidA) + "@corp-mail.example";
            a.WaitFor("IsSubscribedToTheOfficialFeed");
            Official("publish", "title=" + title, "description=What is new.");
            a.WaitFor("HasFeedItem", title, "What is new.");

            a.Call("SubscribeToNewsletters", address);
            a.WaitFor("IsOnNewsletterList");
            Official("campaign", "from=ElroNia Team", "subject=" + title, "content=Spring news.", "link=https://chat-server.example/news");
            a.WaitFor("HasNewsletter", title, address);

            // Taken off the list, the address gets no later campaign, while one put on the list after it does.
            a.Call("UnsubscribeFromNewsletters", address);
            string next = "m" + Phone(jidA) + "@corp-mail.example";
            a.Call("SubscribeToNewsletters", next);
            a.WaitFor("IsOnNewsletterList");
            Official("campaign", "from=ElroNia Team", "subject=" + title + " again", "content=Summer news.", "link=https://chat-server.example/news");
            a.WaitFor("HasNewsletter", title + " again", next);
            Assert.False((bool)a.Call("HasNewsletter", title + " again", address));
            a.Call("UnsubscribeFromNewsletters", next); // later runs' campaigns need not reach it
            a.Call("Stop");
        }
    }

    /// <summary>A ChatUser that also calls the chat server's services as the app's pages do, and waits for the answer.</summary>
    public class ServicesUser : ChatUser
    {
        /// <summary>The phone has the app installed (the manifest with its services); called before Start.</summary>
        public void Install() => Forms.Init(new MainActivity(), null);

        /// <summary>Firebase starts on the phone as Play services do.</summary>
        public void StartFirebase() => Firebase.FirebaseApp.InitializeApp(Android.App.Application.Context);

        public bool IsPushRegistered() => PushNotificationManager.Instance.DidSuccessfullyRegister;

        static T Answer<T>(Action<EventHandler<T>> request)
        {
            var answer = new TaskCompletionSource<T>();
            request((s, e) => answer.TrySetResult(e));
            if (!answer.Task.Wait(TimeSpan.FromSeconds(20)))
                throw new TimeoutException("no answer from the server");
            return answer.Task.Result;
        }

        public bool IsSubscribedToTheOfficialFeed() => App.User.IsSubscribedToAdmin;

        /// <summary>The Subscription room (the official account's feed) holds this item.</summary>
        public bool HasFeedItem(string title, string description)
        {
            var room = App.ElroniaDB.GetOfficialChatRoom((int)ChatRoomType.Subscription);
            return room != null && App.ElroniaDB.GetPubSubNodeItemsByChatRoomId(room.id).Any(x => x.LocalTitle == title && x.LocalDescription == description);
        }

        /// <summary>The address is confirmed as the user's (a mailbox it logged in to) and synced with the newsletter list.</summary>
        public void SubscribeToNewsletters(string address)
        {
            App.XmppHelper.SaveConfirmedEmailAddress(address, null);
            App.User.IsEmailSyncedWithSpread = false; // until the server's answer
            EmailManager.Instance.SyncEmailWithSpread(address);
        }

        public void UnsubscribeFromNewsletters(string address) => EmailManager.Instance.RemoveEmailFromSpread(address);

        /// <summary>The "E-mail" room, as its page lists it, shows this campaign sent to this address.</summary>
        public bool HasNewsletter(string subject, string address)
        {
            var list = new SpreadEmailListViewModel(OfficialAccountsManager.Instance.GetEmailChatRoom());
            list.LoadEmails();
            return list.EmailCollection.Any(x => x.EmailResult.campaign_subject == subject && x.EmailResult.subscriber_email == address);
        }

        public int AddContact(string phone) => FriendManager.Instance.AddContact(phone, "", "", false, true, "", false);

        /// <summary>The phone book holds these numbers, each with an e-mail address; the user allows reading it and taps
        /// Refresh on the Contacts tab (else the list loads as at the app's start). Returns the contacts as "number app
        /// user" or "number invite e-mail".</summary>
        public string[] SyncPhoneBook(string[] numbers, bool isRefresh)
        {
            foreach (var number in numbers)
                Android.Phone.Contacts.Add(("Friend " + number, new[] { number }, new[] { "friend" + number.TrimStart('+') + "@corp-mail.example" }));
            CrossCurrentActivity.Current.Init(new Android.App.Activity(), null); // as MainActivity does
            PhoneHost.SetPermission("Contacts", true);
            var loaded = new TaskCompletionSource();
            FriendManager.Instance.OnLoadedContactListForInvitePage += (s, e) => loaded.TrySetResult();
            FriendManager.Instance.LoadContactList(false, isRefresh);
            if (!loaded.Task.Wait(TimeSpan.FromSeconds(30)))
                throw new TimeoutException("the contact list did not load");
            return FriendManager.Instance.ContactList
                .Select(x => x.MobileNumber + (x.IsNotElroniaUser ? " invite " + x.ContactBookEmail : " app user")).ToArray();
        }

        public bool IsRecommended(string jid, string mutualFriendJid) =>
            Answer<List<RecommendedFriendEventArgs>>(App.XmppHelper.GetRecommendedFriends)
                .Any(x => x.RecommendedFriendJid == jid && x.MutualFriendJid == mutualFriendJid);

        public bool ShareLocation(double lat, double lng) =>
            Answer<bool>(done => App.XmppHelper.UpdateMessagePeopleNearbyLocation(new Position(lat, lng), done));

        public string[] PeopleNearby(double lat, double lng) =>
            Answer<List<RecommendedUserEventArgs>>(done => App.XmppHelper.GetPeopleNearby(new Position(lat, lng), true, false, done))
                .Select(x => x.RecommendedUserJid).ToArray();

        static Location Address(double lat, double lng, string description) =>
            new Location { Latitude = lat, Longitude = lng, Type = (int)LocationType.Home, Description = description, BaiduName = description };

        public string Describe(double lat, double lng, string description) => Describe(Address(lat, lng, description));

        static string Describe(Location x) => $"{x.Latitude:0.00000} {x.Longitude:0.00000} {x.LocType} {x.Description}";

        public bool AddAddress(double lat, double lng, string description) =>
            Answer<bool>(done => App.XmppHelper.AddAddress(Address(lat, lng, description), done));

        public bool RemoveAddress(double lat, double lng) =>
            Answer<bool>(done => App.XmppHelper.RemoveAddress(Address(lat, lng, ""), done));

        public string[] Addresses() => Answer<List<Location>>(App.XmppHelper.GetAddresses).Select(Describe).ToArray();

        /// <summary>Saves the address on the profile and asks for its code, as the chat list's banner does.</summary>
        public void RequestVerificationCode(string email)
        {
            EmailManager.Instance.SaveEmail(email);
            EmailManager.Instance.SendVerificationEmail(email);
        }

        /// <summary>Types the code on the verification page and taps Verify; whether the address is verified then.</summary>
        public bool EnterVerificationCode(string code)
        {
            var page = new SpreadEmailVerificationViewModel(App.User.Email) { VerificationEntryText = code };
            page.HandleVerificationButtonClicked();
            for (var end = DateTime.UtcNow.AddSeconds(20); page.IsBusy && DateTime.UtcNow < end; Thread.Sleep(50)) { }
            return App.ElroniaDB.GetUser().IsEmailVerified;
        }

        public bool IsOnNewsletterList() => App.User.IsEmailSyncedWithSpread;

        /// <summary>Adds the mailbox on the e-mail tab's sign-in (EmailMessageManager.ExecuteAuthoUser).</summary>
        public bool SignInToMailbox(string email, string password)
        {
            DependencyService.Register<IGetEmailMessage, GetEmailMessage_Droid>();
            DependencyService.Register<IEncryptionService, Encryption_Droid>();
            App.TabbedPageHelper = new MainTabbedPageHelper();
            bool signedIn = EmailMessageManager.Instance.ExecuteAuthoUser(email, password, null);
            for (var end = DateTime.UtcNow.AddSeconds(40); EmailMessageManager.Instance.IsLoadingEmails && DateTime.UtcNow < end; Thread.Sleep(50)) { }
            return signedIn;
        }

        /// <summary>Discover's Connect with People: whether the search lists this user.</summary>
        public bool FindsColleague(string jid)
        {
            var page = new ConnectWithPeopleViewModel();
            var answered = new ManualResetEventSlim();
            page.UserListReceived += (s, e) => answered.Set();
            page.NoUsersFound += (s, e) => answered.Set();
            page.NoEmailsFound += (s, e) => answered.Set();
            page.SearchForPeople();
            return answered.Wait(TimeSpan.FromSeconds(20)) && page.PeopleList.Any(x => x.BareJid == jid);
        }

        /// <summary>The one-to-one archive with this JID, as "sender: text" lines.</summary>
        public string[] Archive(string withJid) =>
            Answer<List<ChatMessage>>(done => App.XmppHelper.GetArchivedMessage(withJid, string.Empty, string.Empty, done, 15))
                .Select(x => x.FromJidBare + ": " + x.Message).ToArray();
    }
}
