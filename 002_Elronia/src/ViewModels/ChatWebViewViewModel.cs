using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Models.EventArgs;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
    /// <summary>
    /// View model for the web-based chat page (chatpage.html): it fills the page with the room's
    /// latest messages and those that arrive while it is open, and sends what the user types
    /// through ChatManager.
    /// </summary>
    public class ChatWebViewViewModel : BaseViewModel
    {
        /// <summary>
        /// Messages the page's script posts.
        /// </summary>
        const string METHOD_SEND_MESSAGE = "SEND_MESSAGE";
        const string METHOD_ERROR = "ERROR";

        /// <summary>
        /// How many of the latest messages the page shows when it opens.
        /// </summary>
        const int MESSAGES_TO_LOAD = 50;

        Func<string, Task<string>> _evaluateJavascript;
        string _title;
        string _subtitle = " ";
        ElroniaContact _chatRoomContact;

        public ChatWebViewViewModel(ChatRoom chatRoom)
        {
            ChatRoom = chatRoom;
            _title = chatRoom.RoomName;

            if (!chatRoom.IsGroupChat && !chatRoom.IsPeopleNearbyGroupChatRoom)
            {
                // Only a one-to-one room gets a contact, the first one whose bare JID matches the
                // room's friend. It stays null when no contact matches, and always null for group
                // and nearby rooms.
                _chatRoomContact = FriendManager.Instance.ContactList.Where(x => x.BareJid == chatRoom.FriendJidBare).FirstOrDefault();
            }

            // The open room receives the room's new messages and the page's subtitle.
            ChatManager.Instance.CurrentChatRoom = chatRoom;
            // OnMessageAdded drops messages from other rooms, so this handler only ever adds this
            // room's messages.
            ChatManager.Instance.CurrentChatRoomMessageAdded += OnMessageAdded;
            ChatManager.Instance.PropertyChanged += OnChatManagerPropertyChanged;
        }

        public ChatRoom ChatRoom { get; private set; }

        public ElroniaContact ChatRoomContact
        {
            get { return _chatRoomContact; }
            set
            {
                _chatRoomContact = value;
                OnPropertyChanged(nameof(ChatRoomContact));
            }
        }

        public GroupChatManager GroupChatManagerReference
        {
            get { return GroupChatManager.Instance; }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string Subtitle
        {
            get { return _subtitle; }
            set
            {
                _subtitle = value;
                OnPropertyChanged(nameof(Subtitle));
            }
        }

        public void SetEvaluateJavascriptMethod(Func<string, Task<string>> evaluateJavascript)
        {
            _evaluateJavascript = evaluateJavascript;
        }

        /// <summary>
        /// A group's title carries its number of members.
        /// </summary>
        public void OnUpdatePageTitle(object sender, EventArgs e)
        {
            // For example, RoomName "Friends" with 5 members gives "Friends(5)", with no space
            // before the bracket.
            Title = string.Format("{0}({1})", ChatRoom.RoomName, GroupChatManager.Instance.CurrentGroupChatMembers.Count);
        }

        /// <summary>
        /// Shows the room's latest messages, oldest first.
        /// </summary>
        public async void LoadChat()
        {
            try
            {
                // The page is cleared first so that calling LoadChat again replaces the messages
                // instead of adding them twice.
                await RunJavascript("clearMessages();");

                // At most MESSAGES_TO_LOAD messages are added. Each call is awaited, so they reach
                // the page in the list's order.
                foreach (ChatMessage chatMessage in App.ElroniaDB.GetChatMessagesSortedByTimeStamp(ChatRoom.id, MESSAGES_TO_LOAD))
                {
                    await AddMessageToPage(chatMessage);
                }

                // Unread messages are cleared only after every message was added. An exception
                // before this point leaves the count as it was.
                ChatManager.Instance.ClearUnreadMessageCount(ChatRoom);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatWebViewViewModel - LoadChat ERROR: " + ex.ToString());
            }
        }

        public void HandleMessagePosted(object sender, CustomWebViewJSEventArgs e)
        {
            try
            {
                // A null argument or an unknown method matches no case and is ignored.
                switch (e?.Method)
                {
                    case METHOD_SEND_MESSAGE:
                        // The send runs later on the main thread. Its exceptions are therefore not
                        // caught by this try.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ChatManager.Instance.SendMessage(Strings.Instance.XmppSubjectChat, e.Data, ChatRoom);
                        });
                        break;

                    case METHOD_ERROR:
                        LogManager.Instance.Log("ChatWebViewViewModel - chat page script ERROR: " + e.Data);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatWebViewViewModel - HandleMessagePosted ERROR: " + ex.ToString());
            }
        }

        void OnMessageAdded(object sender, ChatMessage chatMessage)
        {
            // Null messages and messages of other rooms are ignored.
            if (chatMessage == null || chatMessage.ChatRoomId != ChatRoom.id)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                await AddMessageToPage(chatMessage);
            });
        }

        void OnChatManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ChatManager.CurrentChatPageSubtitle))
            {
                Subtitle = string.IsNullOrWhiteSpace(ChatManager.Instance.CurrentChatPageSubtitle) ? " " : ChatManager.Instance.CurrentChatPageSubtitle;
            }
        }

        /// <summary>
        /// Calls the page's addMessage with the fields it shows. In a group the sender's name is
        /// shown above an incoming message.
        /// </summary>
        Task AddMessageToPage(ChatMessage chatMessage)
        {
            string from = string.Empty;
            // From stays empty for outgoing messages and in one-to-one rooms.
            if (chatMessage.IsIncoming() && (ChatRoom.IsGroupChat || ChatRoom.IsPeopleNearbyGroupChatRoom))
            {
                // The group display name is used first, then the resource part of the sender's
                // JID.
                from = string.IsNullOrWhiteSpace(chatMessage.GroupChatDisplayName) ? chatMessage.FromJidResource : chatMessage.GroupChatDisplayName;
            }

            // JSON is a JavaScript object literal, so the object becomes addMessage's single
            // argument. Newtonsoft keeps the member names exactly as written here.
            string json = JsonConvert.SerializeObject(new
            {
                Id = chatMessage.id,
                Message = chatMessage.Message,
                IsIncoming = chatMessage.IsIncoming(),
                Time = TimeStampManager.Instance.GetFormattedTime(chatMessage.TimeStamp, true, true),
                From = from
            });

            return RunJavascript("addMessage(" + json + ");");
        }

        async Task RunJavascript(string script)
        {
            // Until SetEvaluateJavascriptMethod has been called, scripts are logged and dropped,
            // not queued. A LoadChat run before then shows nothing.
            if (_evaluateJavascript == null)
            {
                LogManager.Instance.Log("ChatWebViewViewModel - the page cannot run script yet: " + script);
                return;
            }

            await _evaluateJavascript(script);
        }
    }
}
