using System;
using System.IO;
using System.Linq;
using System.Threading;
using Elronia.Data;
using Elronia.Droid.DependencyServices;
using Elronia.Interfaces;
using Elronia.Models;
using Elronia.Resx;
using Elronia.ViewModels;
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

        // A room's gallery and files are its own: not those of a room whose Jid holds its Jid. Saving from the gallery
        // an image whose file is not downloaded yet asks to try again, and the try once the file is there saves it.
        [Fact]
        public void ARoomsImagesAndFilesAreItsOwn()
        {
            var db = NewDatabase();
            const string anna = "anna@chat-server.example", joanna = "joanna@chat-server.example";
            int imageId = db.AddChatImage(new ChatImage { FromJidBare = joanna, ToJidBare = "me@chat-server.example" });
            db.AddChatFile(new ChatFile { FromJidBare = "me@chat-server.example", ToJidBare = joanna });

            Assert.Empty(db.GetChatImagesByRoomJid(anna));
            Assert.Empty(db.GetChatFilesByRoomJid(anna));
            Assert.Single(db.GetChatImagesByRoomJid(joanna));
            Assert.Single(db.GetChatFilesByRoomJid(joanna));

            App.ElroniaDB = db;
            DependencyService.Register<IImageManager, ImageManager_Droid>();
            DependencyService.Register<IToastNotification, ToastNotification_Droid>();
            Screen.Show();
            var gallery = new ImageGalleryViewModel(joanna, imageId, null);
            gallery.LoadChatImages();
            void SavedWithToast(string text)
            {
                int before = Screen.Count(text);
                gallery.SaveImage(0);
                for (var end = DateTime.UtcNow.AddSeconds(5); Screen.Count(text) == before && DateTime.UtcNow < end; Thread.Sleep(50)) { }
                Assert.True(Screen.Count(text) > before, text);
            }
            SavedWithToast(AppResources.TryAgain);
            gallery.ChatImages.Single().ImageFilePath = Path.Combine(Path.GetDirectoryName(db.DatabasePath), "a.jpg");
            File.WriteAllBytes(gallery.ChatImages.Single().ImageFilePath, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            SavedWithToast(AppResources.ImageSaveSuccess);
        }

        // A member's empty bio is stored empty: the placeholder that it reads as is not.
        [Fact]
        public void AMembersEmptyBioIsStoredEmpty()
        {
            var db = NewDatabase();
            db.AddElroniaContact(new ElroniaContact { MobileNumber = "+85255990101", DisplayName = "Anna", IsElroNiaUser = true });
            using var file = new SQLite.SQLiteConnection(db.DatabasePath);
            Assert.Equal("", file.ExecuteScalar<string>("SELECT Bio FROM ElroniaContact2"));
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
