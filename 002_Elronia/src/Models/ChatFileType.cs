/*
 * File types a chat item can carry. Null is 0, so an unset field reads as Null.
 */
namespace Elronia.Models
{
    public enum ChatFileType
    {
        Null = 0,

        Message,

        Image,

        PDF,

        Video,

        Audio,

        PPT,

        Zip,

        Rar,

        Xls,

        Xlsx,

        Doc,

        Docx,

        Txt,
        Document,
    }
}
