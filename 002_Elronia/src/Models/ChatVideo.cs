using SQLite;

namespace Elronia.Models
{
    /// <summary>
    /// A video sent or received in a chat, stored in the local SQLite database (V2 table).
    /// </summary>
    public class ChatVideo : BaseModel
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
    }
}
