namespace Elronia.Models
{
    /// <summary>
    /// Same three steps as XmppConnectionStatus under different names.
    /// </summary>
    public enum XMPPState
    {
        Disconnected,

        Connecting,

        Connected
    }
}
