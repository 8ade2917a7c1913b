/*
 * Row template kinds in a chat list. MessageTemplate is another name for Message (0).
 */
namespace Elronia.Models
{
    public enum ChatItemTemplateType
    {
        Message,
        Time,
        TextAlert,
        NotFriend,
        MessageTemplate = Message,
    }
}
