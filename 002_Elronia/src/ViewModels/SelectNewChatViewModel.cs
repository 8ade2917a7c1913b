using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Elronia.Helpers;
using Elronia.Managers;
using Elronia.Models;

namespace Elronia.ViewModels
{
    /// <summary>
    /// The contacts that use the app, to start a chat with one of them; with none, the page offers
    /// adding and inviting contacts instead.
    /// </summary>
    public class SelectNewChatViewModel : BaseViewModel
    {
        /// <summary>
        /// The list holds only contacts that use the app and have a bare JID.
        /// </summary>
        readonly ObservableCollection<ElroniaContact> _elroNiaContacts = new ObservableCollection<ElroniaContact>();

        public ObservableCollection<ElroniaContact> ElroNiaContacts { get { return _elroNiaContacts; } }

        public bool HasNoElroNiaContacts { get { return _elroNiaContacts.Count == 0; } }

        public SelectNewChatViewModel()
        {
            LoadElroNiaContacts();
            FriendManager.Instance.ContactList.CollectionChanged += OnContactListChanged;
        }

        void LoadElroNiaContacts()
        {
            try
            {
                _elroNiaContacts.Clear();
                // ToList copies the matches first, so the loop does not enumerate ContactList
                // itself.
                foreach (ElroniaContact contact in FriendManager.Instance.ContactList.Where(x => x.IsElroNiaUser && !string.IsNullOrWhiteSpace(x.BareJid)).ToList())
                {
                    _elroNiaContacts.Add(contact);
                }
                // Clear and Add do not notify this computed property, so it is raised after the
                // list is refilled.
                OnPropertyChanged(nameof(HasNoElroNiaContacts));
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SelectNewChatViewModel - LoadElroNiaContacts ERROR: " + ex.Message);
            }
        }

        void OnContactListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change to the contact list rebuilds the whole list on the main thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(LoadElroNiaContacts);
        }

        /// <summary>
        /// Opens the chat with the contact in place of this page.
        /// </summary>
        public void EnterChatRoomWithContact(ElroniaContact contact, bool isModal)
        {
            // The handler is removed before leaving, so later contact changes no longer reload
            // this list.
            FriendManager.Instance.ContactList.CollectionChanged -= OnContactListChanged;

            ChatRoom chatRoom = ChatManager.Instance.GetOrCreateChatRoomWithContact(contact);
            if (chatRoom == null)
            {
                // A null contact still gives a message, with an empty JID.
                throw new InvalidOperationException("No chat room with " + contact?.BareJid);
            }

            if (isModal)
            {
                App.PopModalThenPush(ChatPageHelper.CreateChatPage(chatRoom));
            }
            else
            {
                App.PopThenPush(ChatPageHelper.CreateChatPage(chatRoom));
            }
        }
    }
}
