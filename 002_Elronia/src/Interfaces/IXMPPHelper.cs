using Plugin.Geolocator.Abstractions;
using Elronia.Models;
using Elronia.Models.EventArgs;
using System;
using System.Collections.Generic;

namespace Elronia.Interfaces
{
    /// <summary>
    /// Chat-server (XMPP) client: connection, messaging, vCards, presence, email verification,
    /// archives and group chat (MUC).
    /// </summary>
    public interface IXMPPHelper
    {
        /// <summary>
        /// Occurs when the <see cref="T:agsXMPP.XmppClientConnection" />
        /// is connecting to the server.
        /// </summary>
        event EventHandler Connecting;

        /// <summary>
        /// Occurs when the <see cref="T:agsXMPP.XmppClientConnection" />
        /// is connected to the server.
        /// </summary>
        event EventHandler Connected;

        /// <summary>
        /// Occurs when the <see cref="T:agsXMPP.XmppClientConnection" /> is
        /// disconnected from the server.
        /// </summary>
        event EventHandler Disconnected;

        /// <summary>
        /// Occurs when something fails when create a MUC.
        /// </summary>
        event EventHandler MucCreationFailed;

        /// <summary>
        /// Occurs when "OfflineList" in <see cref="XMPPState"/> is set to true.
        /// Indicates that historic messages can be retrieved from the server.
        /// </summary>
        event EventHandler CanGetList;

        /// <summary>
        /// Occurs when "RegistrationState.DomainOwner" in <see cref="XMPPState"/> is set to
        /// DomainOwnerEnum.IsDomainOwner or DomainOwnerEnum.IsNotDomainOwner.
        /// </summary>
        event EventHandler IsDomainOwner;

        /// <summary>
        /// Raised when a group chat is created, with string key/value pairs.
        /// </summary>
        event EventHandler<Dictionary<string, string>> MucCreated;
        
        /// <summary>
        /// Sets up the credentials before connecting to the XMPP server.
        /// </summary>
        /// <param name="domain">Domain.</param>
        /// <param name="port">Port.</param>
        /// <param name="username">Phone number.</param>
        /// <param name="password">The password to connect to the server.</param>
        void SetCredentials(string domain, int port, string username, string password);

        /// <summary>
        /// Disconnect from server.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Connect to server and do credential checks.
        /// </summary>
        /// <param name="obj">Object. Unused.</param>
        void Connect(object obj);

        /// <summary>
        /// Sends out an empty message. Could be used for various purposes.
        /// </summary>
        void SendEmptyMessage();

        /// <summary>
        /// Sends a chat message to the specified Bare JID.
        /// Returns a ChatMessage object, with a XmppMessageID attached.
        /// Returns null if the connection is not open.
        /// </summary>
        [Obsolete("TrySendMessage is deprecated. Please use SendMessage instead.")]
        ChatMessage TrySendMessage(ChatMessage chatMessage, Dictionary<string, string> extraTags, bool requestReceipt, bool shouldSendPushNotification, out int outboundStanzaCount, bool isResend = false);

        /// <summary>
        /// Sends a chat message to the specified Bare JID.
        /// </summary>
        void SendMessage(ChatMessage chatMessage, Dictionary<string, string> extraTags, bool requestReceipt, bool shouldSendPushNotification, bool isResend = false);

        /// <summary>
        /// Send Delete message stanza
        /// </summary>
        /// <param name="toJidBare">To jid bare.</param>
        /// <param name="xmppMessageId">Xmpp message identifier.</param>
        void SendDeleteMessage(string toJidBare, string xmppMessageId, bool isGroupChat);

        /// <summary>
        /// Returns true when the connection is established and has not been closed.
        /// </summary>
        bool IsStreamActive();

        /// <summary>
        /// Returns the current XMPP state.
        /// </summary>
        XMPPState GetXMPPState();

        /// <summary>
        /// Checks whether the given bare JID is online.
        /// </summary>
        bool IsUserOnline(string bareJid);

        /// <summary>
        /// Publishes the vCard.
        /// </summary>
        /// <param name="avatarUrl">Avatar URL to be added to vCard. Set to null to not change. Set to empty to delete.</param>
        /// <param name="displayName">Display name to be added to vCard.</param>
        void PublishVCard(string avatarUrl, string displayName, string email, string bio);

        /// <summary>
        /// Requests the specified jid vCard.
        /// </summary>
        void RequestVCard(string bareJid);

        /// <summary>
        /// Subscribes to a user's presence.
        /// </summary>
        /// <param name="bareJid">Bare jid of the user to subscribe to.</param>
        void SubscribeToJid(string bareJid);

        /// <summary>
        /// Unsubscribes from a user's presence.
        /// </summary>
        /// <param name="bareJid">Address.</param>
        void UnsubscribeFromJid(string bareJid);



        /// <summary>
        /// Takes the old email address.
        /// </summary>
        void UpdateEmail(string oldEmail);

        /// <summary>
        /// Registers the device for push notifications.
        /// </summary>
        void RegisterDeviceForPushNotifications();

        /// <summary>
        /// Results arrive through the callback rather than a return value, as with every
        /// callback-taking member below.
        /// </summary>
        void GetLoginAndLogoutTimes(string jid, EventHandler<LoginLogoutTimeEventArgs> callback);

        /// <summary>
        /// Looks up usernames for a list of JIDs.
        /// </summary>
        void GetUsernames(List<string> jids, EventHandler<List<JidAndUsernameEventArgs>> callback);

        /// <summary>
        /// The callback receives a list of strings for the checked contacts.
        /// </summary>
        void CheckForElroNiaUsers(List<ElroniaContact> contactsToCheck, EventHandler<List<string>> callback);

        void SetPushNotificationName(string name);

        /// <summary>
        /// Request verification email
        /// </summary>
        void RequestSpreadVerificationEmail(string email);
        
        /// <summary>
        /// The callback receives whether the email is verified.
        /// </summary>
        void CheckIfEmailIsVerified(string email, EventHandler<bool> callback);

        /// <summary>
        /// Checks the spread email verification.
        /// </summary>
        /// <param name="email">Email.</param>
        /// <param name="verificationCode">Verification code.</param>
        void CheckSpreadEmailVerification(string email, int verificationCode, EventHandler<bool> callback);

        /// <summary>
        /// Saves the confirmed email address.
        /// </summary>
        /// <param name="email">Email.</param>
        void SaveConfirmedEmailAddress(string email, string password);

        /// <summary>
        /// The callback receives whether the email was added.
        /// </summary>
        void AddEmailToElroNiaSpreadSubscription(string email, EventHandler<bool> callback);

        void RemoveEmailFromElroNiaSpreadSubscription(string email, EventHandler<bool> callback);

        /// <summary>
        /// Looks up users by a list of email strings.
        /// </summary>
        void GetUsersByEmailDomains(List<string> emails, EventHandler<List<JidAndUsernameEventArgs>> callback);

        void SetUserEmailVerificationStatus(string email, bool status, EventHandler<bool> callback);

        /// <summary>
        /// The callback receives the recommended friends.
        /// </summary>
        void GetRecommendedFriends(EventHandler<List<RecommendedFriendEventArgs>> callback);

        void GetRecommendedUsers(List<string> emails, EventHandler<List<RecommendedUserEventArgs>> callback);

        /// <summary>
        /// The two flags choose whether people nearby, neighbours, or both are requested.
        /// </summary>
        void GetPeopleNearby(Position location, bool requestPeopleNearby, bool requestNeighbors, EventHandler<List<RecommendedUserEventArgs>> callback);

        void UpdateMessagePeopleNearbyLocation(Position position, EventHandler<bool> callback);

        /// <summary>
        /// Sends a QR hash; the callback receives the result.
        /// </summary>
        void SubmitQRLoginHashToServer(string qrHash, EventHandler<bool> callback);

        void GetAddresses(EventHandler<List<Location>> callback);

        void AddAddress(Location location, EventHandler<bool> callback);

        void RemoveAddress(Location location, EventHandler<bool> callback);

        /// <summary>
        /// Returns at most maxMessagesToReturn messages between the start and end times.
        /// </summary>
        void GetArchivedMessage(string friendJidBare, string startTime, string endTime, EventHandler<List<ChatMessage>> callback, int maxMessagesToReturn);

        /// <summary>
        /// Group archive query for a room, also limited by maxMessagesToReturn.
        /// </summary>
        void GetMucArchivedMessages(string mucRoomJid, string startTime, string endTime, string latestMessageTimestamp, int maxMessagesToReturn, EventHandler<List<ChatMessage>> callback);

        /// <summary>
        /// Messages to sync between the start and end times, limited by the maximum.
        /// </summary>
        void GetMessagesToSync(string startTime, string endTime, EventHandler<List<ChatMessage>> callback, int maxMessagesToReturn);
        /// <summary>
        /// Passes a raw message stanza in as a string. The flag tells whether this client sent it.
        /// </summary>
        void MessageReceivedAsString(string xmppMessageStanza, bool sentBySelf);

        void MUC_GetGroupChatProfiles(string roomJid, EventHandler<List<JidAndUsernameEventArgs>> callback);

        /// <summary>
        /// Each array in the callback describes one room.
        /// </summary>
        void MUC_GetAllRooms(EventHandler<List<string[]>> callback);

        /// <summary>
        /// The callback reports whether the group exists.
        /// </summary>
        void MUC_DoesGroupExist(string roomJid, EventHandler<GroupChatExistsEventArgs> callback);

        /// <summary>
        /// Create a group chat ElroNia (MUC) room.
        /// </summary>
        void MUC_CreateMucRoom(string roomName, string roomJid, string timeStamp);
        /// <summary>
        /// Join a group chat ElroNia (MUC) room.
        /// </summary>
        void MUC_JoinMucRoom(string roomJid, string nickName, DateTime since,int maxStanzas = 10);
        /// <summary>
        /// Invite users to a MUC.
        /// </summary>
        /// <param name="to">To.</param>
        /// <param name="room">Room.</param>
        /// <param name="reason">Reason.</param>
        void MUC_InviteUserToMucRoom(object[] to, object room, string reason);

        /// <summary>
        /// Changes a member's role in a room; the callback reports success.
        /// </summary>
        void MUC_ChangeMemberAffiliation(string roomJid, string bareJid, MucAffiliation newAffiliation, EventHandler<bool> callback);

        void MUC_GetMucRoomMembers(string roomJid, EventHandler<List<MucMember>> callback);

        void MUC_RemoveFromMucRoom(string roomJid, string bareJid, EventHandler<bool> callback);

        void MUC_LeaveMucRoom(string roomJid, EventHandler<bool> callback);

        /// <summary>
        /// Deletes the room; the callback reports success.
        /// </summary>
        void MUC_DeleteMucRoom(string roomJid, EventHandler<bool> callback);

        /// <summary>
        /// Updates the room name and avatar URL.
        /// </summary>
        void MUC_UpdateRoomName(string roomJid, string avatarUrl, string groupName, EventHandler<bool> callback);

        /// <summary>
        /// The callback receives the room information as a string.
        /// </summary>
        void MUC_RequestRoomInformation(string roomJid, EventHandler<string> callback);
    }
}
