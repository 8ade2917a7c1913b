/*
 * Drives the page for inviting phone contacts who are not app users. It fills a bindable list from
 * FriendManager, tracks which contacts the user ticks, and sends invitations once the user
 * confirms. During registration, if the contact list has never been loaded, it subscribes to
 * FriendManager's load-finished event and starts a load, filling the list when the event arrives;
 * otherwise it fills the list at once. Selection is kept twice: in _selectedContactsList for
 * sending and in each row's IsSelected for display. Each selection method ends by setting
 * InviteButtonEnabled, which drives the command's CanExecute.
 */
using Acr.UserDialogs;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Elronia.Helpers;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Xamarin.Forms;
using Image = Xamarin.Forms.Image;

namespace Elronia.ViewModels
{
    public class InviteContactsViewModel : BaseViewModel
    {
        #region Properties

        /// <summary>
        /// Created in the constructor, with InviteButtonEnabled as its CanExecute; it is null until
        /// then.
        /// </summary>
        public ICommand InviteButtonCommand { get; private set; }

        public ObservableCollection<InviteModelTemplate> ContactList
        {
            get
            {
                return _contactList;
            }
            set
            {
                _contactList = value;
                OnPropertyChanged("ContactList");
            }
        }

        public Boolean InviteButtonEnabled
        {
            get
            {
                return _inviteButtonEnabled;
            }
            set
            {
                // Only a real change refreshes the command's CanExecute and notifies the view. The
                // cast requires the command to be a Xamarin.Forms Command.
                if (_inviteButtonEnabled != value)
                {
                    _inviteButtonEnabled = value;
                    ((Command)InviteButtonCommand).ChangeCanExecute();
                    OnPropertyChanged("InviteButtonEnabled");
                }
            }
        }

        #endregion

        #region Private variables
        ObservableCollection<InviteModelTemplate> _contactList = new ObservableCollection<InviteModelTemplate>();
        bool _inviteButtonEnabled;
        /// <summary>
        /// Contacts chosen for invitation; this list, not the row flags, is what
        /// InviteSelectedContacts sends.
        /// </summary>
        List<ElroniaContact> _selectedContactsList = new List<ElroniaContact>();
        /// <summary>
        /// Records whether the event handler was attached, so GotoMainPage detaches it only in that
        /// case.
        /// </summary>
        bool _didAddLoadContactListEventHandler;
        bool _isDuringRegistration;

        #endregion

        #region Constructor

        public InviteContactsViewModel(bool isDuringRegistration)
        {
            try
            {
                LogManager.Instance.Log("InviteContactsViewModel - Constructor called");
                _isDuringRegistration = isDuringRegistration;
                // Only the registration flow waits for a first load; elsewhere the list
                // FriendManager already holds is used directly.
                if (_isDuringRegistration && !FriendManager.DidLoadContactListAtLeastOnce)
                {
                    // The handler is attached before the load starts, so the completion event
                    // cannot be raised before anyone listens.
                    AddContactListLoadedEventHandler();
                    // Start loading contact list
                    FriendManager.Instance.LoadContactList(true, false);
                }
                else
                {
                    // Otherwise, just add non-elronia users from contact list
                    AddNonElroniaUsersToList();
                }
                // The CanExecute lambda reads the field, so it returns the current button state
                // whenever ChangeCanExecute is called.
                InviteButtonCommand = new Command(InviteButtonClicked, () => { return _inviteButtonEnabled; });
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("IniteContactsViewModel - Constructor ERROR: " + ex.Message);
            }
        }

        private void AddContactListLoadedEventHandler()
        {
            FriendManager.Instance.OnLoadedContactListForInvitePage += OnLoadedContactListForInvitePage;
            _didAddLoadContactListEventHandler = true;
        }

        private void RemoveContactListLoadedEventHandler()
        {
            // While the handler stays attached, FriendManager.Instance holds a reference to this
            // view model.
            FriendManager.Instance.OnLoadedContactListForInvitePage -= OnLoadedContactListForInvitePage;
        }

        #endregion

        #region Private methods

        private void OnLoadedContactListForInvitePage(object sender, EventArgs e)
        {
            AddNonElroniaUsersToList();
        }

        /// <summary>
        /// Adds to the bound collection at once (the callers run on the UI thread, and the page
        /// reads the list right after the constructor). Each call appends, so running it twice
        /// lists every contact twice.
        /// </summary>
        private void AddNonElroniaUsersToList()
        {
            try
            {
                foreach (ElroniaContact contact in FriendManager.Instance.GetNonElroNiaUsers())
                {
                    ContactList.Add(new InviteModelTemplate { Contact = contact, IsSelected = false });
                }
            }
            catch (Exception ex)
            {
            }
        }

        private async void InviteButtonClicked()
        {
            // Nothing is sent unless the user confirms with OK.
            bool didTapOK = await Application.Current.MainPage.DisplayAlert("",
                    AppResources.ConfirmSendAllInvitation, "OK", AppResources.Cancel);
            if (didTapOK)
            {
                // Invitations are handed off before navigating, and InviteSelectedContacts
                // disables the button first.
                InviteSelectedContacts();
                // In register flow, don't just go back 
                if (_isDuringRegistration)
                {
                    // GotoMainPage also detaches the load event handler when one was attached.
                    GotoMainPage();
                }
                // Go back to contact page if accessed from within app
                else
                {
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Updates both selection records for one contact. The list holds each contact at most
        /// once, while every row with the same mobile number is ticked or unticked, so repeated
        /// rows stay in step. The button is enabled exactly when at least one contact remains
        /// selected.
        /// </summary>
        public void SelectContact(ElroniaContact contact, bool isSelected)
        {
            if (isSelected)
            {
                if (!_selectedContactsList.Contains(contact))
                {
                    _selectedContactsList.Add(contact);
                }

                foreach (InviteModelTemplate item in _contactList)
                {
                    if (item.Contact.MobileNumber.Equals(contact.MobileNumber))
                    {
                        item.IsSelected = true;
                    }
                }
            }
            else
            {
                // Remove does nothing when the contact was not selected.
                _selectedContactsList.Remove(contact);

                foreach (InviteModelTemplate item in _contactList)
                {
                    if (item.Contact.MobileNumber.Equals(contact.MobileNumber))
                    {
                        item.IsSelected = false;
                    }
                }
            }

            if (_selectedContactsList.Count > 0)
            {
                InviteButtonEnabled = true;
            }
            else
            {
                InviteButtonEnabled = false;
            }
        }

        /// <summary>
        /// Handles when user taps the Select All link
        /// </summary>
        public void SelectAllContacts()
        {
            // Rows already in the selection are left as they are, so only newly added rows get
            // their flag set. This method can only enable the button, never disable it.
            foreach (InviteModelTemplate item in _contactList)
            {
                if (!_selectedContactsList.Contains(item.Contact))
                {
                    _selectedContactsList.Add(item.Contact);
                    item.IsSelected = true;
                }
            }

            if (_selectedContactsList.Count > 0)
            {
                InviteButtonEnabled = true;
            }
        }

        /// <summary>
        /// Handles when user taps the UnSelect All link
        /// </summary>
        public void UnSelectAllContacts()
        {
            // Only rows present in the selection are cleared. Selected contacts that no longer
            // appear in _contactList stay selected, and the button follows whatever remains.
            foreach (InviteModelTemplate item in _contactList)
            {
                if (_selectedContactsList.Contains(item.Contact))
                {
                    item.IsSelected = false;
                    _selectedContactsList.Remove(item.Contact);
                }
            }

            if (_selectedContactsList.Count > 0)
            {
                InviteButtonEnabled = true;
            }
            else
            {
                InviteButtonEnabled = false;
            }
        }

        public void InviteSelectedContacts()
        {
            InviteButtonEnabled = false;
            // The selection list is passed as it is and is not cleared afterwards.
            FriendManager.Instance.InviteContactsToElroNia(_selectedContactsList);
        }

        public void GotoMainPage()
        {
            if (_didAddLoadContactListEventHandler)
            {
                RemoveContactListLoadedEventHandler();
            }
            // Hands navigation to App.TabbedPageHelper to build the main page.
            App.TabbedPageHelper.InitializeMainPage();
        }

        #endregion
    }

    /// <summary>
    /// Row model for the invite list. IsSelected raises a change notification on every set, so the
    /// check mark follows selection changes made from the view model.
    /// </summary>
    public class InviteModelTemplate : BaseModel
    {
        bool _isSelected;

        public ElroniaContact Contact { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
    }
}
