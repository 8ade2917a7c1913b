// Replaces MatriX's Matrix.Jid and Matrix.EventArgs / TextEventArgs (the MatriX XMPP library is not served).
using System;

namespace Matrix
{
    /// <summary>An XMPP address, user@server/resource. Converts to and from its string form.</summary>
    public class Jid
    {
        public Jid(string jid)
        {
            if (jid == null) throw new ArgumentNullException(nameof(jid));
            var rest = jid;
            var slash = rest.IndexOf('/');
            if (slash >= 0)
            {
                Resource = rest.Substring(slash + 1);
                rest = rest.Substring(0, slash);
            }
            var at = rest.IndexOf('@');
            if (at >= 0)
            {
                User = rest.Substring(0, at).ToLowerInvariant();
                rest = rest.Substring(at + 1);
            }
            Server = rest.ToLowerInvariant();
        }

        public string User { get; }
        public string Server { get; }
        public string Resource { get; }

        public string Bare => User == null ? Server : User + "@" + Server;

        public override string ToString() => Resource == null ? Bare : Bare + "/" + Resource;

        public override bool Equals(object obj) => obj is Jid other && other.ToString() == ToString();

        public override int GetHashCode() => ToString().GetHashCode();

        public static implicit operator Jid(string jid) => jid == null ? null : new Jid(jid);

        public static implicit operator string(Jid jid) => jid?.ToString();
    }

    public class EventArgs : System.EventArgs
    {
    }

    /// <summary>The XML text of one element sent or received on the stream.</summary>
    public class TextEventArgs : EventArgs
    {
        public TextEventArgs(string text) { Text = text; }

        public string Text { get; }
    }
}
