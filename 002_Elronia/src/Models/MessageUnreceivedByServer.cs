using SQLite;

namespace Elronia.Models
{
    /// <summary>
    /// A sent chat message that the server has not acknowledged yet, with the stanza id it was
    /// sent as, so it can be resent after the last stanza the server did acknowledge.
    /// </summary>
    public class MessageUnreceivedByServer
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int ChatMessageId { get; set; }

        public int StanzaId { get; set; }
    }
}
