// Replaces MatriX's protocol managers (the MatriX XMPP library is not served): PresenceManager and RosterManager
// (RFC 6121), MucManager (XEP-0045), DiscoManager (XEP-0030) and PubSubManager (XEP-0060). Each builds the stanzas
// of its protocol and raises the events of the stanzas it recognises. Callbacks get the reply iq.
using System;
using System.Linq;
using System.Xml.Linq;
using Matrix.Xml;
using Matrix.Xmpp.Muc;
using Matrix.Xmpp.XData;

namespace Matrix.Xmpp.Client
{
    public class PresenceManager
    {
        readonly XmppClient _client;

        public PresenceManager(XmppClient client)
        {
            _client = client;
            client.OnPresence += (s, e) =>
            {
                switch (e.Presence.Type)
                {
                    case PresenceType.subscribe: _client.Raise(OnSubscribe, e); break;
                    case PresenceType.subscribed: _client.Raise(OnSubscribed, e); break;
                    case PresenceType.unsubscribe: _client.Raise(OnUnsubscribe, e); break;
                    case PresenceType.unsubscribed: _client.Raise(OnUnsubscribed, e); break;
                    case PresenceType.available: _client.Raise(OnAvailablePresence, e); break;
                    case PresenceType.unavailable: _client.Raise(OnUnavailablePresence, e); break;
                }
            };
        }

        /// <summary>Someone asks to see our presence.</summary>
        public event EventHandler<PresenceEventArgs> OnSubscribe;
        public event EventHandler<PresenceEventArgs> OnSubscribed;
        public event EventHandler<PresenceEventArgs> OnUnsubscribe;
        public event EventHandler<PresenceEventArgs> OnUnsubscribed;
        public event EventHandler<PresenceEventArgs> OnAvailablePresence;
        public event EventHandler<PresenceEventArgs> OnUnavailablePresence;

        public void Subscribe(Jid jid) => Send(jid, PresenceType.subscribe);

        public void Unsubscribe(Jid jid) => Send(jid, PresenceType.unsubscribe);

        public void ApproveSubscriptionRequest(Jid jid) => Send(jid, PresenceType.subscribed);

        void Send(Jid jid, PresenceType type) => _client.Send(new Presence { To = jid.Bare, Type = type });
    }

    public class RosterManager
    {
        readonly XmppClient _client;

        public RosterManager(XmppClient client) { _client = client; }

        public void Add(Jid jid) => SetItem(jid, null);

        public void Remove(Jid jid) => SetItem(jid, "remove");

        void SetItem(Jid jid, string subscription)
        {
            var roster = new Matrix.Xmpp.Roster.Roster();
            roster.Add(new Matrix.Xmpp.Roster.RosterItem().SetAttribute("jid", jid.Bare).SetAttribute("subscription", subscription));
            var iq = new Iq(IqType.Set);
            iq.Add(roster);
            _client.IqFilter.SendIq(iq, (s, e) => { });
        }
    }

    public class MucManager
    {
        const string Muc = "http://jabber.org/protocol/muc";
        const string MucUser = Muc + "#user";
        const string MucAdmin = Muc + "#admin";
        const string MucOwner = Muc + "#owner";

        readonly XmppClient _client;

        public MucManager(XmppClient client)
        {
            _client = client;
            client.OnMessage += (s, e) =>
            {
                var x = e.Message.XMucUser;
                if (x == null) return;
                if (x.Element(XName.Get("invite", MucUser)) != null) _client.Raise(OnInvite, e);
                else if (x.Element(XName.Get("decline", MucUser)) != null) _client.Raise(OnDeclineInvite, e);
            };
        }

        /// <summary>A room passes on someone's invitation to us (From is the room).</summary>
        public event EventHandler<MessageEventArgs> OnInvite;
        public event EventHandler<MessageEventArgs> OnDeclineInvite;

        /// <summary>Joins the room as nick (creating it, locked, when it does not exist), asking for the given history.</summary>
        public void EnterRoom(Jid room, string nick, string password, History history)
        {
            var x = new XmppXElement(Muc, "x");
            if (!string.IsNullOrEmpty(password)) x.AddTag("password", password);
            if (history != null) x.Add(history.ToXml());
            var presence = new Presence { To = room.Bare + "/" + nick };
            presence.Add(x);
            _client.Send(presence);
        }

        public void ExitRoom(Jid room, string nick)
        {
            _client.Send(new Presence { To = room.Bare + "/" + nick, Type = PresenceType.unavailable });
        }

        /// <summary>Asks for the room's configuration form (owner only); the reply's Query holds the Data form.</summary>
        public void RequestRoomConfiguration(Jid room, EventHandler<IqEventArgs> callback)
        {
            SendQuery(room, IqType.Get, new XmppXElement(MucOwner, "query"), callback);
        }

        public void SubmitRoomConfiguration(Jid room, Data data, EventHandler<IqEventArgs> callback)
        {
            var query = new XmppXElement(MucOwner, "query");
            query.Add(data);
            SendQuery(room, IqType.Set, query, callback);
        }

        public void ChangeAffiliation(Affiliation affiliation, Jid room, Jid user, string nick, string reason, EventHandler<IqEventArgs> callback)
        {
            var item = new XmppXElement(MucAdmin, "item")
                .SetAttribute("affiliation", affiliation.ToString().ToLowerInvariant())
                .SetAttribute("jid", user?.Bare)
                .SetAttribute("nick", nick);
            if (reason != null) item.AddTag("reason", reason);
            var query = new XmppXElement(MucAdmin, "query");
            query.Add(item);
            SendQuery(room, IqType.Set, query, callback);
        }

        public void RequestOwnerList(Jid room, EventHandler<IqEventArgs> callback) => RequestList(room, Affiliation.Owner, callback);

        public void RequestAdminList(Jid room, EventHandler<IqEventArgs> callback) => RequestList(room, Affiliation.Admin, callback);

        public void RequestMemberList(Jid room, EventHandler<IqEventArgs> callback) => RequestList(room, Affiliation.Member, callback);

        public void DestroyRoom(Jid room, EventHandler<IqEventArgs> callback)
        {
            var query = new XmppXElement(MucOwner, "query");
            query.Add(new XmppXElement(MucOwner, "destroy"));
            SendQuery(room, IqType.Set, query, callback);
        }

        void RequestList(Jid room, Affiliation affiliation, EventHandler<IqEventArgs> callback)
        {
            var query = new XmppXElement(MucAdmin, "query");
            query.Add(new XmppXElement(MucAdmin, "item").SetAttribute("affiliation", affiliation.ToString().ToLowerInvariant()));
            SendQuery(room, IqType.Get, query, callback);
        }

        void SendQuery(Jid room, IqType type, XmppXElement query, EventHandler<IqEventArgs> callback)
        {
            var iq = new Iq(type) { To = room.Bare };
            iq.Add(query);
            _client.IqFilter.SendIq(iq, callback);
        }
    }

    public class DiscoManager
    {
        readonly XmppClient _client;

        public DiscoManager(XmppClient client) { _client = client; }

        /// <summary>Asks an entity for its identities and features; the reply holds a Disco.Info (an error when it does not exist).</summary>
        public void DiscoverInformation(Jid to, EventHandler<IqEventArgs> callback)
        {
            var iq = new Iq(IqType.Get) { To = to };
            iq.Add(new Matrix.Xmpp.Disco.Info());
            _client.IqFilter.SendIq(iq, callback);
        }
    }

    public class PubSubManager
    {
        readonly XmppClient _client;

        public PubSubManager(XmppClient client)
        {
            _client = client;
            client.OnMessage += (s, e) =>
            {
                if (e.Message.Element<Matrix.Xmpp.PubSub.Event.Event>() != null) _client.Raise(OnEvent, e);
            };
        }

        /// <summary>A notification from a node we are subscribed to (the message holds a PubSub.Event.Event).</summary>
        public event EventHandler<MessageEventArgs> OnEvent;

        public void RequestAllSubscriptions(Jid service, EventHandler<IqEventArgs> callback)
        {
            Send(service, IqType.Get, new XmppXElement(Matrix.Xmpp.PubSub.PubSub.Namespace, "subscriptions"), null, callback);
        }

        public void Subscribe(Jid service, string node, Jid subscriber, EventHandler<IqEventArgs> callback)
        {
            var subscribe = new XmppXElement(Matrix.Xmpp.PubSub.PubSub.Namespace, "subscribe").SetAttribute("node", node).SetAttribute("jid", subscriber);
            Send(service, IqType.Set, subscribe, null, callback);
        }

        public void RequestAllItems(Jid service, string node, EventHandler<IqEventArgs> callback)
        {
            Send(service, IqType.Get, new Matrix.Xmpp.PubSub.Items().SetAttribute("node", node), null, callback);
        }

        public void CreateNode(Jid service, string node, Matrix.Xmpp.PubSub.Configure configure, EventHandler<IqEventArgs> callback)
        {
            var create = new XmppXElement(Matrix.Xmpp.PubSub.PubSub.Namespace, "create").SetAttribute("node", node);
            Send(service, IqType.Set, create, configure, callback);
        }

        void Send(Jid service, IqType type, XmppXElement request, XmppXElement extra, EventHandler<IqEventArgs> callback)
        {
            var pubsub = new Matrix.Xmpp.PubSub.PubSub();
            pubsub.Add(request);
            if (extra != null) pubsub.Add(extra);
            var iq = new Iq(type) { To = service };
            iq.Add(pubsub);
            _client.IqFilter.SendIq(iq, callback);
        }
    }
}
