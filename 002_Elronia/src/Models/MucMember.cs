using System;

namespace Elronia.Models
{
    /// <summary>
    /// A member of a group chat room as the server lists it; Affiliation holds the
    /// MucAffiliation as a number.
    /// </summary>
    public class MucMember
    {
        public string BareJid { get; set; }

        public int Affiliation { get; set; }

        /// <summary>
        /// The MucAffiliation number of an affiliation name, in any case ("owner" gives Owner);
        /// an unknown name gives None.
        /// </summary>
        public static int StringToMucAffiliationIndex(string affiliation)
        {
            MucAffiliation result;
            if (Enum.TryParse(affiliation, true, out result))
            {
                return (int)result;
            }
            return (int)MucAffiliation.None;
        }
    }
}
