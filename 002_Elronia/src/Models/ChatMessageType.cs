/*
 * Kinds of chat message content; Null is first, so it is the default.
 */
namespace Elronia.Models
{
    public enum ChatMessageType
    {
        Null, Text, Image, PDF, Video, Audio
    }
}
