using System;
using System.Windows.Input;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
    /// <summary>
    /// The chat history page: its rooms come from ChatManager (the page opens each by its type),
    /// its banners follow the e-mail verification state, the connection and the notification
    /// setting, and the group chat history room opens the list of previous group chats.
    /// </summary>
    public class ChatHistoryViewModel : BaseViewModel
    {
        public ChatManager ChatManagerReference { get { return ChatManager.Instance; } }

        public EmailManager EmailManagerReference { get { return EmailManager.Instance; } }

        public DeviceControlManager DeviceControlManagerReference { get { return DeviceControlManager.Instance; } }

        public GroupChatManager GroupChatManagerReference { get { return GroupChatManager.Instance; } }

        public ICommand ViewOlderGroupChatsCommand { get; private set; }

        /// <summary>
        /// The "more options" menu of a chat in the list (hold it, swipe it or right-click it).
        /// </summary>
        public ICommand DeleteChatRoomCommand { get; private set; }

        public ChatHistoryViewModel()
        {
            ChatManager.Instance.LoadChatRooms(false);

            ViewOlderGroupChatsCommand = new Command(ViewOlderGroupChats);
            DeleteChatRoomCommand = new Command<ChatRoom>(DeleteChatRoom);
        }

        async void DeleteChatRoom(ChatRoom chatRoom)
        {
            try
            {
                if (await Application.Current.MainPage.DisplayAlert(AppResources.DeleteChatRoomAlertTitle, AppResources.DeleteChatRoomConfirmation, AppResources.Delete, AppResources.Cancel))
                {
                    ChatManager.Instance.DeleteChatRoom(chatRoom);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatHistoryViewModel - DeleteChatRoom ERROR: " + ex.Message);
            }
        }

        async void ViewOlderGroupChats()
        {
            try
            {
                IsNavigatingForward = true;
                await Application.Current.MainPage.Navigation.PushAsync(new Views.ViewPreviousGroupChatsPage());
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ChatHistoryViewModel - ViewOlderGroupChats ERROR: " + ex.Message);
            }
            finally
            {
                IsNavigatingForward = false;
            }
        }
    }
}
