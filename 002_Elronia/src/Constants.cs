namespace Elronia
{
    /// <summary>
    /// Fixed values shared by the app and its managers.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Bare Jid of the Elronia information account, whose official chat room tells users
        /// about the app (e.g. "official_elronia@chat-server.example").
        /// </summary>
        public static string ElroniaUserBareJid { get { return "official_elronia@" + Strings.Instance.ElroniaDomainName; } }
    }
}
