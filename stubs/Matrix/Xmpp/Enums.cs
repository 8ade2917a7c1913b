// Replaces MatriX's stanza type enums (Matrix.Xmpp) and the stanza error (Matrix.Xmpp.Base); the MatriX XMPP
// library is not served.
using System;
using Matrix.Xml;

namespace Matrix.Xmpp
{
    /// <summary>The iq type attribute. The code spells the values both ways; the lower-case names are the same values.</summary>
    public enum IqType
    {
        Get, Set, Result, Error,
        get = Get, set = Set, result = Result, error = Error
    }

    /// <summary>Names are the XMPP spellings: Type.ToString() is passed on as the message type.</summary>
    public enum MessageType { normal, chat, groupchat, headline, error }

    public enum PresenceType { available, unavailable, subscribe, subscribed, unsubscribe, unsubscribed, probe, error }

    internal static class EnumText
    {
        internal static string Of(IqType type) => type.ToString().ToLowerInvariant();

        internal static IqType IqTypeOf(string text)
        {
            switch (text)
            {
                case "set": return IqType.Set;
                case "result": return IqType.Result;
                case "error": return IqType.Error;
                default: return IqType.Get;
            }
        }

        /// <summary>Parses an attribute value into an enum whose names are the XMPP spellings (any case).</summary>
        internal static T Parse<T>(string text, T fallback) where T : struct
        {
            return text != null && Enum.TryParse<T>(text.Replace("-", ""), true, out var value) ? value : fallback;
        }
    }
}

namespace Matrix.Xmpp.Base
{
    public enum ErrorType { Auth, Cancel, Continue, Modify, Wait }

    /// <summary>A stanza's &lt;error/&gt; child.</summary>
    public class Error : XmppXElement
    {
        public Error() : base("jabber:client", "error") { }

        public ErrorType Type => EnumText.Parse(GetAttribute("type"), ErrorType.Cancel);
    }
}
