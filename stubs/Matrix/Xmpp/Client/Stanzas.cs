// Replaces MatriX's stanza classes Iq, VcardIq, Message and Presence (Matrix.Xmpp.Client); the MatriX XMPP library is
// not served. They are XElements: every property is a view over the XML, so a stanza read by XmlSerializer works too.
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Matrix.Xml;
using Matrix.Xmpp.Base;

namespace Matrix.Xmpp.Client
{
    /// <summary>What iq, message and presence share: addressing and id.</summary>
    public abstract class Stanza : XmppXElement
    {
        protected Stanza(string tag) : base("jabber:client", tag) { }

        public Jid To
        {
            get => GetAttribute("to");
            set => SetAttributeValue("to", (string)value);
        }

        public Jid From
        {
            get => GetAttribute("from");
            set => SetAttributeValue("from", (string)value);
        }

        public string Id
        {
            get => GetAttribute("id");
            set => SetAttributeValue("id", value);
        }

        public Error Error => Element<Error>();
    }

    public class Iq : Stanza
    {
        public Iq() : base("iq") { }

        public Iq(IqType type) : this() { Type = type; }

        public Iq(Jid to) : this() { To = to; }

        public IqType Type
        {
            get => EnumText.IqTypeOf(GetAttribute("type"));
            set => SetAttributeValue("type", EnumText.Of(value));
        }

        /// <summary>The payload: the first child element that is not the error.</summary>
        public XmppXElement Query
        {
            get
            {
                var child = Elements().FirstOrDefault(e => e.Name.LocalName != "error");
                return child == null ? null : ElementFactory.Typed(child);
            }
            set
            {
                Elements().Where(e => e.Name.LocalName != "error").Remove();
                if (value != null) AddFirst(value);
            }
        }
    }

    /// <summary>An iq carrying a vCard (XEP-0054): get someone's card, or set one's own.</summary>
    public class VcardIq : Iq
    {
        public VcardIq() { Add(new Matrix.Xmpp.Vcard.Vcard()); }

        public Matrix.Xmpp.Vcard.Vcard Vcard => Element<Matrix.Xmpp.Vcard.Vcard>();
    }

    /// <summary>A message stanza; XmlSerializer reads one from its text (&lt;message xmlns='jabber:client' ...&gt;).</summary>
    [XmlRoot("message", Namespace = "jabber:client")]
    public class Message : Stanza, IXmlSerializable
    {
        public Message() : base("message") { }

        public Message(Jid to) : this() { To = to; }

        public MessageType Type
        {
            get => EnumText.Parse(GetAttribute("type"), MessageType.normal);
            set => SetAttributeValue("type", value.ToString());
        }

        public string Body
        {
            get => GetTag("body");
            set => SetTag("body", value);
        }

        public string Subject
        {
            get => GetTag("subject");
            set => SetTag("subject", value);
        }

        /// <summary>Delayed delivery (XEP-0203): set on offline and room history messages.</summary>
        public Matrix.Xmpp.Delay.Delay Delay => Element<Matrix.Xmpp.Delay.Delay>();

        /// <summary>A delivery receipt (XEP-0184) for the message whose id it holds.</summary>
        public Matrix.Xmpp.MessageDeliveryReceipts.Received Received => Element<Matrix.Xmpp.MessageDeliveryReceipts.Received>();

        static readonly XName RequestName = XName.Get("request", "urn:xmpp:receipts");

        /// <summary>Whether the sender asks for a delivery receipt (XEP-0184 &lt;request/&gt;).</summary>
        public bool ReceiptRequested
        {
            get => Element(RequestName) != null;
            set
            {
                Elements(RequestName).Remove();
                if (value) Add(new XmppXElement(RequestName));
            }
        }

        /// <summary>The MUC user extension (invites, room destruction).</summary>
        public Matrix.Xmpp.Muc.User.X XMucUser
        {
            get => Element<Matrix.Xmpp.Muc.User.X>();
            set => SetChild(value);
        }

        /// <summary>Makes this message the receipt for the message with the given id.</summary>
        public void DeliveryReceipt(string id)
        {
            var received = new Matrix.Xmpp.MessageDeliveryReceipts.Received();
            received.SetAttributeValue("id", id);
            Add(received);
        }

        XmlSchema IXmlSerializable.GetSchema() => null;

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            var read = (XElement)XNode.ReadFrom(reader);
            Name = read.Name.Namespace == XNamespace.None ? Name.Namespace + read.Name.LocalName : read.Name;
            RemoveAll();
            ElementFactory.CopyContent(read, this);
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            foreach (var attribute in Attributes()) writer.WriteAttributeString(attribute.Name.LocalName, attribute.Name.NamespaceName, attribute.Value);
            foreach (var node in Nodes()) node.WriteTo(writer);
        }
    }

    public class Presence : Stanza
    {
        public Presence() : base("presence") { }

        /// <summary>available when the stanza has no type attribute.</summary>
        public PresenceType Type
        {
            get => EnumText.Parse(GetAttribute("type"), PresenceType.available);
            set => SetAttributeValue("type", value == PresenceType.available ? null : value.ToString());
        }

        public Matrix.Xmpp.Muc.User.X MucUser => Element<Matrix.Xmpp.Muc.User.X>();
    }
}
