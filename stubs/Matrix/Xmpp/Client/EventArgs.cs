// Replaces MatriX's event argument classes of Matrix.Xmpp.Client (the MatriX XMPP library is not served).
namespace Matrix.Xmpp.Client
{
    public class IqEventArgs : Matrix.EventArgs
    {
        public IqEventArgs(Iq iq) { Iq = iq; }
        public Iq Iq { get; }
    }

    public class MessageEventArgs : Matrix.EventArgs
    {
        public MessageEventArgs(Message message) { Message = message; }
        public Message Message { get; }
    }

    public class PresenceEventArgs : Matrix.EventArgs
    {
        public PresenceEventArgs(Presence presence) { Presence = presence; }
        public Presence Presence { get; }
    }

    public class RosterEventArgs : Matrix.EventArgs
    {
        public RosterEventArgs(Matrix.Xmpp.Roster.RosterItem item) { RosterItem = item; }
        public Matrix.Xmpp.Roster.RosterItem RosterItem { get; }
    }

    /// <summary>Raised before a new account is registered: the handler fills Register with the account's fields.</summary>
    public class RegisterEventArgs : Matrix.EventArgs
    {
        public RegisterEventArgs(Matrix.Xmpp.Register.Register register) { Register = register; }
        public Matrix.Xmpp.Register.Register Register { get; }
    }

    /// <summary>A failure of the connection: socket, stream error or unreadable XML.</summary>
    public class ExceptionEventArgs : Matrix.EventArgs
    {
        public ExceptionEventArgs(System.Exception exception) { Exception = exception; }
        public System.Exception Exception { get; }
    }
}
