namespace Elronia.Models
{
    /// <summary>
    /// Adds no members of its own to ElroniaContact.
    /// </summary>
    public class Acquaintance : ElroniaContact
    {
        public Acquaintance()
        {
        }
    }
}
