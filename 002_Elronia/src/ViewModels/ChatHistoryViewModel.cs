using System;
using System.Windows.Input;
using Elronia.Managers;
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

        public ChatHistoryViewModel()
        {
            ChatManager.Instance.LoadChatRooms(false);

            ViewOlderGroupChatsCommand = new Command(ViewOlderGroupChats);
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
