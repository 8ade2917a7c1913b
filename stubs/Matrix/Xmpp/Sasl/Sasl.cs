// Replaces MatriX's SASL support (Matrix.Xmpp.Sasl; the MatriX XMPP library is not served): the PLAIN mechanism
// (RFC 4616) that XmppClient logs in with, and the arguments of its OnAuthError event.
using System;
using System.Text;
using Matrix.Xml;

namespace Matrix.Xmpp.Sasl
{
    /// <summary>Why the server refused the login: the condition element of its &lt;failure/&gt; (e.g. not-authorized).</summary>
    public class SaslEventArgs : Matrix.EventArgs
    {
        public SaslEventArgs(string failure) { Failure = failure; }
        public string Failure { get; }
    }

    internal static class Plain
    {
        internal const string Namespace = "urn:ietf:params:xml:ns:xmpp-sasl";

        internal static XmppXElement Auth(string username, string password)
        {
            var auth = new XmppXElement(Namespace, "auth").SetAttribute("mechanism", "PLAIN");
            auth.Value = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + username + "\0" + password));
            return auth;
        }
    }
}
