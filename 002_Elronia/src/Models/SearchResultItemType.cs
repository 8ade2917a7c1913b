/*
 * Categories a search result can belong to, such as contacts, chats, emails and subscriptions.
 */
namespace Elronia.Models
{
    public enum SearchResultItemType
    {
        Contact,

        Chat,

        Email,

        SpreadEmail,

        Subscription,

        GroupChatMember,
    }
}
