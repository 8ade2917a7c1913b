/*
 * Lets callers recognise and create a ChatPage for a chat room without referring to the view type.
 */
using Elronia.Models;
using Elronia.Views;
using Xamarin.Forms;

namespace Elronia.Helpers
{
    public class ChatPageHelper
    {
        public static bool IsChatPage(Page page)
        {
            return page is ChatPage;
        }

        public static Page CreateChatPage(ChatRoom chatRoom)
        {
            return new ChatPage(chatRoom);
        }
    }
}
