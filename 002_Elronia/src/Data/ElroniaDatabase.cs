/*
 * Stores and reads the app's local SQLite data: user and contact records, chat rooms and their
 * messages and media, group members, pub/sub items, locations, app ratings, and mailbox users with
 * their folders, messages, addresses and attachments. The constructor opens the platform
 * connection and makes sure every table exists; after that each read, insert/update or delete
 * method makes its SQLite calls while holding one static lock object. Save methods treat an id of
 * 0 as a new row to insert and any other id as an existing row to update. Many methods catch
 * exceptions, log them, and return a fallback such as -1, 0, null or an empty collection instead
 * of throwing. A few methods call other methods of the same class, either inside the lock or
 * before taking it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using System.Text;
using Plugin.Connectivity;
using System.Threading.Tasks;

using Xamarin.Forms;
using Acr.UserDialogs;

using Elronia;
using Elronia.Models;
using Elronia.Managers;
using Elronia.Interfaces;
using Elronia.Interfaces.EmailInterfaces;
using Elronia.Models.EmailModels;
using System.Collections.ObjectModel;
using Elronia.Helpers.EmailHelpers;

namespace Elronia.Data {
    using Utils = Elronia.Helpers.EmailHelpers.Utils;
    /// <summary>
    /// Wraps a single sqlite-net connection and is the only place here that reads or writes these
    /// tables; callers reach it through App.ElroniaDB, as GetLatestChatMessage shows.
    /// </summary>
    public class ElroniaDatabase {

        /// <summary>
        /// Synchronous sqlite-net connection for this instance, set once in the constructor and
        /// used by every method afterwards.
        /// </summary>
        SQLiteConnection database;

        /// <summary>
        /// Holds the connection's file path after construction; it stays an empty string until the
        /// constructor has run.
        /// </summary>
        public string DatabasePath { get; set; } = string.Empty;

        #region constructor
        /// <summary>
        /// Opening the connection and creating the tables both happen here, so the object can be
        /// used as soon as it is constructed. The constructor is not guarded by the lock.
        /// </summary>
        public ElroniaDatabase () {

            // Asks Xamarin.Forms DependencyService for the platform's ISQLite implementation; if
            // none is registered, Get returns null and the next line throws.
            database = DependencyService.Get<ISQLite> ().GetConnection ();

            // Can specify the timeout before trying to achieve a database connection to avoid null database errors
            database.BusyTimeout = TimeSpan.FromMilliseconds (100);

            // sqlite-net's CreateTable creates the table when it is missing and, when the model
            // has gained properties, adds the matching columns, so existing data survives a launch
            // after a model change. CreateFlags.None leaves keys and indexes as the model
            // attributes declare them.
            database.CreateTable<Models.User> (CreateFlags.None);
            database.CreateTable<Models.ElroniaContact> (CreateFlags.None);
            database.CreateTable<Models.GroupChatMemberItem> (CreateFlags.None);
            database.CreateTable<Models.Acquaintance> (CreateFlags.None);
            database.CreateTable<Models.ChatRoom> (CreateFlags.None);
            database.CreateTable<Models.ChatMessage> (CreateFlags.None);
            database.CreateTable<Models.MessageUnreceivedByServer> (CreateFlags.None);
            database.CreateTable<Models.ChatImage> (CreateFlags.None);
            database.CreateTable<Models.OneTimeFixes> (CreateFlags.None);
            database.CreateTable<Models.PreviousGroupChatItem> (CreateFlags.None);
            database.CreateTable<Models.PubSubNodeItem> (CreateFlags.None);
            database.CreateTable<Models.Location> (CreateFlags.None);

            // email tables
            database.CreateTable<Models.EmailModels.MailBoxUser> (CreateFlags.None);
            database.CreateTable<Models.EmailModels.EmailFolder> (CreateFlags.None);
            database.CreateTable<Models.EmailModels.EmailMessage> (CreateFlags.None);
            database.CreateTable<Models.EmailModels.EmailAttachments> (CreateFlags.None);
            database.CreateTable<Models.EmailModels.EmailAddress> (CreateFlags.None);

            database.CreateTable<Models.AppRating> (CreateFlags.None);

            // V2 tables
            database.CreateTable<Models.ChatFile> (CreateFlags.None);
            database.CreateTable<Models.ChatVideo> (CreateFlags.None);
            database.CreateTable<Models.ChatAudio> (CreateFlags.None);
            database.CreateTable<Models.ChatPdf> (CreateFlags.None);
            database.CreateTable<Models.ElroniaContact2> (CreateFlags.None);

            DatabasePath = database.DatabasePath;                       // for my debugging only

        }
        #endregion

        /// <summary>
        /// Static, so every instance of this class shares it: two instances serialise against each
        /// other even though each holds its own connection. C# Monitor locks are re-entrant, so a
        /// locked method may call another locked method on the same thread, as AddChatRoom and
        /// GetFolderUnReadEmails do.
        /// </summary>
        static object locker = new object ();

        #region READ methods
        #region User
        /// <summary>
        /// Returns the first row of the User table, or null when it is empty; only one user row is
        /// expected.
        /// </summary>
        public Models.User GetUser () {
            lock (locker) {
                return database.Table<Models.User>().FirstOrDefault ();
            }
        }
        #endregion

        #region AppRating
        public Models.AppRating GetAppRating () {
            lock (locker) {
                return database.Table<Models.AppRating> ().FirstOrDefault ();
            }
        }
        #endregion

        #region ElroniaContact
        /// <summary>
        /// Reads the older ElroniaContact table and keeps only usable phone entries. All rows are
        /// loaded into memory with ToList before filtering, because the length test runs in C#, not
        /// in SQL.
        /// </summary>
        public IEnumerable<ElroniaContact> GetOriginalContacts () {
            lock (locker) {
                var contacts = from i in database.Table<Models.ElroniaContact> ()
                               select
                                i;

                // A row is dropped when it is null, its MobileNumber is blank, or it has fewer
                // than 7 characters: "12345" is rejected and "0123456" is kept.
                return (contacts.ToList().Where(x => {
                    if (x == null || string.IsNullOrWhiteSpace(x.MobileNumber) || x.MobileNumber.Length < 7) {
                        return false;
                    }else {
                        return true;
                    }
                }).ToList());
            }
        }

        /// <summary>
        /// Reads from the V2 contact table and turns each row into an ElroniaContact, so callers
        /// keep the older type while storage uses ElroniaContact2. If anything throws, the error is
        /// logged and the list built so far is returned, which may be partial or empty.
        /// </summary>
        public IEnumerable<ElroniaContact> GetContacts(bool includeInvalidContacts = false) {

            lock (locker) {

                List<ElroniaContact> elroniaContacts = new List<ElroniaContact> ();

                try {

                    List<Models.ElroniaContact2> contacts;

                    // Passing true skips the length filter below and returns every stored V2 row,
                    // including ones with blank or short numbers.
                    if (includeInvalidContacts) {

                        contacts = (from i in database.Table<Models.ElroniaContact2> ()
                                    select
                                     i).ToList();
                    }
                    else {

                        contacts = (from i in database.Table<Models.ElroniaContact2>()
                                    select
                                     i).ToList().Where(x => {
                                         if (x == null || string.IsNullOrWhiteSpace(x.MobileNumber) || x.MobileNumber.Length < 7) {
                                             return false;
                                         }
                                         else {
                                             return true;
                                         }
                                     }).ToList();
                    }

                    // Rows are converted one at a time; if a conversion throws, the contacts
                    // already added stay in the returned list.
                    for (int index = 0; index < contacts.Count; index++) {
                        elroniaContacts.Add (contacts[index].ToElroniaContact ());
                    }
                }
                catch (Exception e) {
                    LogManager.Instance.Log ("ElroniaDatabase - GetContacts ERROR: " + e.ToString ());
                }

                return elroniaContacts;

            }

        }

        /// <summary>
        /// Materialises every Acquaintance row with ToList before the lock is released.
        /// </summary>
        public IEnumerable<Acquaintance> GetAcquaintances () {
            lock (locker) {
                var acquaintances = from i in database.Table<Models.Acquaintance> ()
                                    select
                                     i;

                return acquaintances.ToList ();
            }
        }

        /// <summary>
        /// Returns the sqlite-net TableQuery itself, without calling ToList, so the rows are read
        /// when the caller enumerates the result.
        /// </summary>
        public IEnumerable<GroupChatMemberItem> GetAllGroupChatMembers () {
            lock (locker) {
                var members = from i in database.Table<Models.GroupChatMemberItem> ()
                              select
                               i;

                return members;
            }
        }

        /// <summary>
        /// In SQLite, SELECT * with GROUP BY [Jid] returns one row per distinct Jid, and the other
        /// columns come from one row of that group that SQLite picks. It is useful for "distinct
        /// members", not for a specific room's entry.
        /// </summary>
        public IEnumerable<GroupChatMemberItem> GetAllGroupChatMembersGroupedByJid () {
            lock (locker) {
                var members = database.Query<Models.GroupChatMemberItem> ("SELECT * FROM [GroupChatMemberItem] GROUP BY [Jid]");

                return members;
            }
        }

        /// <summary>
        /// Looks the phone up in the V2 table by exact string match, so formatting must match the
        /// stored MobileNumber. Not found and errors both return null; errors are also logged.
        /// </summary>
        public ElroniaContact GetContactByPhone (string phone) {
            lock (locker) {
                try {
                    Models.ElroniaContact2 contact = database.Table<Models.ElroniaContact2> ().FirstOrDefault (x => x.MobileNumber.Equals (phone));

                    if (contact == null) {
                        return null;
                    }

                    return (contact.ToElroniaContact ());
                }
                catch (Exception e) {
                    LogManager.Instance.Log ("ElroniaDatabase - GetContactByPhone ERROR: " + e.ToString ());

                    return null;
                }
            }
        }

        /// <summary>
        /// Exact MobileNumber match on the Acquaintance table; returns null when no row matches.
        /// Unlike GetContactByPhone, exceptions are not caught here.
        /// </summary>
        public Acquaintance GetAcquaintanceByPhone (string phone) {
            lock (locker) {
                return database.Table<Models.Acquaintance> ().FirstOrDefault (x => x.MobileNumber.Equals (phone));
            }
        }

        /// <summary>
        /// Room id is an int, so it goes straight into the SQL text; Query returns a materialised
        /// List.
        /// </summary>
        public IEnumerable<GroupChatMemberItem> GetGroupChatMembersByChatRoomId (int chatRoomId) {
            lock (locker) {
                var members = database.Query<Models.GroupChatMemberItem> ("SELECT * FROM [GroupChatMemberItem] WHERE [ChatRoomId] = " + chatRoomId);

                return members;
            }
        }

        /// <summary>
        /// Room id is placed in the SQL text while the Jid is passed as a bound parameter; if
        /// several rows match, the first one returned is used.
        /// </summary>
        public GroupChatMemberItem GetGroupChatMemberByJidAndChatRoomId (string jid, int chatRoomId) {
            lock (locker) {
                var member = database.Query<GroupChatMemberItem> ("SELECT * FROM [GroupChatMemberItem] WHERE [ChatRoomId] = " + chatRoomId + " AND [Jid] = ?", jid);

                return member.FirstOrDefault ();
            }
        }

        /// <summary>
        /// Returns every membership row for that Jid, one for each room the member belongs to.
        /// </summary>
        public IEnumerable<GroupChatMemberItem> GetGroupChatMemberByJid (string jid) {
            lock (locker) {
                var member = database.Query<GroupChatMemberItem> ("SELECT * FROM [GroupChatMemberItem] WHERE [Jid] = ?", jid);

                return member;
            }
        }
        #endregion

        #region ChatRoom
        /// <summary>
        /// Loads all rooms and orders them with the largest LatestMessageTime first, so the most
        /// recently active room comes first. The ordering is LINQ over the loaded list and runs
        /// when the result is enumerated.
        /// </summary>
        public IEnumerable<ChatRoom> GetChatRooms () {
            lock (locker) {

                IEnumerable<Models.ChatRoom> lstChatRoom = from i in database.Table<Models.ChatRoom> ()
                                                           select
                                                            i;

                IEnumerable<Models.ChatRoom> lstChatRoomSorted = lstChatRoom.ToList ().OrderByDescending (x => x.LatestMessageTime);

                return lstChatRoomSorted;
            }
        }
        #endregion

        #region ChatMessage
        /// <summary>
        /// Loads every message of every room, ordered by ChatRoomId from highest to lowest; order
        /// within a room is not specified.
        /// </summary>
        public IEnumerable<ChatMessage> GetAllChatMessages () {
            lock (locker) {
                var chatMessages = (from i in database.Table<Models.ChatMessage> ()
                                    select
                                     i).ToList().OrderByDescending(x => x.ChatRoomId);

                return chatMessages;
            }
        }
        #endregion

        #region ChatImage
        /// <summary>
        /// Returns the TableQuery unmaterialised, like GetAllGroupChatMembers.
        /// </summary>
        public IEnumerable<ChatImage> GetAllChatImages () {
            lock (locker) {
                var chatImages = from i in database.Table<Models.ChatImage> ()
                                 select
                                  i;

                return chatImages;
            }
        }
        #endregion

        #region ChatFile
        public IEnumerable<ChatFile> GetAllChatFiles () {
            lock (locker) {
                var chatFiles = from i in database.Table<Models.ChatFile> ()
                                 select
                                  i;

                return chatFiles;
            }
        }
        #endregion

        #region Email
        /// <summary>
        /// Finds the room whose FriendJidUser equals the fixed email user string from Strings, or
        /// null when no such room exists.
        /// </summary>
        public ChatRoom GetEmailChatRoom () {
            lock (locker) {

                ChatRoom chatRoom = database.Table<Models.ChatRoom>().FirstOrDefault(x => x.FriendJidUser.Equals(Strings.Instance.EmailJidUser));

                return chatRoom;
            }
        }
        #endregion

        #region Official
        /// <summary>
        /// Type id 0 returns null at once without a query, so 0 acts as "not an official room
        /// type". Otherwise the first room with that type is returned.
        /// </summary>
        public ChatRoom GetOfficialChatRoom (int chatRoomTypeId) {
            lock (locker) {
                if (chatRoomTypeId == 0) {
                    return null;
                }

                ChatRoom chatRoom = database.Table<Models.ChatRoom> ().FirstOrDefault (x => x.ChatRoomTypeId == chatRoomTypeId);

                return chatRoom;
            }
        }
        #endregion

        #region MUC
        public IEnumerable<ChatRoom> GetMucRooms () {
            lock (locker) {
                var chatRooms = database.Query<Models.ChatRoom> ("SELECT * FROM [ChatRoom] WHERE [IsGroupChat] = 1");

                return chatRooms;
            }
        }

        /// <summary>
        /// Exact RoomName match; first hit or null.
        /// </summary>
        public ChatRoom GetChatRoom (string roomName) {
            lock (locker) {
                ChatRoom chatRoom = database.Table<Models.ChatRoom>().FirstOrDefault(x => x.RoomName.Equals(roomName));

                return chatRoom;
            }
        }

        /// <summary>
        /// Exact FriendJidBare match; AddChatRoom's error path also uses this to find an existing
        /// room.
        /// </summary>
        public ChatRoom GetChatRoomByJidBare (string fromJidBare) {
            lock (locker) {
                ChatRoom chatRoom = database.Table<Models.ChatRoom> ().FirstOrDefault (x => x.FriendJidBare.Equals (fromJidBare));

                return chatRoom;
            }
        }

        public ChatRoom GetChatRoomById (int id) {
            lock (locker) {
                ChatRoom chatRooms = database.Table<Models.ChatRoom>().FirstOrDefault(x => x.id == id);

                return chatRooms;
            }
        }

        /// <summary>
        /// A null, empty or whitespace threadId returns null before the lock is taken, so a blank
        /// id never matches a room.
        /// </summary>
        public ChatRoom GetChatRoomByThreadId (string threadId) {
            if (string.IsNullOrWhiteSpace (threadId)) {
                return null;
            }

            lock (locker) {
                ChatRoom chatRoom = database.Table<Models.ChatRoom>().FirstOrDefault(x => x.ThreadId.Equals(threadId));

                return chatRoom;
            }
        }
        #endregion

        #region ChatImage
        /// <summary>
        /// Primary-key style lookup by id; null when absent. The same pattern follows for files,
        /// videos and audio.
        /// </summary>
        public ChatImage GetChatImageById (int id) {
            lock (locker) {
                    ChatImage chatImage = database.Table<Models.ChatImage>().FirstOrDefault(x => x.id == id);

                return chatImage;
            }
        }
        #endregion

        #region ChatFile
        public ChatFile GetChatFileById (int id) {
            lock (locker) {
                ChatFile chatFile = database.Table<Models.ChatFile>().FirstOrDefault(x => x.id == id);

                return chatFile;
            }
        }

        public ChatVideo GetChatVideoById (int id) {
            lock (locker) {
                ChatVideo chatVideo = database.Table<Models.ChatVideo>().FirstOrDefault(x => x.id == id);

                return chatVideo;
            }
        }

        public ChatAudio GetChatAudioById (int id) {
            lock (locker) {
                ChatAudio chatAudio = database.Table<Models.ChatAudio>().FirstOrDefault(x => x.id == id);

                return chatAudio;
            }
        }
        #endregion

        #region ChatFile
        /// <summary>
        /// Returns files sent either to or from the given bare JID, so both sides of a conversation
        /// with that JID are included.
        /// </summary>
        public List<ChatFile> GetChatFilesByRoomJid (string roomJid) {
            lock (locker) {

                List<ChatFile> chatFile = database.Table<Models.ChatFile> ().Where (x => x.ToJidBare == roomJid || x.FromJidBare == roomJid).ToList ();

                return chatFile;
            }
        }
        # endregion

        #region ChatImage
        /// <summary>
        /// Same to-or-from match as GetChatFilesByRoomJid, applied to images.
        /// </summary>
        public List<ChatImage> GetChatImagesByRoomJid (string roomJid) {
            lock (locker) {
                List<ChatImage> chatImage = database.Table<Models.ChatImage> ().Where (x => x.ToJidBare == roomJid || x.FromJidBare == roomJid).ToList ();

                return chatImage;
            }
        }
        # endregion

        #region ChatMessage
        /// <summary>
        /// Returns the message with that id, or null.
        /// </summary>
        public ChatMessage GetChatMessageById (int id) {
            lock (locker) {
                ChatMessage chatMessages = (from i in database.Table<Models.ChatMessage> ()
                                            where (i.id == id)
                                            select
                                             i).FirstOrDefault ();

                return chatMessages;
            }
        }

        /// <summary>
        /// Orders by TimeStamp descending and takes the first row for the room, giving the newest
        /// message, or null for an empty room.
        /// </summary>
        public ChatMessage GetLatestChatMessageByRoomId (int chatRoomId) {
            lock (locker) {
                ChatMessage chatMessages = (from i in database.Table<Models.ChatMessage>().OrderByDescending(o => o.TimeStamp)
                                            where (i.ChatRoomId == chatRoomId)
                                            select
                                             i).FirstOrDefault ();

                return chatMessages;
            }
        }

        /// <summary>
        /// Finds the single newest message across the rooms that count toward "latest activity".
        /// The room list is filtered in memory first, then one SQL query with an IN list picks the
        /// newest message among those rooms. Returns null when no room qualifies, when the rooms
        /// have no messages, or when anything throws.
        /// </summary>
        public ChatMessage GetLatestChatMessage (bool includeGroupChatMessages) {
            try {
                // This calls back through App.ElroniaDB and GetChatRooms, which take the lock
                // themselves. So the room filter runs before this method takes its own lock, not
                // inside it.
                var chatRooms = App.ElroniaDB.GetChatRooms().ToList().Where(
                    (room) => {

                        // remove group chats, it does not show them as messages, it shows them as chat rooms
                        if ((room.IsGroupChat || (room.FriendJidBare.Contains("@muc."))) && !includeGroupChatMessages) {
                            return false;
                        }

                        // exclude people nearby group chats because the people nearby list will show them, and we dont want them acting as the apps latest message sent/received
                        if (!room.IsPeopleNearbyGroupChatRoom){

                            // exclude officials
                            if (!room.FriendJidBare.StartsWith("official") || room.FriendJidBare.StartsWith("official_email")){
                                // After the group and people-nearby checks, a room is kept unless
                                // its FriendJidBare starts with "official" (except
                                // "official_email") or with "web_". For example "official_email…"
                                // and "alice@host" are kept, while "official_news…" and "web_123"
                                // are dropped.
                                if (!room.FriendJidBare.StartsWith("web_")){
                                    return true;
                                }
                            }
                        }

                        return false;
                    }
                );

                // chatRooms is a lazy Where, so Count() and each ElementAt below run the filter
                // again over the room list.
                if (chatRooms.Count() <= 0) {
                    // there are no chat rooms to display therefore there will not be a latest message
                    return null;
                }

                // create a list of all the room id's to check through
                StringBuilder roomIdsToCheck = new StringBuilder();
                // Builds a comma-separated id list: rooms 3, 7 and 12 give "3, 7, 12", which
                // becomes IN (3, 7, 12).
                for (int i = 0; i < chatRooms.Count(); i++) {

                    if (i == 0){
                        roomIdsToCheck.Append(chatRooms.ElementAt(i).id);
                    }else {
                        roomIdsToCheck.Append(", " + chatRooms.ElementAt(i).id.ToString());
                    }

                }

                // Only this final query runs under the lock; ORDER BY TimeStamp DESC LIMIT 1
                // returns the newest message from any of the listed rooms.
                lock (locker) {
                    ChatMessage chatMessages = database.Query<Models.ChatMessage>("SELECT * FROM [ChatMessage] WHERE [ChatRoomId] IN (" + roomIdsToCheck + ") ORDER BY [TimeStamp] DESC LIMIT 1").FirstOrDefault();

                    return chatMessages;
                }
            } catch (System.Exception e) {
                LogManager.Instance.Log("ElroniaDatabase - GetLatestChatMessage ERROR: " + e.ToString());

                return null;
            }
        }

        /// <summary>
        /// All messages of one room in whatever order SQLite returns them; DeleteChatRoom uses this
        /// to find linked images and files.
        /// </summary>
        public IEnumerable<ChatMessage> GetChatMessages (int chatRoomId) {
            lock (locker) {
                var chatMessages = database.Query<Models.ChatMessage> ("SELECT * FROM [ChatMessage] WHERE [ChatRoomId] = " + chatRoomId);

                return chatMessages;
            }
        }

        /// <summary>
        /// Returns messages oldest-first for display. A count of 0 or less means "all". A positive
        /// count selects the newest N rows and then reverses them: with timestamps t1..t10 and N =
        /// 3, the query yields t10, t9, t8 and Reverse gives t8, t9, t10.
        /// </summary>
        public IEnumerable<ChatMessage> GetChatMessagesSortedByTimeStamp (int chatRoomId, int numberToReturn) {
            lock (locker) {

                List<Models.ChatMessage> chatMessages;

                // No limit, so ascending order from SQL already gives oldest-first and no Reverse
                // is needed.
                if (numberToReturn <= 0) {
                    // return all messages and sort them in reverse order compared to below
                    chatMessages = database.Query<Models.ChatMessage>("SELECT * FROM [ChatMessage] WHERE [ChatRoomId] = "+ chatRoomId + " ORDER BY [TimeStamp] ASC");

                }else {
                    // return the amount of messages specified
                    chatMessages = database.Query<Models.ChatMessage>("SELECT * FROM [ChatMessage] WHERE [ChatRoomId] = " + chatRoomId + " ORDER BY [TimeStamp] DESC" + " LIMIT " + numberToReturn);

                    // put the messages in the correct order for the UI to draw them correctly
                    chatMessages.Reverse();
                }

                // Either branch returns a list ordered from oldest to newest.
                return chatMessages;
            }
        }

        /// <summary>
        /// Same shape as GetChatMessagesSortedByTimeStamp but ordered by id, which gives insertion
        /// order when ids increase with each insert. With ids 1..10 and N = 4, the result is 7, 8,
        /// 9, 10.
        /// </summary>
        public IEnumerable<ChatMessage> GetChatMessagesSortedById (int chatRoomId, int numberToReturn) {
            lock (locker) {

                List<Models.ChatMessage> chatMessages;

                if (numberToReturn <= 0) {
                    // return all messages and sort them in reverse order compared to below
                    chatMessages = database.Query<Models.ChatMessage>("SELECT * FROM [ChatMessage] WHERE [ChatRoomId] = " + chatRoomId + " ORDER BY [id] ASC");

                }else {
                chatMessages = database.Query<Models.ChatMessage> ("SELECT * FROM [ChatMessage] WHERE [ChatRoomId] = " + chatRoomId + " ORDER BY [id] DESC" + " LIMIT " + numberToReturn);

                // put the messages in the correct order for the UI to draw them correctly
                chatMessages.Reverse ();
                }

                return chatMessages;
            }
        }
        #endregion

        #region MessageUnreceivedByServer
        /// <summary>
        /// Returns every MessageUnreceivedByServer row as a materialised list.
        /// </summary>
        [Obsolete("GetMessagesUnreceivedByServer is deprecated, please use GetChatMessagesUnreceivedByServer instead.")]
        public IEnumerable<MessageUnreceivedByServer> GetMessagesUnreceivedByServer () {
            lock (locker) {
                var chatMessagesUnsentByServer = from i in database.Table<Models.MessageUnreceivedByServer> ()
                                                 select
                                                  i;

                return chatMessagesUnsentByServer.ToList ();
            }
        }

        /// <summary>
        /// First row whose ChatMessageId matches, or null.
        /// </summary>
        [Obsolete("GetMessageUnreceivedByServerByChatMessageId is deprecated.")]
        public MessageUnreceivedByServer GetMessageUnreceivedByServerByChatMessageId (int chatMessageId) {
            lock (locker) {
                return database.Table<Models.MessageUnreceivedByServer> ().FirstOrDefault (x => x.ChatMessageId == chatMessageId);
            }
        }

        /// <summary>
        /// Returns rows whose StanzaId is strictly greater than the given one: with last received
        /// 5, stanzas 6 and up come back and 5 does not.
        /// </summary>
        [Obsolete("GetMessagesUnreceivedByServerToResend is deprecated.")]
        public IEnumerable<MessageUnreceivedByServer> GetMessagesUnreceivedByServerToResend (int lastReceivedStanzaId) {
            lock (locker) {
                var messagesUnreceivedByServer = database.Query<Models.MessageUnreceivedByServer> ("SELECT * FROM [MessageUnreceivedByServer] WHERE [StanzaId] > " + lastReceivedStanzaId);

                return messagesUnreceivedByServer;
            }
        }
        #endregion

        #region GetEmails
        /// <summary>
        /// Chat messages flagged as email, in the order SQLite returns them.
        /// </summary>
        public IEnumerable<ChatMessage> GetEmails () {
            lock (locker) {
                var emails = database.Query<Models.ChatMessage> ("SELECT * FROM [ChatMessage] WHERE [IsEmail] = 1");

                return emails;
            }
        }
        #endregion

        #region GetChatMessagesUnreceivedByServer
        /// <summary>
        /// Messages whose NetworkState equals SentToServer, returned as an unmaterialised query; an
        /// exception thrown while building it is logged and an empty list is returned.
        /// </summary>
        public IEnumerable<ChatMessage> GetChatMessagesUnreceivedByServer ()
        {
            try
            {
                lock (locker)
                {
                    var chatMessagesUnsentByServer = from i in database.Table<Models.ChatMessage>()
                                                     where (i.NetworkState == NetworkState.SentToServer)
                                                     select
                                                      i;

                    return chatMessagesUnsentByServer;
                }
            }
            catch (System.Exception e) {
                LogManager.Instance.Log ("ElroniaDatabase - GetUnsetMessages ERROR: " + e.Message);
            }

            return new List<ChatMessage>();
        }

        /// <summary>
        /// Selects rows whose stored NetworkState value is 1; errors are logged and yield an empty
        /// list.
        /// </summary>
        public IEnumerable<ChatMessage> GetUnsentChatMessages()
        {
            try
            {
                lock (locker)
                {
                    var chatMessagesUnsentByServer = database.Query<Models.ChatMessage>("SELECT * FROM [ChatMessage] WHERE [NetworkState] = 1");
                    return chatMessagesUnsentByServer;
                }
            }
            catch (System.Exception e) {
                LogManager.Instance.Log ("ElroniaDatabase - GetUnsentChatMessages ERROR: " + e.ToString ());
            }

            return new List<ChatMessage>();
        }

        /// <summary>
        /// Selects messages whose stored ImageState value is 1; errors are logged and yield an
        /// empty list.
        /// </summary>
        public IEnumerable<ChatMessage> GetImagesAndFilesStuckInUploadingState ()
        {
            try
            {
                lock (locker)
                {
                    IEnumerable<ChatMessage> messagesStuckUploading = database.Query<Models.ChatMessage>("SELECT * FROM [ChatMessage] WHERE [ImageState] = 1");
                    return messagesStuckUploading;
                }
            }
            catch (System.Exception e) {
                LogManager.Instance.Log ("ElroniaDatabase - GetImagesAndFilesStuckInUploadingState ERROR: " + e.ToString ());
            }

            return new List<ChatMessage>();
        }

        /// <summary>
        /// Messages with both MessageSent and MessageReceived false; errors are logged and yield an
        /// empty list.
        /// </summary>
        [Obsolete("GetUnsentMessages is deprecated, please use GetUnsentChatMessages instead.")]
        public IEnumerable<ChatMessage> GetUnsentMessages ()
        {
            try {
                lock (locker) {
                    var chatMessagesUnsentByServer = database.Query<Models.ChatMessage> ("SELECT * FROM [ChatMessage] WHERE [MessageSent] = 0 AND [MessageReceived] = 0");

                    return chatMessagesUnsentByServer;
                }
            }
            catch (System.Exception e) {
                LogManager.Instance.Log ("ElroniaDatabase - GetUnsetMessages ERROR: " + e.Message);
            }

            return new List<ChatMessage> ();
        }

        #endregion

        #region GetSentMessagesStuckInLimbo
        /// <summary>
        /// Returns one-to-one messages to the given bare JID that reached SentToServer but were
        /// never marked received and were not sent while the recipient was offline. Group chat
        /// messages are excluded. The query is returned unmaterialised.
        /// </summary>
        public IEnumerable<ChatMessage> GetSentMessagesStuckInLimbo (string bareJid) {
            lock (locker) {
                var chatMessages = from i in database.Table<Models.ChatMessage> ()
                                   where (
                                       i.NetworkState == NetworkState.SentToServer
                                       && i.MessageReceived == false
                                       && i.IsGroupChatMessage == false
                                       && i.MessageSentWhileRecipientWasOffline == false
                                       && i.ToJidBare.Equals (bareJid))
                                   select
                                    i;

                return chatMessages;
            }
        }
        #endregion

        #region GetUnreceivedMessages
        /// <summary>
        /// Every message with MessageReceived false, across all rooms.
        /// </summary>
        public IEnumerable<ChatMessage> GetUnreceivedMessages () {
            lock (locker) {
                var chatMessages = database.Query<Models.ChatMessage> ("SELECT * FROM [ChatMessage] WHERE [MessageReceived] = 0");

                return chatMessages;
            }
        }

        /// <summary>
        /// Unreceived messages to one bare JID whose TimeStamp is below the given value, both
        /// values passed as bound parameters. The comparison is SQL "&lt;" on the stored TimeStamp
        /// values, so it orders correctly only if those values sort in time order.
        /// </summary>
        public IEnumerable<ChatMessage> GetUnreceivedMessagesByBareJid (string bareJid, string latestReceivedMessageTimeStamp) {
            lock (locker) {
                var chatMessages = database.Query<Models.ChatMessage> ("SELECT * FROM [ChatMessage] WHERE [MessageReceived] = 0" +
                    " AND [MessageReceived] = 0" +
                    " AND [ToJidBare] = ?" +
                    " AND [TimeStamp] < ?", bareJid, latestReceivedMessageTimeStamp);

                return chatMessages;
            }
        }

        /// <summary>
        /// Matches the XMPP message id exactly; returns the first match or null.
        /// </summary>
        public ChatMessage GetChatMessageByXmppMessageId(string receivedId) {
            lock (locker)
            {
                ChatMessage chatMessage = database.Table<Models.ChatMessage>().FirstOrDefault(x => x.XmppMessageId.Equals(receivedId));

                return chatMessage;
            }
        }

        /// <summary>
        /// Exact TimeStamp match; if several messages share a timestamp, the first one SQLite
        /// returns is used.
        /// </summary>
        public ChatMessage GetChatMessageByTimeStamp (string timestamp) {
            lock (locker) {
                ChatMessage chatMessage = database.Query<ChatMessage> ("SELECT * FROM [ChatMessage] WHERE [TimeStamp] = ?", timestamp).FirstOrDefault ();
                return chatMessage;
            }
        }
        #endregion

        #region GetOlderMessages

        /// <summary>
        /// Pages backwards through a room's history, returning messages newest-first, unlike the
        /// Sorted methods, which reverse their results.
        /// </summary>
        public IEnumerable<ChatMessage> GetOlderMessages (int chatRoomId, int numberOfMessages, ChatMessage currentFirstMessage) {
            lock (locker) {
                // With no current first message (an empty view), the newest numberOfMessages
                // messages are returned.
                if (currentFirstMessage == null) {
                    // no messages
                    var olderMessages2 = database.Query<Models.ChatMessage> ("SELECT * FROM [ChatMessage] WHERE [ChatRoomId] = " + chatRoomId + " ORDER BY [TimeStamp] DESC" + " LIMIT " + numberOfMessages);
                    return olderMessages2;
                }
                // Strictly older than the current first message's TimeStamp, so messages with the
                // same timestamp as that message are left out of the next page.
                var olderMessages = database.Query<Models.ChatMessage> ("SELECT * FROM [ChatMessage] WHERE" +
                    " ([ChatRoomId] = " + chatRoomId + " AND [TimeStamp] < ?)" +
                    " ORDER BY [TimeStamp] DESC" +
                    " LIMIT " + numberOfMessages, currentFirstMessage.TimeStamp);

                return olderMessages;
            }
        }
        #endregion

        #region GetOlderEmails
        /// <summary>
        /// Pages backwards through email chat messages older than the given one. A null
        /// currentLastEmail, or any query error, lands in the catch and returns an empty list.
        /// </summary>
        public IEnumerable<ChatMessage> GetOlderEmails (int numberOfMessages, ChatMessage currentLastEmail) {
            lock (locker) {
                try {
                    var olderMessages = database.Query<Models.ChatMessage> ("SELECT * FROM [ChatMessage] WHERE" +
                    " ([IsEmail] = 1 AND [TimeStamp] < ?)" +
                    " ORDER BY [TimeStamp] DESC" +
                    " LIMIT " + numberOfMessages, currentLastEmail.TimeStamp);

                    return olderMessages;
                }
                catch (Exception) {
                    List<ChatMessage> emptyList = new List<ChatMessage> ();

                    return emptyList;
                }
            }
        }
        #endregion

        #region OneTimeFixes
        /// <summary>
        /// First OneTimeFixes row or null; only one row is expected.
        /// </summary>
        public OneTimeFixes GetOneTimeFixes () {
            lock (locker) {
                return database.Table<Models.OneTimeFixes> ().FirstOrDefault ();
            }
        }
        #endregion

        #region PreviousGroupChatItem
        /// <summary>
        /// Returns the TableQuery unmaterialised.
        /// </summary>
        public IEnumerable<PreviousGroupChatItem> GetPreviousGroupChats () {
            lock (locker) {
                var itemList = from i in database.Table<Models.PreviousGroupChatItem> ()
                               select
                                i;

                return itemList;
            }
        }
        #endregion

        #region PubSubNodeItem
        /// <summary>
        /// All items of one pub/sub node, with the node name passed as a bound parameter.
        /// </summary>
        public IEnumerable<PubSubNodeItem> GetPubSubNodeItemsByNode (string node) {
            lock (locker) {
                var itemList = database.Query<Models.PubSubNodeItem> ("SELECT * FROM [PubSubNodeItem] WHERE [Node] = ?", node);

                return itemList;
            }
        }

        /// <summary>
        /// First item with that ItemId, or null.
        /// </summary>
        public PubSubNodeItem GetPubSubNodeItemByItemId (string itemId) {

            lock (locker) {

                PubSubNodeItem item = database.Query<Models.PubSubNodeItem>("SELECT * FROM [PubSubNodeItem] WHERE [ItemId] = ?", itemId).FirstOrDefault();

                return item;
            }
        }

        /// <summary>
        /// The room id is formatted into the SQL text; returns a materialised list.
        /// </summary>
        public IEnumerable<PubSubNodeItem> GetPubSubNodeItemsByChatRoomId (int chatRoomId) {

            lock (locker) {

                var chatRooms = database.Query<Models.PubSubNodeItem> (string.Format ("SELECT * FROM [PubSubNodeItem] WHERE [ChatRoomId] = {0}", chatRoomId));

                return chatRooms;
            }
        }
        #endregion

        #region Location
        /// <summary>
        /// Returns the TableQuery unmaterialised.
        /// </summary>
        public IEnumerable<Location> GetLocations () {
            lock (locker) {
                var itemList = from i in database.Table<Models.Location> ()
                               select
                                i;

                return itemList;
            }
        }

        /// <summary>
        /// First Location with that Id, or null.
        /// </summary>
        public Location GetLocationById (int id) {
            lock (locker) {
                var itemList = database.Query<Models.Location> (string.Format ("SELECT * FROM [Location] WHERE [Id] = {0}", id));

                return itemList.FirstOrDefault ();
            }
        }
        #endregion
        #endregion

        #region CREATE/UPDATE methods

        /// <summary>
        /// Upsert by id: a non-zero id updates the existing row; 0 inserts it and returns the id
        /// left on the object after Insert (sqlite-net writes an auto-increment key back). No
        /// exceptions are caught here.
        /// </summary>
        public int AddUser (Models.User user) {
            lock (locker) {
                if (user.id != 0) {
                    database.Update (user);

                    return user.id;
                }  else {
                    database.Insert (user);

                    return user.id;
                }
            }
        }

        /// <summary>
        /// Same upsert rule as AddUser, but any exception returns -1, so callers can tell failure
        /// from a real id.
        /// </summary>
        public int AddAppRating (Models.AppRating appRating) {
            try {
                lock (locker) {
                    if (appRating.Id != 0) {
                        // Update an existing record
                        database.Update (appRating);
                    } else {
                        // Save a new record
                        database.Insert (appRating);
                    }

                    return appRating.Id;
                }
            }
            catch (Exception ) {
                return -1;
            }
        }

        #region ElroniaContact
        /// <summary>
        /// Converts to ElroniaContact2 before saving, so writes always go to the V2 table, never
        /// the original contact table.
        /// </summary>
        public int AddElroniaContact (ElroniaContact elroniaContact, bool uploadFeedbackOnError = false) {
            lock (locker) {
                try {

                    // Writes always go to the V2 table: the contact is converted first and the
                    // converted object's id decides update or insert.
                    ElroniaContact2 elroniaContact2 = elroniaContact.ToElroniaContact2();

                    if (elroniaContact2.id != 0) {
                        database.Update (elroniaContact2);
                        return elroniaContact2.id;
                    }
                    else {
                        database.Insert (elroniaContact2);
                        return elroniaContact2.id;
                    }
                }
                    catch (Exception ex) {
                        string errorLog = "ElroniaDatabase - ERROR ADDING CONTACT:\n" + ex.ToString();

                        errorLog += "\nCONTACT:\n" + elroniaContact.ToStringPretty();

                        LogManager.Instance.Log(errorLog);

                        // When asked, the error log is also sent as feedback on a background task
                        // that is not awaited; the method returns -1 immediately and the upload
                        // result is never observed.
                        if (uploadFeedbackOnError) {
                            Task.Run(async () => {
                                ElroniaAPI elroniaAPI = new ElroniaAPI();

                                await elroniaAPI.SendFeedback("AddElroniaContact ERROR", errorLog);
                            });
                        }

                        return -1;
                    }
                }
            }

        /// <summary>
        /// Always inserts a new V2 row, never updates; returns the new row's id, or -1 after
        /// logging an error.
        /// </summary>
        public int ForceInsertElroniaContactAsElroniaContact2(ElroniaContact elroniaContact){
            lock (locker) {
                try {

                    // This changes the caller's own object: its id becomes 0 before conversion, so
                    // it is treated as new.
                    elroniaContact.id = 0;

                    ElroniaContact2 elroniaContact2 = elroniaContact.ToElroniaContact2();
                    database.Insert (elroniaContact2);
                    return elroniaContact2.id;
                }
                catch (Exception ex) {
                    LogManager.Instance.Log("ElroniaDatabase - ForceInsertElroniaContact2 ERROR: " + ex.ToString());

                    return -1;
                }
            }
        }

        #endregion

        #region Acquaintance
        /// <summary>
        /// Upsert by id; returns -1 if the update or insert throws.
        /// </summary>
        public int AddAcquaintance (Acquaintance acquaintance) {
            lock (locker) {
                try {
                    if (acquaintance.id != 0) {
                        database.Update (acquaintance);

                        return acquaintance.id;
                    }  else {
                        database.Insert (acquaintance);

                        return acquaintance.id;
                    }
                }
                catch (Exception ) {
                    return -1;
                }
            }
        }
        #endregion

        #region GroupChatMemberItem
        /// <summary>
        /// Upsert by id; returns -1 if the update or insert throws.
        /// </summary>
        public int AddGroupChatMember (GroupChatMemberItem member) {
            lock (locker) {
                try {
                    if (member.id != 0) {
                        database.Update (member);

                        return member.id;
                    }  else {
                        database.Insert (member);

                        return member.id;
                    }
                }
                catch (Exception ) {
                    return -1;
                }
            }
        }
        #endregion

        #region ChatRoom
        /// <summary>
        /// Upsert by id with a recovery path: if the write throws, it returns the id of an existing
        /// room with the same FriendJidBare when one exists, or -1 otherwise. A null room returns
        /// -1 straight away.
        /// </summary>
        public int AddChatRoom (ChatRoom chatRoom) {
            lock (locker) {
                try {
                    if (chatRoom == null) {
                        return -1;
                    }

                    if (chatRoom.id != 0) {
                        database.Update (chatRoom);

                        return chatRoom.id;
                    }  else {
                        database.Insert (chatRoom);

                        return chatRoom.id;
                    }
                }
                catch (Exception ) {
                    // Runs inside the lock and calls a method that takes the same lock; Monitor
                    // re-entrancy on the same thread lets this proceed.
                    var gotChatRoom = GetChatRoomByJidBare (chatRoom.FriendJidBare);
                    if (gotChatRoom == null) {
                        return -1;
                    }
                    else {
                        return gotChatRoom.id;
                    }
                }
            }
        }
        #endregion

        #region ChatImage
        /// <summary>
        /// Upsert by id without exception handling; failures reach the caller. The ChatPdf,
        /// ChatFile, ChatVideo and ChatAudio methods below follow the same pattern.
        /// </summary>
        public int AddChatImage (ChatImage chatImage) {
            lock (locker) {
                if (chatImage.id != 0) {
                    database.Update (chatImage);

                    return chatImage.id;
                }  else {
                    database.Insert (chatImage);

                    return chatImage.id;
                }
            }
        }
        #endregion

        #region ChatPdf
        public int AddChatPdf (ChatPdf chatPdf) {
            lock (locker) {
                if (chatPdf.id != 0) {
                    database.Update (chatPdf);

                    return chatPdf.id;
                } else {
                    database.Insert (chatPdf);

                    return chatPdf.id;
                }
            }
        }

        public int AddChatFile (ChatFile chatPdf) {
            lock (locker) {
                if (chatPdf.id != 0) {
                    database.Update (chatPdf);

                    return chatPdf.id;
                } else {
                    database.Insert (chatPdf);

                    return chatPdf.id;
                }
            }
        }

        public int AddChatVideo (ChatVideo chatVideo) {
            lock (locker) {
                if (chatVideo.id != 0) {
                    database.Update (chatVideo);

                    return chatVideo.id;
                } else {
                    database.Insert (chatVideo);

                    return chatVideo.id;
                }
            }
        }

        public int AddChatAudio (ChatAudio chatAudio) {
            lock (locker) {
                if (chatAudio.id != 0) {
                    database.Update (chatAudio);

                    return chatAudio.id;
                } else {
                    database.Insert (chatAudio);

                    return chatAudio.id;
                }
            }
        }
        #endregion

        #region ChatMessage
        /// <summary>
        /// Upsert by id; an update returns the message id, the insert branch returns what Insert
        /// itself returns, and any exception returns -1.
        /// </summary>
        public int AddMessage (ChatMessage chatMessage) {
            try {
                lock (locker) {
                    if (chatMessage.id != 0) {
                        database.Update (chatMessage);

                        return chatMessage.id;
                    }  else {
                        return database.Insert (chatMessage);
                    }
                }
            }
            catch (Exception ) {
                return -1;
            }
        }
        #endregion

        #region MessageUnreceivedByServer
        /// <summary>
        /// Upsert by Id without exception handling.
        /// </summary>
        public int AddMessageUnreceivedByServer (MessageUnreceivedByServer messageUnreceivedByServer) {
            lock (locker) {

                if (messageUnreceivedByServer.Id != 0) {
                    database.Update (messageUnreceivedByServer);

                    return messageUnreceivedByServer.Id;
                }  else {
                    database.Insert (messageUnreceivedByServer);

                    return messageUnreceivedByServer.Id;
                }
            }
        }
        #endregion

        #region OneTimeFixes
        /// <summary>
        /// Upsert by id without exception handling; only one OneTimeFixes row is expected.
        /// </summary>
        public int AddOneTimeFixes (OneTimeFixes fixes) {
            lock (locker) {
                if (fixes.id != 0) {
                    database.Update (fixes);

                    return fixes.id;
                }
                else {
                    database.Insert (fixes);

                    return fixes.id;
                }
            }
        }
        #endregion

        #region PreviousGroupChatItem
        /// <summary>
        /// Upsert by Id; -1 on any exception.
        /// </summary>
        public int AddPreviousGroupChat (PreviousGroupChatItem previousGroupChat) {
            lock (locker) {
                try {
                    if (previousGroupChat.Id != 0) {
                        database.Update (previousGroupChat);

                        return previousGroupChat.Id;
                    }
                    else {
                        database.Insert (previousGroupChat);

                        return previousGroupChat.Id;
                    }
                }
                catch (Exception) {
                    return -1;
                }
            }
        }
        #endregion

        #region PubSubNodeItem
        /// <summary>
        /// Upsert by Id; the Id after an insert is whatever Insert left on the object; -1 on any
        /// exception.
        /// </summary>
        public int AddPubSubNodeItem (PubSubNodeItem pubSubNodeItem) {
            lock (locker) {
                try {
                    if (pubSubNodeItem.Id != 0) {
                        // Update an existing record.
                        database.Update (pubSubNodeItem);
                    }
                    else {
                        // Save a new record.
                        database.Insert (pubSubNodeItem);
                    }

                    return pubSubNodeItem.Id;
                }
                catch (Exception) {
                    return -1;
                }
            }
        }
        #endregion

        #region Location
        /// <summary>
        /// Same upsert as the others with the branches in the opposite order: 0 inserts, anything
        /// else updates; -1 on exception.
        /// </summary>
        public int AddLocation (Location location) {
            lock (locker) {
                try {
                    if (location.Id == 0) {
                        database.Insert (location);
                    }
                    else {
                        database.Update (location);
                    }

                    return location.Id;
                }
                catch (Exception ) {
                    return -1;
                }
            }
        }
        #endregion
        #endregion

        #region DELETE methods
        #region ElroniaContact
        /// <summary>
        /// Deletes from the V2 contact table only. Returns the number of rows deleted, so both "not
        /// found" and a logged error give 0.
        /// </summary>
        public int DeleteElroniaContact (int id) {
            lock (locker) {
                try {
                    return database.Delete<Models.ElroniaContact2> (id);
                }
                catch (Exception e) {
                    LogManager.Instance.Log("ElroniaDatabase - DeleteElroniaContact ERROR: " + e.ToString());

                    return 0;
                }
            }
        }
        #endregion

        #region Acquaintance
        /// <summary>
        /// Returns the number of rows removed, 0 when no row has that id.
        /// </summary>
        public int DeleteAcquaintance (int id) {
            lock (locker) {
                return database.Delete<Models.Acquaintance> (id);
            }
        }
        #endregion

        #region GroupChatMemberItem
        public int DeleteGroupChatMember (int id) {
            lock (locker) {
                return database.Delete<Models.GroupChatMemberItem> (id);
            }
        }
        #endregion

        #region ChatMessage
        public int DeleteMessage (int id) {
            lock (locker) {
                return database.Delete<Models.ChatMessage> (id);
            }
        }
        #endregion

        #region MessageUnreceivedByServer
        [Obsolete("DeleteMessageUnreceivedByServer is deprecated.")]
        public int DeleteMessageUnreceivedByServer (int id) {
            lock (locker) {
                return database.Delete<Models.MessageUnreceivedByServer> (id);
            }
        }

        /// <summary>
        /// Removes every row with StanzaId at or below the given value: passing 5 deletes stanzas 1
        /// through 5 and keeps 6 onward.
        /// </summary>
        [Obsolete ("DeleteReceivedMessagesUnreceivedByServer is deprecated.")]
        public void DeleteReceivedMessagesUnreceivedByServer (int stanzaId) {
            lock (locker) {
                database.Execute ("DELETE FROM [MessageUnreceivedByServer] WHERE [StanzaId] <= " + stanzaId);
            }
        }

        /// <summary>
        /// Removes the rows linked to one chat message id.
        /// </summary>
        [Obsolete ("DeleteMessageUnreceivedByServerByChatMessageId is deprecated.")]
        public void DeleteMessageUnreceivedByServerByChatMessageId (int chatMessageId) {
            lock (locker) {
                database.Execute ("DELETE FROM [MessageUnreceivedByServer] WHERE [ChatMessageId] = " + chatMessageId);
            }
        }
        #endregion

        #region ChatRoom
        /// <summary>
        /// Deletes a room together with its messages, their linked images or files, and its member
        /// rows, then the room row itself. Returns the number of room rows deleted.
        /// </summary>
        public int DeleteChatRoom (int id) {
            // Read before taking the lock; GetChatMessages locks on its own and returns a
            // materialised list.
            var chatMessages = GetChatMessages (id);

            lock (locker) {

                // Messages and members are removed only when the room has at least one message; a
                // room with no messages keeps its GroupChatMemberItem rows and only the room row
                // is deleted.
                if (chatMessages.Count () > 0) {
                    for (int i = 0; i < chatMessages.Count (); i++) {
                        ChatMessage chatMessage = chatMessages.ElementAt (i);

                        // Whether ChatImageId points to a ChatImage or a ChatFile is decided by
                        // the message Subject, compared with the image and file subject strings;
                        // other subjects leave the linked row in place.
                        if (chatMessage.ChatImageId > 0) {
                            if (chatMessage.Subject.Equals (Strings.Instance.XmppSubjectImage)) {
                                // Delete all chat messages with a corresponding chat image
                                database.Delete<ChatImage> (chatMessage.ChatImageId);
                            }
                            else if (chatMessage.Subject.Equals (Strings.Instance.XmppSubjectFile)) {
                                database.Delete<ChatFile> (chatMessage.ChatImageId);
                            }
                        }
                    }

                    // Delete all chat messages with this room id
                    database.Execute ("DELETE FROM [ChatMessage] WHERE [ChatRoomId] = " + id);

                    // Delete all the chat room members with this room id
                    database.Execute ("DELETE FROM [GroupChatMemberItem] WHERE [ChatRoomId] = " + id);
                }

                // Runs whether or not messages existed; returns 0 when no room has that id.
                return database.Delete<ChatRoom> (id);
            }
        }

        // added method because when dealing with old muc rooms (not persistent), it will remove the muc room and create another room with the previous room id, therefore the chat messages have to be deleted
        public void DeleteChatMessagesByChatRoomId(int chatRoomId){

            lock (locker) {
                // Delete all chat messages with this room id
                database.Execute ("DELETE FROM [ChatMessage] WHERE [ChatRoomId] = " + chatRoomId);
            }
        }
        #endregion

        #region PreviousGroupChatItem
        public int DeletePreviousGroupChat (int id) {
            lock (locker) {
                return database.Delete<Models.PreviousGroupChatItem> (id);
            }
        }
        #endregion

        #region PubSubNodeItem
        /// <summary>
        /// Returns the number of rows removed.
        /// </summary>
        public int DeletePubSubNodeItem (int id) {
            lock (locker) {
                return database.Delete<Models.PubSubNodeItem> (id);
            }
        }

        /// <summary>
        /// Removes every item of one node, with the node name bound as a parameter.
        /// </summary>
        public void DeletePubSubNodeItemsByNode (string node) {
            lock (locker) {
                database.Execute ("DELETE FROM [PubSubNodeItem] WHERE [Node] = ?", node);
            }
        }

        #endregion

        #region ChatImage
        public int DeleteChatImage (int id) {
            lock (locker) {
                return database.Delete<Models.ChatImage> (id);
            }
        }
        #endregion

        #region ChatPdf
        public int DeleteChatFile (int id) {
            lock (locker) {
                return database.Delete<ChatFile> (id);
            }
        }

        public int DeleteChatVideo (int id) {
            lock (locker) {
                return database.Delete<ChatVideo> (id);
            }
        }

        public int DeleteChatAudio (int id) {
            lock (locker) {
                return database.Delete<ChatAudio> (id);
            }
        }
        #endregion

        /// <summary>
        /// Empties the ChatImage table.
        /// </summary>
        public void DeleteAllChatImages () {
            lock (locker) {
                database.DeleteAll<Models.ChatImage> ();
            }
        }

        public void DeleteAllChatMessages () {
            lock (locker) {
                database.DeleteAll<Models.ChatMessage> ();
            }
        }

        public void DeleteAllUsers() {
            lock (locker) {
                database.DeleteAll<Models.User>();
            }
        }

        /// <summary>
        /// Empties every table named below inside one lock, so no other method of this class runs
        /// in between; tables not listed keep their rows.
        /// </summary>
        public void DeleteAllData () {
            lock (locker) {
                database.DeleteAll<Models.User> ();
                database.DeleteAll<Models.ElroniaContact> ();
                database.DeleteAll<Models.GroupChatMemberItem> ();
                database.DeleteAll<Models.Acquaintance> ();
                database.DeleteAll<Models.ChatRoom> ();
                database.DeleteAll<Models.ChatMessage> ();
                database.DeleteAll<Models.MessageUnreceivedByServer> ();
                database.DeleteAll<Models.ChatImage> ();
                database.DeleteAll<Models.OneTimeFixes> ();
                database.DeleteAll<Models.PreviousGroupChatItem> ();
                database.DeleteAll<Models.PubSubNodeItem> ();
                database.DeleteAll<Models.Location> ();

                // email tables
                database.DeleteAll<Models.EmailModels.MailBoxUser>();
                database.DeleteAll<Models.EmailModels.EmailFolder>();
                database.DeleteAll<Models.EmailModels.EmailMessage>();
                database.DeleteAll<Models.EmailModels.EmailAttachments>();
                database.DeleteAll<Models.EmailModels.EmailAddress>();

                database.DeleteAll<Models.AppRating> ();

                // V2 tables
                database.DeleteAll<Models.ChatFile>();
                database.DeleteAll<Models.ChatVideo>();
                database.DeleteAll<Models.ElroniaContact2>();
            }
        }

        public void DeleteAllChatRooms() {
            lock (locker) {
                database.DeleteAll<Models.ChatRoom> ();
            }
        }

        /// <summary>
        /// Clears both the original and the V2 contact tables, since reads and writes use different
        /// tables.
        /// </summary>
        public void DeleteAllContacts () {
            lock (locker) {
                database.DeleteAll<Models.ElroniaContact> ();

                database.DeleteAll<Models.ElroniaContact2> ();

            }
        }

        public void DeleteAllGroupChatMembers () {
            lock (locker) {
                database.DeleteAll<Models.GroupChatMemberItem> ();
            }
        }

        public void DeleteAllOneTimeFixes () {
            lock (locker) {
                database.DeleteAll<Models.OneTimeFixes> ();
            }
        }

        public void DeleteAllPubSubNodeItems () {
            lock (locker) {
                database.DeleteAll<Models.PubSubNodeItem> ();
            }
        }

        public void DeleteLocation (int id) {
            lock (locker) {
                database.Delete<Models.Location> (id);
            }
        }
        public void DeleteAllLocations () {
            lock (locker) {
                database.DeleteAll<Models.Location> ();
            }
        }
        #endregion

        /// <summary>
        /// Each call takes and releases the lock on its own, so other methods can run between steps
        /// and see chat rooms whose messages are already gone.
        /// </summary>
        public void ClearAllChatData() {
            DeleteAllChatImages ();
            DeleteAllChatMessages ();
            DeleteAllChatRooms ();
            DeleteAllGroupChatMembers ();
            DeleteAllPubSubNodeItems ();
        }

        #region User

        /// <summary>
        /// Upsert by id for a mailbox account.
        /// </summary>
        public int AddMailBoxUser (MailBoxUser mailUser) {
            try {
                lock (locker) {
                    if (mailUser.id != 0) {

                        database.Update(mailUser);
                        return mailUser.id;
                    }
                    else {

                        database.Insert(mailUser);

                        return mailUser.id;
                    }
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log (string.Format("ElroniaDatabase AddMailBoxUser Error: {0}", e.ToString ()));
                // On failure it still returns the object's id, which is 0 if the insert never
                // completed, rather than -1.
                return mailUser.id;
            }
        }

        /// <summary>
        /// Returns the TableQuery unmaterialised; an exception while building it yields an empty
        /// ObservableCollection.
        /// </summary>
        public IEnumerable<MailBoxUser> GetAllMailBoxUsers () {
            try {
                lock (locker) {
                    return (from i in database.Table<Models.EmailModels.MailBoxUser> () select i);
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log (string.Format ("ElroniaDatabase GetAllMailBoxUsers Error: {0}", e.ToString ()));
                return new ObservableCollection<MailBoxUser> ();
            }
        }

        /// <summary>
        /// All mailbox accounts for one user id, with the highest id first.
        /// </summary>
        public IEnumerable<MailBoxUser> GetMailBoxUsers (int elroNiaUserId) {
            try {
                lock (locker) {
                    IEnumerable<Models.EmailModels.MailBoxUser> items = database.Query<Models.EmailModels.MailBoxUser>(string.Format("SELECT * FROM [MailBoxUser] WHERE [UserId] = {0} ", elroNiaUserId));

                    var itemsSorted = items.ToList().OrderByDescending(x => x.id);

                    return itemsSorted;
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log (string.Format ("ElroniaDatabase GetMailBoxUsers Error: {0}", e.ToString ()));
                return new ObservableCollection<MailBoxUser> ();
            }
        }

        /// <summary>
        /// Picks the account with the highest id for the user, or null when there is none; on error
        /// it returns a new empty MailBoxUser rather than null.
        /// </summary>
        public MailBoxUser GetMailBoxUser (int elroNiaUserId) {
            try {
                lock (locker) {
                    IEnumerable<Models.EmailModels.MailBoxUser> items = database.Query<Models.EmailModels.MailBoxUser>(string.Format("SELECT * FROM [MailBoxUser] WHERE [UserId] = {0}", elroNiaUserId));

                    var itemsSorted = items.ToList().OrderByDescending(x => x.id);

                    var item = itemsSorted.FirstOrDefault();

                    return item;
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log (string.Format ("ElroniaDatabase GetMailBoxUsers Error: {0}", e.ToString ()));
                return new MailBoxUser();
            }

        }

        /// <summary>
        /// Returns the id of the user's mailbox whose Username matches the address ignoring case,
        /// or -1 when none matches or the query throws.
        /// </summary>
        public int GetMailBoxUserExist (int elroNiaUserId, string emailAddress) {
            try {
                lock (locker) {
                    var item = database.Table<MailBoxUser>().Where(_emailUser => _emailUser.UserId == elroNiaUserId && _emailUser.Username.ToLower() == emailAddress.ToLower()).FirstOrDefault();

                    if (item != null) {
                        return item.id;
                    }
                    else {
                        return -1;
                    }
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log (string.Format ("ElroniaDatabase GetMailBoxUserExist Error: {0}", e.ToString ()));
                return -1;
            }
        }

        public int DeleteMailBoxUsers () {
            try {
                lock (locker) {
                    return database.DeleteAll<Models.EmailModels.MailBoxUser> ();
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log (string.Format ("ElroniaDatabase DeleteMailBoxUsers Error: {0}", e.ToString ()));
                return -1;
            }
        }

        public int DeleteMailBoxUser (int id) {
            try {
                lock (locker) {
                    return database.Delete<Models.EmailModels.MailBoxUser> (id);
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log (string.Format ("ElroniaDatabase DeleteMailBoxUsers Error: {0}", e.ToString ()));
                return -1;
            }
        }
        #endregion

        #region EmailAddress
        /// <summary>
        /// Inserts only addresses not already stored, matched on MailAddress. Each one is checked
        /// against the table, not against the rest of the list, so two equal addresses in the same
        /// list are both inserted. Any error is swallowed without logging.
        /// </summary>
        public void AddEmailAddresses (List<EmailAddress> emailAddresses)
        {
            try
            {
                var list = new List<EmailAddress>();

                lock (locker)
                {
                    foreach (var address in emailAddresses)
                    {
                        var _address = database.Table<EmailAddress>()
                                                            .Where(_add => _add.MailAddress == address.MailAddress)
                                                            .FirstOrDefault();

                        if (_address == null)
                        {
                            list.Add(address);
                        }
                    }

                    // InsertAll with runInTransaction true writes the whole batch in one
                    // transaction; an empty list inserts nothing.
                    database.InsertAll(list,true);
                }
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Returns every stored address after filling blank display names; the names are set only
        /// on the returned objects, not saved. Returns null on error instead of an empty list.
        /// </summary>
        public IEnumerable<EmailAddress> GetAllEmailAddresses ()
        {
            try {
                lock (locker)
                {
                    List<EmailAddress> items = database.Query<Models.EmailModels.EmailAddress>("SELECT * FROM [EmailAddress]");
                    List<EmailAddress> itemsSorted = new List<EmailAddress>();

                    foreach (EmailAddress address in items)
                    {
                        // A blank name is derived from the address and the entry is kept. An entry
                        // is skipped only when its name is present but its address is blank.
                        if (string.IsNullOrWhiteSpace(address.MailAddressName))
                        {
                            address.MailAddressName = Utils.Instance.GetEmailAddressName(address.MailAddress);
                        }
                        else if (string.IsNullOrWhiteSpace(address.MailAddress))
                        {
                            continue;
                        }

                        itemsSorted.Add(address);
                    }

                    return itemsSorted;
                }
            } catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase GetAllEmailAddresses Error: {0}", e.ToString()));
            }

            return null;
        }

        /// <summary>
        /// Addresses for one mailbox account; returns null after logging on error.
        /// </summary>
        public IEnumerable<EmailAddress> GetEmailAddresses (int mailBoxUserId) {
            try {

                lock (locker) {
                    IEnumerable<Models.EmailModels.EmailAddress> items = database.Query<Models.EmailModels.EmailAddress>(string.Format("SELECT * FROM [EmailAddress] WHERE [MailBoxUserId] = {0}", mailBoxUserId));

                    return items;
                }
            } catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase GetEmailAddresses Error: {0}", e.ToString()));
            }

            return null;
        }

        public void DeleteEmailAddresses (){

            try {
                lock (locker) {
                    database.DeleteAll<Models.EmailModels.EmailAddress>();
                }
            } catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase DeleteEmailAddresses Error: {0}", e.ToString()));
            }
        }

        public int DeleteEmailAddress(int addressId)
        {
            try
            {
                lock (locker)
                {
                    return database.Delete<Models.EmailModels.EmailAddress>(addressId);
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log(string.Format("ElroniaDatabase DeleteEmailAddress Error: {0}", e.ToString()));

                return -1;
            }
        }

        /// <summary>
        /// TableQuery.Delete removes every address row of that mailbox account; errors are logged.
        /// </summary>
        public void DeleteEmailAddressViaMailUser (int mailBoxUserId) {

            try {
                lock (locker) {
                    var itemsToDelete = database.Table<EmailAddress> ().Delete (item => item.MailBoxUserId == mailBoxUserId);
                }
            } catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase DeleteEmailAddressViaMailUser Error: {0}", e.ToString()));
            }
        }
        #endregion

        #region EmailFolder
        /// <summary>
        /// Inserts folders not already stored for the same mailbox account and FolderName; as in
        /// AddEmailAddresses, duplicates inside the list itself are not detected.
        /// </summary>
        public void AddEmailFolders (List<EmailFolder> emailFolders)
        {
            try
            {
                var list = new List<EmailFolder>();
                lock (locker)
                {
                    foreach (var folder in emailFolders)
                    {
                        var existingFolder = database.Table<EmailFolder>()
                                                            .Where(_folder => _folder.MailBoxUserId == folder.MailBoxUserId && _folder.FolderName==folder.FolderName)
                                                            .FirstOrDefault();

                        if (existingFolder == null)
                        {
                            list.Add(folder);
                        }
                    }

                    // Batch insert in one transaction; errors are logged and nothing is returned.
                    database.InsertAll(list,true);
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase AddEmailFolders Error: {0}", e.ToString()));
            }
        }

        /// <summary>
        /// Upsert keyed first by id and then by mailbox account plus FolderName. A new folder
        /// "Inbox" for account 4 that already exists with id 9 takes id 9 and overwrites that row,
        /// instead of adding a second "Inbox". Returns -1 on error.
        /// </summary>
        public int AddEmailFolder (EmailFolder emailFolder) {
            try {
                lock (locker) {
                    if (emailFolder.id != 0) {
                        database.Update(emailFolder);

                        return emailFolder.id;
                    }
                    else {
                        // Looked up only when the incoming folder has no id.
                        var _folder = database.Table<EmailFolder>().Where(folder => folder.MailBoxUserId == emailFolder.MailBoxUserId && folder.FolderName == emailFolder.FolderName).FirstOrDefault();

                        if (_folder != null) {
                            emailFolder.id = _folder.id;

                            database.Update(emailFolder);

                            return emailFolder.id;
                        }
                        else {
                            database.Insert (emailFolder);
                            return emailFolder.id;
                        }
                    }
                }
            }
            catch(Exception e){
                LogManager.Instance.Log(string.Format("ElroniaDatabase AddEmailFolder Error: {0}", e.ToString()));

                return -1;
            }
        }

        /// <summary>
        /// Folders of one mailbox account; an empty ObservableCollection on error.
        /// </summary>
        public IEnumerable<EmailFolder> GetEmailFolders (int mailBoxUserId) {
            try {
                lock (locker) {
                    IEnumerable<Models.EmailModels.EmailFolder> items = database.Query<Models.EmailModels.EmailFolder>(string.Format("SELECT * FROM [EmailFolder] WHERE [MailBoxUserId] = {0}", mailBoxUserId));

                    return items;
                }
            }catch(Exception e ){
                LogManager.Instance.Log(string.Format("ElroniaDatabase GetEmailFolders Error: {0}", e.ToString()));

                return new ObservableCollection<EmailFolder>();
            }
        }

        /// <summary>
        /// Every folder of every account; an empty ObservableCollection on error.
        /// </summary>
        public IEnumerable<EmailFolder> GetAllFolders()
        {
            try
            {
                lock (locker)
                {
                    IEnumerable<Models.EmailModels.EmailFolder> items = database.Query<Models.EmailModels.EmailFolder>("SELECT * FROM [EmailFolder]"); ;
                    return items;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log(string.Format("ElroniaDatabase GetAllFolders Error:{0}", e.ToString()));

                return new ObservableCollection<EmailFolder>();
            }

        }

        /// <summary>
        /// Folder by account and exact name; null when absent or on error.
        /// </summary>
        public EmailFolder GetEmailFolder(int mailBoxUserId, string folderName)
        {
            try
            {
                lock (locker)
                {
                    return database.Table<EmailFolder>().Where(_folder => _folder.MailBoxUserId == mailBoxUserId && _folder.FolderName == folderName).FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log(string.Format("ElroniaDatabase GetEmailFolder Error: {0}", e.ToString()));

                return null;
            }
        }

        /// <summary>
        /// Folder by id; null when absent or on error.
        /// </summary>
        public EmailFolder GetEmailFolder(int folderId)
        {
            try
            {
                lock (locker)
                {
                    return database.Table<EmailFolder>().Where(_folder => _folder.id == folderId).FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log(string.Format("ElroniaDatabase GetEmailFolder Error: {0}", e.ToString()));

                return null;
            }
        }

        public void DeleteEmailFolders () {
            try {
                lock (locker) {
                    database.DeleteAll<Models.EmailModels.EmailFolder>();
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase DeleteEmailFolders Error:{0}", e.ToString()));
            }
        }

        /// <summary>
        /// Removes every folder row of one mailbox account; errors are logged.
        /// </summary>
        public void DeleteEmailFolderViaMailUser (int mailBoxUserId) {

            try {
                lock (locker) {
                    var itemsToDelete = database.Table<EmailFolder> ().Delete (item => item.MailBoxUserId == mailBoxUserId);
                }
            } catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase DeleteEmailFolderViaMailUser Error:{0}", e.ToString()));
            }
        }
        #endregion

        #region EmailMessage
        /// <summary>
        /// Saves an email, deduplicated by mailbox account, UniqueId and FolderId. Unlike
        /// AddEmailFolder, a match is not overwritten: the existing row's id is returned and the
        /// new data is discarded. Returns -1 on error.
        /// </summary>
        public int AddEmailMessage (EmailMessage message) {
            try {
                lock (locker) {
                    if (message.id != 0) {
                        database.Update (message);

                        return message.id;
                    }
                    else {
                        // The same UniqueId in two different folders counts as two separate
                        // messages.
                        var existItem = database.Table<Models.EmailModels.EmailMessage>().Where(email => email.MailBoxUserId == message.MailBoxUserId && email.UniqueId == message.UniqueId && email.FolderId == message.FolderId).FirstOrDefault();

                        if (existItem != null) {
                            return existItem.id;
                        }
                        else {
                            database.Insert (message);
                            return message.id;
                        }
                    }
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase AddEmailMessage Error:{0}", e.ToString()));
                return -1;
            }
        }

        /// <summary>
        /// Returns the TableQuery for one account's folder unmaterialised; the counting methods
        /// below enumerate it while still inside their own lock.
        /// </summary>
        public IEnumerable<EmailMessage> GetAllFolderEmails(int MailBoxUserId,int folderId)
        {
            try
            {
                lock (locker)
                {
                    var items = database.Table<Models.EmailModels.EmailMessage>().Where(_email => _email.MailBoxUserId == MailBoxUserId && _email.FolderId == folderId);

                    return items;
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase GetAllFolderEmails Error:{0}", e.ToString()));

                return new ObservableCollection<EmailMessage>();
            }
        }

        /// <summary>
        /// Counts the folder's messages with HasRead false; -1 on error, so callers can tell
        /// failure from zero.
        /// </summary>
        public int GetFolderUnReadEmails(int mailBoxUserId, int folderId)
        {
            try
            {
                lock (locker)
                {
                    return GetAllFolderEmails(mailBoxUserId, folderId).Where(x => x.HasRead == false).Count();
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log(string.Format("ElroniaDatabase GetFolderUnReadEmails Error:{0}", e.ToString()));

                return -1;
            }
        }

        /// <summary>
        /// Total messages in one folder; errors give 0, the same as an empty folder.
        /// </summary>
        public int GetFolderEmailCount(int mailBoxUserId, int folderId)
        {
            try
            {
                lock (locker)
                {
                    var emailCount = (GetAllFolderEmails(mailBoxUserId, folderId)).Count();

                    return emailCount;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log(string.Format("ElroniaDatabase GetFolderEmailCount Error:{0}", e.ToString()));

                return 0;
            }
        }

        /// <summary>
        /// Adds the message counts of two folders of the same account, for example 12 in the inbox
        /// and 3 in spam gives 15; 0 on error.
        /// </summary>
        public int GetInboxAndSpamSpreadEmailCount(int mailBoxUserId, int inboxId, int spamId)
        {
            try
            {
                lock (locker)
                {
                    var inboxEmails = GetAllFolderEmails(mailBoxUserId, inboxId);
                    var spamEmails = GetAllFolderEmails(mailBoxUserId, spamId);
                    var inboxAndSpam = inboxEmails.Count() + spamEmails.Count();

                    return inboxAndSpam;
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase GetInboxAndSpamSpreadEmailCount Error:{0}", e.ToString()));
            }
            return 0;
        }
        /// <summary>
        /// Merges two folders of one account and returns up to number messages, newest ReceiveDate
        /// first with Index as the tie-breaker. Errors are swallowed and give an empty list.
        /// </summary>
        public IEnumerable<EmailMessage> GetInboxAndSpreadEmail(int mailBoxUserId, int number, int inboxId, int spreadSpamId)
        {
            try
            {
                lock (locker)
                {
                    var moreItems = database.Query<Models.EmailModels.EmailMessage>(string.Format("SELECT * FROM [EmailMessage] WHERE ([MailBoxUserId] = {0} AND ([FolderId]= {1} OR [FolderId] = {2})) ORDER BY[ReceiveDate] DESC , [Index] DESC LIMIT {3}", mailBoxUserId, inboxId, spreadSpamId, number));

                    return moreItems;
                }
            }
            catch (Exception)
            {
            }

            return new List<EmailMessage>();
        }

        /// <summary>
        /// Email by id; null when absent, also null after logging on error.
        /// </summary>
        public EmailMessage GetEmailMessage(int id)
        {
            try
            {
                lock (locker)
                {
                    var messItem = database.Query<Models.EmailModels.EmailMessage>(string.Format("SELECT * FROM [EmailMessage] WHERE ([id] = {0} )", id)).FirstOrDefault();

                    return messItem;
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase GetEmailMessage Error:{0}", e.ToString()));

                return null;
            }
        }

        /// <summary>
        /// Every email of one mailbox account, unordered; an empty collection on error.
        /// </summary>
        public IEnumerable<EmailMessage> GetEmailMessages (int MailBoxUserId) {
            try {
                lock (locker) {
                    var moreItems = database.Query<Models.EmailModels.EmailMessage>(string.Format("SELECT * FROM [EmailMessage] WHERE ([MailBoxUserId] = {0} )", MailBoxUserId));

                    return moreItems;

                }
            }
            catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase GetEmailMessages Error: {0}", e.ToString()));

                return new ObservableCollection<EmailMessage>();
            }
        }

        /// <summary>
        /// Up to number emails from one folder, highest Index first.
        /// </summary>
        public IEnumerable<EmailMessage> GetEmailMessages (int MailBoxUserId, int number, int folderId) {
            try
            {
                lock (locker)
                {
                    var moreItems = database.Query<Models.EmailModels.EmailMessage>(string.Format("SELECT * FROM [EmailMessage] WHERE ([MailBoxUserId] = {0} AND [FolderId]= {1} ) ORDER BY[Index] DESC LIMIT {2}", MailBoxUserId, folderId, number));

                    return moreItems;

                }
            }
            catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase GetEmailMessages Error: {0}", e.ToString()));

                return new ObservableCollection<EmailMessage>();
            }
        }

        /// <summary>
        /// Same filter as GetAllFolderEmails, returned unmaterialised; an empty list on error.
        /// </summary>
        public IEnumerable<EmailMessage> GetAllEmailsViaFolder (int mailBoxUserId, int folderId) {

            try {
                lock (locker) {
                    var moreItems = database.Table<EmailMessage> ().Where (email => email.MailBoxUserId == mailBoxUserId && email.FolderId == folderId);
                    return moreItems;
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase GetAllEmailsViaFolder Error: {0}", e.ToString()));
            }

            return new List<EmailMessage>();

        }

        /// <summary>
        /// Returns the stored Index of the message with that UniqueId for the account, across all
        /// folders.
        /// </summary>
        public int GetEmailMessageIndex (int MailBoxUserId, uint uniqueId) {

            try {
                lock (locker) {
                    // When no message matches, FirstOrDefault gives null, reading Index throws,
                    // and the catch returns -1, so "not found" and errors both give -1 (with a log
                    // entry).
                    return database.Table<EmailMessage> ().Where (email => email.MailBoxUserId == MailBoxUserId && email.UniqueId == uniqueId).FirstOrDefault ().Index;
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase GetEmailMessageIndex Error:{0}", e.ToString()));

                return -1;
            }

        }

        /// <summary>
        /// Empties the EmailMessage table and returns the number of rows removed, or -1 on error.
        /// </summary>
        public int DeleteEmailMessge()
        {
            try
            {
                lock (locker)
                {
                    return database.DeleteAll<Models.EmailModels.EmailMessage>();
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase DeleteEmailMessge Error:{0}", e.ToString()));

                return -1;
            }
        }

        /// <summary>
        /// Every email row of every account; an empty collection on error.
        /// </summary>
        public IEnumerable<EmailMessage> GetAllEmailMessage()
        {
            try
            {
                lock (locker)
                {
                    IEnumerable<Models.EmailModels.EmailMessage> messItem = database.Query<Models.EmailModels.EmailMessage>("SELECT * FROM [EmailMessage]");

                    return messItem;
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase GetAllEmailMessage Error: {0}", e.ToString()));

                return new ObservableCollection<EmailMessage>();
            }
        }

        /// <summary>
        /// One account's emails, newest ReceiveDate first.
        /// </summary>
        public IEnumerable<EmailMessage> GetAllEmailMessagesOrderByReceiveDate(int mailBoxUserId)
        {
            try
            {
                lock (locker)
                {
                    return database.Query<Models.EmailModels.EmailMessage>(string.Format("SELECT * FROM [EmailMessage] WHERE ([MailBoxUserId] = {0} ) ORDER BY[ReceiveDate] DESC", mailBoxUserId));
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log(string.Format("ElroniaDatabase GetAllEmailMessagesOrderByReceiveDate Error:{0}",e.ToString()));

                return new ObservableCollection<EmailMessage>();
            }
        }

        /// <summary>
        /// Lowest Index in the folder, or null when it has no messages; on error a new empty
        /// EmailMessage is returned instead of null.
        /// </summary>
        public EmailMessage GetEarlyEmailMessage(int mailBoxUserId, int folderId){

            try {
                lock (locker) {
                    return database.Table<EmailMessage> ().OrderBy (x => x.Index).FirstOrDefault (x => x.MailBoxUserId.Equals (mailBoxUserId) && x.FolderId.Equals (folderId));
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase GetEarlyEmailMessage Error:{0}",e.ToString()));

                return new EmailMessage ();
            }
        }

        /// <summary>
        /// Highest Index in the folder, with the same null and error behaviour as
        /// GetEarlyEmailMessage.
        /// </summary>
        public EmailMessage GetLatestEmailMessage(int mailBoxUserId, int folderId)
        {
            try {
                lock (locker) {
                    return database.Table<EmailMessage> ().OrderByDescending (x => x.Index).FirstOrDefault (x => x.MailBoxUserId.Equals (mailBoxUserId) && x.FolderId.Equals (folderId));
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase GetLatestEmailMessage Error:{0}",e.ToString()));

                return new EmailMessage ();
            }
        }

        /// <summary>
        /// Deletes one email by id; its attachments are removed separately by
        /// DeleteEmailAttachmentViaEmail.
        /// </summary>
        public int DeleteEmailMessage(int id)
        {
            try
            {
                lock (locker)
                {
                    return database.Delete<Models.EmailModels.EmailMessage>(id);
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase DeleteEmailMessage Error:{0}", e.ToString()));

                return -1;
            }
        }

        /// <summary>
        /// Removes every email of one mailbox account; errors are swallowed without logging.
        /// </summary>
        public void DeleteEmailViaMailUser(int mailUserId){

            try {
                lock (locker) {
                    var itemsToDelete = database.Table<EmailMessage>().Delete(item => item.MailBoxUserId == mailUserId);
                }
            }
            catch (Exception) {
            }
        }

        #endregion

        #region EmailAttachments
        /// <summary>
        /// Inserts every attachment in one transaction with no duplicate check; errors are logged.
        /// </summary>
        public void AddEmailAttachments (List<EmailAttachments> attachments) {
            try {
                lock (locker) {

                    database.InsertAll (attachments,true);
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase AddEmailAttachments Error:{0}",e.ToString()));
            }
        }

        /// <summary>
        /// Upsert by id for one attachment; -1 on error.
        /// </summary>
        public int AddEmailAttachments (EmailAttachments attachment) {
            try {
                lock (locker) {
                    if (attachment.id != 0) {
                        database.Update (attachment);

                        return attachment.id;
                    }  else {
                        database.Insert (attachment);
                        return attachment.id;
                    }
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase AddEmailAttachments Error:{0}",e.ToString()));
                return -1;
            }
        }

        /// <summary>
        /// Attachment by id: null when absent, a new empty object on error.
        /// </summary>
        public EmailAttachments GetEmailAttachment(int id)
        {
            try
            {
                lock (locker)
                {
                    var attachItem = database.Query<Models.EmailModels.EmailAttachments>(string.Format("SELECT * FROM [EmailAttachments] WHERE ([id] = {0} )", id)).FirstOrDefault();

                    return attachItem;
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase GetEmailAttachment Error:{0}", e.ToString()));

                return new EmailAttachments();
            }
        }

        /// <summary>
        /// Attachments whose BelongToEmail equals the email id; an empty collection on error.
        /// </summary>
        public IEnumerable<EmailAttachments> GetEmailAttachments(int emailId)
        {
            try
            {
                lock (locker)
                {
                    IEnumerable<Models.EmailModels.EmailAttachments> moreAttachItems = database.Query<Models.EmailModels.EmailAttachments>(string.Format("SELECT * FROM [EmailAttachments] WHERE [BelongToEmail] = {0}", emailId));

                    return moreAttachItems;
                }
            }catch(Exception e)
            {
                LogManager.Instance.Log(string.Format("ElroniaDatabase GetEmailAttachments Error:{0}",e.ToString()));

                return new ObservableCollection<EmailAttachments>();
            }
        }

        public IEnumerable<EmailAttachments> GetAllEmailAttachments()
        {
            try
            {
                lock (locker)
                {
                    IEnumerable<Models.EmailModels.EmailAttachments> attachFile = database.Query<Models.EmailModels.EmailAttachments>("SELECT * FROM [EmailAttachments]");
                    return attachFile;
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase GetAllEmailAttachments Error:{0}",e.ToString()));

                return new ObservableCollection<EmailAttachments>();
            }
        }

        public int DeleteEmailAttachment(int id)
        {
            try
            {
                lock (locker)
                {
                    return database.Delete<Models.EmailModels.EmailAttachments>(id);
                }
            }
            catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase DeleteEmailAttachment Error:{0}", e.ToString()));

                return -1;
            }
        }

        /// <summary>
        /// Removes every attachment linked to one email through BelongToEmail; errors are logged.
        /// </summary>
        public void DeleteEmailAttachmentViaEmail(int emailMessageId){

            try {
                lock (locker) {
                    var itemsToDelete = database.Table<EmailAttachments> ().Delete (item => item.BelongToEmail == emailMessageId);
                }
            } catch (Exception e) {
                LogManager.Instance.Log(string.Format("ElroniaDatabase DeleteEmailAttachmentViaEmail Error:{0}", e.ToString()));
            }
        }

        /// <summary>
        /// Empties the attachment table; returns the number of rows removed, or -1 on error.
        /// </summary>
        public int DeleteEmailAttachments()
        {
            try
            {
                lock (locker)
                {
                    return database.DeleteAll<Models.EmailModels.EmailAttachments>();
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log(string.Format("ElroniaDatabase DeleteEmailAttachments Error:{0}", e.ToString()));

                return -1;
            }
        }
        #endregion
    }
}
