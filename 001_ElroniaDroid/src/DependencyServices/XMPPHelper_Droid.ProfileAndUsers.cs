/*
 * Handles the profile and contact side of the XMPP connection. Incoming unavailable presences
 * update contact online state or drop group chats we were removed from. vCards are published and
 * requested, and vCard and roster replies are parsed into app managers and the shared _rosterList.
 * Custom IQs handle push registration, username and user lookups, login/logout times and email
 * verification. Most public methods silently return unless _state is Connected, send through
 * _xmppClient (IqFilter.SendIq with a reply callback, or a plain Send), and log exceptions instead
 * of rethrowing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Acr.UserDialogs;
using EvriRiaAppServer;
using Matrix;
using Matrix.Net;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Base;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Roster;
using Matrix.Xmpp.Vcard;
using Newtonsoft.Json;
using SQLite;
using Elronia.Droid.DependencyServices;
using Elronia.Droid.Helpers;
using Elronia.Helpers;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Models.EventArgs;
using Elronia.Models.Json;
using Elronia.Resx;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace Elronia.Droid.DependencyServices
{
	public partial class XMPPHelper_Droid : IXMPPHelper
	{
		/// <summary>
		/// A known contact matched by bare JID is marked offline, and if it is the partner of the
		/// open chat the page subtitle is refreshed. Presences from anyone else are only inspected
		/// when their resource equals our own user part, which in a multi-user chat means the
		/// presence is about our own occupant.
		/// </summary>
		void _presenceManager_OnUnavailablePresence (object sender, PresenceEventArgs e)
		{
			try
			{
				// Matching on the bare JID means a presence from any resource of the contact marks
				// the whole contact offline.
				var knownContact = FriendManager.Instance.ContactList.Where(x => x.BareJid == e.Presence.From.Bare)?.FirstOrDefault();
				if (knownContact != null)
				{
					knownContact.IsOnline = false;

					if(ChatManager.Instance.CurrentChatRoom != null && knownContact.BareJid == ChatManager.Instance.CurrentChatRoom.FriendJidBare)
					{
						// The last-seen value is built from the device's local clock at the moment
						// the presence arrives, not from a time carried in the stanza.
						ChatManager.Instance.UpdateChatPageSubtitle(TimeStampManager.Instance.GetLastSeenTime((DateTime.Now).ToString()));
					}
				}
                else if (e.Presence.From.Resource == App.User.JidUser)
                {
                    CheckIfWeWereRemovedFromGroupChat(e);
                }
			}
			catch (Exception ex)
			{
                LogManager.Instance.Log("XMPPHelper - OnUnavailablePresence ERROR: " + ex.Message);
			}
		}

		/// <summary>
		/// Deletes the local chat room when the presence's MUC user item has affiliation "none"
		/// (the caller checked that the presence is our own nick's). Any other affiliation, a
		/// missing item or an unknown room leaves local state untouched. Errors are logged, never
		/// rethrown.
		/// </summary>
		void CheckIfWeWereRemovedFromGroupChat(PresenceEventArgs e)
        {
            try
            {
                // Only the muc#user item child is examined; a presence without a MucUser element
                // or without an item leaves the room untouched.
                var element = e.Presence.MucUser?.Element(XName.Get("item", "http://jabber.org/protocol/muc#user"));
                if (element != null)
                {
                    // Only affiliation "none" deletes the room. An occupant leaving with member,
                    // admin or owner affiliation keeps the local room.
                    if (element?.Attribute("affiliation")?.Value == "none")
                    {
                        // The room is looked up by the bare room JID (room@service), i.e. the
                        // sender without the nick part.
                        var roomToLeave = App.ElroniaDB.GetChatRoomByJidBare(e.Presence.From.Bare);
                        if (roomToLeave != null)
                        {
                            ChatManager.Instance.DeleteChatRoom(roomToLeave);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("XMPPHelper - CheckIfWeWereRemovedFromGroupChat ERROR: " + ex.Message);
            }
        }

        #region IXMPPHelper implementation

        public void PublishVCard(string avatarUrl, string displayName, string email, string bio)
		{
			// When not connected nothing is queued and the caller gets no signal that the publish
			// was skipped.
			if (_state != XMPPState.Connected)
				return;

			try
			{
				// DateTime.ToString() without a format uses the current culture, so the stored
				// text depends on the device locale.
				string currentTimeStamp = DateTime.UtcNow.ToString();
                VcardIq viq = new VcardIq
                {
                    Type = IqType.Set,
                    From = App.User.JidBare
                };
                // The avatar URL is stored with the app domain stripped where possible.
                // CheckForUpdatedProfileFromIq adds it back on read, so these two helpers must
                // stay symmetric.
                viq.Vcard.AddTag(Strings.Instance.XmppTagAvatarUrl, ChatUrlManager.Instance.TryRemoveElroNiaDomainFromImageUrl(avatarUrl));
                // Every publish also refreshes the last-activity tag, so publishing doubles as an
                // activity stamp readable by others.
                viq.Vcard.AddTag(Strings.Instance.XmppTagLastActivityUtc, currentTimeStamp);
                viq.Vcard.AddTag(Strings.Instance.XmppTagLastAvatarSaveUtc, App.User.LastAvatarSaveTimeStampUtc);
                viq.Vcard.AddTag(Strings.Instance.XmppTagBio, bio);
                viq.Vcard.Nickname = displayName;
                viq.Vcard.AddEmail(new Email(email));
				// Only an error reply is acted on; a result reply needs no handling. The alert is
				// marshalled to the main thread because page UI calls must run there.
				_xmppClient.IqFilter.SendIq(viq, (s, e) =>
				{
					try
					{
						if (e.Iq.Type == IqType.Error)
						{
							LogManager.Instance.Log("XMPPHelper - PublishVCard Callback, IQ returned an ERROR response");
							Device.BeginInvokeOnMainThread(async () =>
							{
								await Application.Current.MainPage.DisplayAlert(AppResources.Error, "VCard error", "OK");
							});
						}
					}
					catch (Exception)
					{
					    LogManager.Instance.Log("XMPPHelper - PublishVCard Callback ERROR");
					}
				});
				// Counted as soon as the IQ is handed to the filter, regardless of the reply.
				_outboundCount++;
			}
			catch (Exception)
			{
			    LogManager.Instance.Log("XMPPHelper - PublishVCard ERROR");
			}
		}

		public void RequestVCard(string bareJid)
		{
			if (_state != XMPPState.Connected)
				return;

            // The get is addressed to the contact's bare JID; the reply is parsed by
            // CheckForUpdatedProfileFromIq, which also decides whether it is our own vCard.
            VcardIq viq = new VcardIq
            {
                Type = IqType.Get,
                From = App.User.JidBare,
                To = bareJid
            };
			try
			{
				_xmppClient.IqFilter.SendIq(viq, (s, e) =>
				{
                    if (e.Iq == null)
                    {
                        return;
                    }

                    // Parsing and the resulting profile handling run on a pool thread rather than
                    // in the IQ callback. Error replies are filtered inside
                    // CheckForUpdatedProfileFromIq.
                    Task.Run(() => CheckForUpdatedProfileFromIq(e.Iq));
				});

				_outboundCount++;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// async void makes this fire-and-forget: callers cannot await it, and any exception inside
		/// is caught and logged here. The request body is the serialized joinroom object wrapped as
		/// {"join": ...}.
		/// </summary>
		async void JoinOneRoomThroughAPI(Jid roomjid)
		{
			try
			{
				ElroniaAPI api = new ElroniaAPI();
				joinroom join = new joinroom
				{
					apikey = Strings.Instance.ElroNiaApiKey,
					phonenumber = App.User.JidUser,
					roomjidstr = roomjid.ToString()
				};
				string joinstr = JsonConvert.SerializeObject(join);
				string s = await api.CallFunction("JoinOneRoom", "{\"join\":" + joinstr + "}", 15);
				s.Equals(api.Error);
			}
			catch (Exception ex)
			{
                LogManager.Instance.Log("XMPPHelper - JoinOneRoomThroughAPI ERROR: " + ex.Message);
			}
		}

        /// <summary>
        /// Returns the room picture as base64 text, or "" when the API reports an error, the
        /// faceurl is blank, the download yields nothing, or anything throws. It never returns
        /// null.
        /// </summary>
        async Task<string> GetRoomFaceUrlAsBase64String(Jid roomjid)
		{
			try
			{
				ElroniaAPI api = new ElroniaAPI();
                geturl roomFacebook = new geturl
                {
                    apikey = Strings.Instance.ElroNiaApiKey,
                    roomjidstr = roomjid.ToString()
                };
                string roomFacebookStr = JsonConvert.SerializeObject(roomFacebook);
				string s = await api.CallFunction("GetRoomFaceurl", "{\"geturl\":" + roomFacebookStr + "}", 15);
				if (!s.Equals(api.Error))
				{
					GetRoomFaceurl_Result facebook = JsonConvert.DeserializeObject<GetRoomFaceurl_Result>(s);

                    var facebookBase64 = "";
                    if (!string.IsNullOrWhiteSpace(facebook.GetRoomFaceurlResult.faceurl))
                    {
                        // The faceurl is treated as relative and joined with a slash, e.g. faceurl
                        // "img/r1.png" becomes ElroniaApiUrl + "/img/r1.png".
                        facebookBase64 = DependencyService.Get<IImageManager>().DownloadImageToBase64String(Strings.Instance.ElroniaApiUrl + "/" + facebook.GetRoomFaceurlResult.faceurl);
                    }

					return string.IsNullOrWhiteSpace(facebookBase64) ? "" : facebookBase64;
                }
                else
                {
                    return "";
                }
			}
			catch (Exception ex)
			{
                LogManager.Instance.Log("XMPPHelper - GetRoomFaceUrlAsBase64String ERROR: " + ex.ToString());
                return "";
			}
		}

		/// <summary>
		/// Handles roster pushes (type set) only. Each RosterItem sibling is visited in order. A
		/// JID not yet in _rosterList is added as offline with its subscription and ask, while an
		/// existing entry only has its subscription replaced, keeping its online state and ask
		/// value.
		/// </summary>
		void CheckForUpdatedRosterFromIq (Iq iq)
		{
			try
			{
				if (iq.Type == IqType.Set)
				{
					var responsematrix = iq.Element<Matrix.Xmpp.Roster.Roster>();
					if (responsematrix != null)
					{
						var itemmatrix = responsematrix.Element<RosterItem>();
						while (itemmatrix != null)
						{
							RosterUserOnlineStatus rosuseronstatus = _rosterList.Where(x=>x.Jid.Bare == itemmatrix.Jid.Bare)?.FirstOrDefault();
							if(rosuseronstatus == null)
							{
								_rosterList.Add(new RosterUserOnlineStatus{ 
									IsOnline = false,
									Jid = itemmatrix.Jid,
									XMPPSubscription = itemmatrix.Subscription,
									XmppAsk = itemmatrix.Ask,
								});
							}
                            else
                            {
                                rosuseronstatus.XMPPSubscription = itemmatrix.Subscription;
                            }
							// The walk ends when NextNode is null. The cast relies on every
							// sibling of the first item being a RosterItem.
							itemmatrix = (RosterItem)itemmatrix.NextNode;
						}
					}
				}
			}
			catch (Exception ex)
			{
			    LogManager.Instance.Log("XMPPHelper - CheckForUpdatedRosterFromIq ERROR: " + ex.Message);
			}
		}

		/// <summary>
		/// Turns a vCard reply into profile fields. Replies that are missing, have no sender, carry
		/// an error or lack a vCard element are dropped. Each custom tag defaults to "" when
		/// absent, and the result is routed to the own-profile or contact handler by comparing bare
		/// JIDs.
		/// </summary>
		void CheckForUpdatedProfileFromIq (Iq iq)
		{
		    try
		    {
		        if (iq == null || iq.From == null || iq.Error != null)
		        {
		            return;
		        }
                Matrix.Xmpp.Vcard.Vcard vcard = iq.Element<Matrix.Xmpp.Vcard.Vcard>();
                if (vcard == null)
                {
                    return;
                }
		        var tjid = iq.From.Bare;

		        var nickname = string.Empty;
		        var avatarUrl = string.Empty;
		        var lastActivityUtc = string.Empty;
		        var lastAvatarSaveUtc = string.Empty;
		        var bio = string.Empty;

		        nickname = vcard.Nickname;

		        if (vcard.HasTag(Strings.Instance.XmppTagAvatarUrl))
		        {
		            avatarUrl = vcard.GetTag(Strings.Instance.XmppTagAvatarUrl);
		            if (!string.IsNullOrWhiteSpace(avatarUrl))
		            {
		                // Reverses the domain stripping done in PublishVCard; a blank URL is left
		                // as "" rather than turned into a bare domain.
		                avatarUrl = ChatUrlManager.Instance.TryAddElroNiaDomainToImageUrl(avatarUrl);
		            }
		        }
		        if (vcard.HasTag(Strings.Instance.XmppTagBio))
		        {
		            bio = vcard.GetTag(Strings.Instance.XmppTagBio);
		        }
		        if (vcard.HasTag(Strings.Instance.XmppTagLastActivityUtc))
		        {
		            lastActivityUtc = vcard.GetTag(Strings.Instance.XmppTagLastActivityUtc);
		        }
		        if (vcard.HasTag(Strings.Instance.XmppTagLastAvatarSaveUtc))
		        {
		            lastAvatarSaveUtc = vcard.GetTag(Strings.Instance.XmppTagLastAvatarSaveUtc);
		        }

		        if (tjid == App.User.JidBare)
		        {
		            XmppVCardHelper.HandleOwnVCardReceived(tjid, nickname, avatarUrl, lastActivityUtc, lastAvatarSaveUtc, bio);
		        }
		        else
		        {
		            XmppVCardHelper.HandleVCardReceived(tjid, nickname, avatarUrl, lastActivityUtc, lastAvatarSaveUtc, bio);
		        }
		    }
		    catch (Exception ex)
		    {
                LogManager.Instance.Log("XMPPHelper - CheckForUpdatedProfileFromIq ERROR: " + ex.Message);
		    }
		}

		/// <summary>
		/// Sends a presence subscription request at most once per known contact and never to room
		/// JIDs. Afterwards the contact's flag is saved, and a placeholder roster entry is added so
		/// later presence and roster updates have an entry to update.
		/// </summary>
		public void Subscribe (string jid)
		{
			if (_state != XMPPState.Connected)
				return;

			try
			{
				var contact = FriendManager.Instance.ContactList.Where(x => x.BareJid == jid)?.FirstOrDefault();
				// An unknown JID (no contact) is not blocked here, so repeated calls for it send
				// repeated requests.
				if (contact != null && contact.HasAlreadySentSubscriptionRequest)
				{
					return;
				}
				// This is a substring test: any JID containing the multi-user chat domain text is
				// treated as a room and skipped.
				if (jid.Contains(Strings.Instance.ElroniaMucDomainName))
				{
					return;
				}
				
				_presenceManager.Subscribe(jid);
				_outboundCount++;

				if (contact != null)
				{
					// The flag is set and persisted only after _presenceManager.Subscribe returned
					// without throwing.
					contact.HasAlreadySentSubscriptionRequest = true;
					App.ElroniaDB.AddElroniaContact(contact, false);
				}

				// The placeholder starts with Subscription.None; a later server roster push
				// updates it through CheckForUpdatedRosterFromIq.
				if (_rosterList.Where(x=>x.Jid.Bare == jid)?.FirstOrDefault() == null)
				{
					_rosterList.Add (new RosterUserOnlineStatus { 
						Jid = jid, 
						IsOnline = false, 
						XMPPSubscription = Subscription.None, 
						XmppAsk = Ask.None });
				}
			}
			catch (Exception ex)
			{
			    LogManager.Instance.Log("XMPPHelper - Subscribe ERROR: " + ex.Message);
			}
		}
		/// <summary>
		/// Only the unsubscribe presence is sent; _rosterList and the contact's
		/// HasAlreadySentSubscriptionRequest flag are left as they are.
		/// </summary>
		public void Unsubscribe (string jid)
		{
			if (_state != XMPPState.Connected)
				return;

			try
			{
				_presenceManager.Unsubscribe(jid);
				_outboundCount++;
			}
			catch (Exception ex)
			{
			    LogManager.Instance.Log("XMPPHelper - Unsubscribe ERROR: " + ex.Message);
			}
		}

		/// <summary>
		/// Sends the push registration only when connected, credentials are set and registration
		/// has not been flagged yet.
		/// </summary>
		public void RegisterDeviceForPushNotifications ()
		{
			try
			{
                if (_state == XMPPState.Connected && PushNotificationManager.Instance.DidSetPushCredentials && !PushNotificationManager.Instance.DidSuccessfullyRegister)
                {
                    XmppXElement iq = new XmppXElement("iq");

                    iq.SetAttribute("type", "set");
                    iq.SetAttribute("to", PushNotificationManager.Instance.TigasePushComponentJid);
                    iq.SetAttribute("from", App.User.JidBare);

                    XmppXElement xmlRegister = new XmppXElement(Strings.Instance.XmppElroNiaIqRegisterPushXMLNS, Strings.Instance.XmppElroNiaIqRegisterPushElement);
                    xmlRegister.SetAttribute("provider", PushNotificationManager.Instance.ProviderName);
                    // The provider name goes in an attribute and the registration id is the
                    // element's text content.
                    xmlRegister.Value = PushNotificationManager.Instance.RegistrationId;

                    iq.Add(xmlRegister);

                    _xmppClient.Send(iq);
                    _outboundCount++;

                    // The flag is set as soon as the stanza is sent, not on a server reply, so
                    // later calls return without sending while it stays true.
                    PushNotificationManager.Instance.DidSuccessfullyRegister = true;

                    LogManager.Instance.Log("XMPPHelper - Sent Device Registration");
                }
			}
			catch (Exception ex)
			{
			    LogManager.Instance.Log("XMPPHelper - RegisterDeviceForPushNotifications ERROR: " + ex.Message);
			}
		}

		public void UpdateEmail(string oldEmail)
		{

		}

		/// <summary>
		/// Asks the server for one JID's last login and logout times. The callback is skipped
		/// entirely when not connected or when jid is blank. Otherwise it fires once a reply
		/// arrives, with null fields if the reply is missing, not a result, or has no child item;
		/// only the first child is read.
		/// </summary>
		public void GetLoginAndLogoutTimes(string jid, EventHandler<LoginLogoutTimeEventArgs> callback)
		{
			if (_state != XMPPState.Connected)
				return;
			try
			{
				if (string.IsNullOrWhiteSpace(jid))
				{
					return;
				}
				// The current timestamp serves as the IQ id that matches the reply to this
				// callback.
				string timeStamp = TimeStampManager.Instance.GetCurrentTimeStamp();
                Iq getTimes = new Iq
                {
                    Type = IqType.Get,
                    Id = timeStamp,
                    Query = new XmppXElement(Strings.Instance.XmppElroNiaIqLoginLogoutTimeXMLNS, "query")
                };

                XElement usernameItem = new XElement (XName.Get ("item"));
				usernameItem.SetAttributeValue (XName.Get ("jid"), jid);

				getTimes.Query.Add(usernameItem);

				_xmppClient.IqFilter.SendIq(getTimes, (s, e) =>
				{
					LoginLogoutTimeEventArgs args = new LoginLogoutTimeEventArgs();
					try
					{
						if (e.Iq != null && e.Iq.Type == IqType.Result)
						{
                            var tempQuery = e.Iq.Query;
                            if (tempQuery != null)
                            {
                                var queryItem = tempQuery.FirstElement;
                                if(queryItem != null)
                                {
                                    args.Jid = queryItem.Attribute("jid")?.Value;
                                    args.LastLogin = queryItem.Attribute("last_login")?.Value;
                                    args.LastLogout = queryItem.Attribute("last_logout")?.Value;
                                }
                            }
						}
					}
					catch (Exception ex)
					{
					    LogManager.Instance.Log("XMPPHelper - GetUsernames callback ERROR: " + ex.Message);
					}

					// Invoked outside the try so a parse failure still delivers the empty args
					// instead of leaving the caller waiting.
					callback?.Invoke(this, args);
				});
			}
			catch (Exception ex)
			{
			    LogManager.Instance.Log("XMPPHelper - GetLoginAndLogoutTimes ERROR: " + ex.Message);
			}
		}

		/// <summary>
		/// Looks up display names for up to 200 JIDs in a single IQ. Over the limit a toast is
		/// shown and the callback never fires. Each child of the reply becomes one Jid/Name pair in
		/// reply order, with null for a missing attribute, and an error reply yields an empty list.
		/// </summary>
		public void GetUsernames (List<string> jids, EventHandler<List<JidAndUsernameEventArgs>> callback)
		{
			if (_state != XMPPState.Connected)
				return;
			try
			{
				if (jids.Count > 200)
				{
				    DeviceControlManager.Instance.ShowToast(AppResources.Error + ": xh-gu (> 200)", 2);
					return;
				}

                string timeStamp = TimeStampManager.Instance.GetCurrentTimeStamp();
                Iq getUsernames = new Iq
                {
                    Type = IqType.Get,
                    Id = timeStamp,
                    Query = new XmppXElement(Strings.Instance.XmppElroNiaIqGetUsernamesXMLNS, "query")
                };

                foreach (string jid in jids) {
					XElement usernameItem = new XElement (XName.Get ("item"));
					usernameItem.SetAttributeValue (XName.Get ("jid"), jid);

					getUsernames.Query.Add (usernameItem);
				}

				_xmppClient.IqFilter.SendIq (getUsernames, (s, e) =>
					{
						List<JidAndUsernameEventArgs> args = new List<JidAndUsernameEventArgs> ();
						try
						{
							if (e.Iq != null && e.Iq.Type == IqType.Result)
							{
								var firstItem = e.Iq.Query;
								if (firstItem != null)
								{

									// Each sibling is cast to XElement, so the loop expects the
									// query's children to be elements only; it stops at the last
									// child when NextNode is null.
									for (var elem = firstItem.FirstElement; elem != null; elem = (XElement)elem.NextNode)
									{
										// retrieve username from response and put it into a eventargs
										var jid = elem.Attribute ("jid")?.Value;
                                        var username = elem.Attribute ("name")?.Value;

										args.Add (new JidAndUsernameEventArgs () { Jid = jid, Name = username });
									}
								}
							}
						}
						catch (Exception ex)
						{
						    LogManager.Instance.Log("XMPPHelper - GetUsernames callback ERROR: " + ex.Message);
						}

						callback?.Invoke(this, args);
					});
			}
			catch (Exception ex)
			{
				LogManager.Instance.Log("XMPPHelper - GetUsernames ERROR: " + ex.Message);
			}
		}
		
		/// <summary>
		/// Asks the server which of up to 200 contacts are app users, sending one item per
		/// contact's bare JID. The callback receives the jid attribute of every child in the reply
		/// (null where it is missing), or an empty list on an error reply or parse failure.
		/// </summary>
		public void CheckForElroNiaUsers (List<ElroniaContact> contactsToCheck, EventHandler<List<string>> callback)
		{
			if (_state != XMPPState.Connected)
				return;

			try
			{
			    if (contactsToCheck.Count > 200)
		        {
		            DeviceControlManager.Instance.ShowToast(AppResources.Error + ": xh-cftu (> 200)", 2);
		            return;
		        }
                // Unlike the other lookups, the id is a fixed string rather than a timestamp, so
                // concurrent checks share the same IQ id.
                Iq elroNiaIq = new Iq
                {
                    Type = IqType.Get,
                    Id = Strings.Instance.XmppElroNiaIqCheckElroNiaUsersId,
                    Query = new XmppXElement(Strings.Instance.XmppElroNiaIqCheckElroNiaUsersXMLNS, "query")
                };

                foreach (ElroniaContact contact in contactsToCheck) {
					XElement usernameItem = new XElement (XName.Get ("item"));
					usernameItem.SetAttributeValue (XName.Get ("jid"), contact.BareJid);

					elroNiaIq.Query.Add (usernameItem);
				}

				_xmppClient.IqFilter.SendIq (elroNiaIq, (s, e) =>
					{
						List<string> args = new List<string> ();
						try
						{
							if (e.Iq != null && e.Iq.Type == IqType.Result)
							{
								var firstItem = e.Iq.Query;
								if (firstItem != null)
								{
									for (var elem = firstItem.FirstElement; elem != null; elem = (XElement)elem.NextNode)
									{
										var elroniaUser = elem.Attribute ("jid")?.Value;
										args.Add (elroniaUser);
									}
								}
							}
						}
						catch (Exception ex)
						{
						    LogManager.Instance.Log("XMPPHelper - CheckForElroNiaUsers callback ERROR: " + ex.Message);
                        }
						callback?.Invoke(this, args);
					});
			}
			catch (Exception ex)
			{
				LogManager.Instance.Log("XMPPHelper - CheckForElroNiaUsers ERROR: " + ex.ToString());
			}
		}

		/// <summary>
		/// Fire-and-forget: the name is sent as element text with no reply handler and no
		/// recipient, so in XMPP the server handles it on behalf of our own account.
		/// </summary>
		public void SetPushNotificationName(string name)
		{
			if (_state != XMPPState.Connected)
				return;
			try
			{
				XmppXElement iq = new XmppXElement("iq");

				iq.SetAttribute("type", "set");
				iq.SetAttribute("from", App.User.JidBare);

				XmppXElement xmlPushName = new XmppXElement(Strings.Instance.XmppElroNiaIqSetPushNameXMLNS, Strings.Instance.XmppElroNiaIqSetPushNameElement);
				xmlPushName.Value = name;

				iq.Add(xmlPushName);

				_xmppClient.Send(iq);
			}
			catch (Exception ex)
			{
			    LogManager.Instance.Log("XMPPHelper - SetPushNotificationName ERROR: " + ex.Message);
			}
		}

		/// <summary>
		/// Sends the email with verified="false"; the empty callback means the reply, including an
		/// error, is ignored.
		/// </summary>
		public void RequestSpreadVerificationEmail(string email)
		{
			if (_state != XMPPState.Connected)
				return;
			try
			{
                Iq spreadIq = new Iq
                {
                    Type = IqType.Set,
                    Id = TimeStampManager.Instance.GetCurrentTimeStamp(),
                    To = Strings.Instance.XmppElroNiaIqVerifyEmailJid,
                    From = App.User.JidBare
                };
                XmppXElement queryEmail = new XmppXElement(Strings.Instance.XmppElroNiaIqVerifyEmailXMLNS, Strings.Instance.XmppElroNiaIqVerifyEmailElement);
				queryEmail.SetAttributeValue(XName.Get("email"), email);
				queryEmail.SetAttributeValue(XName.Get("verified"), "false");
				spreadIq.Add(queryEmail);

				_xmppClient.IqFilter.SendIq(spreadIq, (s, e) =>
				{
				});
			}
			catch (Exception ex)
			{
			    LogManager.Instance.Log("XMPPHelper - RequestSpreadVerificationEmail ERROR: " + ex.Message);
			}
		}

		/// <summary>
		/// The callback receives true only when the reply is a result whose first query child has
		/// isverified exactly equal to "true". Any other value, an error reply or a parse failure
		/// gives false, and nothing fires when not connected.
		/// </summary>
		public void CheckIfEmailIsVerified(string email, System.EventHandler<bool> callback)
		{
			if (_state != XMPPState.Connected)
				return;
			try
			{
                Iq checkIq = new Iq
                {
                    Type = IqType.Get,
                    Id = TimeStampManager.Instance.GetCurrentTimeStamp(),
                    To = Strings.Instance.XmppElroNiaIqVerifyEmailJid,
                    From = App.User.JidBare
                };
                XmppXElement queryCheckEmail = new XmppXElement(Strings.Instance.XmppElroNiaIqVerifyEmailXMLNS, Strings.Instance.XmppElroNiaIqVerifyEmailElement);
				queryCheckEmail.SetAttributeValue(XName.Get("email"), email);
				// The checkifisverified attribute tells the same verify-email endpoint used by
				// RequestSpreadVerificationEmail to report status instead of sending a
				// verification mail.
				queryCheckEmail.SetAttributeValue(XName.Get("checkifisverified"), "true");
				checkIq.Add(queryCheckEmail);

				_xmppClient.IqFilter.SendIq(checkIq, (s, e) =>
				{
					bool isVerified = false;
					try
					{
						if (e.Iq != null && e.Iq.Type == IqType.Result)
						{
							isVerified = e.Iq.Query?.FirstElement?.Attribute("isverified")?.Value == "true"; 
						}
					}
					catch (Exception ex)
					{
					    LogManager.Instance.Log("XMPPHelper - CheckIfEmailIsVerified callback ERROR: " + ex.Message);
					}

					callback?.Invoke(this, isVerified);
				});
			}
			catch (Exception ex)
			{
			    LogManager.Instance.Log("XMPPHelper - CheckIfEmailIsVerified ERROR: " + ex.Message);
			}
		}

		#endregion
	}
}
