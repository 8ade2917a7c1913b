namespace Elronia.Models
{
    /// <summary>
    /// Same three steps as XmppConnectionStatus under different names.
    /// </summary>
    public enum XMPPState
    {
        Disconnected,

        Connecting,

        Connected,

        // The connected state under the names that the XMPP helper uses.
        Online = Connected,
        Success = Connected,
        Active = Connected
    }
}
