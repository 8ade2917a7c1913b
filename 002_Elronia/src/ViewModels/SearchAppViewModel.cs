/*
 * Builds an in-memory index of contacts, one-to-one chats and group-chat members, then filters it
 * by prefix as the user types. LoadItems runs once in the constructor, so the index reflects the
 * managers' state at construction time. FilterList replaces Results with the matching items and,
 * on Android only, toggles the clear button and list visibility. The visibility setters raise
 * PropertyChanged only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Elronia.Models;
using Elronia.Managers;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
    public class SearchAppViewModel : BaseViewModel
    {
        bool _isClearSearchButtonVisible;
        bool _isDefaultSearchTextVisible;
        bool _isListViewVisible;

        /// <summary>
        /// Full index, built once; Results holds the filtered subset.
        /// </summary>
        List<SearchResultItem> _items;
        public bool IsClearSearchButtonVisible
        {
            get { return _isClearSearchButtonVisible; }
            set
            {
                if (_isClearSearchButtonVisible != value)
                {
                    _isClearSearchButtonVisible = value;
                    OnPropertyChanged("IsClearSearchButtonVisible");
                }
            }
        }
        public bool IsDefaultSearchTextVisible
        {
            get { return _isDefaultSearchTextVisible; }
            set
            {
                if (_isDefaultSearchTextVisible != value)
                {
                    _isDefaultSearchTextVisible = value;
                    OnPropertyChanged("IsDefaultSearchTextVisible");
                }
            }
        }
        ObservableCollection<SearchResultItem> _results;
        public ObservableCollection<SearchResultItem> Results
        {
            get { return _results; }
            set
            {
                _results = value;
                OnPropertyChanged("Results");
            }
        }

        public bool IsListViewVisible
        {
            get { return _isListViewVisible; }
            set
            {
                if (_isListViewVisible != value)
                {
                    _isListViewVisible = value;
                    OnPropertyChanged("IsListViewVisible");
                }
            }
        }

        public SearchAppViewModel()
        {
            LoadItems();

            _isDefaultSearchTextVisible = true;
            _isClearSearchButtonVisible = false;

            // On Android the list starts hidden and appears only when a search has matches. Other
            // platforms keep it visible, and FilterList never changes it there.
            if (Device.RuntimePlatform == Device.Android)
            {
                _isListViewVisible = false;
            }
            else
            {
                _isListViewVisible = true;
            }
        }

        private void LoadItems()
        {
            try
            {
                _items = new List<SearchResultItem>();
                _results = new ObservableCollection<SearchResultItem>();

                foreach (ElroniaContact item in FriendManager.Instance.ContactList)
                {
                    if (item != null)
                    {
                        _items.Add(new SearchResultItem(
                            item.id,
                            item.AvatarImageSource,
                            item.DisplayName,
                            item.Alias,
                            item.BareJid,
                            item.DisplayNameSplitByWhiteSpace,
                            SearchResultItemType.Contact));
                    }
                }

                // Only normal chat rooms with a non-blank friend Jid are indexed.
                foreach (ChatRoom item in ChatManager.Instance.ChatRooms.Where(x => x != null && !String.IsNullOrWhiteSpace(x.FriendJidUser) && x.Type == ChatRoomType.Normal))
                {
                    _items.Add(new SearchResultItem(
                    item.id,
                    item.RoomImageSource,
                    item.RoomName,
                    item.AliasName,
                    item.FriendJidBare,
                    null,
                    SearchResultItemType.Chat));
                }

                // Group-chat members are loaded from the database, skipping any whose Jid already
                // belongs to a contact.
                List<GroupChatMemberItem> groupChatMembers = App.ElroniaDB.GetAllGroupChatMembersGroupedByJid().Where(x => x != null && !FriendManager.Instance.ContactList.Any(y => y.BareJid == x.Jid)).ToList();

                foreach (GroupChatMemberItem item in groupChatMembers)
                {
                    if (item != null)
                    {
                        _items.Add(new SearchResultItem(
                    item.id,
                    item.AvatarImageSource,
                    item.DisplayName,
                    item.AliasName,
                    item.Jid,
                    null,
                    SearchResultItemType.GroupChatMember));
                    }
                }

                // Keeps the first item per Jid, then sorts by Title. Items were added contacts
                // first, then chats, then group members, so a contact's entry wins over a chat
                // with the same Jid. If an exception stops the build early, the catch logs it and
                // _items keeps what was added so far, unsorted.
                _items = _items.Select(y => y).GroupBy(x => x.Jid).Select(y => y.First()).OrderBy(z => z.Title).ToList();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SearchAppViewModel - LoadItems ERROR: " + ex.ToString());
            }
        }

        public void FilterList(string oldTextValue, string newTextValue)
        {
            try
            {
                string oldSearchString = string.Empty;
                string searchString = string.Empty;

                if (!string.IsNullOrEmpty(oldTextValue))
                {
                    oldSearchString = oldTextValue.Trim().ToLower();
                }

                if (!string.IsNullOrEmpty(newTextValue))
                {
                    searchString = newTextValue.Trim().ToLower();
                }                

                // Empty or whitespace-only input clears Results and shows the default text; null
                // input also lands here, because searchString stays empty.
                if (string.IsNullOrWhiteSpace(searchString))
                {
                    Results = new ObservableCollection<SearchResultItem>();
                    IsDefaultSearchTextVisible = true;

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        IsClearSearchButtonVisible = false;
                        IsListViewVisible = false;
                    }
                }
                else
                {
                    // The input is trimmed and lower-cased, and an item matches when any of its
                    // searchable strings starts with it; for example, "ho" matches an item whose
                    // strings include "home".
                    Results = new ObservableCollection<SearchResultItem>(_items.Where(x => x != null && x.SearchableStrings != null && x.SearchableStrings.Any(y => y.StartsWith(searchString))));

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        IsClearSearchButtonVisible = true;
                        // On Android the list shows only when at least one item matched.
                        IsListViewVisible = Results.Count > 0;
                    }

                    IsDefaultSearchTextVisible = false;
                }
            }
            catch (Exception)
            {                
            }
        }
    }
}
