/*
 * Keeps the XMPP roster, the local contact list and publish-subscribe nodes in step for the
 * signed-in user. _rosterList is the shared roster snapshot: AddSubscribeesToContactList copies
 * qualifying roster entries that have no contact into the contact list, while
 * AddNewContactsToRoster pushes contacts missing from the roster, or lacking a subscription, back
 * to the server, both on background tasks. The pubsub work runs in response callbacks:
 * SubscribeToAdmin checks existing subscriptions, subscribes if needed and then fetches items,
 * which HandlePubSubItem parses and passes to SubscriptionManager, and CreatePubSubNode checks for
 * the user's own node and creates it. Changes to App.User, the database and the contact list are
 * dispatched to the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Matrix;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Disco;
using Matrix.Xmpp.PubSub;
using Matrix.Xmpp.Roster;
using Matrix.Xmpp.XData;
using MimeKit;
using Elronia.Droid.DependencyServices;
using Elronia.Helpers;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Android.App.Application;
using Subscription = Matrix.Xmpp.Roster.Subscription;

namespace Elronia.Droid.DependencyServices
{
    using Data = Matrix.Xmpp.XData.Data;

    /// <summary>
    /// One roster entry as held in _rosterList: the contact's JID, its presence flag and its XMPP
    /// subscription and ask values.
    /// </summary>
    public class RosterUserOnlineStatus
    {
        public Jid Jid { get; set; }

        /// <summary>
        /// Copied into a new contact's IsOnline when a roster entry is turned into a contact.
        /// </summary>
        public bool IsOnline { get; set; }

        /// <summary>
        /// Both and To are the values treated as an existing subscription when contacts and roster
        /// are reconciled.
        /// </summary>
        public Subscription XMPPSubscription { get; set; }

        public Ask XmppAsk { get; set; }

        public RosterUserOnlineStatus()
        {}
    }

    public partial class XMPPHelper_Droid : IXMPPHelper
    {
        /// <summary>
        /// Method to add xmpp subscriptions to ContactList, used only during registration to make sure that subscriptions are added to contact list in case the retrieval of contacts fail
        /// </summary>
        private void AddSubscribeesToContactList()
        {
            // Cleared before the background task starts, so the flag is already off even if the
            // work below throws.
            _shouldAddSubsToContactList = false;

            Task.Run(() =>
            {
                try
                {
                    List<Models.ElroniaContact> subs = new List<Models.ElroniaContact>();

                    // Add to contact list
                    using (IEnumerator<RosterUserOnlineStatus> contactListEnumerator =
                        _rosterList.Where(x => x.XMPPSubscription == Subscription.Both || x.XMPPSubscription == Subscription.To).GetEnumerator())
                    {
                        while (contactListEnumerator.MoveNext())
                        {
                            RosterUserOnlineStatus rosterItem = contactListEnumerator.Current;

                            // A roster entry is kept only if its user part is non-blank and at
                            // least 7 characters long, its bare JID ends with the configured
                            // domain name, and no contact already has that JID; for example, a
                            // 6-character user part is skipped.
                            if (!string.IsNullOrWhiteSpace(rosterItem.Jid.User) && rosterItem.Jid.User.Length >= 7
                                && !string.IsNullOrWhiteSpace(rosterItem.Jid.Bare)
                                && rosterItem.Jid.Bare.EndsWith(Strings.Instance.ElroniaDomainName)
                                && FriendManager.Instance.ContactList.Where(x => x.BareJid == rosterItem.Jid).FirstOrDefault() == null)
                            {
                                // This contact is not available in the contact list
                                Models.ElroniaContact item = new ElroniaContact
                                {
                                    id = 0,
                                    BareJid = rosterItem.Jid,
                                    DisplayName = rosterItem.Jid.User,
                                    HasAlreadyPerformedElroNiaUserCheck = true,
                                    HasAlreadySentSubscriptionRequest = true,
                                    IsNotElroniaUser = false,
                                    IsOnline = rosterItem.IsOnline,
                                    MobileNumber = rosterItem.Jid.User,
                                    Subscription = SubscriptionToElroNiaSubscription(rosterItem.XMPPSubscription)
                                };
                                // Contacts are only collected here; the database and the shared
                                // contact list are changed later on the main thread. Each one uses
                                // the JID user part as both display name and mobile number, and
                                // its id of 0 is replaced by the database id on insertion.
                                subs.Add(item);
                            }
                        }
                    }

                    // Nothing is dispatched when every qualifying roster entry already has a
                    // contact.
                    if (subs.Count > 0)
                    {
                        // Something wrong, so add in the subscribee to the contact list
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            foreach (Models.ElroniaContact contact in subs)
                            {
                                // The insert comes first so the contact carries its database id
                                // before it joins the shared list; a vCard is then requested for
                                // it.
                                contact.id = App.ElroniaDB.AddElroniaContact(contact, false);
                                FriendManager.Instance.ContactList.Add(contact);
                                RequestVCard(contact.BareJid);
                            }

                            // One update and sort runs after all additions rather than once per
                            // contact.
                            FriendManager.Instance.UpdateAndSortContactList(FriendManager.Instance.ContactList, true);
                        });
                    }
                }
                catch (Exception e)
                {
                    LogManager.Instance.Log($"XMPPHelper - AddSubscribeesToContactList ERROR: {e.Message}");
                }
            });
        }

        /// <summary>
        /// Method to Auto Rejoin previous groupchats
        /// </summary>
        private void AutoRejoinGroupChats()
        {
            // Cleared before App.ShouldRejoinPreviousGroupChats is checked, so the setting ends
            // false whether or not a rejoin happens.
            Settings.AutoRejoinGroupChatsSetting = false; // Reset

            if (App.ShouldRejoinPreviousGroupChats)
            {
                // Rejoin previous group chats
                GroupChatManager.Instance.LoadPreviousGroupChats(20, false, (object s, List<PreviousGroupChatItem> listGroupChats) =>
                {
                    // The callback clears the setting again and then hands the whole loaded list
                    // to the rejoin handler.
                    Settings.AutoRejoinGroupChatsSetting = false;

                    GroupChatManager.Instance.HandleRejoinAllPreviousGroupChats(listGroupChats);
                });
            }
        }

        /// <summary>
        /// Method to add new contacts to Roster
        /// </summary>
        private void AddNewContactsToRoster()
        {
            Task.Run(() =>
            {
                try
                {
                    // Update roster - Add in subscription
                    using (IEnumerator<ElroniaContact> contactListEnumerator = FriendManager.Instance.ContactList.GetEnumerator())
                    {
                        while (contactListEnumerator.MoveNext())
                        {
                            ElroniaContact contact = contactListEnumerator.Current;

                            // Contacts flagged as not app users are never added to the roster or
                            // subscribed.
                            if (!contact.IsNotElroniaUser)
                            {
                                // Get user in roster
                                bool isContactAlreadyAddedToRoster = false;
                                bool hasUserAlreadySubscribedToMyJid = false;

                                // The contact is matched against the roster snapshot by bare JID;
                                // no match means the contact is not in the roster yet.
                                RosterUserOnlineStatus item = _rosterList.Where(o => o.Jid == contact.BareJid).FirstOrDefault();
                                if (item != null)
                                {
                                    isContactAlreadyAddedToRoster = true;

                                    // A subscription counts as already in place when a request was
                                    // sent earlier or the roster shows Both or To; for example, an
                                    // entry with subscription From and no earlier request still
                                    // gets Subscribe below.
                                    hasUserAlreadySubscribedToMyJid = contact.HasAlreadySentSubscriptionRequest || item.XMPPSubscription == Subscription.Both || item.XMPPSubscription == Subscription.To;
                                }

                                if (!isContactAlreadyAddedToRoster)
                                {
                                    // Only contacts absent from the roster are added, so repeated
                                    // runs add no duplicates.
                                    _rosterManager.Add(contact.BareJid); // Add to roster
                                }

                                // This is independent of the roster check, so a contact already in
                                // the roster but without a subscription is still subscribed, and a
                                // newly added one is always subscribed.
                                if (!hasUserAlreadySubscribedToMyJid)
                                {
                                    // Subscribe to buddy if required, otherwise no action taken
                                    Subscribe(contact.BareJid); // Subscribe to me
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LogManager.Instance.Log($"XMPPHelper - AddNewContactsToRoster ERROR: {e.Message}");
                }
            });
        }

        #region PubSub Subscription

        /// <summary>
        /// Method to subscribe to Admin
        /// </summary>
        private void SubscribeToAdmin()
        {
            try
            {
                // Check if subscription to Admin Subscription Node required
                _pubSubManager.RequestAllSubscriptions(Strings.Instance.ElroniaPubSubDomainName, (vs, ves) =>
                {
                    try
                    {
                        bool isSubscribedAlready = false;
                        // The admin node name is the admin number followed by the subscription
                        // node suffix.
                        string node = $"{Strings.Instance.AdminNumber}{Strings.Instance.ElroNiaSubscriptionNode}";

                        // A missing query or subscriptions list leaves isSubscribedAlready false,
                        // so a fresh subscription is attempted.
                        Matrix.Xmpp.PubSub.PubSub queryElement = (Matrix.Xmpp.PubSub.PubSub)ves.Iq.Query;
                        if (queryElement != null && queryElement.Subscriptions != null)
                        {
                            foreach (Matrix.Xmpp.PubSub.Subscription sub in queryElement.Subscriptions.GetSubscriptions())
                            {
                                // Check if subscribed already
                                if (sub.Node == node)
                                {
                                    isSubscribedAlready = true;
                                    break;
                                }
                            }
                        }

                        // Both paths end by setting IsSubscribedToAdmin and saving the user on the
                        // main thread; only the new-subscription path also fetches the node's
                        // items.
                        if (isSubscribedAlready)
                        {
                            // Update DB
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                App.User.IsSubscribedToAdmin = true;
                                App.ElroniaDB.AddUser(App.User);
                            });
                        }
                        else
                        {
                            _pubSubManager.Subscribe(Strings.Instance.ElroniaPubSubDomainName, node, App.User.JidBare, (vs1, ves1) =>
                            {
                                // Only a Result reply counts as success; an error reply leaves the
                                // flag unchanged and fetches nothing.
                                if (ves1.Iq.Type == IqType.Result)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        App.User.IsSubscribedToAdmin = true;
                                        App.ElroniaDB.AddUser(App.User);
                                    });

                                    // Get all PubSub items after subscription
                                    RequestAllPubSubItems(node);
                                }
                            });
                        }
                    }
                    catch (Exception e2)
                    {}
                });
            }
            catch (Exception e)
            {}
        }

        /// <summary>
        /// Method to retrieve all pubsub item
        /// </summary>
        private void RequestAllPubSubItems(string node)
        {
            try
            {
                // All items come back in one reply; the callback walks them as siblings, starting
                // at the first child of the Items element.
                _pubSubManager.RequestAllItems(Strings.Instance.ElroniaPubSubDomainName, node, (s, e) =>
                {
                    try
                    {
                        Matrix.Xmpp.PubSub.PubSub queryElement = (Matrix.Xmpp.PubSub.PubSub)e.Iq.Query;
                        if (queryElement != null)
                        {
                            Matrix.Xmpp.PubSub.Item pubSubItem = (Matrix.Xmpp.PubSub.Item)queryElement.Items.FirstElement;
                            // Each item is handled with the node name so the stored item records
                            // its source node; the loop ends after the last sibling.
                            while (pubSubItem != null)
                            {
                                HandlePubSubItem(node, pubSubItem);
                                pubSubItem = (Matrix.Xmpp.PubSub.Item)pubSubItem.NextNode;
                            }
                        }
                    }
                    catch (Exception e2)
                    {}
                });
            }
            catch (Exception e)
            {}
        }

        /// <summary>
        /// Method to handle pubsub item
        /// </summary>
        private void HandlePubSubItem(string node, XmppXElement itemElement)
        {
            try
            {
                if (itemElement == null) return;
                // Descends while the first child is another element named item, so an item wrapped
                // in further item elements resolves to the innermost one, whose id attribute and
                // children are then read; for example, item > item > title ends on the inner item.
                while (itemElement != null && itemElement.FirstElement != null && itemElement.FirstElement.Name != null && itemElement.FirstElement.Name.LocalName == "item")
                {
                    itemElement = (XmppXElement)itemElement.FirstElement;
                }

                // Get Attribute
                string id = itemElement.GetAttribute("id");

                // Default Values
                string nodeName = AppResources.Subscription;
                // nodeName starts as the localized Subscription resource and is replaced by a
                // nodename child if one is present; the language variants stay empty unless sent.
                string nodeNameEn = string.Empty;
                string nodeNameHk = string.Empty;
                string nodeNameTw = string.Empty;
                string jid = string.Empty;
                // EN
                string titleEn = string.Empty;
                string descriptionEn = string.Empty;
                // HK
                string titleHk = string.Empty;
                string descriptionHk = string.Empty;
                // TW
                string titleTw = string.Empty;
                string descriptionTw = string.Empty;

                // Variables
                string title = string.Empty;
                string description = string.Empty;
                string contentUrl = string.Empty;
                string imageUrl = string.Empty;
                string type = string.Empty;
                string timeStamp = string.Empty;

                // Children are matched by local name only, without regard to namespace; unknown
                // names are skipped and a repeated name keeps its last value.
                foreach (XElement child in itemElement.Elements())
                {
                    switch (child.Name.LocalName)
                    {
                        case "title":
                            title = child.Value;
                            break;

                        case "description":
                            description = child.Value;
                            break;

                        case "titleen":
                            titleEn = child.Value;
                            break;

                        case "descriptionen":
                            descriptionEn = child.Value;
                            break;

                        case "titlehk":
                            titleHk = child.Value;
                            break;

                        case "descriptionhk":
                            descriptionHk = child.Value;
                            break;

                        case "titletw":
                            titleTw = child.Value;
                            break;

                        case "descriptiontw":
                            descriptionTw = child.Value;
                            break;

                        case "contenturl":
                            contentUrl = child.Value;
                            break;

                        case "imageurl":
                            imageUrl = child.Value;
                            break;

                        case "type":
                            type = child.Value;
                            break;

                        case "time":
                            timeStamp = child.Value;
                            break;

                        case "jid":
                            jid = child.Value;
                            break;

                        case "nodename":
                            nodeName = child.Value;
                            break;

                        case "nodenameen":
                            nodeNameEn = child.Value;
                            break;

                        case "nodenamehk":
                            nodeNameHk = child.Value;
                            break;

                        case "nodenametw":
                            nodeNameTw = child.Value;
                            break;
                    }
                }

                // Get Bubble Chat Item Parameters
                if (!string.IsNullOrWhiteSpace(id) && !string.IsNullOrWhiteSpace(title) && !string.IsNullOrWhiteSpace(description) && !string.IsNullOrWhiteSpace(timeStamp))
                {
                    // An item is built only when id, title, description and time are all
                    // non-blank; otherwise it is dropped without a log. type must parse as an
                    // integer, so a missing or non-numeric type throws and the item is dropped by
                    // the catch.
                    PubSubNodeItem item = new PubSubNodeItem
                    {
                        Id = 0,
                        Node = node,
                        ItemId = id,
                        ItemTitle = title,
                        ItemDescription = description,
                        ItemTitleEn = titleEn,
                        ItemDescriptionEn = descriptionEn,
                        ItemTitleHk = titleHk,
                        ItemDescriptionHk = descriptionHk,
                        ItemTitleTw = titleTw,
                        ItemDescriptionTw = descriptionTw,
                        ItemContentUrl = contentUrl,
                        ItemImageUrl = imageUrl,
                        ItemTimeStamp = timeStamp,
                        ItemJid = jid,
                        Type = int.Parse(type)
                    };

                    // Set Node Name - Base on country code - Default on English
                    switch (App.User.CountryCode)
                    {
                        // 852 picks the Hk node name and 886 the Tw name when non-blank, 86 leaves
                        // nodeName unchanged, and any other code uses the En name if present; for
                        // example, 852 with an empty nodenamehk keeps the nodename child or the
                        // resource default.
                        case "852":
                            if (!string.IsNullOrWhiteSpace(nodeNameHk))
                                nodeName = nodeNameHk;
                            break;

                        case "886":
                            if (!string.IsNullOrWhiteSpace(nodeNameTw))
                                nodeName = nodeNameTw;
                            break;

                        case "86":
                            break;

                        default:
                            if (!string.IsNullOrWhiteSpace(nodeNameEn))
                                nodeName = nodeNameEn;
                            break;
                    }

                    // Sent to manager to handle
                    SubscriptionManager.Instance.OnPubSubEventItemReceived(item, nodeName);
                }
            }
            catch (Exception e)
            {}
        }

        /// <summary>
        /// Method to create pubsub node for user
        /// </summary>
        private void CreatePubSubNode()
        {
            try
            {
                // The node name is the user's JID user part plus '-subscription-node'; for
                // example, user 'abc' gives 'abc-subscription-node'.
                string node = $"{App.User.JidUser}-subscription-node";

                // Check if node exist
                Iq iq = new Iq
                {
                    Type = IqType.Get,
                    From = App.User.JidBare,
                    To = Strings.Instance.ElroniaPubSubDomainName,
                    Query = new XmppXElement("http://jabber.org/protocol/disco#info", "query")
                        .SetAttribute("node", node),
                    Id = TimeStampManager.Instance.GetCurrentTimeStamp()
                };

                // A disco#info query on the node shows whether it exists: the reply's query
                // children are scanned and any Identity element counts as proof.
                _xmppClient.IqFilter.SendIq(iq, (sd, evt) =>
                {
                    try
                    {
                        bool isNodeExist = false;
                        // An error reply, a missing query or a reply without an Identity all lead
                        // to creating the node.
                        if (evt.Iq != null && evt.Iq.Type == IqType.Result && evt.Iq.Query != null)
                        {
                            XElement element = evt.Iq.Query.FirstElement;
                            while (element != null)
                            {
                                if (element is Identity)
                                {
                                    isNodeExist = true;
                                    break;
                                }

                                element = (XElement)element.NextNode;
                            }
                        }

                        // Both paths end with IsPubSubNodeCreated set and the user saved on the
                        // main thread, so a later run can see the node is in place.
                        if (isNodeExist)
                        {
                            // Node exist, ignore
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                App.User.IsPubSubNodeCreated = true;
                                App.ElroniaDB.AddUser(App.User);
                            });
                        }
                        else
                        {
                            // Create node
                            Configure configure = new Configure();
                            // The configuration is sent as a submitted data form whose hidden
                            // FORM_TYPE field carries the node_config namespace, followed by the
                            // option fields.
                            Data data = new Data { Type = FormType.Submit };

                            Field formType = new Field
                            {
                                Var = "FORM_TYPE",
                                Type = FieldType.Hidden
                            };
                            formType.AddValue("http://jabber.org/protocol/pubsub#node_config");
                            data.AddField(formType);

                            // The node gets max_items 10, max_payload_size 10240 and item_expire
                            // 15552000, each sent as a string form value.
                            Field maxItemsField = new Field
                            {
                                Var = "pubsub#max_items"
                            };
                            maxItemsField.AddValue("10");
                            data.AddField(maxItemsField);

                            Field maxPayloadSizeField = new Field
                            {
                                Var = "pubsub#max_payload_size"
                            };
                            maxPayloadSizeField.AddValue("10240");
                            data.AddField(maxPayloadSizeField);

                            Field maxItemExpireField = new Field
                            {
                                Var = "pubsub#item_expire"
                            };
                            maxItemExpireField.AddValue("15552000");
                            data.AddField(maxItemExpireField);

                            configure.XData = data;

                            _pubSubManager.CreateNode(Strings.Instance.ElroniaPubSubDomainName, node, configure, (sd2, evt2) =>
                            {
                                // Update DB
                                if (evt2.Iq.Type == IqType.Result)
                                {
                                    // Only a Result reply marks the node as created; on an error
                                    // the flag stays unset.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        App.User.IsPubSubNodeCreated = true;
                                        App.ElroniaDB.AddUser(App.User);
                                    });
                                }
                            });
                        }
                    }
                    catch (Exception e)
                    {}
                });
            }
            catch (Exception e)
            {}
        }

        #endregion
    }
}
