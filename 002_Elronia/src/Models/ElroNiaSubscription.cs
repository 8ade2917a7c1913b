/*
 * Subscription state between users. None is 0 and the default, followed by To, From, Both and
 * Remove.
 */
namespace Elronia.Models
{
    public enum ElroNiaSubscription
    {
        None = 0,

        To,

        From,

        Both,

        Remove
    }
}
