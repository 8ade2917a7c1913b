using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Acr.UserDialogs;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;

namespace Elronia.ViewModels
{
    /// <summary>
    /// The group rooms the user was in and that are no longer in the chat history, as the server
    /// knows them (the stored list while there is no connection); the page rejoins them.
    /// </summary>
    public class ViewPreviousGroupChatsViewModel : BaseViewModel
    {
        readonly ObservableCollection<PreviousGroupChatItem> _joinableGroupChats = new ObservableCollection<PreviousGroupChatItem>();
        string _listFooterLabelText = string.Empty;

        /// <summary>Raised when the list is loaded (the page hides its loading dialog).</summary>
        public event EventHandler DoneLoading;

        public ObservableCollection<PreviousGroupChatItem> JoinableGroupChats { get { return _joinableGroupChats; } }

        public string ListFooterLabelText
        {
            get { return _listFooterLabelText; }
            set
            {
                _listFooterLabelText = value;
                OnPropertyChanged(nameof(ListFooterLabelText));
            }
        }

        public ViewPreviousGroupChatsViewModel()
        {
            LoadGroupChats();
        }

        void LoadGroupChats()
        {
            try
            {
                IsBusy = true;
                UserDialogs.Instance.ShowLoading(AppResources.Loading, MaskType.Black);

                if (App.XmppHelper != null && App.XmppHelper.IsStreamActive())
                {
                    GroupChatManager.Instance.LoadPreviousGroupChats(int.MaxValue, false, (s, previousGroupChats) => ShowGroupChats(previousGroupChats));
                }
                else
                {
                    ShowGroupChats(App.ElroniaDB.GetPreviousGroupChats().ToList());
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ViewPreviousGroupChatsViewModel - LoadGroupChats ERROR: " + ex.Message);
                ShowGroupChats(new List<PreviousGroupChatItem>());
            }
        }

        void ShowGroupChats(List<PreviousGroupChatItem> previousGroupChats)
        {
            _joinableGroupChats.Clear();
            foreach (PreviousGroupChatItem previousGroupChat in previousGroupChats ?? new List<PreviousGroupChatItem>())
            {
                // Rooms that are in the chat history again are not offered.
                if (!ChatManager.Instance.ChatRooms.Any(x => x.FriendJidBare == previousGroupChat.RoomJid))
                {
                    _joinableGroupChats.Add(previousGroupChat);
                }
            }

            UpdateListFooterLabelText();
            IsBusy = false;
            DoneLoading?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The room was joined again: it leaves the list and the stored list.
        /// </summary>
        public void RemoveFromGroupChatList(string roomJid)
        {
            try
            {
                foreach (PreviousGroupChatItem previousGroupChat in _joinableGroupChats.Where(x => x.RoomJid == roomJid).ToList())
                {
                    _joinableGroupChats.Remove(previousGroupChat);
                    if (previousGroupChat.Id > 0)
                    {
                        App.ElroniaDB.DeletePreviousGroupChat(previousGroupChat.Id);
                    }
                }
                UpdateListFooterLabelText();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ViewPreviousGroupChatsViewModel - RemoveFromGroupChatList ERROR: " + ex.Message);
            }
        }

        void UpdateListFooterLabelText()
        {
            ListFooterLabelText = _joinableGroupChats.Count == 0 ? AppResources.NoContent : AppResources.Total + ": " + _joinableGroupChats.Count;
        }
    }
}
