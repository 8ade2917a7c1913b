/*
 * Manages multi-user chat rooms over the XMPP connection: creating and configuring rooms, joining
 * with a history limit, inviting contacts, changing or removing affiliations, listing members,
 * leaving, destroying, renaming, and rejoining every room stored locally. Each public operation
 * first checks that _state is Connected and otherwise returns without doing or reporting anything.
 * Results arrive asynchronously, through caller callbacks or the MucCreated and MucCreationFailed
 * events. Configuration changes follow one pattern: request the room's current form, copy each
 * field into a new submit form with chosen overrides, make sure three privacy fields are present,
 * then submit. Most sends also increment the shared _outboundCount. The file ends with helpers
 * that translate affiliation and roster subscription enums between the app's types and the
 * library's types.
 */
using Android.Net;
using Matrix;
using Matrix.Xmpp;
using Matrix.Xmpp.Base;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Muc;
using Matrix.Xmpp.Muc.Admin;
using Matrix.Xmpp.Muc.User;
using Matrix.Xmpp.XData;
using Matrix.Xml;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using Command = Xamarin.Forms.Command;
using Device = Xamarin.Forms.Device;
using Environment = System.Environment;
using MailKit.Net.Imap;
using MailKit;
using MimeKit.Text;
using MimeKit;
using MailKit.Search;
using MailKit.Net.Smtp;
using Plugin.Connectivity;
using Android.App;

namespace Elronia.Droid.DependencyServices
{
    using Data = Matrix.Xmpp.XData.Data;

    public partial class XMPPHelper_Droid : Interfaces.IXMPPHelper
    {
        #region MUC (Multi-User Chat)
        /* https://xmpp.org/extensions/xep-0045.html */

        public void MUC_CreateMucRoom(string roomName, string roomJid, string timeStamp)
        {
            LogManager.Instance.Log("XMPPHelper - CreateMucRoom called");

            // When not connected, neither event is raised and nothing is logged, so the caller
            // gets no result at all.
            if (_state == XMPPState.Connected)
            {
                try
                {
                    // The string converts implicitly to a Jid, and this one value is used for the
                    // join, the configuration request, the submit and the "from" entry of the
                    // created-room event.
                    Jid room = roomJid;
                    // In multi-user chat a room is created when its first occupant enters it, so
                    // the join is sent before the configuration is requested. The user's JID value
                    // is the nickname, and the 1970 epoch with maxStanzas left at 0 asks for all
                    // history since then.
                    MUC_JoinMucRoom(room, App.User.JidUser, new DateTime(1970, 1, 1, 0, 0, 0, 0));
                    // The handler runs later, when the server answers, and by then the try block
                    // below has already finished.
                    _mucManager.RequestRoomConfiguration(room, (s, e) =>
                    {
                        Matrix.Xmpp.Client.Iq iq = e.Iq;

                        // A missing or non-result answer raises MucCreationFailed with a null
                        // argument, and the room is left unconfigured.
                        if (iq != null && iq.Type.Equals(IqType.Result))
                        {
                            Data srcFormData = iq.Query.Element<Data>();

                            // A new submit form is built instead of sending the received one back.
                            // Each field carries over only its Var and values, so server-side
                            // types and labels are not resubmitted.
                            Data data = new Data { Type = FormType.Submit };
                            // These flags record whether the server's form already had the three
                            // privacy fields, so that they are appended only when missing and
                            // never added twice.
                            bool membersListDefined = false;
                            bool whoIsDefined = false;
                            bool anonymityDefined = false;

                            foreach (Field field in srcFormData.GetFields())
                            {
                                Field f = new Field();
                                f.Var = field.Var;

                                // Overrides for a normal group: the given name, an empty
                                // description, a persistent room, subject changes, invites and
                                // members-only turned on, and 10 messages of history.
                                switch (field.Var)
                                {
                                    case "muc#roomconfig_roomname": f.AddValue(roomName); break;
                                    case "muc#roomconfig_roomdesc": f.AddValue(""); break;
                                    case "muc#roomconfig_persistentroom": f.AddValue(true); break;
                                    case "muc#roomconfig_changesubject": f.AddValue(true); break;
                                    case "muc#roomconfig_allowinvites": f.AddValue(true); break;
                                    case "muc#roomconfig_membersonly": f.AddValue(true); break;
                                    case "muc#maxhistoryfetch": f.AddValue("10"); break;
                                    case "muc#roomconfig_getmemberlist": membersListDefined = true; f.AddValue("visitor"); break;
                                    case "muc#roomconfig_whois": whoIsDefined = true; f.AddValue("anyone"); break;
                                    case "muc#roomconfig_anonymity": anonymityDefined = true; f.AddValue("nonanonymous"); break;

                                    // Any field without an override keeps every value the server
                                    // sent; a field that had no values is submitted empty.
                                    default: f.AddValues(field.GetValues().ToArray()); break;
                                }

                                data.AddField(f);
                            }

                            // Whatever the server offered, the submitted form always ends up with
                            // getmemberlist "visitor", whois "anyone" and anonymity
                            // "nonanonymous".
                            if (!membersListDefined)
                            {
                                Field f = new Field { Var = "muc#roomconfig_getmemberlist", Value = "visitor" };
                                data.AddField(f);
                            }

                            if (!whoIsDefined)
                            {
                                Field f = new Field { Var = "muc#roomconfig_whois", Value = "anyone" };
                                data.AddField(f);
                            }

                            if (!anonymityDefined)
                            {
                                Field f = new Field { Var = "muc#roomconfig_anonymity", Value = "nonanonymous" };
                                data.AddField(f);
                            }
                            _mucManager.SubmitRoomConfiguration(room, data, (s2, e2) =>
                            {
                                if (e2.Iq != null && e2.Iq.Type.Equals(IqType.Result))
                                {
                                    LogManager.Instance.Log("XMPPHelper - Successfully configured the room");

                                    // The payload keys are "from" for the room JID, "reason" for
                                    // the display name and "body" for "i", the same body that
                                    // MUC_InviteUserToMucRoom puts on invitations.
                                    Dictionary<string, string> createdRoomDetails = new Dictionary<string, string>();

                                    createdRoomDetails.Add("from", room);
                                    createdRoomDetails.Add("reason", roomName);
                                    createdRoomDetails.Add("body", "i");

                                    MucCreated?.Invoke(this, createdRoomDetails);
                                }
                                else
                                {
                                    MucCreationFailed?.Invoke(this, null);

                                    LogManager.Instance.Log("XMPPHelper - Error configuring the room");
                                }
                            });

                            // This runs inside the request handler, after the increment at 138. A
                            // full creation adds 3 in total: join, configuration request and
                            // submit.
                            _outboundCount++;
                        }
                        else
                        {
                            MucCreationFailed?.Invoke(this, null);
                        }
                    });

                    _outboundCount++;
                }
                catch (Exception ex)
                {
                    // Only exceptions thrown while sending land here. They are logged but raise no
                    // MucCreationFailed, unlike a rejected request or submit.
                    LogManager.Instance.Log("XMPPHelper - Error creating room.\n\n" + ex.Message);
                }
            }
        }

        public void MUC_JoinMucRoom(string roomJid, string nickName, DateTime since, int maxStanzas = 0)
        {
            if (_state == XMPPState.Connected)
            {
                try
                {
                    // A positive maxStanzas asks for that many past stanzas and ignores since.
                    // Zero or less asks for everything after since. For example, 20 fetches the
                    // last 20 messages, while 0 with a 1970 date fetches the full stored history.
                    var history = (maxStanzas <= 0) ? new History { Since = since } : new History { MaxStanzas = maxStanzas };
                    // The empty string is passed as the room password.
                    _mucManager.EnterRoom(roomJid, nickName, "", history);
                    _outboundCount++;
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("XMPPHelper - JoinMucRoom ERROR: " + ex.Message);
                }
            }
        }

        private void MUC_CreatePeopleNearbyRoom(Jid roomJid)
        {
            // This logs the same text as MUC_CreateMucRoom, so the log cannot tell the two apart.
            LogManager.Instance.Log("XMPPHelper - CreateMucRoom called");

            if (_state == XMPPState.Connected)
            {
                try
                {
                    MUC_JoinMucRoom(roomJid, App.User.JidUser, new DateTime(1970, 1, 1, 0, 0, 0, 0));
                    // Unlike MUC_CreateMucRoom, a failed configuration request raises no event and
                    // has no else branch.
                    _mucManager.RequestRoomConfiguration(roomJid, (s, e) =>
                    {
                        Matrix.Xmpp.Client.Iq iq = e.Iq;

                        if (iq != null && iq.Type.Equals(IqType.Result))
                        {
                            Data srcFormData = iq.Query.Element<Data>();

                            Data data = new Data { Type = FormType.Submit };
                            bool membersListDefined = false;
                            bool whoIsDefined = false;
                            bool anonymityDefined = false;

                            foreach (Field field in srcFormData.GetFields())
                            {
                                Field f = new Field();
                                f.Var = field.Var;

                                switch (field.Var)
                                {
                                    // Overrides for a temporary open room: a fixed name, no
                                    // persistence, no subject changes, no invites, not
                                    // members-only, and no history.
                                    case "muc#roomconfig_roomname": f.AddValue("People Nearby"); break;
                                    case "muc#roomconfig_roomdesc": f.AddValue(""); break;
                                    case "muc#roomconfig_persistentroom": f.AddValue(false); break;
                                    case "muc#roomconfig_changesubject": f.AddValue(false); break;
                                    case "muc#roomconfig_allowinvites": f.AddValue(false); break;
                                    case "muc#roomconfig_membersonly": f.AddValue(false); break;
                                    case "muc#maxhistoryfetch": f.AddValue("0"); break;
                                    case "muc#roomconfig_getmemberlist": membersListDefined = true; f.AddValue("visitor"); break;
                                    case "muc#roomconfig_whois": whoIsDefined = true; f.AddValue("anyone"); break;
                                    case "muc#roomconfig_anonymity": anonymityDefined = true; f.AddValue("nonanonymous"); break;

                                    default: f.AddValues(field.GetValues().ToArray()); break;
                                }

                                data.AddField(f);
                            }

                            if (!membersListDefined)
                            {
                                Field f = new Field { Var = "muc#roomconfig_getmemberlist", Value = "visitor" };
                                data.AddField(f);
                            }

                            if (!whoIsDefined)
                            {
                                Field f = new Field { Var = "muc#roomconfig_whois", Value = "anyone" };
                                data.AddField(f);
                            }

                            if (!anonymityDefined)
                            {
                                Field f = new Field { Var = "muc#roomconfig_anonymity", Value = "nonanonymous" };
                                data.AddField(f);
                            }

                            // The submit result is not checked; the empty handler ignores both
                            // success and failure.
                            _mucManager.SubmitRoomConfiguration(roomJid, data, (s2, e2) =>
                            {
                            });

                            _outboundCount++;
                        }
                    });

                    _outboundCount++;
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("XMPPHelper - Error creating room." + ex.Message);
                }
            }
        }

        /// <param name="to">Users to invite</param>
        /// <param name="room">Room with JID user@muc.domain.com</param>
        public void MUC_InviteUserToMucRoom(object[] to, object room, string reason)
        {
            if (_state == XMPPState.Connected)
            {
                try
                {
                    // The room must be a string, or the cast throws and the whole invitation is
                    // logged and dropped.
                    Jid roomJid = (string)room;

                    // One message is sent per contact, so inviting three contacts sends three
                    // separate stanzas.
                    for (var i = 0; i < to.Length; i++)
                    {
                        // The message is addressed to the room, not to the invitee; under the
                        // multi-user chat standard the room forwards the enclosed invite element
                        // to the user named in iv.To.
                        Matrix.Xmpp.Client.Message invite = new Matrix.Xmpp.Client.Message();
                        invite.To = roomJid;
                        invite.XMucUser = new Matrix.Xmpp.Muc.User.X();

                        Matrix.Xmpp.Muc.User.Invite iv = new Matrix.Xmpp.Muc.User.Invite();
                        // Every element of "to" must be a ElroniaContact. Any other type throws,
                        // and the catch stops the loop, so later contacts get no invitation.
                        iv.To = ((ElroniaContact)to[i]).BareJid;
                        iv.Reason = reason;
                        invite.XMucUser.AddInvite(iv);
                        invite.Body = "i";
                        // These sends go straight through _xmppClient and do not change
                        // _outboundCount.
                        _xmppClient.Send(invite);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("XMPPHelper - InviteUserToMucRoom ERROR: " + ex.Message);
                }
            }
        }

        public void MUC_ChangeMemberAffiliation(string roomJid, string bareJid, MucAffiliation newAffiliation, EventHandler<bool> callback)
        {
            if (_state == XMPPState.Connected)
            {
                try
                {
                    // Outcast is mapped to None by MUC_MucAffiliationToXmppAffiliation. The
                    // nickname is the text before the first '@' of bareJid, or the whole string
                    // when there is none. The callback gets true only when a result IQ comes back,
                    // so a missing IQ gives false.
                    _mucManager.ChangeAffiliation(MUC_MucAffiliationToXmppAffiliation(newAffiliation), roomJid, bareJid, bareJid.Split('@')[0], "No reason given", (s, e) =>
                    {
                        callback?.Invoke(this, e.Iq?.Type == IqType.Result);
                    });
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("XMPPHelper - ChangeMemberAffiliation ERROR: " + ex.Message);
                }
            }
        }

        public void MUC_GetMucRoomMembers(string roomJid, EventHandler<List<MucMember>> callback)
        {
            if (_state == XMPPState.Connected)
            {
                // This list is shared by all three nested handlers. It is filled in the order
                // owners, admins, members, and handed to the callback only after the last answer
                // arrives.
                List<MucMember> memberList = new List<MucMember>();

                // Each list request is sent only after the previous one answers, so if any answer
                // never arrives the callback is never invoked. A failed step adds an empty list
                // and the chain continues.
                _mucManager.RequestOwnerList(roomJid, (s1, e1) =>
                {
                    memberList.AddRange(MUC_PopulateMemberList(roomJid, e1.Iq));
                    _mucManager.RequestAdminList(roomJid, (s2, e2) =>
                    {
                        memberList.AddRange(MUC_PopulateMemberList(roomJid, e2.Iq));
                        _mucManager.RequestMemberList(roomJid, (s3, e3) =>
                        {
                            memberList.AddRange(MUC_PopulateMemberList(roomJid, e3.Iq));
                            callback?.Invoke(this, memberList);
                        });

                        _outboundCount++;
                    });

                    _outboundCount++;
                });

                // This counts the owner request. The admin and member requests are counted inside
                // the handlers when those requests are sent.
                _outboundCount++;
            }
        }

        public void MUC_RemoveFromMucRoom(string roomJid, string bareJid, EventHandler<bool> callback)
        {
            if (_state == XMPPState.Connected)
            {
                try
                {
                    // Setting the affiliation to None removes the user from the room's lists. The
                    // nickname is the user part of the JID, and the reason is the localized
                    // removal text.
                    _mucManager.ChangeAffiliation(Affiliation.None, roomJid, bareJid, ((Jid)bareJid).User, Strings.Instance.XmppMucRemoved, (s, e) =>
                    {
                        callback?.Invoke(this, e.Iq?.Type == IqType.Result);
                    });

                    _outboundCount++;
                }
                catch (Exception ex)
                {
                    // A sending failure is shown to the user as an alert on the main thread, and
                    // the callback is not invoked.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.UnableToRemoveUser, "OK");
                    });
                }
            }
        }

        public void MUC_LeaveMucRoom(string roomJid, EventHandler<bool> callback)
        {
            if (_state == XMPPState.Connected)
            {
                try
                {
                    // The nickname given here has to match the one used to enter; every join in
                    // this file uses App.User.JidUser.
                    _mucManager.ExitRoom(roomJid, App.User.JidUser);
                    _outboundCount++;

                    // true is reported as soon as the exit presence is sent, without waiting for
                    // any server reply; false is never passed.
                    callback?.Invoke(this, true);
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("XMPPHelper - LeaveMucRoom ERROR: " + ex.Message);
                }
            }
        }

        public void MUC_DeleteMucRoom(string roomJid, EventHandler<bool> callback)
        {
            LogManager.Instance.Log("XMPPHelper - Delete MUC room called");

            if (_state == XMPPState.Connected)
            {
                try
                {
                    // The callback receives true only when the server confirms the destruction
                    // with a result IQ.
                    _mucManager.DestroyRoom(roomJid, (s, e) =>
                    {
                        callback?.Invoke(this, e.Iq?.Type == IqType.Result);
                    });

                    _outboundCount++;
                }
                catch (Exception ex)
                {
                    // The exception is logged without its message, and the callback is not
                    // invoked, so the caller waits without an answer.
                    LogManager.Instance.Log("XMPPHelper - Error Deleting MUC room");
                }
            }
        }

        /// <summary>
        /// Sends group stanza with new name for a group.
        /// </summary>
        /// <param name="callback">Returns true if successful</param>
        public void MUC_UpdateRoomName(string roomJid, string avatarUrl, string groupName, EventHandler<bool> callback)
        {
            if (_state == XMPPState.Connected)
            {
                try
                {
                    // This uses the same request-copy-submit flow as room creation, but the
                    // description field is not overridden, so it keeps the server's current value.
                    _mucManager.RequestRoomConfiguration(roomJid, (s, e) =>
                    {
                        Matrix.Xmpp.Client.Iq iq = e.Iq;

                        if (iq != null && iq.Type.Equals(IqType.Result))
                        {
                            Data srcFormData = iq.Query.Element<Data>();

                            Data data = new Data { Type = FormType.Submit };
                            bool membersListDefined = false;
                            bool whoIsDefined = false;
                            bool anonymityDefined = false;

                            foreach (Field field in srcFormData.GetFields())
                            {
                                Field f = new Field();
                                f.Var = field.Var;

                                switch (field.Var)
                                {
                                    // The room name stores both the group name and the avatar: for
                                    // groupName "Team" it becomes "Team", then the separator
                                    // string, then the avatar URL after
                                    // TryRemoveElroNiaDomainFromImageUrl has been applied.
                                    case "muc#roomconfig_roomname": f.AddValue(String.Format("{0}{1}{2}", groupName, Strings.Instance.XmppGroupInfoSeparator, ChatUrlManager.Instance.TryRemoveElroNiaDomainFromImageUrl(avatarUrl))); break;
                                    case "muc#roomconfig_persistentroom": f.AddValue(true); break;
                                    case "muc#roomconfig_changesubject": f.AddValue(true); break;
                                    case "muc#roomconfig_allowinvites": f.AddValue(true); break;
                                    case "muc#roomconfig_membersonly": f.AddValue(true); break;
                                    case "muc#maxhistoryfetch": f.AddValue("10"); break;
                                    case "muc#roomconfig_getmemberlist": membersListDefined = true; f.AddValue("visitor"); break;
                                    case "muc#roomconfig_whois": whoIsDefined = true; f.AddValue("anyone"); break;
                                    case "muc#roomconfig_anonymity": anonymityDefined = true; f.AddValue("nonanonymous"); break;

                                    default: f.AddValues(field.GetValues().ToArray()); break;
                                }

                                data.AddField(f);
                            }

                            if (!membersListDefined)
                            {
                                Field f = new Field { Var = "muc#roomconfig_getmemberlist", Value = "visitor" };
                                data.AddField(f);
                            }

                            if (!whoIsDefined)
                            {
                                Field f = new Field { Var = "muc#roomconfig_whois", Value = "anyone" };
                                data.AddField(f);
                            }

                            if (!anonymityDefined)
                            {
                                Field f = new Field { Var = "muc#roomconfig_anonymity", Value = "nonanonymous" };
                                data.AddField(f);
                            }
                            _mucManager.SubmitRoomConfiguration(roomJid, data, (s2, e2) =>
                            {
                                // A failed submit or a missing IQ gives false, the same answer as
                                // a failed configuration request.
                                callback?.Invoke(this, e2.Iq?.Type == IqType.Result);
                            });

                            _outboundCount++;
                        }
                        else
                        {
                            callback?.Invoke(this, false);
                        }
                    });

                    _outboundCount++;
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("XMPPHelper - MUC_UpdateRoomName ERROR: " + ex.Message);
                }
            }
        }

        public void MUC_RequestRoomInformation(string roomJid, EventHandler<string> callback)
        {
            if (_state == XMPPState.Connected)
            {
                try
                {
                    // Discovery info is requested for the room, and the handler reads the name of
                    // its first identity.
                    _discoManager.DiscoverInformation(roomJid, (s, e) =>
                    {
                        // This inner try is needed because the handler runs after the outer try
                        // has returned, so exceptions here would not reach the outer catch.
                        try
                        {
                            // If the reply has no info or no identity, the callback is never
                            // invoked.
                            var info = e.Iq.Element<Matrix.Xmpp.Disco.Info>();

                            if (info != null)
                            {
                                var identity = info.Element<Matrix.Xmpp.Disco.Identity>();

                                if (identity != null)
                                {
                                    //return Name
                                    callback?.Invoke(this, identity.Name);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Instance.Log("XMPPHelper - DOesGroupExist callback ERROR: " + ex.Message);
                        }
                    });

                    _outboundCount++;
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("XMPPHelper - RequestRoomInformation ERROR: " + ex.Message);
                }
            }
        }

        private void MUC_EnterAllMucRooms()
        {
            if (_state == XMPPState.Connected)
            {
                try
                {
                    // Every locally stored room is rejoined in turn, with a since time worked out
                    // from that room's saved timestamps.
                    var mucRooms = App.ElroniaDB.GetMucRooms();

                    foreach (var room in mucRooms)
                    {
                        string latestGroupChatMessageServerTime = room.LatestGroupChatMessageServerTime;
                        string latestMessageTime = room.LatestMessageTime;

                        bool groupChatMessageServerTimeExists = !string.IsNullOrWhiteSpace(latestGroupChatMessageServerTime);
                        bool latestMessageTimeExists = !string.IsNullOrWhiteSpace(latestMessageTime);

                        DateTime since;

                        // The server timestamp has priority, and one second is added so the last
                        // message already stored is not fetched again.
                        if (groupChatMessageServerTimeExists)
                        {
                            since = TimeStampManager.Instance.XmppServerTimeToDateTime(latestGroupChatMessageServerTime).AddSeconds(1);
                        }
                        else if (latestMessageTimeExists)
                        {
                            // The local time is read as milliseconds since 1970, and one day
                            // (86400000 ms) is subtracted. For example, "1700000000000" gives a
                            // since time 24 hours before that instant. A value that is not numeric
                            // makes double.Parse throw; the catch sits outside the loop, so later
                            // rooms are not joined.
                            since = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddMilliseconds(double.Parse(latestMessageTime) - 86400000);
                        }
                        else
                        {
                            // With no saved times the join asks for history from 1970, which means
                            // the whole available history.
                            since = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                        }

                        // maxStanzas keeps its default of 0, so the since time chosen above is
                        // what controls the history.
                        MUC_JoinMucRoom(room.FriendJidBare, App.User.JidUser, since);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("XMPPHelper - EnterAllMucRooms ERROR: " + ex.Message);
                }
            }
        }

        private void MUC_CheckIfShouldDeleteChatRoom(Matrix.Xmpp.Client.Presence presence)
        {
            try
            {
                // This presence is a room destruction notification
                if (presence.MucUser.Destroy != null)
                {
                    // Room to destroy
                    Jid roomBeingDestroyed = presence.From.Bare;

                    // Only a room that also exists in the local database is deleted; otherwise the
                    // notification is ignored.
                    ChatRoom chatRoom = App.ElroniaDB.GetChatRoomByJidBare(roomBeingDestroyed);
                    
                    if (chatRoom != null)
                    {
                        Elronia.Managers.ChatManager.Instance.DeleteChatRoom(chatRoom);
                    }
                }
            }
            catch (Exception exception)
            {
                LogManager.Instance.Log("XMPPHelper - ERROR DELETING GROUP CHAT ROOM: " + exception.Message);
            }
        }

        /// <summary>
        /// Turns an affiliation-list reply into members. A null or non-result IQ, or a reply
        /// without an admin query, gives an empty list.
        /// </summary>
        private List<MucMember> MUC_PopulateMemberList(string roomJid, Matrix.Xmpp.Client.Iq iq)
        {
            List<MucMember> memberList = new List<MucMember>();

            try
            {
                if (iq.Type == IqType.Result)
                {
                    AdminQuery adminQuery = iq.Element<AdminQuery>();

                    if (adminQuery != null)
                    {
                        // The loop starts at the first item and follows sibling nodes. It stops at
                        // the end or at the first item without a Jid, which drops that item and
                        // all the ones after it.
                        Matrix.Xmpp.Muc.Admin.Item item = adminQuery.Element<Matrix.Xmpp.Muc.Admin.Item>();

                        while (item != null && item.Jid != null)
                        {
                            memberList.Add(new MucMember()
                            {
                                BareJid = item.Jid,
                                Affiliation = MucMember.StringToMucAffiliationIndex(item.Affiliation.ToString()),
                            });

                            // A sibling that is not an Item makes this cast throw. The catch then
                            // returns whatever members were already collected.
                            item = (Matrix.Xmpp.Muc.Admin.Item)item.NextNode;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("XMPPHelper - PopulateMemberList ERROR: " + ex.Message);
            }

            return memberList;
        }

        /// <summary>
        /// Outcast and any unlisted value map to None, so requesting Outcast removes the
        /// affiliation instead of setting a ban.
        /// </summary>
        private Affiliation MUC_MucAffiliationToXmppAffiliation(MucAffiliation affiliation)
        {
            switch (affiliation)
            {
                case MucAffiliation.Admin: return Affiliation.Admin;
                case MucAffiliation.Member: return Affiliation.Member;
                case MucAffiliation.Moderator: return Affiliation.Moderator;
                case MucAffiliation.Owner: return Affiliation.Owner;
                case MucAffiliation.Outcast: default : return Affiliation.None;
            }
        }

        /// <summary>
        /// None and any unlisted value map to Outcast, so a None read from the server comes back as
        /// Outcast, while the other four values map one-to-one.
        /// </summary>
        private MucAffiliation MUC_XmppAffiliationToMucAffiliation(Affiliation affiliation)
        {
            switch (affiliation)
            {
                case Affiliation.Admin: return MucAffiliation.Admin;
                case Affiliation.Member: return MucAffiliation.Member;
                case Affiliation.Moderator: return MucAffiliation.Moderator;
                case Affiliation.Owner: return MucAffiliation.Owner;
                case Affiliation.None: default: return MucAffiliation.Outcast;
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Each roster subscription state maps to the value of the same name; anything unlisted
        /// falls back to None.
        /// </summary>
        private ElroNiaSubscription SubscriptionToElroNiaSubscription(Matrix.Xmpp.Roster.Subscription subscription)
        {
            switch (subscription)
            {
                case Matrix.Xmpp.Roster.Subscription.Both: return ElroNiaSubscription.Both;
                case Matrix.Xmpp.Roster.Subscription.From: return ElroNiaSubscription.From;
                case Matrix.Xmpp.Roster.Subscription.None: return ElroNiaSubscription.None;
                case Matrix.Xmpp.Roster.Subscription.Remove: return ElroNiaSubscription.Remove;
                case Matrix.Xmpp.Roster.Subscription.To: return ElroNiaSubscription.To;
                default: return ElroNiaSubscription.None; //Should not happen
            }
        }

        /// <summary>
        /// This is the reverse of SubscriptionToElroNiaSubscription; None and any unlisted value
        /// give the library's None.
        /// </summary>
        private Matrix.Xmpp.Roster.Subscription ElroNiaSubscriptionToXmppSubscription(ElroNiaSubscription elroNiaSubscription)
        {
            switch (elroNiaSubscription)
            {
                case ElroNiaSubscription.Both: return Matrix.Xmpp.Roster.Subscription.Both;
                case ElroNiaSubscription.From: return Matrix.Xmpp.Roster.Subscription.From;
                case ElroNiaSubscription.To: return Matrix.Xmpp.Roster.Subscription.To;
                case ElroNiaSubscription.Remove: return Matrix.Xmpp.Roster.Subscription.Remove;
                case ElroNiaSubscription.None: default: return Matrix.Xmpp.Roster.Subscription.None;
            }
        }
        #endregion
    }
}
