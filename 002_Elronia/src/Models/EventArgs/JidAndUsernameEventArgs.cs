namespace Elronia.Models.EventArgs
{
    /// <summary>
    /// A user found through the XMPP server: Jid, name, avatar URL and, where given, e-mail.
    /// </summary>
    public class JidAndUsernameEventArgs : System.EventArgs
    {
        public string Jid { get; set; }
        public string Name { get; set; }
        public string AvatarUrl { get; set; }
        public string Email { get; set; }
    }
}
