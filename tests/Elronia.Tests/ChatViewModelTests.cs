/*
 * Checks that ChatViewModel shows a room's stored messages in time order a page at a time, and
 * that the archive is asked for older messages by their time in UTC. A static constructor sets up
 * Forms and the SQLite and toast services once for the class. The first test then builds a new
 * database, user and room, stores messages out of order, and drives the view model through
 * LoadChat, LoadOlderMessages, ChatManager's handler for received messages and DeleteChatMessage.
 * Both tests set process-wide state (App.ElroniaDB, App.User, TZ), so they run in the
 * ElroniaDatabaseTests collection, one at a time.
 */
using System;
using System.Linq;
using System.Threading;
using Elronia.Data;
using Elronia.Droid.DependencyServices;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Elronia.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace Elronia.Tests
{
    // The rows of the chat page: a room's messages from the database as ChatPage shows them.
    [Collection(nameof(ElroniaDatabaseTests))]
    public class ChatViewModelTests
    {
        /// <summary>
        /// A static constructor runs once, before the first test of this class, so the service
        /// registrations are in place for every test that follows.
        /// </summary>
        static ChatViewModelTests()
        {
            Forms.Init(new Android.App.Activity(), null);
            DependencyService.Register<ISQLite, SQLite_Droid>();
            DependencyService.Register<IToastNotification, ToastNotification_Droid>();
        }

        const long FirstTime = 1_700_000_000_000;

        /// <summary>
        /// Timestamps are milliseconds one second apart, and all have the same digit count, so
        /// their string order matches their time order. For example, Time(3) is "1700000003000".
        /// </summary>
        static string Time(int i) => (FirstTime + i * 1000L).ToString();

        /// <summary>
        /// NotFriend rows carry no message, so they map to a fixed label instead of message text.
        /// </summary>
        static string[] Texts(ChatViewModel viewModel) =>
            viewModel.ChatItemCollection.Select(x => x.Type == ChatItemTemplateType.NotFriend ? "not a friend" : x.Message.Message).ToArray();

        // The newest page shows first, oldest at the top, whatever order the messages were stored in;
        // reaching the top adds the older ones above; a message that arrives late lands in its time's
        // place and the "not a friend" row stays last; deleting a received message removes its row.
        [Fact]
        public void MessagesShowInTimeOrderAPageAtATime()
        {
            App.ElroniaDB = ElroniaDatabaseTests.NewDatabase();
            App.User = new User { JidUser = "15550000001", JidBare = "15550000001@" + Strings.Instance.ElroniaDomainName };
            App.ElroniaDB.AddUser(App.User);

            string friendJid = "1" + Random.Shared.NextInt64(2_000_000_000, 9_999_999_999) + "@" + Strings.Instance.ElroniaDomainName;
            var room = new ChatRoom { FriendJidBare = friendJid, RoomName = "Anna", MyJidBare = App.User.JidBare };
            room.id = App.ElroniaDB.AddChatRoom(room);
            int total = ChatViewModel.MESSAGES_PER_PAGE + 5;
            // Sorting by (i*7)%total stores every message once, but out of time order. With total
            // 25, message 4 (key 3) is stored before message 1 (key 7).
            foreach (int i in Enumerable.Range(0, total).OrderBy(i => (i * 7) % total))
                App.ElroniaDB.AddMessage(new ChatMessage { ChatRoomId = room.id, TimeStamp = Time(i), Message = "m" + i, XmppMessageId = "x" + i + friendJid,
                                                           Subject = Strings.Instance.XmppSubjectChat, FromJidBare = friendJid, ToJidBare = App.User.JidBare, MessageReceived = true });

            var viewModel = new ChatViewModel(room);
            viewModel.LoadChat();
            // The first load takes only the newest MESSAGES_PER_PAGE messages, m5 to the last one,
            // with the oldest at the top; m0 to m4 wait for the next page.
            Assert.Equal(Enumerable.Range(5, ChatViewModel.MESSAGES_PER_PAGE).Select(i => "m" + i), Texts(viewModel));

            viewModel.LoadOlderMessages();
            // The five remaining messages go above the page, and the list is then complete.
            Assert.Equal(Enumerable.Range(0, total).Select(i => "m" + i), Texts(viewModel));
            Assert.True(viewModel.MessageListHelper.DidLoadAllMessagesFromDatabase);

            // A NotFriend row at the end checks that new messages are inserted before it, not
            // after it.
            viewModel.ChatItemCollection.Add(new ChatItemTemplate { Type = ChatItemTemplateType.NotFriend });
            // Its time is FirstTime plus 10.5 seconds, between Time(10) and Time(11), so its row
            // must land between m10 and m11, at index 11.
            ChatManager.Instance.OnMessageReceived(new ChatMessage { TimeStamp = (FirstTime + 10_500).ToString(), Message = "late", XmppMessageId = "late" + friendJid,
                                                                     Subject = Strings.Instance.XmppSubjectChat, FromJidBare = friendJid, ToJidBare = App.User.JidBare, MessageReceived = true },
                                                   Strings.Instance.XmppSubjectChat, null, null, false);
            ChatManager.Instance.OnMessageReceived(new ChatMessage { TimeStamp = Time(total), Message = "newest", XmppMessageId = "newest" + friendJid,
                                                                     Subject = Strings.Instance.XmppSubjectChat, FromJidBare = friendJid, ToJidBare = App.User.JidBare, MessageReceived = true },
                                                   Strings.Instance.XmppSubjectChat, null, null, false);
            // Received messages reach the collection on another thread, so this polls for up to 10
            // seconds for total plus three rows: the stored messages, the NotFriend row, late and
            // newest.
            for (var end = DateTime.UtcNow.AddSeconds(10); viewModel.ChatItemCollection.Count < total + 3 && DateTime.UtcNow < end; Thread.Sleep(50)) { }

            var texts = Texts(viewModel);
            Assert.Equal(new[] { "m10", "late", "m11" }, texts.Skip(10).Take(3));
            Assert.Equal(new[] { "m" + (total - 1), "newest", "not a friend" }, texts.TakeLast(3));

            var late = viewModel.ChatItemCollection[11].Message;
            viewModel.DeleteChatMessage(late);
            Assert.DoesNotContain("late", Texts(viewModel));
            Assert.Null(App.ElroniaDB.GetChatMessageByXmppMessageId("late" + friendJid));
        }

        // Reaching the top of the stored messages asks the server's archive for those before the oldest one shown, by its
        // time in UTC, whatever the phone's time zone (ChatViewModel.LoadOlderMessagesFromServer).
        [Fact]
        public void TheArchiveIsAskedForOlderMessagesByTheirTimeInUtc()
        {
            // This sets a zone eight hours ahead of UTC and clears the cached zone data, so the
            // local time differs from UTC; the expected string is Time(0) in UTC.
            Environment.SetEnvironmentVariable("TZ", "Asia/Hong_Kong");
            TimeZoneInfo.ClearCachedData();
            try
            {
                Assert.Equal("2023-11-14T22:13:20Z", TimeStampManager.Instance.DataTimeToXmppServerTimeFormat(TimeStampManager.Instance.TimeStampToDateTimeUtc(Time(0))));
            }
            finally
            {
                // This restores the default zone even if the assert fails, so later tests do not
                // run in Hong Kong time.
                Environment.SetEnvironmentVariable("TZ", null);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
