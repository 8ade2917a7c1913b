/*
 * Three connection states for the XMPP link, where NotConnected is 0 and the default.
 */
namespace Elronia.Managers
{
    public enum XmppConnectionStatus
    {
        NotConnected,

        Connecting,

        Connected,
    }
}
