using Elronia.CustomRenderers;
using Elronia.Managers;
using Elronia.Models;
using Elronia.ValueConverters;
using Elronia.ViewModels;
using Xamarin.Forms;

namespace Elronia.Templates.ChatHistoryPageTemplates
{
    /// <summary>
    /// Chooses the chat history row for a chat room (ChatHistoryCellTypes): the normal row, or for
    /// the people-nearby room the same row tinted while the user is sharing a position with
    /// people nearby.
    /// </summary>
    public class ChatHistoryTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate _normalTemplate;
        readonly DataTemplate _peopleNearbyTemplate;

        public ChatHistoryTemplateSelector(ChatHistoryViewModel chatHistoryViewModel)
        {
            _normalTemplate = new DataTemplate(typeof(ChatHistoryListViewCell));
            _peopleNearbyTemplate = new DataTemplate(() =>
            {
                var cell = new ChatHistoryListViewCell();
                cell.View.SetBinding(VisualElement.BackgroundColorProperty, new Binding(nameof(GroupChatManager.IsChattingWithPeopleNearby),
                                                                                      source: GroupChatManager.Instance,
                                                                                      converter: new PeopleNearbyCellBackgroundColorConverter()));
                return cell;
            });
        }

        static ChatHistoryCellTypes GetCellType(ChatRoom chatRoom)
        {
            return chatRoom != null && chatRoom.IsPeopleNearbyGroupChatRoom ? ChatHistoryCellTypes.PeopleNearby : ChatHistoryCellTypes.Normal;
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return GetCellType(item as ChatRoom) == ChatHistoryCellTypes.PeopleNearby ? _peopleNearbyTemplate : _normalTemplate;
        }
    }
}
