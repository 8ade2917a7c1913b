using System;
using System.Collections.ObjectModel;
using System.Linq;
using Elronia.Managers;
using Elronia.Models;

namespace Elronia.ViewModels
{
    /// <summary>
    /// View model for an official account's feed: the items of its PubSub node that
    /// SubscriptionManager stored in the account's chat room, oldest first.
    /// </summary>
    public class SubscriptionViewModel : BaseViewModel
    {
        /// <summary>
        /// Raised once the items are in the list, so the page can show the newest.
        /// </summary>
        public event EventHandler ScrollToBottom;

        readonly ChatRoom _chatRoom;
        ObservableCollection<PubSubNodeItem> _itemList;

        public SubscriptionViewModel(ChatRoom chatRoom)
        {
            _chatRoom = chatRoom;
            _itemList = new ObservableCollection<PubSubNodeItem>();
        }

        public ObservableCollection<PubSubNodeItem> ItemList
        {
            get { return _itemList; }
            set
            {
                _itemList = value;
                OnPropertyChanged(nameof(ItemList));
            }
        }

        /// <summary>
        /// Loads the room's items, starts the download of the pictures not on the phone yet, and
        /// marks the room as read.
        /// </summary>
        public void LoadNodeItems()
        {
            try
            {
                IsBusy = true;

                var items = App.ElroniaDB.GetPubSubNodeItemsByChatRoomId(_chatRoom.id)
                    .OrderBy(x => ParseTimeStamp(x.ItemTimeStamp))
                    .ToList();

                ItemList = new ObservableCollection<PubSubNodeItem>(items);

                foreach (PubSubNodeItem item in items)
                {
                    if (string.IsNullOrWhiteSpace(item.ImageFilePath))
                    {
                        // Shows the default picture until the download is done.
                        item.ImageFilePath = string.Empty;
                        item.DownloadImage();
                    }
                }

                if (_chatRoom.UnreadMessageCount > 0)
                {
                    App.TabbedPageHelper?.UpdateBadgeCount(new Tuple<int, int>(0, -_chatRoom.UnreadMessageCount));
                    ChatManager.Instance.ClearUnreadMessageCount(_chatRoom);
                }

                ScrollToBottom?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SubscriptionViewModel - LoadNodeItems ERROR: " + ex.ToString());
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Item times are milliseconds since the Unix epoch, as text; one that is not a number
        /// sorts first.
        /// </summary>
        static long ParseTimeStamp(string timeStamp)
        {
            long value;
            return long.TryParse(timeStamp, out value) ? value : 0;
        }
    }
}
