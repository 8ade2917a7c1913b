/*
 * Pulls chat history from the server and turns incoming XMPP data into app models. It fetches a
 * room's archive and one-to-one messages to sync, parses live message stanzas into ChatMessage
 * objects for ChatManager, reacts to room invites and pubsub events, and looks up room lists,
 * member profiles and whether a room exists. Each request is sent only while _state is Online.
 * Most go out as IQs through _xmppClient.IqFilter, whose callbacks build plain lists for the
 * caller. An invite runs MUC_DoesGroupExist first; only when the server confirms the room does it
 * join, store a local ChatRoom and register membership through the API.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Matrix;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Disco;
using Newtonsoft.Json;
using Elronia.Extensions;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Models.EventArgs;
using Elronia.Resx;
using Xamarin.Auth;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Elronia.Droid.DependencyServices
{
    public partial class XMPPHelper_Droid : IXMPPHelper
    {
        /// <summary>
        /// Builds a get IQ to the room-archive component. It carries a retrieve element with
        /// optional with/start/end attributes and an RSM set holding max, plus a sibling time
        /// element with latestMessageTimestamp. Each child of the reply's first element is treated
        /// as a wrapper holding one archived message. The callback always gets the list built so
        /// far, even after a parse error. The only exception is a throw while building or sending
        /// the request: then it is logged and the callback is never invoked.
        /// </summary>
        public void GetMucArchivedMessages(string mucRoomJid, string startTime, string endTime, string latestMessageTimestamp, int maxMessagesToReturn, EventHandler<List<ChatMessage>> callback)
        {
            // When offline, the caller gets an empty list at once, so a waiting UI can still
            // finish.
            if (_state != XMPPState.Online)
            {
                callback?.Invoke(this, new List<ChatMessage>());
                return;
            }

            try
            {
                Iq getMessageArchiveManualIq = new Iq(new Matrix.Jid($"mucarchive@{Strings.Instance.ElroniaDomainName}"));
                getMessageArchiveManualIq.SetAttribute("type", "get");
                // Each request gets a fresh id, which the IqFilter uses to route the reply to the
                // lambda below.
                getMessageArchiveManualIq.SetAttribute("id", Elronia.Utils.GenerateChatMessageID());

                // The time element is added straight under the IQ after retrieve, not inside it,
                // so it sits beside the retrieve element.
                XmppXElement since = new XmppXElement(XName.Get("time"));
                since.Value = latestMessageTimestamp;

                XmppXElement retrieveManual = new XmppXElement("http://chat.example/extensions/mucarchive", "retrieve");

                // A blank room JID leaves out the with attribute entirely instead of sending an
                // empty one.
                if (!string.IsNullOrWhiteSpace(mucRoomJid))
                {
                    retrieveManual.SetAttributeValue(XName.Get("with"), mucRoomJid);
                }

                if (!string.IsNullOrWhiteSpace(startTime))
                {
                    retrieveManual.SetAttributeValue(XName.Get("start"), startTime);
                }

                if (!string.IsNullOrWhiteSpace(endTime))
                {
                    retrieveManual.SetAttributeValue(XName.Get("end"), endTime);
                }

                // The RSM page size comes from the caller, e.g. maxMessagesToReturn 50 produces
                // <max>50</max> inside the set element.
                XmppXElement amountDesired = new XmppXElement("http://jabber.org/protocol/rsm", "set");

                XmppXElement userRequestedMaxMessages = new XmppXElement(XName.Get("max"));
                userRequestedMaxMessages.SetValue(maxMessagesToReturn.ToString());

                amountDesired.Add(userRequestedMaxMessages);
                retrieveManual.Add(amountDesired);

                getMessageArchiveManualIq.Add(retrieveManual);
                getMessageArchiveManualIq.Add(since);

                _xmppClient.IqFilter.SendIq(getMessageArchiveManualIq, (s, e) =>
                {
                    List<ChatMessage> chatMessages = new List<ChatMessage>();
                    try
                    {
                        if (e.Iq != null)
                        {
                            // If the reply has no child element, queryElement is null and the next
                            // line throws. The outer catch logs it and the callback still receives
                            // an empty list.
                            XElement queryElement = e.Iq.Elements().FirstOrDefault();

                            int forwardedCount = queryElement.Elements().Count();
                            if (forwardedCount > 0)
                            {
                                foreach (XElement forwardedElement in queryElement.Elements())
                                {
                                    // Each entry is parsed inside its own try, so one malformed
                                    // entry is silently dropped without losing the rest.
                                    try
                                    {
                                        // An entry is dropped when it has no message child, or
                                        // when that message has any child whose local name is x,
                                        // whatever its namespace.
                                        XElement xmppMsgElement = forwardedElement.Elements().Where(x => x.Name.LocalName == "message").FirstOrDefault();
                                        if (xmppMsgElement == null || xmppMsgElement.Elements().Where(x => x.Name.LocalName == "x").FirstOrDefault() != null)
                                        {
                                            //continue if not a proper xmpp message type
                                            continue;
                                        }

                                        //skip if this is an internal xmpp message used to sync MUC messages etc
                                        string subject = xmppMsgElement.Elements().Where(x => x.Name.LocalName == "subject").FirstOrDefault().Value;
                                        // The subject read above dereferences FirstOrDefault
                                        // directly, so an archived message with no subject element
                                        // throws there and is skipped by the per-item catch.
                                        // Messages whose subject marks a delete are also skipped.
                                        if (subject == Strings.Instance.XmppSubjectDelete)
                                        {
                                            //skip
                                            continue;
                                        }

                                        var fromJidUser = new Matrix.Jid(xmppMsgElement.Attribute("from").Value).User;
                                        var isMyMessage = fromJidUser.Equals(App.User.JidUser);
                                        var messageId = xmppMsgElement.Attribute("id");
                                        string myChatMessageToJid;
                                        string myChatMessageFromJid;
                                        string myChatMessageToJidBare;
                                        string myChatMessageFromResource;

                                        // Own messages point from the user's bare JID to the room;
                                        // everyone else's point from the room occupant to the
                                        // user.
                                        if (isMyMessage)
                                        {
                                            myChatMessageToJid = mucRoomJid;
                                            myChatMessageFromJid = App.User.JidBare;
                                            myChatMessageToJidBare = App.User.JidBare;
                                            myChatMessageFromResource = string.Empty;
                                        }
                                        else
                                        {
                                            myChatMessageToJid = App.User.JidBare;
                                            myChatMessageToJidBare = mucRoomJid;
                                            myChatMessageFromJid = $"{mucRoomJid}/{fromJidUser}";
                                            myChatMessageFromResource = fromJidUser;
                                        }

                                        // Body and time must both be present; a missing one throws
                                        // and the per-item catch drops the entry.
                                        string bodyEncoded = xmppMsgElement.Elements().Where(x => x.Name.LocalName == "body").FirstOrDefault().Value;

                                        string timeEncoded = xmppMsgElement.Elements().Where(x => x.Name.LocalName == "time").FirstOrDefault().Value;

                                        // Without a usable id attribute, the time text doubles as
                                        // the message id, e.g. an entry with no id and time
                                        // 1700000000 gets XmppMessageId 1700000000.
                                        string xmppMessageId = string.Empty;
                                        if (messageId != null && !string.IsNullOrWhiteSpace(messageId.Value))
                                        {
                                            xmppMessageId = messageId.Value;
                                        }
                                        else
                                        {
                                            xmppMessageId = timeEncoded;
                                        }

                                        var newChatMsg = new ChatMessage
                                        {
                                            id = 0,
                                            FromJidFull = myChatMessageFromJid,
                                            FromJidBare = myChatMessageToJidBare,
                                            FromJidUser = myChatMessageFromJid.Split("@")[0],
                                            FromJidResource = myChatMessageFromResource,
                                            ToJidFull = myChatMessageToJid,
                                            ToJidBare = myChatMessageToJid,
                                            ToJidUser = myChatMessageToJid.Split("@")[0],
                                            Message = bodyEncoded,
                                            Subject = subject,
                                            TimeStamp = timeEncoded,
                                            XmppMessageId = xmppMessageId,
                                            MessageReceived = !isMyMessage,
                                            MessageSent = isMyMessage,
                                            IsGroupChatMessage = true,
                                            IsEmail = false,
                                            GroupChatDisplayName = string.Empty,
                                            AvatarUrl = string.Empty,
                                            PeopleNearbyJid = string.Empty,
                                            ThreadId = string.Empty
                                        };

                                        // An own message found in the server archive has already
                                        // reached the server, so it is recorded as one attempt in
                                        // state SentToServer.
                                        if (isMyMessage)
                                        {
                                            newChatMsg.TotalSendAttempts = 1;
                                            newChatMsg.NetworkState = NetworkState.SentToServer;
                                        }

                                        chatMessages.Add(newChatMsg);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Elronia.Managers.LogManager.Instance.Log($"XMPPHelper - GetMucArchivedMessages IQ callback ERROR: {ex.ToString()}");
                    }

                    // Runs after both success and a caught failure, so the caller always hears
                    // back once the reply arrives.
                    callback?.Invoke(this, chatMessages);
                });
            }
            catch (Exception ex)
            {
                // Only failures before the IQ is sent land here, and the callback is not invoked
                // for them.
                Elronia.Managers.LogManager.Instance.Log($"XMPPHelper - GetMucArchivedMessages ERROR: {ex.ToString()}");
            }
        }

        public void GetMessagesToSync(string startTime, string endTime, EventHandler<List<ChatMessage>> callback, int maxMessagesToReturn)
        {
            // Offline gives the callback an empty list immediately, as in GetMucArchivedMessages.
            if (_state != XMPPState.Online)
            {
                callback?.Invoke(this, new List<ChatMessage>());
                return;
            }

            try
            {
                Iq getMessageArchiveManualIq = new Iq();
                getMessageArchiveManualIq.SetAttribute("type", "get");
                getMessageArchiveManualIq.SetAttribute("id", Elronia.Utils.GenerateChatMessageID());

                XmppXElement retrieveManual = new XmppXElement(Strings.Instance.XmppElroNiaIqRetrieveXMLNS, Strings.Instance.XmppElroniaIqRetrieveElement);

                if (!string.IsNullOrWhiteSpace(startTime))
                {
                    retrieveManual.SetAttributeValue(XName.Get("start"), startTime);
                }

                if (!string.IsNullOrWhiteSpace(endTime))
                {
                    retrieveManual.SetAttributeValue(XName.Get("end"), endTime);
                }

                XmppXElement amountDesired = new XmppXElement("http://jabber.org/protocol/rsm", "set");

                XmppXElement userRequestedMaxMessages = new XmppXElement(XName.Get("max"));
                userRequestedMaxMessages.SetValue(maxMessagesToReturn.ToString());

                // Left empty on purpose: an empty before element is how RSM requests the newest
                // page rather than a position-based one.
                XmppXElement before = new XmppXElement(XName.Get("before"));

                amountDesired.Add(userRequestedMaxMessages);
                amountDesired.Add(before);

                retrieveManual.Add(amountDesired);
                getMessageArchiveManualIq.Add(retrieveManual);

                _xmppClient.IqFilter.SendIq(getMessageArchiveManualIq, (s, e) =>
                {
                    List<ChatMessage> chatMessages = new List<ChatMessage>();
                    try
                    {
                        if (e.Iq != null)
                        {
                            var queryElement = e.Iq.Elements().FirstOrDefault();

                            // The reply's to attribute, cut at the first slash, stands in for this
                            // account's bare JID, e.g. me@host/phone becomes me@host. It is null
                            // when the reply has no to attribute.
                            var toAttr = e.Iq.Attribute("to")?.Value.Split('/')[0];

                            int forwardedCount = queryElement.Elements().Count();
                            if (forwardedCount > 0)
                            {
                                foreach (var childElmntEl in queryElement.Elements())
                                {
                                    // The RSM set element in the reply carries paging data, not a
                                    // message, so it is the one child not parsed.
                                    if (!childElmntEl.Name.LocalName.Equals("set"))
                                    {
                                        // A child without a with attribute makes chatWith null,
                                        // and Contains throws. There is no per-item catch here, so
                                        // the outer catch ends the whole loop and the callback
                                        // gets only the messages parsed before it.
                                        var chatWith = childElmntEl.Attribute("with")?.Value;

                                        bool isGroupChatMessage = chatWith.Contains("@muc.");

                                        // A child named from is a message received from the with
                                        // party; any other name is treated as sent by this
                                        // account, so sender and recipient swap.
                                        bool isSentCarbon = childElmntEl.Name.LocalName.Equals("from");
                                        var fromJidBare = isSentCarbon ? chatWith : toAttr;
                                        var toJidBare = isSentCarbon ? toAttr : chatWith;

                                        // Subject is optional thanks to ?., but a missing body or
                                        // time throws and stops the loop as described above.
                                        string body = childElmntEl.Elements().Where(x => x.Name.LocalName == "body").FirstOrDefault().Value;
                                        string subject = childElmntEl.Elements().Where(x => x.Name.LocalName == "subject").FirstOrDefault()?.Value;
                                        string timeDecoded = childElmntEl.Elements().Where(x => x.Name.LocalName == "time").FirstOrDefault().Value;

                                        //don't download group chat messages
                                        if (!isGroupChatMessage)
                                        {
                                            // Every JID field gets a bare JID here, including
                                            // FromJidResource, and the time text is reused as
                                            // XmppMessageId because the entry carries no message
                                            // id.
                                            var newChatMsg = new ChatMessage
                                            {
                                                id = 0,
                                                FromJidFull = fromJidBare,
                                                FromJidBare = fromJidBare,
                                                FromJidUser = fromJidBare.Split("@")[0],
                                                FromJidResource = fromJidBare,
                                                ToJidFull = toJidBare,
                                                ToJidBare = toJidBare,
                                                ToJidUser = toJidBare.Split("@")[0],
                                                Message = body,
                                                Subject = subject,
                                                TimeStamp = timeDecoded,
                                                XmppMessageId = timeDecoded,
                                                MessageReceived = isSentCarbon,
                                                MessageSent = !isSentCarbon,
                                                IsGroupChatMessage = isGroupChatMessage,
                                                IsEmail = false,
                                                GroupChatDisplayName = string.Empty,
                                                AvatarUrl = string.Empty,
                                                PeopleNearbyJid = string.Empty,
                                                ThreadId = string.Empty
                                            };

                                            // Messages this account sent are marked as one attempt
                                            // and NetworkState.Online, unlike the room archive,
                                            // which uses SentToServer.
                                            if (!isSentCarbon)
                                            {
                                                newChatMsg.TotalSendAttempts = 1;
                                                newChatMsg.NetworkState = NetworkState.Online;
                                            }

                                            chatMessages.Add(newChatMsg);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the exception message is logged here, not the stack trace as
                        // elsewhere.
                        Elronia.Managers.LogManager.Instance.Log($"XMPPHelper - GetMessagesToSync callback ERROR: {ex.Message}");
                    }

                    callback?.Invoke(this, chatMessages);
                });
            }
            catch (Exception ex)
            {
                Elronia.Managers.LogManager.Instance.Log($"XMPPHelper - GetMessagesToSync ERROR: {ex.ToString()}");
            }
        }

        /// <summary>
        /// Deserialises a raw message stanza string into a Message and derives timestamp, body and
        /// the people-nearby fields. It then hands one ChatMessage to
        /// ChatManager.OnMessageReceived. sentBySelf decides whether it is recorded as sent or
        /// received. Any failure is logged and the message is not forwarded.
        /// </summary>
        public void MessageReceivedAsString(string xmppMessageStanza, bool sentBySelf)
        {
            try
            {
                Message xmppMessage;
                XmlSerializer serializer = new XmlSerializer(typeof(Message));
                // DTD processing is prohibited and no resolver is set, so a stanza containing a
                // DTD throws on reading and ends up in the catch below.
                XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (TextReader reader = new StringReader(xmppMessageStanza))
                using (XmlReader xmlReader = XmlReader.Create(reader, readerSettings))
                {
                    xmppMessage = (Message)serializer.Deserialize(xmlReader);
                }

                if (xmppMessage != null)
                {
                    var isGroupChatMsg = xmppMessage.Type == MessageType.groupchat;

                    //check if this is an email invite message
                    var isEmailInvite = xmppMessage.Subject == Strings.Instance.XmppSubjectEmail;

                    string timeStamp = string.Empty;
                    string threadId = string.Empty;
                    // The id of a receipt element when the stanza carries one, otherwise null; it
                    // is passed on to ChatManager unchanged.
                    string receivedId = xmppMessage.Received?.Id;
                    // A stanza without a from JID throws here and is logged by the outer catch.
                    bool isPeopleNearby = xmppMessage.From.Bare == Strings.Instance.XmppElroNiaIqMessagePeopleNearbyJid;
                    string peopleNearbyFromJidBare = string.Empty;
                    string peopleNearbyAvatarUrl = string.Empty;
                    string peopleNearbyUserName = string.Empty;
                    string chatMessageType = xmppMessage.Type.ToString();
                    // Only messages whose subject marks an image have their body run through
                    // ChatUrlManager; all other bodies pass through as received.
                    string chatMessageBody =
                        xmppMessage.Subject == Strings.Instance.XmppSubjectImage
                        ?
                        ChatUrlManager.Instance.TryAddElroNiaDomainToImageUrl(xmppMessage.Body)
                        :
                        xmppMessage.Body;

                    // The timestamp source is chosen in priority order: group chat uses the MUC
                    // message time, an email invite uses the local time of receipt, and anything
                    // else uses the stanza's own time tag.
                    if (isGroupChatMsg)
                    {
                        timeStamp = GetMucMessageTime(xmppMessage);
                    }
                    else if (isEmailInvite)
                    {
                        timeStamp = TimeStampManager.Instance.GetCurrentTimeStamp();
                    }
                    else
                    {
                        timeStamp = xmppMessage.GetTag("time");
                    }

                    // People-nearby messages take avatar and sender JID from custom tags and are
                    // forced to non-group. This happens after the timestamp was chosen, so a
                    // groupchat-typed one keeps the MUC time.
                    if (isPeopleNearby)
                    {
                        peopleNearbyAvatarUrl = xmppMessage.GetTag("avatarurl");
                        peopleNearbyFromJidBare = xmppMessage.GetTag("jid");

                        isGroupChatMsg = false;
                    }

                    // Any stanza with a nick tag fills GroupChatDisplayName, not only
                    // people-nearby ones.
                    if (xmppMessage.HasTag("nick"))
                    {
                        peopleNearbyUserName = xmppMessage.GetTag("nick");
                    }

                    if(xmppMessage.HasTag("thread"))
                    {
                        threadId = xmppMessage.GetTag("thread");
                    }

                    var newChatMsg = new ChatMessage
                    {
                        id = 0,
                        FromJidFull = xmppMessage.From,
                        FromJidBare = xmppMessage.From.Bare,
                        FromJidUser = xmppMessage.From.User,
                        FromJidResource = xmppMessage.From.Resource,
                        FromJidServer = xmppMessage.From.Server,
                        ToJidFull = xmppMessage.To,
                        ToJidBare = xmppMessage.To.Bare,
                        ToJidUser = xmppMessage.To.User,
                        ToJidServer = xmppMessage.To.Server,
                        Subject = xmppMessage.Subject,
                        Message = chatMessageBody,
                        TimeStamp = timeStamp,
                        MessageReceived = !sentBySelf,
                        MessageSent = sentBySelf,
                        XmppMessageId = xmppMessage.Id,
                        IsGroupChatMessage = isGroupChatMsg,
                        IsEmail = isEmailInvite,
                        GroupChatDisplayName = peopleNearbyUserName,
                        AvatarUrl = peopleNearbyAvatarUrl,
                        PeopleNearbyJid = peopleNearbyFromJidBare,
                        ThreadId = threadId
                    };


                    // Only the state of self-sent messages is set here; received ones keep the
                    // model's default NetworkState.
                    if (sentBySelf)
                    {
                        newChatMsg.NetworkState = NetworkState.SentToServer;
                    }

                    // Server time is always computed and passed to ChatManager. It is stored on
                    // the message only for group messages with a non-blank value, which excludes
                    // people-nearby messages since their group flag was cleared above.
                    string serverTime = GetGroupChatMessageServerTime(xmppMessage);
                    if (newChatMsg.IsGroupChatMessage && !string.IsNullOrWhiteSpace(serverTime))
                    {
                        newChatMsg.GroupChatServerTime = serverTime;
                    }

                    ChatManager.Instance.OnMessageReceived(newChatMsg, chatMessageType, receivedId, serverTime, false);
                }
                else
                {
                    Elronia.Managers.LogManager.Instance.Log("XMPPHelper - MessageReceivedAsString WARNING: Error parsing message XMPP XML");
                }
            }
            catch (Exception ex)
            {
                Elronia.Managers.LogManager.Instance.Log($"XMPPHelper - MessageReceivedAsString ERROR: {ex.ToString()}");
            }
        }

        private void _mucManager_OnDeclineInvite(object sender, MessageEventArgs e)
        {
        }

        /// <summary>
        /// Handles a room invite. It asks the server whether the room exists, and only then joins
        /// it using the user's local JID part as nickname. If no local room has that bare JID, it
        /// creates one, stores it and registers membership through the API. Failures inside the
        /// existence callback are swallowed without logging.
        /// </summary>
        private void _mucManager_OnInvite(object sender, MessageEventArgs e)
        {
            Jid roomjid;
            try
            {
                roomjid = e.Message.From;
                var from = e.Message.XMucUser.Value;

                //create local chat room if we dont have a room with this jid
                MUC_DoesGroupExist(roomjid, (s2, e2) =>
                {
                    try
                    {
                        //confirm room exists on server first
                        if (e2.GroupExists)
                        {
                            // The join happens before the local-room check, so an invite to a room
                            // already stored locally still rejoins it.
                            MUC_JoinMucRoom(roomjid, App.User.JidUser, new DateTime(1970, 1, 1), 0);

                            string currentTimeStamp = TimeStampManager.Instance.GetCurrentTimeStamp();

                            // Local rooms are matched on the bare JID from the disco reply, not
                            // the invite's From value.
                            var existingRoom = ChatManager.Instance.ChatRooms.Where(x => x.FriendJidBare == e2.RoomJid).FirstOrDefault();

                            //create a local room
                            if (existingRoom == null)
                            {
                                var newLocalRoom = new ChatRoom
                                {
                                    IsGroupChat = true,
                                    IsGroupChatOwner = false,
                                    RoomName = e2.RoomName,
                                    MyJidBare = App.User.JidBare,
                                    FriendJidBare = e2.RoomJid,
                                    LatestMessage = "",
                                    LatestMessageTime = "",
                                    id = 0,
                                    RoomImageUrl = "",
                                    RoomImageFilePath = ""
                                };


                                // A result above zero is taken as a successful insert, and only
                                // then is the server membership registered below.
                                var addChatRoomResult = App.ElroniaDB.AddChatRoom(newLocalRoom);

                                // The in-memory chat list is updated whatever the insert returned.
                                ChatManager.Instance.UpdateChatRoom(newLocalRoom, false, false, false);

                                //if local room was added to chatrooms collection
                                if (addChatRoomResult > 0)
                                {
                                    //also join the room through the API so the membership is registered on the server
                                    JoinOneRoomThroughAPI(roomjid);
                                }
                            }
                        }
                    }
                    catch (Exception) { }
                });
            }
            catch(Exception ex)
            {
                Elronia.Managers.LogManager.Instance.Log($"XMPPHelper - _mucManager_OnInvite ERROR: {ex.Message}");
            }
        }

        /// <summary>
        /// Marshals handling onto the UI thread. Only the first item of the event's first items
        /// element is passed to HandlePubSubItem, together with its node. Any further items are
        /// ignored, and a first element that is not a pubsub event fails the cast silently.
        /// </summary>
        private void _pubSubManager_OnEvent(object sender, MessageEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    Matrix.Xmpp.PubSub.Event.Items items = ((Matrix.Xmpp.PubSub.Event.Event)e.Message.FirstElement).Items;
                    string node = items.Node;

                    Matrix.Xmpp.PubSub.Event.Item item = ((Matrix.Xmpp.PubSub.Event.Event)e.Message.FirstElement).Items.FirstElement as Matrix.Xmpp.PubSub.Event.Item;
                    if (item != null)
                    {
                        HandlePubSubItem(node, item);
                    }
                }
                catch (Exception) { }
            });
        }

        /// <summary>
        /// Fetches display profiles for a room's members by sending a get IQ with the room JID to
        /// the profiles service. Only a result-type reply is read, and children without a jid
        /// attribute are skipped. When offline the callback is never invoked, unlike the archive
        /// methods.
        /// </summary>
        public void MUC_GetGroupChatProfiles(string roomJid, EventHandler<List<JidAndUsernameEventArgs>> callback)
        {
            if (_state == XMPPState.Online)
            {
                try
                {
                    Matrix.Xmpp.Client.Iq getGroupChatProfilesIq = new Matrix.Xmpp.Client.Iq
                    {
                        Type = IqType.get,
                        Id = TimeStampManager.Instance.GetCurrentTimeStamp(),
                        To = Strings.Instance.XmppElroNiaIqGroupChatProfilesJid,
                        From = App.User.JidBare
                    };

                    Matrix.Xml.XmppXElement getGroupChatProfilesEl = new Matrix.Xml.XmppXElement(Strings.Instance.XmppElroNiaIqGroupChatProfilesXMLNS, Strings.Instance.XmppElroNiaIqGroupChatProfilesElement);
                    getGroupChatProfilesEl.SetAttributeValue("jid", roomJid);
                    getGroupChatProfilesIq.Add(getGroupChatProfilesEl);

                    _xmppClient.IqFilter.SendIq(getGroupChatProfilesIq, (s, e) =>
                    {
                        List<JidAndUsernameEventArgs> groupChatProfiles = new List<JidAndUsernameEventArgs>();
                        try
                        {
                            if (e.Iq != null && e.Iq.Type == IqType.result)
                            {
                                var queryEl = e.Iq.Query;
                                if (queryEl != null)
                                {
                                    // The reply's children are walked through NextNode, each
                                    // treated as one profile element.
                                    for (XElement element = queryEl.FirstElement; element != null; element = (XElement)element.NextNode)
                                    {
                                        var jid = element.Attribute("jid")?.Value;
                                        var avatarUrl = element.Attribute("avatarurl")?.Value;
                                        var name = element.Attribute("name")?.Value;
                                        if (!string.IsNullOrWhiteSpace(jid))
                                        {
                                            groupChatProfiles.Add(new JidAndUsernameEventArgs
                                            {
                                                Jid = jid,
                                                AvatarUrl = avatarUrl,
                                                Name = string.IsNullOrWhiteSpace(name) ? jid.Split('@')[0] : name
                                            });
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Elronia.Managers.LogManager.Instance.Log($"XMPPHelper - MUC_GetGroupChatProfiles callback ERROR: {ex.Message}");
                        }

                        callback?.Invoke(this, groupChatProfiles);
                    });
                }
                catch (Exception ex)
                {
                    Elronia.Managers.LogManager.Instance.Log($"XMPPHelper - MUC_GetGroupChatProfiles ERROR: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Lists server rooms by sending a get IQ with a query in the rooms namespace and no to
        /// address. Each reply child that has both jid and name becomes a two-element array, index
        /// 0 the JID and index 1 the name. Error replies give an empty list, and when offline the
        /// callback is never invoked.
        /// </summary>
        public void MUC_GetAllRooms(EventHandler<List<string[]>> callback)
        {
            if (_state == XMPPState.Online)
            {
                try
                {
                    Matrix.Xmpp.Client.Iq getAllRoomsIq = new Matrix.Xmpp.Client.Iq
                    {
                        Type =  IqType.get,
                        From = App.User.JidBare,
                        Id = Strings.Instance.XmppElroNiaIqRoomsId,
                        Query = new Matrix.Xml.XmppXElement(Strings.Instance.XmppElroNiaIqRoomsXMLNS, "query")
                    };

                    _xmppClient.IqFilter.SendIq(getAllRoomsIq, (s, e) =>
                    {
                        var allRooms = new List<string[]>();
                        try
                        {
                            if (e.Iq != null && e.Iq.Type == IqType.result)
                            {
                                var queryEl = e.Iq.Query;
                                if(queryEl != null)
                                {
                                    for (XElement element = queryEl.FirstElement; element != null; element = (XElement)element.NextNode)
                                    {
                                        if(element.Attribute("jid") != null && element.Attribute("name") != null)
                                        {
                                            var jid = element.Attribute("jid").Value;
                                            var name = element.Attribute("name").Value;
                                            allRooms.Add(new string[] { jid, name });
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Elronia.Managers.LogManager.Instance.Log($"XMPPHelper - GetAllRooms callback ERROR: {ex.Message}");
                        }

                        callback?.Invoke(this, allRooms);
                    });
                }
                catch (Exception ex)
                {
                    Elronia.Managers.LogManager.Instance.Log($"XMPPHelper - GetAllRooms ERROR: {ex.Message}");
                }
            }
        }

        //roomJid must be in bare JID form
        public void MUC_DoesGroupExist(string roomJid, EventHandler<GroupChatExistsEventArgs> callback)
        {
            // When offline, nothing is sent and the callback is never called, so a caller such as
            // the invite handler simply stops.
            if (_state == XMPPState.Online)
            {
                try
                {
                    // A disco#info query to the room answers both questions at once: an error
                    // reply means the room is missing, and a result carries its identity.
                    _discoManager.DiscoverInformation(roomJid, (s, e) =>
                    {
                        try
                        {
                            var defaultLocalRoomName = AppResources.GroupChat;

                            //if iq type == error, room doesn't exist, otherwise it exists,
                            //error type example: <error code="404" type="cancel"><item-not-found xmlns="urn:ietf:params:xml:ns:xmpp-stanzas" /></error>
                            var infoEl = e.Iq.Element<Info>();
                            if (infoEl != null)
                            {
                                var identityEl = infoEl.Element<Matrix.Xmpp.Disco.Identity>();
                                if (identityEl != null)
                                {
                                    // Only the first character of the separator string is used to
                                    // split, and the text before it becomes the room name. For
                                    // example, a separator beginning with ';' turns Team;abc into
                                    // Team.
                                    defaultLocalRoomName = identityEl.Name.Split(Strings.Instance.XmppGroupInfoSeparator.ToCharArray()[0])[0];
                                }
                            }

                            // GroupExists is true only for a result reply. RoomJid is the bare
                            // form of the reply's sender; if the reply has no from, this throws,
                            // is logged and the callback is skipped.
                            callback?.Invoke(this, new GroupChatExistsEventArgs
                            {
                                GroupExists = e.Iq.Type == IqType.result,
                                RoomJid = e.Iq.From.Bare,
                                RoomName = defaultLocalRoomName
                            });
                        }
                        catch (Exception ex)
                        {
                            Elronia.Managers.LogManager.Instance.Log($"XMPPHelper - DoesGroupExist callback ERROR: {ex.Message}");
                        }
                    });

                    // Counted once per disco request sent from here; not counted if
                    // DiscoverInformation throws.
                    _outboundCount += 1;
                }
                catch (Exception ex)
                {
                    Elronia.Managers.LogManager.Instance.Log($"XMPPHelper - DoesGroupExist ERROR: {ex.Message}");
                }
            }
        }
    }
}
