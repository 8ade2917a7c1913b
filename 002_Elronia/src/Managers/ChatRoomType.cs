/*
 * Kinds of chat room the app tells apart, from ordinary and email conversations to info and
 * subscription rooms.
 */
namespace Elronia.Managers
{
    public enum ChatRoomType
    {
        Normal,

        Email,

        ElroNiaInfo,

        HuaweiProtectedAppInfo,

        XiaoMiStartUpAppInfo,

        GroupChatHistory,

        Subscription,
    }
}
