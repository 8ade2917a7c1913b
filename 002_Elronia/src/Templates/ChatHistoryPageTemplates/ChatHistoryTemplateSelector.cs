using Elronia.CustomRenderers;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Elronia.ValueConverters;
using Elronia.ViewModels;
using Xamarin.Forms;

namespace Elronia.Templates.ChatHistoryPageTemplates
{
    /// <summary>
    /// Chooses the chat history row for a chat room (ChatHistoryCellTypes): the normal row, or for
    /// the people-nearby room the same row tinted while the user is sharing a position with
    /// people nearby. Each row has the page's "more options" menu (hold, swipe or right-click it).
    /// </summary>
    public class ChatHistoryTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate _normalTemplate;
        readonly DataTemplate _peopleNearbyTemplate;

        public ChatHistoryTemplateSelector(ChatHistoryViewModel chatHistoryViewModel)
        {
            ChatHistoryListViewCell NewCell()
            {
                var cell = new ChatHistoryListViewCell();
                var deleteItem = new MenuItem { Text = AppResources.Delete, IsDestructive = true, Command = chatHistoryViewModel.DeleteChatRoomCommand };
                deleteItem.SetBinding(MenuItem.CommandParameterProperty, ".");
                cell.ContextActions.Add(deleteItem);
                return cell;
            }

            _normalTemplate = new DataTemplate(NewCell);
            _peopleNearbyTemplate = new DataTemplate(() =>
            {
                var cell = NewCell();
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
