/*
 * Delivery state of a chat message. Null is 0 and the default, before sending.
 */
namespace Elronia.Models
{
    public enum ChatMessageState
    {
        Null = 0,

        NotSent,

        Sent,

        Received,
    }
}
