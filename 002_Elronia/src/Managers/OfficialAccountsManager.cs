using System;
using Elronia.Models;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.Managers
{
    /// <summary>
    /// The app's built-in chat rooms: ElroNia info, e-mail, the Huawei and Xiaomi help rooms and
    /// the group chat history. Each is kept as a ChatRoom of its ChatRoomType; a getter gives the
    /// stored room, or a new one that is not stored yet.
    /// </summary>
    public class OfficialAccountsManager
    {
        static OfficialAccountsManager _instance = new OfficialAccountsManager();

        public static OfficialAccountsManager Instance { get { return _instance; } }

        private OfficialAccountsManager()
        {
        }

        public ChatRoom GetElroniaInfoChatRoom()
        {
            return GetOfficialChatRoom(ChatRoomType.ElroNiaInfo, Constants.ElroniaUserBareJid, AppResources.BrandName);
        }

        public ChatRoom GetEmailChatRoom()
        {
            return GetOfficialChatRoom(ChatRoomType.Email, Strings.Instance.EmailJidUser + "@" + Strings.Instance.ElroniaDomainName, AppResources.Email);
        }

        public ChatRoom GetHuaweiProtectedAppInfoChatRoom()
        {
            return GetOfficialChatRoom(ChatRoomType.HuaweiProtectedAppInfo, "huaweiprotectedapps@" + Strings.Instance.ElroniaDomainName, AppResources.ReceivePushNotificationsPageTitle);
        }

        public ChatRoom GetXiaoMiStartUpAppInfoChatRoom()
        {
            return GetOfficialChatRoom(ChatRoomType.XiaoMiStartUpAppInfo, "xiaomistartupapp@" + Strings.Instance.ElroniaDomainName, AppResources.ReceivePushNotificationsPageTitle);
        }

        public ChatRoom GetGroupChatHistoryChatRoom()
        {
            return GetOfficialChatRoom(ChatRoomType.GroupChatHistory, "groupchathistory@" + Strings.Instance.ElroniaDomainName, AppResources.GroupChatHistory);
        }

        /// <summary>
        /// Stores the official rooms again (after the chat data was cleared): info, e-mail, group
        /// chat history, and the Huawei or Xiaomi help room on those phones.
        /// </summary>
        public void AddAllOfficialAccounts()
        {
            try
            {
                App.ElroniaDB.AddChatRoom(GetElroniaInfoChatRoom());
                App.ElroniaDB.AddChatRoom(GetEmailChatRoom());
                App.ElroniaDB.AddChatRoom(GetGroupChatHistoryChatRoom());

                if (Device.RuntimePlatform == Device.Android)
                {
                    string deviceName = (DeviceControlManager.Instance.DeviceName ?? string.Empty).ToUpper();
                    if (deviceName.Contains("HUAWEI"))
                    {
                        App.ElroniaDB.AddChatRoom(GetHuaweiProtectedAppInfoChatRoom());
                    }
                    if (deviceName.Contains("XIAOMI"))
                    {
                        App.ElroniaDB.AddChatRoom(GetXiaoMiStartUpAppInfoChatRoom());
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("OfficialAccountsManager - AddAllOfficialAccounts ERROR: " + ex.Message);
            }
        }

        ChatRoom GetOfficialChatRoom(ChatRoomType chatRoomType, string friendJidBare, string roomName)
        {
            ChatRoom chatRoom = null;
            try
            {
                chatRoom = App.ElroniaDB.GetOfficialChatRoom((int)chatRoomType);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("OfficialAccountsManager - GetOfficialChatRoom ERROR: " + ex.Message);
            }

            return chatRoom ?? new ChatRoom
            {
                id = 0,
                Type = chatRoomType,
                MyJidBare = App.User == null ? string.Empty : App.User.JidBare,
                FriendJidBare = friendJidBare,
                RoomName = roomName,
                LatestMessage = string.Empty,
                LatestMessageTime = TimeStampManager.Instance.GetCurrentTimeStamp()
            };
        }
    }
}
