using System;
using System.Collections.Generic;
using Elronia.Helpers;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Sasl;

namespace Elronia.Droid.DependencyServices
{
    /// <summary>
    /// The connection part of the XMPP helper: the client and its managers, the connection state
    /// and its events, and sending chat and delete messages. The handlers it hooks to the client
    /// live in the other parts.
    /// </summary>
    public partial class XMPPHelper_Droid : IXMPPHelper
    {
        #region --Fields--

        /// <summary>
        /// SetCredentials replaces this client. The bind and close handlers compare sender with it,
        /// so events from a replaced client are ignored.
        /// </summary>
        XmppClient _xmppClient;
        XMPPState _state = XMPPState.Disconnected;

        PresenceManager _presenceManager;
        RosterManager _rosterManager;
        MucManager _mucManager;
        DiscoManager _discoManager;
        PubSubManager _pubSubManager;

        // Stream management (XEP-0198) request: the server answers with the number of stanzas it received.
        readonly XmppXElement _requestAck = new XmppXElement("urn:xmpp:sm:3", "r");

        List<RosterUserOnlineStatus> _rosterList = new List<RosterUserOnlineStatus>();

        /// <summary>
        /// _outboundCount goes up once for each chat or delete message sent here.
        /// _outboundStanzaCount is only read in this part, by TrySendMessage.
        /// </summary>
        int _outboundCount;
        int _outboundStanzaCount;
        int _countReceivedByServer;
        bool _shouldAddSubsToContactList;

        readonly object _messageReceivedLocker = new object();
        readonly Random _rng = new Random();

        #endregion

        #region --Events--

        public event EventHandler Connecting;
        public event EventHandler Connected;
        public event EventHandler Disconnected;
        public event EventHandler MucCreationFailed;
        public event EventHandler CanGetList;
        public event EventHandler IsDomainOwner;
        public event EventHandler<Dictionary<string, string>> MucCreated;

        #endregion

        #region -IXMPPHelper Connection-

        public void SetCredentials(string domain, int port, string username, string password)
        {
            try
            {
                // The old client is detached before Close. Its OnClose then fails the sender check
                // and raises no Disconnected, which is why the state is reset here directly.
                if (_xmppClient != null)
                {
                    //a client with other credentials ends
                    var oldClient = _xmppClient;
                    _xmppClient = null;
                    oldClient.Close();
                    _state = XMPPState.Disconnected;
                }

                // The client is built in a local and stored in the field only at the end. If
                // anything below throws, the field stays null and Connect does nothing.
                var xmppClient = new XmppClient
                {
                    XmppDomain = domain,
                    Port = port,
                    Username = username,
                    Password = password,
                    //one name per device, so that the rooms remember this connection
                    Resource = string.IsNullOrWhiteSpace(App.XmppResourceName) ? null : App.XmppResourceName,
                    StreamManagement = true
                };

                // The managers are replaced together with the client, and they must exist before
                // their events are hooked.
                _presenceManager = new PresenceManager(xmppClient);
                _rosterManager = new RosterManager(xmppClient);
                _mucManager = new MucManager(xmppClient);
                _discoManager = new DiscoManager(xmppClient);
                _pubSubManager = new PubSubManager(xmppClient);

                xmppClient.OnRegisterInformation += xmppClient_OnRegisterInformation;
                xmppClient.OnRegister += xmppClient_OnRegister;
                xmppClient.OnRegisterError += xmppClient_OnRegisterError;
                xmppClient.OnLogin += xmppClient_OnLogin;
                xmppClient.OnAuthError += xmppClient_OnAuthError;
                xmppClient.OnBind += xmppClient_OnBind;
                xmppClient.OnBindError += xmppCLient_OnBindError;
                xmppClient.OnRosterItem += xmppClient_OnRosterItem;
                xmppClient.OnRosterEnd += xmppClient_OnRosterEnd;
                xmppClient.OnPresence += xmppClient_OnPresence;
                xmppClient.OnMessage += xmppClient_OnMessageReceived;
                xmppClient.OnIq += xmppClient_OnIq;
                xmppClient.OnReceiveXml += xmppClient_OnReceiveXml;
                xmppClient.OnSendXml += xmppClient_OnSendXml;
                xmppClient.OnError += xmppClient_OnError;
                xmppClient.OnClose += xmppClient_OnClose;

                _presenceManager.OnSubscribe += _presenceManager_OnSubscribe;
                _presenceManager.OnSubscribed += _presenceManager_OnSubscribed;
                _presenceManager.OnUnsubscribe += _presenceManager_OnUnsubscribe;
                _presenceManager.OnUnsubscribed += _presenceManager_OnUnsubscribed;
                _presenceManager.OnAvailablePresence += _presenceManager_OnAvailablePresence;
                _presenceManager.OnUnavailablePresence += _presenceManager_OnUnavailablePresence;

                _mucManager.OnInvite += _mucManager_OnInvite;
                _mucManager.OnDeclineInvite += _mucManager_OnDeclineInvite;

                _pubSubManager.OnEvent += _pubSubManager_OnEvent;

                _xmppClient = xmppClient;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("XMPPHelper - SetCredentials ERROR: " + ex.Message);
            }
        }

        public void Connect(object obj)
        {
            try
            {
                // Connect works only from Disconnected, so a call while connecting or connected is
                // ignored. The state returns to Disconnected only in OnClose or SetCredentials.
                if (_xmppClient == null || _state != XMPPState.Disconnected)
                    return;

                _state = XMPPState.Connecting;
                Connecting?.Invoke(this, System.EventArgs.Empty);

                //first connection of this user: the account is registered on the server, then logged in to
                _xmppClient.RegisterNewAccount = !App.User.IsRegistered;
                // The roster list starts empty on every connect, so it is rebuilt from the roster
                // the server sends.
                _shouldAddSubsToContactList = !App.User.IsRegistered;
                _rosterList = new List<RosterUserOnlineStatus>();

                LogManager.Instance.Log("XMPPHelper - Connecting as " + _xmppClient.Username + "@" + _xmppClient.XmppDomain);
                _xmppClient.Open();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("XMPPHelper - Connect ERROR: " + ex.Message);
            }
        }

        public void Disconnect()
        {
            try
            {
                _xmppClient?.Close(); //OnClose sets the state and raises Disconnected
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("XMPPHelper - Disconnect ERROR: " + ex.Message);
            }
        }

        public XMPPState GetXMPPState()
        {
            return _state;
        }

        public void SendEmptyMessage()
        {
            try
            {
                if (_state == XMPPState.Connected)
                {
                    //the smallest stanza the server answers (with its count of received stanzas): keeps the stream alive
                    _xmppClient.Send(_requestAck);
                }
                else if (_state == XMPPState.Disconnected && _xmppClient != null)
                {
                    //the connection was closed (e.g. while the app slept): open it again with the stored credentials
                    Connect(null);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("XMPPHelper - SendEmptyMessage ERROR: " + ex.Message);
            }
        }

        #endregion

        #region -IXMPPHelper Messages-

        public void SendMessage(ChatMessage chatMessage, Dictionary<string, string> extraTags, bool requestReceipt, bool shouldSendPushNotification, bool isResend = false)
        {
            SendChatMessageStanza(chatMessage, extraTags, requestReceipt, isResend);
        }

        [Obsolete("TrySendMessage is deprecated. Please use SendMessage instead.")]
        public ChatMessage TrySendMessage(ChatMessage chatMessage, Dictionary<string, string> extraTags, bool requestReceipt, bool shouldSendPushNotification, out int outboundStanzaCount, bool isResend = false)
        {
            // This returns the same message, with the id filled in when it had none, or null when
            // it was not sent.
            var wasSent = SendChatMessageStanza(chatMessage, extraTags, requestReceipt, isResend);
            outboundStanzaCount = _outboundStanzaCount;
            return wasSent ? chatMessage : null;
        }

        public void SendDeleteMessage(string toJidBare, string xmppMessageId, bool isGroupChat)
        {
            // The check is outside the try: a delete message is dropped without any log when not
            // connected.
            if (_state != XMPPState.Connected)
                return;

            try
            {
                //the receiver deletes the message whose id is the body
                var message = new Message(toJidBare)
                {
                    Type = isGroupChat ? MessageType.groupchat : MessageType.chat,
                    Id = Elronia.Utils.GenerateChatMessageID(),
                    Subject = Strings.Instance.XmppSubjectDelete,
                    Body = xmppMessageId
                };
                _xmppClient.Send(message);
                _outboundCount++;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("XMPPHelper - SendDeleteMessage ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the chat message with the tags the receiving side reads (time, thread and the extra tags such as nick).
        /// Returns false when it could not be sent.
        /// </summary>
        bool SendChatMessageStanza(ChatMessage chatMessage, Dictionary<string, string> extraTags, bool requestReceipt, bool isResend)
        {
            if (_state != XMPPState.Connected || chatMessage == null)
                return false;

            try
            {
                // An id is generated only when there is none, so a resend keeps its id. It is
                // written back into chatMessage so the caller can match later receipts.
                if (string.IsNullOrWhiteSpace(chatMessage.XmppMessageId))
                    chatMessage.XmppMessageId = Elronia.Utils.GenerateChatMessageID();

                var message = new Message(chatMessage.ToJidBare)
                {
                    Type = chatMessage.IsGroupChatMessage ? MessageType.groupchat : MessageType.chat,
                    Id = chatMessage.XmppMessageId,
                    Subject = chatMessage.Subject,
                    Body = chatMessage.Message
                };
                // The time tag is always added; the thread tag only when it is not blank. The
                // extra tags follow them.
                message.AddTag("time", chatMessage.TimeStamp);
                if (!string.IsNullOrWhiteSpace(chatMessage.ThreadId))
                    message.AddTag("thread", chatMessage.ThreadId);
                if (extraTags != null)
                {
                    foreach (var tag in extraTags)
                        message.AddTag(tag.Key, tag.Value);
                }
                // This asks the receiver for a delivery receipt (XEP-0184).
                message.ReceiptRequested = requestReceipt;

                _xmppClient.Send(message);
                _outboundCount++;

                if (isResend)
                    LogManager.Instance.Log("XMPPHelper - Resent message " + chatMessage.XmppMessageId);
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("XMPPHelper - SendMessage ERROR: " + ex.Message);
                return false;
            }
        }

        #endregion

        #region --Connection Events--

        void xmppClient_OnRegisterError(object sender, IqEventArgs e)
        {
            // A conflict means the account already exists. Marking the user registered and saving
            // it here is what lets OnClose reopen the connection without registering.
            if (e.Iq.Error != null && e.Iq.Error.HasTag("conflict"))
            {
                //the account exists already (e.g. the app was installed again): log in to it
                LogManager.Instance.Log("XMPPHelper - Registration: the account exists already");
                App.User.IsRegistered = true;
                App.ElroniaDB.AddUser(App.User);
            }
            else
            {
                LogManager.Instance.Log("XMPPHelper - Registration ERROR: " + e.Iq);
            }
        }

        void xmppClient_OnLogin(object sender, Matrix.EventArgs e)
        {
            LogManager.Instance.Log("XMPPHelper - Logged in");
        }

        void xmppClient_OnAuthError(object sender, SaslEventArgs e)
        {
            LogManager.Instance.Log("XMPPHelper - Authentication ERROR: " + e.Failure);
        }

        void xmppClient_OnBind(object sender, Matrix.EventArgs e)
        {
            // Ignore a client that SetCredentials has replaced.
            if (sender != _xmppClient)
                return;

            LogManager.Instance.Log("XMPPHelper - Connected");
            // The state is set before Connected is raised, so handlers that send find the helper
            // connected.
            _state = XMPPState.Connected;

            // A failing Connected handler is only logged, so the room, vCard, pubsub and push
            // steps below still run.
            try
            {
                Connected?.Invoke(this, System.EventArgs.Empty);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("XMPPHelper - Connected handler ERROR: " + ex.Message);
            }

            MUC_EnterAllMucRooms();

            //our own vCard: XmppVCardHelper publishes the local profile when the server holds none
            RequestVCard(App.User.JidBare);

            // These flags on App.User make node creation and the admin subscription happen once
            // per user rather than on every bind.
            if (!App.User.IsPubSubNodeCreated)
                CreatePubSubNode();

            if (!App.User.IsSubscribedToAdmin)
                SubscribeToAdmin();

            if (Settings.AutoRejoinGroupChatsSetting)
                AutoRejoinGroupChats();

            RegisterDeviceForPushNotifications();
        }

        void xmppClient_OnIq(object sender, IqEventArgs e)
        {
            CheckForUpdatedRosterFromIq(e.Iq);
        }

        void xmppClient_OnError(object sender, ExceptionEventArgs e)
        {
            LogManager.Instance.Log("XMPPHelper - Connection ERROR: " + e.Exception.Message);
        }

        void xmppClient_OnClose(object sender, Matrix.EventArgs e)
        {
            if (sender != _xmppClient)
                return;

            var client = _xmppClient;
            // This handles only the registration conflict: still connecting, registration was on,
            // and OnRegisterError marked the user registered. Reopening keeps the state Connecting
            // and raises no Disconnected. If Open throws, the code falls through to Disconnected.
            if (_state == XMPPState.Connecting && client.RegisterNewAccount && App.User.IsRegistered)
            {
                //registration found the account already there: log in to it without registering
                client.RegisterNewAccount = false;
                try
                {
                    client.Open();
                    return;
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("XMPPHelper - Reconnect ERROR: " + ex.Message);
                }
            }

            LogManager.Instance.Log("XMPPHelper - Disconnected");
            _state = XMPPState.Disconnected;
            Disconnected?.Invoke(this, System.EventArgs.Empty);
        }

        #endregion
    }
}
