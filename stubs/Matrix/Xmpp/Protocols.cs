// Replaces MatriX's protocol extension classes (the MatriX XMPP library is not served): roster (RFC 6121), in-band
// registration (XEP-0077), vCard (XEP-0054), delayed delivery (XEP-0203), delivery receipts (XEP-0184), service
// discovery (XEP-0030), multi-user chat (XEP-0045), data forms (XEP-0004) and publish-subscribe (XEP-0060).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Matrix.Xml;

namespace Matrix.Xmpp.Roster
{
    public enum Subscription { None, To, From, Both, Remove }

    public enum Ask { None, Subscribe, Unsubscribe }

    /// <summary>&lt;query xmlns='jabber:iq:roster'/&gt;</summary>
    public class Roster : XmppXElement
    {
        public Roster() : base("jabber:iq:roster", "query") { }
    }

    public class RosterItem : XmppXElement
    {
        public RosterItem() : base("jabber:iq:roster", "item") { }

        public Jid Jid => GetAttribute("jid");

        public Subscription Subscription => EnumText.Parse(GetAttribute("subscription"), Subscription.None);

        public Ask Ask => EnumText.Parse(GetAttribute("ask"), Ask.None);
    }
}

namespace Matrix.Xmpp.Register
{
    /// <summary>&lt;query xmlns='jabber:iq:register'/&gt; with the new account's fields.</summary>
    public class Register : XmppXElement
    {
        public Register() : base("jabber:iq:register", "query") { }

        public string Username { get => GetTag("username"); set => SetTag("username", value); }
        public string Password { get => GetTag("password"); set => SetTag("password", value); }
        public string Email { get => GetTag("email"); set => SetTag("email", value); }
        public string Nick { get => GetTag("nick"); set => SetTag("nick", value); }
    }
}

namespace Matrix.Xmpp.Vcard
{
    /// <summary>&lt;vCard xmlns='vcard-temp'/&gt;. Tags beyond the standard ones (the app's avatarurl, bio, ...) are kept as sent.</summary>
    public class Vcard : XmppXElement
    {
        public Vcard() : base("vcard-temp", "vCard") { }

        public string Nickname { get => GetTag("NICKNAME"); set => SetTag("NICKNAME", value); }

        public void AddEmail(Email email) => Add(email);
    }

    public class Email : XmppXElement
    {
        public Email(string userId) : base("vcard-temp", "EMAIL")
        {
            AddTag("INTERNET", null);
            AddTag("USERID", userId);
        }
    }
}

namespace Matrix.Xmpp.Delay
{
    /// <summary>&lt;delay xmlns='urn:xmpp:delay' from='...' stamp='...'/&gt;</summary>
    public class Delay : XmppXElement
    {
        public Delay() : base("urn:xmpp:delay", "delay") { }

        public Jid From => GetAttribute("from");

        /// <summary>The stamp (UTC, XEP-0082) as local time.</summary>
        public DateTime Stamp => DateTime.Parse(GetAttribute("stamp"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal).ToLocalTime();
    }
}

namespace Matrix.Xmpp.MessageDeliveryReceipts
{
    public class Received : XmppXElement
    {
        public Received() : base("urn:xmpp:receipts", "received") { }

        public string Id => GetAttribute("id");
    }
}

namespace Matrix.Xmpp.Disco
{
    /// <summary>&lt;query xmlns='http://jabber.org/protocol/disco#info'/&gt;</summary>
    public class Info : XmppXElement
    {
        public Info() : base("http://jabber.org/protocol/disco#info", "query") { }
    }

    public class Identity : XmppXElement
    {
        public Identity() : base("http://jabber.org/protocol/disco#info", "identity") { }

        public new string Name => GetAttribute("name");
    }
}

namespace Matrix.Xmpp.Muc
{
    /// <summary>Room affiliations. Moderator is a role in XEP-0045, but the code passes it as an affiliation.</summary>
    public enum Affiliation { None, Owner, Admin, Member, Outcast, Moderator }

    /// <summary>How much room history to ask for when entering a room.</summary>
    public class History
    {
        public DateTime Since { get; set; }
        public int MaxStanzas { get; set; }

        internal XElement ToXml()
        {
            var history = new XElement(XName.Get("history", "http://jabber.org/protocol/muc"));
            if (MaxStanzas > 0) history.SetAttributeValue("maxstanzas", MaxStanzas);
            else if (Since != default)
            {
                var utc = Since.Kind == DateTimeKind.Local ? Since.ToUniversalTime() : Since;
                history.SetAttributeValue("since", utc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture));
            }
            return history;
        }
    }
}

namespace Matrix.Xmpp.Muc.Admin
{
    /// <summary>&lt;query xmlns='http://jabber.org/protocol/muc#admin'/&gt;</summary>
    public class AdminQuery : XmppXElement
    {
        public AdminQuery() : base("http://jabber.org/protocol/muc#admin", "query") { }
    }

    public class Item : XmppXElement
    {
        public Item() : base("http://jabber.org/protocol/muc#admin", "item") { }

        public Jid Jid => GetAttribute("jid");

        public Matrix.Xmpp.Muc.Affiliation Affiliation => EnumText.Parse(GetAttribute("affiliation"), Matrix.Xmpp.Muc.Affiliation.None);
    }
}

namespace Matrix.Xmpp.Muc.User
{
    /// <summary>&lt;x xmlns='http://jabber.org/protocol/muc#user'/&gt;</summary>
    public class X : XmppXElement
    {
        public X() : base("http://jabber.org/protocol/muc#user", "x") { }

        public void AddInvite(Invite invite) => Add(invite.ToXml());

        /// <summary>Set in the presence that tells occupants the room was destroyed.</summary>
        public Destroy Destroy => Element<Destroy>();
    }

    /// <summary>A mediated invitation: the room passes it on to To.</summary>
    public class Invite
    {
        public Jid To { get; set; }
        public string Reason { get; set; }

        internal XElement ToXml()
        {
            var invite = new XmppXElement("http://jabber.org/protocol/muc#user", "invite");
            invite.SetAttributeValue("to", (string)To);
            if (Reason != null) invite.AddTag("reason", Reason);
            return invite;
        }
    }

    public class Destroy : XmppXElement
    {
        public Destroy() : base("http://jabber.org/protocol/muc#user", "destroy") { }
    }
}

namespace Matrix.Xmpp.XData
{
    public enum FormType { Form, Submit, Cancel, Result }

    public enum FieldType { Boolean, Fixed, Hidden, JidMulti, JidSingle, ListMulti, ListSingle, TextMulti, TextPrivate, TextSingle }

    /// <summary>A data form, &lt;x xmlns='jabber:x:data'/&gt;.</summary>
    public class Data : XmppXElement
    {
        public Data() : base("jabber:x:data", "x") { }

        public FormType Type
        {
            get => EnumText.Parse(GetAttribute("type"), FormType.Form);
            set => SetAttributeValue("type", value.ToString().ToLowerInvariant());
        }

        public Field[] GetFields() => Elements(Name.Namespace + "field").Select(e => (Field)ElementFactory.Typed(e)).ToArray();

        public void AddField(Field field) => Add(field);
    }

    public class Field : XmppXElement
    {
        public Field() : base("jabber:x:data", "field") { }

        public string Var
        {
            get => GetAttribute("var");
            set => SetAttributeValue("var", value);
        }

        /// <summary>The field's (first) value; setting it replaces all values.</summary>
        public new string Value
        {
            get => GetValues().FirstOrDefault();
            set
            {
                Elements(Name.Namespace + "value").Remove();
                AddValue(value);
            }
        }

        public FieldType Type
        {
            get => EnumText.Parse(GetAttribute("type"), FieldType.TextSingle);
            set
            {
                var name = value.ToString();
                // XEP-0004 spells the two-word types with a hyphen: JidMulti -> jid-multi.
                var hyphen = name.Skip(1).ToList().FindIndex(char.IsUpper) + 1;
                SetAttributeValue("type", (hyphen > 0 ? name.Substring(0, hyphen) + "-" + name.Substring(hyphen) : name).ToLowerInvariant());
            }
        }

        public void AddValue(string value) => AddTag("value", value ?? "");

        public void AddValue(bool value) => AddValue(value ? "1" : "0");

        public void AddValues(string[] values)
        {
            foreach (var value in values) AddValue(value);
        }

        public IEnumerable<string> GetValues() => Elements(Name.Namespace + "value").Select(e => e.Value);
    }
}

namespace Matrix.Xmpp.PubSub
{
    /// <summary>&lt;pubsub xmlns='http://jabber.org/protocol/pubsub'/&gt;</summary>
    public class PubSub : XmppXElement
    {
        public PubSub() : base(Namespace, "pubsub") { }

        internal const string Namespace = "http://jabber.org/protocol/pubsub";

        public Subscriptions Subscriptions => Element<Subscriptions>();

        public Items Items => Element<Items>();
    }

    public class Subscriptions : XmppXElement
    {
        public Subscriptions() : base(PubSub.Namespace, "subscriptions") { }

        public Subscription[] GetSubscriptions() => Elements(Name.Namespace + "subscription").Select(e => (Subscription)ElementFactory.Typed(e)).ToArray();
    }

    public class Subscription : XmppXElement
    {
        public Subscription() : base(PubSub.Namespace, "subscription") { }

        public string Node => GetAttribute("node");
    }

    public class Items : XmppXElement
    {
        public Items() : base(PubSub.Namespace, "items") { }
    }

    public class Item : XmppXElement
    {
        public Item() : base(PubSub.Namespace, "item") { }
    }

    /// <summary>Node configuration sent with a create request.</summary>
    public class Configure : XmppXElement
    {
        public Configure() : base(PubSub.Namespace, "configure") { }

        public Matrix.Xmpp.XData.Data XData
        {
            get => Element<Matrix.Xmpp.XData.Data>();
            set => SetChild(value);
        }
    }
}

namespace Matrix.Xmpp.PubSub.Event
{
    /// <summary>&lt;event xmlns='http://jabber.org/protocol/pubsub#event'/&gt; in a notification message.</summary>
    public class Event : XmppXElement
    {
        public Event() : base(Namespace, "event") { }

        internal const string Namespace = "http://jabber.org/protocol/pubsub#event";

        public Items Items => Element<Items>();
    }

    public class Items : XmppXElement
    {
        public Items() : base(Event.Namespace, "items") { }

        public string Node => GetAttribute("node");
    }

    public class Item : XmppXElement
    {
        public Item() : base(Event.Namespace, "item") { }
    }
}
