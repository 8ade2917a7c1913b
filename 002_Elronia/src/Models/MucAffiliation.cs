/*
 * Roles a member can hold in a group chat room. Owner is 0 and the default value.
 */
namespace Elronia.Models
{
    public enum MucAffiliation
    {
        Owner,

        Admin,

        Member,

        Outcast,

        None,
        Moderator,
    }
}
