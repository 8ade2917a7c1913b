using System;
using System.Linq;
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
    // The rules of ChatManager that the chat job rests on, called as XMPPHelper_Droid calls them when a message,
    // receipt or delete arrives. ChatManager, App.User and App.ElroniaDB are statics and the database opens under HOME,
    // so these tests run in the database collection, one at a time.
    [Collection("ElroniaDatabaseTests")]
    public class ChatManagerTests
    {
        const string Me = "85211111111@chat-server.example";
        const string Anna = "85222222222@chat-server.example";
        const string Bob = "85233333333@chat-server.example";

        static ChatManagerTests()
        {
            Forms.Init(new Android.App.Activity(), null);
            DependencyService.Register<ISQLite, SQLite_Droid>();
        }

        public ChatManagerTests()
        {
            App.ElroniaDB = ElroniaDatabaseTests.NewDatabase();
            App.User = new User { JidUser = Me.Split('@')[0], JidBare = Me };
            ChatManager.Instance.CurrentChatRoom = null;
            ChatManager.Instance.LoadChatRooms(true);
        }

        // As XMPPHelper_Droid builds a received one-to-one message.
        static ChatMessage Received(string from, string id, string text, string timeStamp) => new ChatMessage
        {
            FromJidBare = from, FromJidUser = from.Split('@')[0], ToJidBare = Me, ToJidUser = Me.Split('@')[0],
            Subject = "chat", Message = text, TimeStamp = timeStamp, XmppMessageId = id,
            MessageReceived = true, MessageSent = false
        };

        static ChatRoom Room(string jid) => ChatManager.Instance.ChatRooms.Single(x => x.FriendJidBare == jid);

        [Fact]
        public void AReceivedMessageLandsInItsSendersRoomOnTopAndIsUnreadUnlessTheRoomIsOpen()
        {
            var chats = ChatManager.Instance;
            chats.OnMessageReceived(Received(Anna, "a1", "hello", "1700000000000"), "chat", null, string.Empty, false);
            chats.OnMessageReceived(Received(Anna, "a2", "are you there?", "1700000001000"), "chat", null, string.Empty, false);
            chats.OnMessageReceived(Received(Bob, "b1", "hi", "1700000002000"), "chat", null, string.Empty, false);

            Assert.Equal(new[] { Bob, Anna }, chats.ChatRooms.Select(x => x.FriendJidBare));
            ChatRoom anna = Room(Anna);
            Assert.Equal(2, anna.UnreadMessageCount);
            Assert.Equal("are you there?", anna.LatestMessage);
            Assert.Equal(anna.id, App.ElroniaDB.GetChatMessageByXmppMessageId("a1").ChatRoomId);
            Assert.Equal(2, App.ElroniaDB.GetChatRoomById(anna.id).UnreadMessageCount);

            // The same stanza again (e.g. from the offline store) is not stored twice.
            chats.OnMessageReceived(Received(Anna, "a2", "are you there?", "1700000001000"), "chat", null, string.Empty, false);
            Assert.Equal(2, App.ElroniaDB.GetChatMessages(anna.id).Count());

            // While Anna's room is open her messages are read as they come, and her room moves to the top.
            chats.CurrentChatRoom = anna;
            chats.OnMessageReceived(Received(Anna, "a3", "ok", "1700000003000"), "chat", null, string.Empty, false);
            Assert.Equal(2, anna.UnreadMessageCount);
            Assert.Equal(Anna, chats.ChatRooms.First().FriendJidBare);
        }

        [Fact]
        public void AReceivedDeleteRemovesTheMessageOnlyWhenItsSenderSentIt()
        {
            var chats = ChatManager.Instance;
            chats.OnMessageReceived(Received(Anna, "a1", "first", "1700000000000"), "chat", null, string.Empty, false);
            chats.OnMessageReceived(Received(Anna, "a2", "oops", "1700000001000"), "chat", null, string.Empty, false);

            chats.OnDeleteMessageReceived(Bob, "a2");
            Assert.NotNull(App.ElroniaDB.GetChatMessageByXmppMessageId("a2"));

            chats.OnDeleteMessageReceived(Anna, "a2");
            Assert.Null(App.ElroniaDB.GetChatMessageByXmppMessageId("a2"));
            Assert.NotNull(App.ElroniaDB.GetChatMessageByXmppMessageId("a1"));
            Assert.Equal("first", Room(Anna).LatestMessage);
        }

        [Fact]
        public void ASentMessageWaitsUnsentOfflineAndReceiptsOnlyMoveItForward()
        {
            var chats = ChatManager.Instance;
            chats.OnMessageReceived(Received(Anna, "a1", "hello", "1700000000000"), "chat", null, string.Empty, false);
            ChatRoom anna = Room(Anna);

            chats.SendMessage("chat", "hello Anna", anna);
            ChatMessage sent = App.ElroniaDB.GetChatMessages(anna.id).Single(x => x.Message == "hello Anna");
            Assert.Equal(NetworkState.Unsent, sent.NetworkState);
            Assert.Equal(Anna, sent.ToJidBare);
            Assert.Equal("hello Anna", anna.LatestMessage);

            chats.OnReceiptReceived(Anna, sent.XmppMessageId);
            chats.OnServerReceiptReceived(sent.XmppMessageId);
            Assert.Equal(NetworkState.ReceivedByUser, App.ElroniaDB.GetChatMessageByXmppMessageId(sent.XmppMessageId).NetworkState);
        }

        // Settings' switch hides the e-mail room and shows it again, as SettingsPage calls ChatManager: the choice is
        // kept, for the switch when Settings opens again and for the chat list when the app starts again.
        [Fact]
        public void ASystemRoomHiddenInSettingsStaysHiddenUntilShownAgain()
        {
            var chats = ChatManager.Instance;
            App.ElroniaDB.AddChatRoom(OfficialAccountsManager.Instance.GetEmailChatRoom());
            chats.LoadChatRooms(true);

            chats.HideChatRoom(OfficialAccountsManager.Instance.GetEmailChatRoom());
            Assert.False(new SettingsViewModel().ShowEmailChatRoomSetting);
            chats.LoadChatRooms(true);
            Assert.DoesNotContain(chats.ChatRooms, x => x.Type == ChatRoomType.Email);

            chats.ShowChatRoom(OfficialAccountsManager.Instance.GetEmailChatRoom());
            Assert.True(new SettingsViewModel().ShowEmailChatRoomSetting);
            chats.LoadChatRooms(true);
            Assert.Contains(chats.ChatRooms, x => x.Type == ChatRoomType.Email);
        }
    }
}
