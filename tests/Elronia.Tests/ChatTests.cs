using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elronia.CustomRenderers;
using Elronia.Data;
using Elronia.Droid.DependencyServices;
using Elronia.Helpers;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Elronia.ViewModels;
using Elronia.Views;
using Xamarin.Forms;
using Xunit;

namespace Elronia.Tests
{
    // The chat job between two users on the prosody that stubs/servers/start runs. The app keeps its user, database
    // and managers in statics (App.User, App.ElroniaDB, ChatManager.Instance), so each user runs in its own
    // AssemblyLoadContext: the app's assemblies are loaded once per user, and each copy has its own statics, as two
    // phones would. The test talks to each user through ChatUser (below) with strings only, by a Peer (Peer.cs). Like
    // the other tests that open a database, they set HOME, so they run in that collection, one at a time.
    [Collection("ElroniaDatabaseTests")]
    public class ChatTests
    {
        internal static string NewPhone() => "1" + Random.Shared.NextInt64(1_000_000_000, 9_999_999_999);

        [Fact]
        public void TwoUsersChatReceiveReceiptsDeleteAndTalkInAGroup()
        {
            string phoneA = NewPhone(), phoneB = NewPhone();
            var a = new Peer("user-a");
            var b = new Peer("user-b");
            string jidA = a.Text("Start", phoneA, "pw-a"), jidB = b.Text("Start", phoneB, "pw-b");

            // First connection: each account is registered, then logged in to.
            a.WaitFor("IsConnected");
            b.WaitFor("IsConnected");
            Assert.True((bool)a.Call("IsRegistered"));

            // A text lands in B's room with A, and B's receipt marks it received by the user on A's side.
            string id = a.Text("SendText", jidB, "hello B");
            b.WaitFor("HasMessage", id, jidA, "hello B");
            a.WaitFor("HasNetworkState", id, nameof(NetworkState.ReceivedByUser));

            // A deletes it: it goes from B's side too.
            a.Call("Delete", jidB, id);
            b.WaitFor("IsGone", id);

            // A creates a group with B; B joins on the invitation and receives A's message in the room.
            string roomJid = a.Text("CreateGroup", "Team " + phoneA, jidB);
            b.WaitFor("HasRoom", roomJid);
            string groupId = a.Text("SendText", roomJid, "hello team");
            b.WaitFor("HasMessage", groupId, roomJid, "hello team");

            a.Call("Stop");
            b.Call("Stop");
        }

        // The owner gives the group a new name and photo (as the edit page saves them): a member who opens the group from
        // its row on Chats gets both, and the row shows the new name. The owner adds a member on the member picker, leaves it and deletes the group: creating another group on
        // the picker brings the deleted one nowhere back.
        [Fact]
        public void AGroupsNewNameAndPhotoReachItsMemberAndADeletedGroupStaysDeleted()
        {
            var a = new Peer("owner", typeof(GroupUser));
            var b = new Peer("member", typeof(GroupUser));
            a.Text("Start", NewPhone(), "pw-a");
            string jidB = b.Text("Start", NewPhone(), "pw-b");
            a.WaitFor("IsConnected");
            b.WaitFor("IsConnected");

            string roomJid = a.Text("CreateGroup", "Team", jidB);
            b.WaitFor("HasRoom", roomJid);
            b.WaitFor("RowShows", roomJid, "Team");
            string imageUrl = a.Text("Rename", roomJid, "Lunch Crew");
            b.Call("TapRow");
            b.WaitFor("HasNameAndPhoto", roomJid, "Lunch Crew", imageUrl);
            b.WaitFor("RowShows", roomJid, "Lunch Crew");

            a.Call("Open", roomJid);
            a.Call("PickMembers", jidB, roomJid);
            a.Call("DeleteGroup", roomJid);
            a.Call("PickMembers", jidB, null);
            a.WaitFor("HasRoomOtherThan", roomJid);
            Assert.False((bool)a.Call("HasRoom", roomJid));

            a.Call("Stop");
            b.Call("Stop");
        }

        // A tap on a contact's row ticks its box too, and the contact is picked once: a group made by tapping the rows of
        // two contacts stores three members; on Invite Contacts, a contact whose box was unticked leaves Invite disabled.
        [Fact]
        public void OneTapPicksAContactOnce()
        {
            var a = new Peer("owner", typeof(GroupUser));
            a.Text("Start", NewPhone(), "pw-a");
            a.WaitFor("IsConnected");
            a.Call("PickMembers", NewPhone() + "@chat-server.example " + NewPhone() + "@chat-server.example", null);
            Assert.Equal(3, (int)a.Call("StoredMembers"));
            Assert.False((bool)a.Call("CanInviteAfterTapsAndUntick"));
            a.Call("Stop");
        }

        // A member leaves the group (its info page's Leave) and rejoins it from Group Chat History: the group's messages
        // reach the member again. The owner removes the member (Remove on the member's cell, confirmed): the owner's member
        // list and the member's chat history no longer hold the other.
        [Fact]
        public void AMemberRejoinsFromGroupChatHistoryAndTheOwnerRemovesTheMember()
        {
            var a = new Peer("owner", typeof(GroupUser));
            var b = new Peer("member", typeof(GroupUser));
            string jidA = a.Text("Start", NewPhone(), "pw-a"), jidB = b.Text("Start", NewPhone(), "pw-b");
            a.WaitFor("IsConnected");
            b.WaitFor("IsConnected");
            string roomJid = a.Text("CreateGroup", "Team", jidB);
            b.WaitFor("HasRoom", roomJid);

            b.Call("Leave", roomJid);
            b.WaitFor("HasNoRoom", roomJid);
            b.Call("Rejoin", roomJid);
            b.WaitFor("HasRoom", roomJid);
            string id = a.Text("SendText", roomJid, "welcome back");
            b.WaitFor("HasMessage", id, roomJid, "welcome back");

            a.Call("Open", roomJid);
            a.WaitFor("HasMembers", jidA + " " + jidB);
            a.Call("Remove", jidB);
            a.WaitFor("HasMembers", jidA);
            b.WaitFor("HasNoRoom", roomJid);

            a.Call("Stop");
            b.Call("Stop");
        }

        // A reads B's chat, also while a page is open over it: B's message there is read. Once A has backed out of the
        // chat, B's next message is unread and notified.
        [Fact]
        public void AMessageInAChatLeftByBackIsUnreadAndNotified()
        {
            var a = new Peer("reader");
            var b = new Peer("writer");
            string jidA = a.Text("Start", NewPhone(), "pw-a"), jidB = b.Text("Start", NewPhone(), "pw-b");
            a.WaitFor("IsConnected");
            b.WaitFor("IsConnected");

            a.Call("OpenChat", jidB);
            a.Call("OpenPage");
            string id = b.Text("SendText", jidA, "seen");
            a.WaitFor("HasMessage", id, jidB, "seen");

            a.Call("Back");
            a.Call("Back");
            b.Text("SendText", jidA, "are you there?");
            a.WaitFor("HasNotice", "are you there?");
            Assert.Equal(1, a.Call("Unread", jidB));

            a.Call("Stop");
            b.Call("Stop");
        }

        // A connection closed while the app slept opens again on resume. The app installed again does not know that
        // its account exists: registering finds it, and the user is logged in to it. With a wrong password the login
        // fails and the user stays disconnected.
        [Fact]
        public void ConnectingAgainOnResumeAfterAReinstallAndWithAWrongPassword()
        {
            string phone = NewPhone();
            var first = new Peer("first");
            first.Text("Start", phone, "pw");
            first.WaitFor("IsConnected");
            first.Call("Stop");
            first.WaitFor("HasDisconnected");
            first.Call("Resume");
            first.WaitFor("IsConnected");
            first.Call("Stop");

            var again = new Peer("again");
            again.Text("Start", phone, "pw");
            again.WaitFor("IsConnected");
            Assert.True((bool)again.Call("IsRegistered"));
            again.Call("Stop");

            var wrong = new Peer("wrong");
            wrong.Text("Start", phone, "not the password");
            wrong.WaitFor("HasDisconnected");
            Assert.False((bool)wrong.Call("IsConnected"));
        }

        // A sends a message to B, who is away: its server receipt comes back. B answers at login; then A's connection
        // ends. The chat server holds the answer as delivered: A's next login (on a fresh install) gets only what came after.
        [Fact]
        public void AMessageReceivedBeforeTheConnectionEndedIsNotDeliveredAgain()
        {
            string phoneA = NewPhone(), phoneB = NewPhone();
            var a = new Peer("sender");
            var b = new Peer("answerer");
            string jidA = a.Text("Start", phoneA, "pw-a"), jidB = b.Text("Start", phoneB, "pw-b");
            b.WaitFor("IsConnected");
            b.Call("Stop");
            b.WaitFor("HasDisconnected");
            a.WaitFor("IsConnected");

            string id = a.Text("SendText", jidB, "question");
            a.WaitFor("HasNetworkState", id, nameof(NetworkState.ReceivedByServer));
            b.Call("Resume");
            b.WaitFor("HasMessage", id, jidA, "question");
            string answer = b.Text("SendText", jidA, "answer");
            a.WaitFor("HasMessage", answer, jidB, "answer");
            Thread.Sleep(1000); // the phone answers the server's ack request that follows the answer
            a.Call("Stop");
            a.WaitFor("HasDisconnected");

            var again = new Peer("sender-again");
            again.Text("Start", phoneA, "pw-a");
            again.WaitFor("IsConnected");
            string later = b.Text("SendText", jidA, "later");
            again.WaitFor("HasMessage", later, jidB, "later");
            Assert.True((bool)again.Call("IsGone", answer));

            again.Call("Stop");
            b.Call("Stop");
        }
    }

    /// <summary>
    /// One user of the app, in the AssemblyLoadContext that loaded it: it starts the way the app does (Forms, the
    /// database, the user, the XMPP helper; ChatHistoryPage's SetCredentials and Connect) and chats through
    /// ChatManager and the helper.
    /// </summary>
    public class ChatUser
    {
        readonly ManualResetEventSlim _mucCreated = new ManualResetEventSlim();
        string _createdRoomJid;
        bool _disconnected;

        /// <summary>A new install of the app for this phone number: its own folder and database.</summary>
        public string Start(string phone, string password) => Install(() =>
        {
            App.User = new User { JidUser = phone, JidBare = phone + "@" + Strings.Instance.ElroniaDomainName, DisplayName = "User " + phone };
            App.ElroniaDB.AddUser(App.User);
            return password;
        });

        /// <summary>A new install registered as the app does it: the AppServer's SMS code gives the account and its
        /// password, which makes the user verified; then the name is set and the chat connects.</summary>
        public string Register(string phone) => Install(() =>
        {
            string number = phone.Substring(1);
            Assert.True(new NewRegistrationViewModel("1", number).SendSmsCode().Result);
            Assert.True(new VerifyPinCodeViewModel("1", number).VerifyPinCode(AppServerLog.SmsCodeSentTo(phone)).Result);
            App.User.DisplayName = "User " + phone;
            App.ElroniaDB.AddUser(App.User);
            return App.User.GetDecryptedPassword(Strings.Instance.ElroNiaPasswordDesKey);
        });

        string Install(Func<string> signIn)
        {
            return Task.Run(() =>
            {
                string home = Path.Combine(Path.GetTempPath(), "elronia-chat-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Path.Combine(home, "Documents"));
                Environment.SetEnvironmentVariable("HOME", home); // the database opens its file under HOME
                Forms.Init(new Android.App.Activity(), null);
                DependencyService.Register<ISQLite, SQLite_Droid>();
                DependencyService.Register<IXMPPHelper, XMPPHelper_Droid>();
                DependencyService.Register<ICryptoHelper, CryptoHelper_Droid>();
                DependencyService.Register<IToastNotification, ToastNotification_Droid>();
                Screen.Show();
                App.ElroniaDB = new ElroniaDatabase();
                string password = signIn();

                App.XmppHelper = DependencyService.Get<IXMPPHelper>();
                App.XmppHelper.MucCreated += (s, e) => { _createdRoomJid = e["from"]; _mucCreated.Set(); };
                App.XmppHelper.Disconnected += (s, e) => _disconnected = true;

                App.XmppHelper.SetCredentials(Strings.Instance.ElroniaDomainName, 5338, App.User.JidUser, password);
                App.XmppHelper.Connect(new object());
                return App.User.JidBare;
            }).Result;
        }

        /// <summary>What the user answers when the phone next asks this kind of question ("action sheet", "scan",
        /// "pick photo").</summary>
        public void Answer(string kind, string text) => Screen.Answers[kind] = text;

        public bool HasNotice(string text) => Screen.HasNotice(text);

        /// <summary>The scanner (the toolbar's Scan QR Code, or Login UWP) reads this code.</summary>
        public void Scan(string code, bool toLogIn)
        {
            Answer("scan", code);
            if (toLogIn) DeviceControlManager.Instance.ScanQRCodeLogin();
            else DeviceControlManager.Instance.ScanQRCode();
        }

        public string EncryptedPassword() => App.User.Password;

        public bool Shows(string pageName) => ((NavigationPage)Application.Current.MainPage).CurrentPage.GetType().Name == pageName;

        public bool IsConnected() => App.XmppHelper.GetXMPPState() == XMPPState.Connected;

        public bool IsRegistered() => App.User.IsRegistered;

        public bool HasDisconnected() => _disconnected;

        /// <summary>Sends a text to the one-to-one or group room with this JID and returns its message id.</summary>
        public string SendText(string toJidBare, string text)
        {
            var room = App.ElroniaDB.GetChatRoomByJidBare(toJidBare)
                       ?? ChatManager.Instance.GetOrCreateChatRoomWithContact(new ElroniaContact { BareJid = toJidBare, DisplayName = toJidBare });
            ChatManager.Instance.SendMessage(Strings.Instance.XmppSubjectChat, text, room);
            return App.ElroniaDB.GetLatestChatMessageByRoomId(room.id).XmppMessageId;
        }

        /// <summary>Opens the chat page of the room with this JID, as its row on Chats is tapped.</summary>
        public void OpenChat(string jidBare) => Application.Current.MainPage.Navigation.PushAsync(ChatPageHelper.CreateChatPage(
            ChatManager.Instance.GetOrCreateChatRoomWithContact(new ElroniaContact { BareJid = jidBare, DisplayName = jidBare }))).Wait();

        /// <summary>Opens a page over the chat page (as its image or group info opens), which disappears under it.</summary>
        public void OpenPage()
        {
            var chat = ((NavigationPage)Application.Current.MainPage).CurrentPage;
            Application.Current.MainPage.Navigation.PushAsync(new ContentPage()).Wait();
            chat.SendDisappearing();
        }

        /// <summary>Back: the page in front goes, and the one under it appears again.</summary>
        public void Back()
        {
            Application.Current.MainPage.Navigation.PopAsync().Wait();
            ((NavigationPage)Application.Current.MainPage).CurrentPage.SendAppearing();
        }

        public int Unread(string roomJid) => App.ElroniaDB.GetChatRoomByJidBare(roomJid).UnreadMessageCount;

        public bool HasMessage(string xmppMessageId, string roomJid, string text)
        {
            var message = App.ElroniaDB.GetChatMessageByXmppMessageId(xmppMessageId);
            return message != null && message.Message == text && App.ElroniaDB.GetChatRoomById(message.ChatRoomId)?.FriendJidBare == roomJid;
        }

        public bool HasNetworkState(string xmppMessageId, string state) =>
            App.ElroniaDB.GetChatMessageByXmppMessageId(xmppMessageId)?.NetworkState.ToString() == state;

        public void Delete(string toJidBare, string xmppMessageId) => App.XmppHelper.SendDeleteMessage(toJidBare, xmppMessageId, false);

        public bool IsGone(string xmppMessageId) => App.ElroniaDB.GetChatMessageByXmppMessageId(xmppMessageId) == null;

        /// <summary>Creates the room on the server, stores it as the group's owner and invites the member.</summary>
        public string CreateGroup(string name, string memberJidBare)
        {
            string roomJid = "g" + App.User.JidUser + "-" + DateTime.UtcNow.Ticks + "@" + Strings.Instance.ElroniaMucDomainName;
            App.XmppHelper.MUC_CreateMucRoom(name, roomJid, TimeStampManager.Instance.GetCurrentTimeStamp());
            if (!_mucCreated.Wait(TimeSpan.FromSeconds(20)) || _createdRoomJid != roomJid)
                throw new TimeoutException("the room was not created");

            var room = new ChatRoom { IsGroupChat = true, IsGroupChatOwner = true, RoomName = name, MyJidBare = App.User.JidBare, FriendJidBare = roomJid };
            App.ElroniaDB.AddChatRoom(room);
            ChatManager.Instance.UpdateChatRoom(room, true);
            App.XmppHelper.MUC_InviteUserToMucRoom(new object[] { new ElroniaContact { BareJid = memberJidBare } }, roomJid, name);
            return roomJid;
        }

        public bool HasRoom(string roomJid) => App.ElroniaDB.GetChatRoomByJidBare(roomJid) != null;

        public void Stop() => App.XmppHelper.Disconnect();

        public void Resume() => App.XmppHelper.SendEmptyMessage(); // what App does on resume
    }

    /// <summary>
    /// A ChatUser on the group screens: the member picker (SelectGroupMembersPage) shown and left as the phone does,
    /// the group's name and photo saved as EditGroupViewModel saves them, and the group opened as its chat page opens it.
    /// </summary>
    public class GroupUser : ChatUser
    {
        public void Open(string roomJid) => ChatManager.Instance.CurrentChatRoom = App.ElroniaDB.GetChatRoomByJidBare(roomJid);

        ChatHistoryListViewCell _row;

        /// <summary>The group's row on Chats (kept, as the list keeps its rows) shows this name.</summary>
        public bool RowShows(string roomJid, string name)
        {
            _row ??= ChatManager.Instance.ChatRooms.Where(x => x.FriendJidBare == roomJid).Select(x => new ChatHistoryListViewCell { BindingContext = x }).FirstOrDefault();
            return _row != null && ((Label)((StackLayout)((Grid)_row.View).Children[1]).Children[0]).Text == name;
        }

        /// <summary>Taps that row: its room opens as its chat page opens it.</summary>
        public void TapRow() => ChatManager.Instance.CurrentChatRoom = (ChatRoom)_row.BindingContext;

        /// <summary>On the picker, taps the members' rows (JIDs given with spaces between) and Invite (a room given) or
        /// Create; leaves it once that is done.</summary>
        public void PickMembers(string memberJidsBare, string roomJid)
        {
            if (Application.Current == null)
            {
                Application.Current = new Application { MainPage = new NavigationPage(new ContentPage()) };
                Application.Current.Resources["SeparatorColor"] = Color.Gray;
            }
            App.TabbedPageHelper = new Helpers.MainTabbedPageHelper(); // as App's start makes it: a new group updates the badges
            var members = memberJidsBare.Split(' ').Select(x => new ElroniaContact { BareJid = x, MobileNumber = x.Split('@')[0], DisplayName = "Member", IsNotElroniaUser = false }).ToList();
            var page = new SelectGroupMembersPage(members, roomJid != null, roomJid, "Team") { IsPlatformEnabled = true };
            Application.Current.MainPage.Navigation.PushAsync(page).Wait();
            page.SendAppearing();
            var list = (ListView)((StackLayout)page.Content).Children[0];
            for (int row = 0; row < members.Count; row++)
                list.NotifyRowTapped(row, list.TemplatedItems[row]);
            ((SelectGroupMembersViewModel)page.BindingContext).NextButtonCommand.Execute(null);
            if (roomJid == null)
                for (var end = DateTime.UtcNow.AddSeconds(20); Application.Current.MainPage.Navigation.NavigationStack.Contains(page) && DateTime.UtcNow < end; Thread.Sleep(100)) { }
            page.SendDisappearing();
        }

        public void DeleteGroup(string roomJid)
        {
            GroupChatManager.Instance.DeleteChatRoom(App.ElroniaDB.GetChatRoomByJidBare(roomJid));
            for (var end = DateTime.UtcNow.AddSeconds(20); HasRoom(roomJid) && DateTime.UtcNow < end; Thread.Sleep(100)) { }
        }

        public int StoredMembers() => App.ElroniaDB.GetAllGroupChatMembers().Count();

        /// <summary>Invite Contacts (from the app, all selected) with one phone-book contact who does not use the app: its
        /// row tapped twice, then its box unticked; whether Invite is enabled.</summary>
        public bool CanInviteAfterTapsAndUntick()
        {
            FriendManager.Instance.UpdateAndSortContactList(new[] { new ElroniaContact { MobileNumber = "15550000002", DisplayName = "Nina", IsNotElroniaUser = true } });
            var page = new InviteContactsPage(false);
            var list = (ListView)((StackLayout)page.Content).Children[1];
            var cell = (ViewCell)list.TemplatedItems[0];
            var box = (CustomRenderers.CheckBox)((StackLayout)cell.View).Children[0];
            foreach (var ticked in new[] { false, true })
            {
                list.NotifyRowTapped(0, cell);
                // The tap reaches the box through its binding, which this thread (not the UI thread) has posted.
                for (var end = DateTime.UtcNow.AddSeconds(5); box.Checked != ticked && DateTime.UtcNow < end; Thread.Sleep(50)) { }
            }
            box.Checked = false;
            return ((InviteContactsViewModel)page.BindingContext).InviteButtonEnabled;
        }

        public bool HasRoomOtherThan(string roomJid) => App.ElroniaDB.GetChatRooms().Any(x => x.IsGroupChat && x.FriendJidBare != roomJid);

        public bool HasNoRoom(string roomJid) => !HasRoom(roomJid);

        /// <summary>The open group's member list (its info page's cells): exactly these JIDs, given with spaces between.</summary>
        public bool HasMembers(string jidsBare) => GroupChatManager.Instance.CurrentGroupChatMembers.Select(x => x.Jid).ToHashSet().SetEquals(jidsBare.Split(' '));

        /// <summary>Remove on the member's cell of the open group's info page, confirmed (as GroupChatInfoPage's HandleOptionTapped).</summary>
        public void Remove(string memberJidBare) => GroupChatManager.Instance.RemoveFromRoom(GroupChatManager.Instance.CurrentGroupChatMembers.First(x => x.Jid == memberJidBare));

        /// <summary>Leave on the group's info page, confirmed.</summary>
        public void Leave(string roomJid) => GroupChatManager.Instance.LeaveChatRoom(App.ElroniaDB.GetChatRoomByJidBare(roomJid));

        /// <summary>Chat History's Group Chat History: once its list shows the group, taps its row and picks Rejoin Group Chat.</summary>
        public void Rejoin(string roomJid)
        {
            var page = new ViewPreviousGroupChatsPage();
            Application.Current.MainPage.Navigation.PushAsync(page).Wait();
            var groups = ((ViewPreviousGroupChatsViewModel)page.BindingContext).JoinableGroupChats;
            for (var end = DateTime.UtcNow.AddSeconds(20); !groups.Any(x => x.RoomJid == roomJid) && DateTime.UtcNow < end; Thread.Sleep(100)) { }
            int row = groups.IndexOf(groups.First(x => x.RoomJid == roomJid));
            var list = (ListView)((StackLayout)page.Content).Children[0];
            Answer("action sheet", Resx.AppResources.RejoinGroupChat);
            list.NotifyRowTapped(row, list.TemplatedItems[row]);
        }

        /// <summary>Uploads a photo and saves it with the name on the server; returns the photo's URL.</summary>
        public string Rename(string roomJid, string name)
        {
            string timeStamp = TimeStampManager.Instance.GetCurrentTimeStamp();
            string imageUrl = new ElroniaAPI().UploadImage(1, 30, timeStamp, timeStamp, Convert.ToBase64String(new byte[] { 1, 2, 3 }), false).Result[1];
            var saved = new TaskCompletionSource<bool>();
            App.XmppHelper.MUC_UpdateRoomName(roomJid, imageUrl, name, (s, e) => saved.TrySetResult(e));
            return saved.Task.Wait(TimeSpan.FromSeconds(20)) && saved.Task.Result ? imageUrl : null;
        }

        public bool HasNameAndPhoto(string roomJid, string name, string imageUrl)
        {
            var room = App.ElroniaDB.GetChatRoomByJidBare(roomJid);
            return room.RoomName == name && room.RoomImageUrl == imageUrl && File.Exists(room.RoomImageFilePath);
        }
    }
}
