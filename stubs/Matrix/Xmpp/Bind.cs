// Replaces MatriX's resource binding element (Matrix.Xmpp.Bind) and stream constants (Matrix.Xmpp.Stream); the MatriX
// XMPP library is not served.
using Matrix.Xml;

namespace Matrix.Xmpp.Bind
{
    /// <summary>&lt;bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'/&gt;: asks for a resource, answers with the full JID.</summary>
    public class Bind : XmppXElement
    {
        public Bind() : base("urn:ietf:params:xml:ns:xmpp-bind", "bind") { }

        internal string Resource { set => SetTag("resource", value); }

        internal Jid Jid => GetTag("jid");
    }
}

namespace Matrix.Xmpp.Stream
{
    internal static class Namespaces
    {
        internal const string Stream = "http://etherx.jabber.org/streams";
        internal const string Client = "jabber:client";
        internal const string Session = "urn:ietf:params:xml:ns:xmpp-session";
        internal const string StreamManagement = "urn:xmpp:sm:3";
        internal const string Ping = "urn:xmpp:ping";
    }
}
