using System;
using System.IO;
using System.Linq;
using Elronia.Data;
using Elronia.Droid.DependencyServices;
using Elronia.Interfaces;
using Elronia.Models;
using Xamarin.Forms;
using Xunit;

namespace Elronia.Tests
{
    // The database opens its file in the user's Personal folder ($HOME/Documents here), so these
    // tests point HOME at a fresh folder and run apart from the other tests.
    [CollectionDefinition(nameof(ElroniaDatabaseTests), DisableParallelization = true)]
    public class ElroniaDatabaseCollection { }

    [Collection(nameof(ElroniaDatabaseTests))]
    public class ElroniaDatabaseTests
    {
        static ElroniaDatabaseTests()
        {
            Forms.Init(new Android.App.Activity(), null);
            DependencyService.Register<ISQLite, SQLite_Droid>();
        }

        /// <summary>A fresh phone's database: its own data folder under a new HOME (the tests of the other parts use it too).</summary>
        internal static ElroniaDatabase NewDatabase()
        {
            string home = Path.Combine(Path.GetTempPath(), "elronia-db-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            var db = new ElroniaDatabase();
            Assert.StartsWith(home, db.DatabasePath);
            return db;
        }

        static int AddRoom(ElroniaDatabase db, string jid = "anna@chat-server.example") =>
            db.AddChatRoom(new ChatRoom { FriendJidBare = jid, RoomName = "Anna", MyJidBare = "me@chat-server.example" });

        static ChatMessage Message(int roomId, string timeStamp, string text = "hi") =>
            new ChatMessage { ChatRoomId = roomId, TimeStamp = timeStamp, Message = text, XmppMessageId = "m" + timeStamp, Subject = string.Empty };

        // Sending: a message is saved unsent, then saved again when the server has it; it stays
        // one row and moves from the unsent list to the awaiting-receipt list.
        [Fact]
        public void AMessageSavedTwiceStaysOneRowAndChangesList()
        {
            var db = NewDatabase();
            int roomId = AddRoom(db);
            var message = Message(roomId, "1700000000000");
            message.NetworkState = NetworkState.Unsent;
            Assert.Equal(1, db.AddMessage(message));
            Assert.Equal(message.id, db.GetUnsentChatMessages().Single().id);

            message.NetworkState = NetworkState.SentToServer;
            Assert.Equal(message.id, db.AddMessage(message));

            Assert.Single(db.GetChatMessages(roomId));
            Assert.Empty(db.GetUnsentChatMessages());
            Assert.Equal(message.id, db.GetChatMessagesUnreceivedByServer().Single().id);
            Assert.Equal("m1700000000000", db.GetChatMessageById(message.id).XmppMessageId);
        }

        [Fact]
        public void ImagesAndFilesStuckUploadingAreFound()
        {
            var db = NewDatabase();
            int roomId = AddRoom(db);
            var image = Message(roomId, "1700000000001");
            image.ImageState = ChatImageUploadState.Uploading;
            var file = Message(roomId, "1700000000002");
            file.ImageState = ChatImageUploadState.Uploading;
            var uploaded = Message(roomId, "1700000000003");
            uploaded.ImageState = ChatImageUploadState.Success;
            db.AddMessage(image);
            db.AddMessage(file);
            db.AddMessage(uploaded);

            var stuck = db.GetImagesAndFilesStuckInUploadingState().Select(x => x.id).OrderBy(x => x);
            Assert.Equal(new[] { image.id, file.id }, stuck);
        }

        // A room keeps its unread count; a second room for the same friend is not made, the
        // first one's id comes back instead.
        [Fact]
        public void AChatRoomAndItsUnreadCountRoundTrip()
        {
            var db = NewDatabase();
            int roomId = AddRoom(db);
            var room = db.GetChatRoomByJidBare("anna@chat-server.example");
            room.AddUnreadMessage();
            room.AddUnreadMessage();
            room.DraftText = "see you";
            Assert.Equal(roomId, db.AddChatRoom(room));

            var stored = db.GetChatRoomById(roomId);
            Assert.Equal(2, stored.UnreadMessageCount);
            Assert.Equal("see you", stored.DraftText);
            Assert.Equal("anna", stored.FriendJidUser);

            Assert.Equal(roomId, AddRoom(db));
            Assert.Single(db.GetChatRooms());
        }

        [Fact]
        public void DeletingAChatRoomRemovesItsMessagesAndTheirImages()
        {
            var db = NewDatabase();
            int roomId = AddRoom(db);
            int otherRoomId = AddRoom(db, "bob@chat-server.example");
            int imageId = db.AddChatImage(new ChatImage { ImageUrl = "http://servicetig.chat-server.example/Image/a.jpg" });
            var imageMessage = Message(roomId, "1700000000001");
            imageMessage.ChatImageId = imageId;
            imageMessage.Subject = Strings.Instance.XmppSubjectImage;
            db.AddMessage(imageMessage);
            db.AddMessage(Message(otherRoomId, "1700000000002"));

            db.DeleteChatRoom(roomId);

            Assert.Null(db.GetChatRoomById(roomId));
            Assert.Empty(db.GetChatMessages(roomId));
            Assert.Null(db.GetChatImageById(imageId));
            Assert.Single(db.GetChatMessages(otherRoomId));
        }

        // The chat page shows the newest messages oldest first, then pages back from the oldest
        // one shown.
        [Fact]
        public void TheChatPagePagesBackFromTheOldestShownMessage()
        {
            var db = NewDatabase();
            int roomId = AddRoom(db);
            foreach (var t in new[] { "1700000000003", "1700000000001", "1700000000004", "1700000000002" })
                db.AddMessage(Message(roomId, t, "at " + t));

            var newest = db.GetChatMessagesSortedByTimeStamp(roomId, 2).Select(x => x.TimeStamp).ToList();
            Assert.Equal(new[] { "1700000000003", "1700000000004" }, newest);

            var firstShown = db.GetChatMessagesSortedByTimeStamp(roomId, 2).First();
            var older = db.GetOlderMessages(roomId, 10, firstShown).Select(x => x.TimeStamp);
            Assert.Equal(new[] { "1700000000002", "1700000000001" }, older);
        }
    }
}
