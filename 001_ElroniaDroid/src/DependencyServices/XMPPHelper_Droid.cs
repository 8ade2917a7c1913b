/*
 * Android implementation of the app's XMPP helper, hooking into the Matrix client library's
 * connection, roster, presence and message events. Roster pushes fill `_rosterList` with each
 * contact's subscription state; at the end of the roster, every stored contact that is an Elronia
 * user gets a subscribe request. Presence events keep online flags current and remove group chat
 * rooms the server has dropped. Incoming messages are filtered, acknowledged with delivery
 * receipts and turned into `ChatMessage` objects for `ChatManager`. Raw sent and received XML is
 * scanned to track how many stanzas went out and how many the server has acknowledged.
 */
using System;
using Elronia.Interfaces;
using Elronia.Models;
using Elronia.Managers;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Elronia.Droid.DependencyServices;
using Matrix;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;
using Matrix.Attribute;
using Matrix.Xmpp.Roster;
using Matrix.Xmpp.Register;
using Matrix.Xmpp.Vcard;
using Matrix.Xmpp.Version;
using Matrix.Xml;
using Matrix.Net;
using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.Bind;
using Matrix.Xmpp.Stream;
using Matrix.Xmpp.Delay;
using Matrix.Exceptions.Stream;
using System.Net.Http;

using Xamarin.Forms;

[assembly: Dependency(typeof(XMPPHelper_Droid))]
namespace Elronia.Droid.DependencyServices
{
    public partial class XMPPHelper_Droid : IXMPPHelper
    {
        #region --Private Methods--

        /// <summary>
        /// A failed resource bind leaves the session unusable, so the connection is closed rather
        /// than left half-open.
        /// </summary>
        void xmppCLient_OnBindError(object sender, IqEventArgs e)
        {
            LogManager.Instance.Log("XMPPHelper - OnBind Error!");
            _xmppClient.Close();
        }

        /// <summary>
        /// Runs after the server accepts in-band registration; the user is flagged as registered
        /// and then saved, so the stored record carries the flag.
        /// </summary>
        void xmppClient_OnRegister(object sender, Matrix.EventArgs e)
        {
            LogManager.Instance.Log("XMPPHelper - Registration success");
            App.User.IsRegistered = true;
            App.ElroniaDB.AddUser(App.User);
        }

        /// <summary>
        /// Fills the registration form from the client's own credentials and the app user's email
        /// and display name, so the account is created with the same username and password the
        /// client logs in with.
        /// </summary>
        void xmppClient_OnRegisterInformation(object sender, RegisterEventArgs e)
        {
            LogManager.Instance.Log("XMPPHelper - Registering new user");
            e.Register.Username = _xmppClient.Username;
            e.Register.Password = _xmppClient.Password;
            e.Register.Email = App.User.Email;
            e.Register.Nick = App.User.DisplayName;
        }

        void xmppClient_OnPresence(object sender, PresenceEventArgs e)
        {
            try
            {
                // Presence without a payload carries nothing to act on.
                if (e.Presence == null) return;

                // Presences carrying a MUC user element are checked first, since they can signal
                // that a group chat room should be removed.
                if(e.Presence.MucUser != null)
                    MUC_CheckIfShouldDeleteChatRoom(e.Presence);

                // Presences from the user's own JID are skipped so the user never shows up as a
                // roster contact.
                if (e.Presence.From != null && e.Presence.From.Bare != App.User.JidUser) //it's not me
                {
                    var rosterItem = _rosterList.Where(x => x.Jid == e.Presence.From.Bare)?.FirstOrDefault();

                    // In XMPP a presence with no type attribute means "available", so the
                    // attribute is checked before reading `Type` to tell an explicit type from the
                    // default.
                    if (e.Presence.HasAttribute("type"))
                    {
                        switch (e.Presence.Type)
                        {
                            // Only roster entries that already exist are updated; presence from
                            // JIDs outside `_rosterList` changes no state.
                            case PresenceType.unavailable:
                                if (rosterItem != null)
                                    rosterItem.IsOnline = false;
                                break;
                            // Error presences can mean the user was removed from a group chat
                            // room; see `HandleErrorPresence`.
                            case PresenceType.error:
                                HandleErrorPresence(e.Presence);
                                break;
                            // Any other explicit type counts as a sign the contact is reachable,
                            // so a known entry is marked online.
                            default: //subscribed, subscribe, unsubscribed, unsubscribe
                                if (rosterItem != null && !rosterItem.IsOnline)
                                    rosterItem.IsOnline = true;
                                break;
                        }
                    }
                    else
                    {
                        // Plain available presence: mark the known roster entry online.
                        if (rosterItem != null)
                        {
                            if (!rosterItem.IsOnline)
                                rosterItem.IsOnline = true;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Errors are logged and swallowed so one bad presence cannot break the client's
                // event loop.
                LogManager.Instance.Log("XMPPHelper - OnPresence ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// An auth-type error from the MUC domain is taken to mean the user no longer belongs to
        /// that room, so the matching local chat room is deleted. Errors from other servers or of
        /// other types are ignored.
        /// </summary>
        void HandleErrorPresence(Presence presence)
        {
            if(presence.From.Server == Strings.Instance.ElroniaMucDomainName && presence.Error.Type == Matrix.Xmpp.Base.ErrorType.Auth)
            {
                //we were removed from the group chat room
                var groupChatRoom = ChatManager.Instance.ChatRooms.Where(x => x.FriendJidBare == presence.From.Bare)?.FirstOrDefault();
                if (groupChatRoom != null)
                    ChatManager.Instance.DeleteChatRoom(groupChatRoom);
            }
        }

        /// <summary>
        /// Each roster push either adds a new entry, starting offline until presence says
        /// otherwise, or refreshes the subscription and ask state of the existing entry matched by
        /// bare JID. The online flag of an existing entry is kept as it was.
        /// </summary>
        void xmppClient_OnRosterItem(object sender, RosterEventArgs e)
        {
            try
            {
                var rosterItem = _rosterList.Where(x => x.Jid.Bare == e.RosterItem.Jid.Bare)?.FirstOrDefault();
                if (rosterItem == null)
                {
                    _rosterList.Add(new RosterUserOnlineStatus()
                    {
                        Jid = e.RosterItem.Jid,
                        IsOnline = false,
                        XMPPSubscription = e.RosterItem.Subscription,
                        XmppAsk = e.RosterItem.Ask
                    });
                }
                else
                {
                    rosterItem.XMPPSubscription = e.RosterItem.Subscription;
                    rosterItem.XmppAsk = e.RosterItem.Ask;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("XMPPHelper - OnRosterItem ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Roster items arrive before this event, so `_rosterList` is complete here and
        /// `SubscribeToJid` can tell which contacts still need a subscribe request.
        /// </summary>
        void xmppClient_OnRosterEnd(object sender, Matrix.EventArgs e)
        {
            LogManager.Instance.Log("XMPPHelper - Roster End");

            // Set when no contact list was saved; the roster's subscribees are then used to build
            // one.
            if (_shouldAddSubsToContactList)
            {
                //no list of contacts saved
                AddSubscribeesToContactList();
            }

            // Subscribing runs on a background task so that walking the stored contacts and
            // sending stanzas does not hold up the roster event. Contacts flagged as not Elronia
            // users are left out.
            Task.Run(() => 
            {
                foreach (var contact in App.ElroniaDB.GetContacts(false).Where(x => !x.IsNotElroniaUser))
                {
                    SubscribeToJid(contact.BareJid);
                }
            });
        }

        /// <summary>
        /// Sends a presence subscribe only while the stream is active and only when no subscription
        /// to the contact exists or is pending. Example: an entry with `Subscription.From` and no
        /// ask gets a request; one with `Ask.Subscribe` is skipped, because a request is already
        /// out. JIDs containing the MUC domain are never subscribed. Each request sent adds one to
        /// `_outboundCount`.
        /// </summary>
        public void SubscribeToJid(string bareJid)
        {
            if (_state == XMPPState.Active)
            {
                var contactToSubscribeTo = _rosterList.Where(x => x.Jid == bareJid)?.FirstOrDefault();
                if (contactToSubscribeTo == null ||
                    (contactToSubscribeTo.XMPPSubscription != Subscription.To &&
                    contactToSubscribeTo.XMPPSubscription != Subscription.Both &&
                    contactToSubscribeTo.XmppAsk != Ask.Subscribe))
                {
                    if(!bareJid.Contains(Strings.Instance.ElroniaMucDomainName)) //not for MUC
                    {
                        _presenceManager.Subscribe(bareJid);
                        _outboundCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Acts only for roster entries that have, or are waiting for, a subscription to the
        /// contact. It sends an unsubscribe presence and then a roster removal, counting both in
        /// `_outboundCount`.
        /// </summary>
        public void UnsubscribeFromJid(string bareJid)
        {
            if (_state == XMPPState.Active)
            {
                var contactToUnubscribe = _rosterList.Where(x => x.Jid == bareJid)?.FirstOrDefault();
                if (contactToUnubscribe != null)
                {
                    if (contactToUnubscribe.XMPPSubscription == Subscription.To ||
                    contactToUnubscribe.XMPPSubscription == Subscription.Both ||
                    contactToUnubscribe.XmppAsk == Ask.Subscribe)
                    {
                        //unsubsribe to this jid
                        _presenceManager.Unsubscribe(bareJid);
                        _outboundCount++;

                        //remove from roster list
                        _rosterManager.Remove(bareJid);
                        _outboundCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Every received raw XML string is checked both for a stream-management acknowledgement
        /// and for a custom server receipt.
        /// </summary>
        void xmppClient_OnReceiveXml(object sender, TextEventArgs e)
        {
            CheckForAnswerXml(e);
            CheckForServerReceipt(e);
        }

        /// <summary>
        /// Watches the raw XML the client sends so that outbound stanzas can be counted against the
        /// server's acknowledgements.
        /// </summary>
        void xmppClient_OnSendXml(object sender, TextEventArgs e)
        {
            ///Check for 'msgs recieved by server' request 
            try
            {
                // A blank or whitespace-only outgoing text is followed by sending `_requestAck`.
                if (string.IsNullOrWhiteSpace(e.Text))
                    _xmppClient.Send(_requestAck);
                else if (e.Text.Length > 7 && e.Text.Substring(0, 7).ToLower().Equals("<enable"))
                    _outboundStanzaCount = 0;
                else if (e.Text.Length > 3 && _state == XMPPState.Active)
                {
                    // Only the first three characters are compared: "<iq", "<me" and "<pr" match
                    // iq, message and presence stanzas. Stanzas are counted only while the stream
                    // is active.
                    var startString = e.Text.Substring(0, 3).ToLower();
                    if (startString == "<iq" || startString == "<me" || startString == "<pr")
                    {
                        _outboundStanzaCount++;
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Decides whether an incoming message is dropped, and as a side effect can delete a chat
        /// room or report a group chat receipt. Any exception makes it return true, so a message
        /// that cannot be checked is dropped.
        /// </summary>
        bool ShouldIgnoreMessage(MessageEventArgs e, bool isGroupChatMessage, bool isEmailMessage, string timeStamp)
        {
            try
            {
                if (isGroupChatMessage)
                {
                    // Example: a group chat message whose timestamp is empty or whitespace is
                    // dropped right here.
                    if (string.IsNullOrWhiteSpace(timeStamp))
                        return true; //we need a timestamp on group chat messages or else we ignore them!
                    // A group chat message with no resource comes from the room itself rather than
                    // from a member; it is dropped if it led to deleting the local room.
                    if (e.Message.From.Resource == null && CheckToDeleteChatRoom(e.Message))
                        return true;
                }

                if (e.Message.HasTag("delivery-error"))
                    return true; //problem with offline msg
                
                // The people-nearby list only matters while a people-nearby chat room exists and
                // that mode is active.
                if (e.Message.From == Strings.Instance.XmppElroNiaIqMessagePeopleNearbyJid)
                {
                    //this is the list of people nearby --> update map
                    var currentGroupChatRoom = ChatManager.Instance.ChatRooms.Where(x => x.IsPeopleNearbyGroupChatRoom)?.FirstOrDefault();
                    if (currentGroupChatRoom == null || !GroupChatManager.Instance.IsChattingWithPeopleNearby)
                        return true; //no group chat room open or not chatting in peoplenearby mode
                }

                if (e.Message.From == Strings.Instance.ElroniaPubSubDomainName)
                    return true; //not important

                // Email messages are judged only by id and duplicate checks, skipping the sender
                // and timestamp rules below.
                if (isEmailMessage)
                    return ShouldIgnoreEmailMessage(e);

                // In a group chat the resource is the sender's nickname, so a resource equal to
                // the user's JID user part marks a message the user sent.
                bool isMe = false;
                if (e.Message.From.Resource != null)
                    isMe = e.Message.From.Resource.Equals(App.User.JidUser);

                var wasReceivedWithDelay = false;
                if (isMe)
                    wasReceivedWithDelay = e.Message.Delay != null && e.Message.Delay.From != null;

                // Example: the user's own group chat message coming back with no delay element is
                // dropped; one with a delay that names a sender is kept for the checks below.
                var isAnOfflineSentMessage = isMe && !wasReceivedWithDelay; //we don't need msgs that we sent to ourselves if offline

                // A message whose id is already stored is one this device has already saved, so it
                // is never stored again.
                var localStoredMsg = App.ElroniaDB.GetChatMessageByXmppMessageId(e.Message.Id); //this is a chat message that we already sent
                // Group chat messages with no body are dropped as well.
                var shouldIgnore = isAnOfflineSentMessage || (isGroupChatMessage  &&  e.Message.Body == null) || (localStoredMsg != null);

                // Messages from the user's own bare JID were sent from another device; they are
                // dropped when a stored message has the same timestamp.
                if (!shouldIgnore && e.Message.From.Bare.Equals(App.User.JidBare))
                {
                    //message that I have sent on another device! --> ignore if it's already in the msgs table
                    if (App.ElroniaDB.GetChatMessageByTimeStamp(timeStamp) != null)
                        shouldIgnore = true;
                }


                // The user's own group chat message, matched to a stored message, acts as the
                // server's receipt for it; the delay stamp (or an empty string) is passed on as
                // the receipt time. This runs even when the message itself is dropped.
                if (isMe) //Receipt for groupchat messages sent by me, but I don't receive the message itself because I am the sender
                {
                    if (localStoredMsg != null)
                    {
                        //I am the sender, and I receive this as a receipt back, so the receipt time is in the Delat.Stamp field
                        DateTime? receiptTimeStamp = e.Message.Delay != null ? e.Message.Delay.Stamp : (DateTime?)null;
                        ChatManager.Instance.OnGroupChatReceiptReceived(localStoredMsg, (!receiptTimeStamp.HasValue ? "" : receiptTimeStamp.ToString()));
                    }
                }

                // Only dropped one-to-one messages are logged, which keeps group chat history
                // replays from filling the log.
                if (shouldIgnore)
                {
                    if(!isGroupChatMessage)
                        LogManager.Instance.Log("XMPPHelper - ShouldIgnoreMessage - will ignore message with timestamp " + timeStamp);
                }
                
                return shouldIgnore;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("XMPPHelper - ShouldIgnoreMessage ERROR (will ignore the message...): " + ex.Message);
                return true;
            }
        }

        /// <summary>
        /// An email message is kept only when it has a non-blank id that is not yet stored; a
        /// missing id, a duplicate or a lookup error all drop it.
        /// </summary>
        bool ShouldIgnoreEmailMessage(MessageEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(e.Message.Id))
                {
                    LogManager.Instance.Log("XMPPHelper - ShouldIgnoreMessage - EMAIL MESSAGE WITH NO ID, IGNORING...");
                    return true;
                }
                if (App.ElroniaDB.GetChatMessageByXmppMessageId(e.Message.Id) == null)
                { 
                    return false; //we didn't store it, so we don't ignore
                }
                LogManager.Instance.Log("XMPPHelper - ShouldIgnoreMessage - EMAIL MESSAGE ALREADY EXISTS, WILL IGNORE");
                return true; //we already inserted this email msg
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("XMPPHelper - ShouldIgnoreEmailMessage ERROR (will ignore the message): " + ex.Message);
                return true;
            }
        }

        /// <summary>
        /// Returns true only when it deleted a local chat room. That happens when the message is
        /// not from the user, its body is the room-locked notice (compared ignoring case) and a
        /// local room with that bare JID exists. Any exception counts as false.
        /// </summary>
        bool CheckToDeleteChatRoom(Message message)
        {
            try
            {
                if (!message.From.ToString().StartsWith(App.User.JidUser))
                {
                    //group chat msg
                    if (message.Body.ToLower().Equals("room is locked. please configure."))
                    {
                        var localChatRoom = App.ElroniaDB.GetChatRoomByJidBare(message.From.Bare); //do I have a chat room with this jid?
                        if (localChatRoom != null)
                        {
                            //group chat room was removed on the server while we were offline
                            ChatManager.Instance.DeleteChatRoom(localChatRoom);
                            return true;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                LogManager.Instance.Log("XMPPHelper - CheckToDeleteChatRoom ERROR: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Handles the stream-management acknowledgement. Example: `&lt;a xmlns='...' h='12'/&gt;`
        /// sets `_countReceivedByServer` to 12.
        /// </summary>
        void CheckForAnswerXml(TextEventArgs e)
        {
            //It could return a valid message id (for a msg that we sent that got) and if this is higher than the last id we sent (value ‘h’), it means the ‘msgs sent to server’ queue is empty. 
            try
            {
                // The second character is checked first as a cheap filter, so only strings
                // starting like "<a" get parsed; the root name check below rejects other elements
                // such as "<active".
                if(!string.IsNullOrWhiteSpace(e.Text) && e.Text.ElementAt(1) == 'a')
                {
                    XDocument temp = XDocument.Parse(e.Text);
                    if (temp.Root.Name.LocalName.Equals("a"))
                    {
                        // A missing or non-numeric `h` attribute throws; the exception is caught
                        // and logged and the count is left as it was.
                        _countReceivedByServer = int.Parse(temp.Root.Attribute("h").Value);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"XMPPHelper - CheckForAnswer ERROR: {ex.Message}");
            }
        }

        /// <summary>
        /// Handles the custom `&lt;serverreceipt msgid='...'/&gt;` element by passing its message
        /// id to `ChatManager`; without a `msgid` attribute nothing is reported.
        /// </summary>
        void CheckForServerReceipt(TextEventArgs e)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(e.Text) && e.Text.StartsWith("<serverreceipt"))
                {
                    XDocument temp = XDocument.Parse(e.Text);
                    if (temp.Root.Name.LocalName.Equals("serverreceipt"))
                    {
                        var msgIdAttr = temp.Root.Attribute("msgid");
                        if (msgIdAttr != null)
                        {
                            ChatManager.Instance.OnServerReceiptReceived(msgIdAttr.Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("XMPPHelper - CheckForServerReceipt ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Each message is handled on the main thread, and inside the lock, so messages are
        /// processed one at a time in the order they are dispatched.
        /// </summary>
        void xmppClient_OnMessageReceived(object sender, MessageEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                lock (_messageReceivedLocker)
                {
                    try
                    {
                        LogManager.Instance.Log("XMPPHelper - OnMessageReceived FROM: " + e.Message.From + ", TO: " + e.Message.To);
                        // Delete events carry the id to delete in the body; they return before any
                        // receipt is sent or any filtering runs.
                        if (e.Message.Subject == Strings.Instance.XmppSubjectDelete)
                        {
                            //delete message event
                            ChatManager.Instance.OnDeleteMessageReceived(e.Message.From.Bare, e.Message.Body);
                            return;
                        }

                        var isGroupChatMessage = e.Message.Type == MessageType.groupchat;
                        var isEmailMessage = e.Message.Subject == Strings.Instance.XmppSubjectEmail;

                        // The timestamp source depends on the kind of message: group chat uses the
                        // delay stamp or the current time, email always uses the current time, and
                        // other messages use their `time` tag.
                        var timeStamp = string.Empty;
                        var threadId = string.Empty;
                        if (isGroupChatMessage)
                            timeStamp = GetMucMessageTime(e.Message);
                        else if (isEmailMessage)
                            timeStamp = TimeStampManager.Instance.GetCurrentTimeStamp(); //we are missing a timestamp for email messages
                        else
                            timeStamp = e.Message.GetTag("time");

                        var shouldIgnore = ShouldIgnoreMessage(e, isGroupChatMessage, isEmailMessage, timeStamp);

                        // The receipt is sent before the ignore check, so the sender gets a
                        // receipt even for duplicates and other dropped messages.
                        if (e.Message.ReceiptRequested)
                            SendReceipt(e.Message);

                        if (shouldIgnore)
                            return;

                        // A message that carries a received element is a delivery receipt for one
                        // of the user's messages, not new content.
                        var receiptIdReceived = e.Message.Received == null ? null : e.Message.Received.Id;

                        if(!string.IsNullOrWhiteSpace(receiptIdReceived))
                        {
                            ChatManager.Instance.OnReceiptReceived(e.Message.From.Bare, receiptIdReceived);
                        }
                        else
                        {
                            // People-nearby messages carry the real sender in `jid` and
                            // `avatarurl` tags, and are stored as non-group messages even if they
                            // came in as group chat.
                            var isNearby = e.Message.From.Bare == Strings.Instance.XmppElroNiaIqMessagePeopleNearbyJid;
                            var jid = string.Empty;
                            var nick = string.Empty;
                            var avatarUrl = string.Empty;
                            var messageType = e.Message.Type.ToString();

                            // Image message bodies go through `ChatUrlManager`, which may add the
                            // Elronia domain to the image URL.
                            var messageText = e.Message.Subject == Strings.Instance.XmppSubjectImage ? ChatUrlManager.Instance.TryAddElroNiaDomainToImageUrl(e.Message.Body) : e.Message.Body;
                            if (isNearby)
                            {
                                avatarUrl = e.Message.GetTag("avatarurl");
                                jid = e.Message.GetTag("jid");
                                isGroupChatMessage = false;
                            }
                            if (e.Message.HasTag("nick"))
                                nick = e.Message.GetTag("nick");
                            if (e.Message.HasTag("thread"))
                                threadId = e.Message.GetTag("thread");

                                // `MessageReceived` is true because the message came in from
                                // another party.
                                var message = new ChatMessage
                                {
                                    id =  0,
                                    FromJidFull = e.Message.From,
                                    FromJidBare = e.Message.From.Bare,
                                    FromJidUser = e.Message.From.User,
                                    FromJidResource = e.Message.From.Resource,
                                    FromJidServer = e.Message.From.Server,
                                    ToJidFull = e.Message.To,
                                    ToJidBare = e.Message.To.Bare,
                                    ToJidUser = e.Message.To.User,
                                    ToJidServer = e.Message.To.Server,
                                    Subject = e.Message.Subject,
                                    Message = messageText,
                                    TimeStamp = timeStamp,
                                    MessageReceived = true, //IT'S A MESSAGE WE RECEIVED
                                    MessageSent = false, //NOT A MESSAGE THAT WE SENT...THIS AFTER THE SERVER ACKNOWLEDGES OUR SENT MSG (RECEIPT)
                                    XmppMessageId = e.Message.Id,
                                    IsGroupChatMessage = isGroupChatMessage,
                                    IsEmail = isEmailMessage,
                                    GroupChatDisplayName = nick,
                                    AvatarUrl = avatarUrl,
                                    PeopleNearbyJid = jid,
                                    ThreadId = threadId
                                };

                            //get message delay for previous chatting history messages
                            var groupChatServerTime = GetGroupChatMessageServerTime(e.Message);
                            // The raw server delay stamp is kept only for group chat messages;
                            // people-nearby messages were set to non-group above, so they never
                            // get it.
                            if (message.IsGroupChatMessage && !string.IsNullOrWhiteSpace(groupChatServerTime))
                                message.GroupChatServerTime = groupChatServerTime;
                            ChatManager.Instance.OnMessageReceived(message, messageType, receiptIdReceived, groupChatServerTime, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("XMPPHelper - OnMessageReceived ERROR: " + ex.ToString());
                    }
                }
            });
        }

        /// <summary>
        /// Returns the `stamp` attribute of the delay element as a raw string, unlike
        /// `GetMucMessageTime`, which formats it; returns "" when there is no delay or reading it
        /// fails.
        /// </summary>
        string GetGroupChatMessageServerTime(Message message)
        {
            try
            {
                var thisMsgTimeStamp = message != null && message.Delay != null ? message.Element<Delay>().GetAttribute("stamp") : "";
                return thisMsgTimeStamp;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("XMPPHelper_Droid - GetGroupChatMessageServerTime ERROR: " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// The receipt goes to the full JID of the sender and names the received message's id; it
        /// adds one to `_outboundCount`.
        /// </summary>
        void SendReceipt(Message message)
        {
            try
            {
                var reply = new Message(message.From);
                reply.DeliveryReceipt(message.Id);
                _xmppClient.Send(reply);
                _outboundCount++;
            }
            catch(Exception ex)
            {
                LogManager.Instance.Log("XMPPHelper - SendReceipt ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Uses the delay stamp, formatted by `TimeStampManager`, when the message has one;
        /// otherwise, or on any error, it uses the current time, so group chat messages handled
        /// here always get a timestamp.
        /// </summary>
        string GetMucMessageTime(Message message)
        {
            try
            {
                if (message.Delay != null)
                {
                    return TimeStampManager.Instance.GetMucMessageTimeStamp(message.Delay.Stamp);
                }

                return TimeStampManager.Instance.GetCurrentTimeStamp();
            }
            catch (Exception)
            {
                return TimeStampManager.Instance.GetCurrentTimeStamp();
            }
        }
        #endregion

        #region -IXMPPHelper Interface Implementation-

        /// <summary>
        /// Stanzas are sent only in the `Active` state.
        /// </summary>
        public bool IsStreamActive()
        {
            return _state == XMPPState.Active;
        }

        /// <summary>
        /// Reads the online flag from the friend manager's contact list, not from `_rosterList`; an
        /// unknown JID, a missing list or an error all give false.
        /// </summary>
        public bool IsUserOnline(string bareJid)
        {
            try
            {
                var friend = FriendManager.Instance.ContactList?.Where(x => x.BareJid == bareJid)?.FirstOrDefault();
                return friend == null ? false : friend.IsOnline;
            }
            catch(Exception ex)
            {
                return false;
            }
        }

        #endregion

        #region -Roster Presence Subscription Methods-

        /// <summary>
        /// Subscription requests are approved automatically, except when the roster already shows
        /// the sender subscribed to the user (`From` or `Both`).
        /// </summary>
        void _presenceManager_OnSubscribe(object sender, PresenceEventArgs e)
        {
            try
            {
                //somebody asking to subscribe
                var contactToSubscribeFrom = _rosterList.Where(x => x.Jid.Bare == e.Presence.From.Bare && (x.XMPPSubscription == Subscription.Both || x.XMPPSubscription == Subscription.From))?.FirstOrDefault();
                if (contactToSubscribeFrom == null)
                {
                    _presenceManager.ApproveSubscriptionRequest(e.Presence.From);
                }
            }
            catch(Exception ex)
            {
                LogManager.Instance.Log("XMPPHelper - PresenceManager OnSubscribed ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// A confirmed subscription moves `None` to `To`; other states are kept as they are.
        /// </summary>
        void _presenceManager_OnSubscribed(object sender, PresenceEventArgs e)
        {
            try
            {
                var contactSubscribed = _rosterList.Where(x => x.Jid.Bare == e.Presence.From.Bare)?.FirstOrDefault();
                if (contactSubscribed != null)
                {
                    if (contactSubscribed.XMPPSubscription == Subscription.None)
                        contactSubscribed.XMPPSubscription = Subscription.To;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("XMPPHelper - PresenceManager OnSubscribed ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// The contact stopped receiving the user's presence, so the "from" side is removed: `Both`
        /// becomes `To` and `From` becomes `None`.
        /// </summary>
        void _presenceManager_OnUnsubscribe(object sender, PresenceEventArgs e)
        {
            try
            {
                var contactToUnsubscribeFrom = _rosterList.Where(x => x.Jid.Bare == e.Presence.From.Bare)?.FirstOrDefault();
                if (contactToUnsubscribeFrom != null)
                {
                    if (contactToUnsubscribeFrom.XMPPSubscription == Subscription.Both)
                    {
                        contactToUnsubscribeFrom.XMPPSubscription = Subscription.To;
                    }
                    else if (contactToUnsubscribeFrom.XMPPSubscription == Subscription.From)
                    {
                        contactToUnsubscribeFrom.XMPPSubscription = Subscription.None;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("XMPPHelper - PresenceManager OnUnsubscribe ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// The contact cancelled the user's subscription, so the "to" side is removed: `Both`
        /// becomes `From` and `To` becomes `None`.
        /// </summary>
        void _presenceManager_OnUnsubscribed(object sender, PresenceEventArgs e)
        {
            try
            {
                var contactUnsubscribed = _rosterList.Where(x => x.Jid.Bare == e.Presence.From.Bare)?.FirstOrDefault();
                if (contactUnsubscribed != null)
                {
                    if (contactUnsubscribed.XMPPSubscription == Subscription.Both)
                    {
                        contactUnsubscribed.XMPPSubscription = Subscription.From;
                    }
                    else if (contactUnsubscribed.XMPPSubscription == Subscription.To)
                    {
                        contactUnsubscribed.XMPPSubscription = Subscription.None;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("XMPPHelper - PresenceManager OnUnsubscribe ERROR: " + ex.Message);
            }
        }

        #endregion

        #region -Availability Presence-

        /// <summary>
        /// Available presences from other users mark the matching contact online, update the open
        /// chat page's subtitle, and schedule the limbo-message check.
        /// </summary>
        void _presenceManager_OnAvailablePresence(object sender, PresenceEventArgs e)
        {
            try
            {
                // Room presences are skipped here; group chat history comes from the MAM archive
                // instead.
                if (e.Presence.From.Server == Strings.Instance.ElroniaMucDomainName) //we don't fetch the messages here, that needs to be done by fetching the MAM archive
                    return;

                if (e.Presence.From.User == App.User.JidUser) //it's me!
                    return;

                var contact = FriendManager.Instance.ContactList?.Where(x => x.BareJid == e.Presence.From.Bare)?.FirstOrDefault();
                if (contact != null)
                {
                    contact.IsOnline = true;

                    //we are in a chat room...let's update the subtitle to online
                    if (ChatManager.Instance.CurrentChatRoom != null)
                    {
                        // The subtitle is only changed for the chat room with this contact, on the
                        // main thread because it touches the UI.
                        if (contact.BareJid == ChatManager.Instance.CurrentChatRoom.FriendJidBare)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ChatManager.Instance.UpdateChatPageSubtitle(Resx.AppResources.Online);
                            });
                        }
                    }
                }
                // Runs for every sender that gets past the checks above, even one missing from the
                // contact list, and allows 7 seconds for receipts before the limbo check.
                ChatManager.Instance.CheckForLimboMessagesAfterDelay(e.Presence.From.Bare, 7); //7 seconds to check if receipt came for all active limbo msgs
            }
            catch (Exception ex)
            { }
        }

        #endregion
    }
}
