using System;
using System.Linq;
using Interfaces.PushNotification;
using Elronia.Models;
using Xamarin.Forms;

namespace Elronia.Managers
{
    /// <summary>
    /// The official-account feeds (PubSub nodes): each node has its own Subscription chat room,
    /// and each item published on it is stored in that room and shown as its latest message.
    /// </summary>
    public class SubscriptionManager
    {
        static SubscriptionManager _instance = new SubscriptionManager();

        public static SubscriptionManager Instance { get { return _instance; } }

        ImageSource _defaultNodeItemImageSource;

        private SubscriptionManager()
        {
        }

        /// <summary>
        /// The picture of an item that has none of its own.
        /// </summary>
        public ImageSource DefaultNodeItemImageSource
        {
            get
            {
                if (_defaultNodeItemImageSource == null)
                {
                    _defaultNodeItemImageSource = ImageSource.FromFile(Device.RuntimePlatform == Device.Android ? "placeholder_image.png" : "images/placeholder_image.png");
                }
                return _defaultNodeItemImageSource;
            }
        }

        /// <summary>
        /// Stores a newly published item in the room of its node (the room is created, named
        /// nodeName, on the node's first item), makes it the room's latest message and counts it
        /// as unread. An item that is stored already is left alone.
        /// </summary>
        public void OnPubSubEventItemReceived(PubSubNodeItem item, string nodeName)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (item == null || string.IsNullOrWhiteSpace(item.Node) || App.ElroniaDB.GetPubSubNodeItemByItemId(item.ItemId) != null)
                    {
                        return;
                    }

                    string roomJid = item.Node + "@" + Strings.Instance.ElroniaPubSubDomainName;
                    ChatRoom chatRoom = ChatManager.Instance.ChatRooms.Where(x => x.FriendJidBare == roomJid).FirstOrDefault()
                                        ?? App.ElroniaDB.GetChatRoomByJidBare(roomJid);
                    if (chatRoom == null)
                    {
                        chatRoom = new ChatRoom
                        {
                            id = 0,
                            Type = ChatRoomType.Subscription,
                            MyJidBare = App.User.JidBare,
                            FriendJidBare = roomJid,
                            RoomName = string.IsNullOrWhiteSpace(nodeName) ? item.Node : nodeName,
                            RoomImageUrl = string.Empty,
                            RoomImageFilePath = string.Empty
                        };
                        chatRoom.id = App.ElroniaDB.AddChatRoom(chatRoom);
                        if (chatRoom.id <= 0)
                        {
                            return;
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(nodeName))
                    {
                        chatRoom.RoomName = nodeName;
                    }

                    item.ChatRoomId = chatRoom.id;
                    App.ElroniaDB.AddPubSubNodeItem(item);

                    chatRoom.LatestMessage = item.LocalTitle;
                    chatRoom.LatestMessageTime = item.ItemTimeStamp;
                    chatRoom.AddUnreadMessage();
                    App.ElroniaDB.AddChatRoom(chatRoom);
                    ChatManager.Instance.UpdateChatRoom(chatRoom, true);

                    App.TabbedPageHelper?.UpdateBadgeCount(new Tuple<int, int>(0, 1));
                    DependencyService.Get<IPushNotification>()?.IncrementBadgeCount();

                    item.DownloadThumbnail();
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("SubscriptionManager - OnPubSubEventItemReceived ERROR: " + ex.Message);
                }
            });
        }
    }
}
