/*
 * Code-behind for the contact details screen, built in code as a table of cells whose enabled
 * state is bound to ContactInfoViewModel. The constructor creates the view model, subscribes to
 * its UpdateActionSection event and calls CreateLayout. CreateLayout builds the profile,
 * chat-history and action button cells and arranges them per runtime platform.
 * SetActionTableSection chooses which action buttons appear from friend-list membership and the
 * contact's app-user flags. Each tap handler disables its own cell before delegating to the view
 * model; ResetViewCellsDefaultEnabledStatus, called on appearing and after an update, restores the
 * cells.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using FormsColor = Xamarin.Forms.Color;

using Elronia.ViewModels;
using Elronia.Models;
using Elronia.CustomRenderers;
using Elronia.Helpers;
using Elronia.Templates;
using Elronia.Managers;
using Elronia.Resx;

using DLToolkit.Forms.Controls;


namespace Elronia.Views
{
    public partial class ContactInfoPage: ContentPage
    {
        ContactInfoViewModel _contactInfoViewModel;

        CustomTableView _table;
        TableRoot _root;
        /// <summary>
        /// Used only on Android, where profile, chat info and action cells all share this one
        /// section.
        /// </summary>
        TableSection _androidSection;
        /// <summary>
        /// Used on iOS and UWP, which split the table into profile, chat info and action sections.
        /// </summary>
        TableSection _profileSection;
        TableSection _chatRoomInfoSection;
        TableSection _actionSection;
        ViewCell _profileViewCell;
        ViewCell _copyButtonViewCell;
        ViewCell _deleteContactButtonViewCell;
        ViewCell _addContactButtonViewCell;
        ViewCell _inviteButtonViewCell;
        ViewCell _sendMessageButtonViewCell;
        ViewCell _chatRoomInfoViewCell;


        /// <summary>
        /// The flags and chatRoomId are handed straight to the view model; chatRoomId defaults to
        /// -1 when no room is given.
        /// </summary>
        public ContactInfoPage(ElroniaContact contact, 
                               bool isFriend, 
                               bool isNavigatedFromChatPage,
                               bool isNavigatedFromGroupChatInfoPage, 
                               int chatRoomId = -1,
                               bool isAddressVerified=false)
        {
            InitializeComponent();
            
            _contactInfoViewModel = new ContactInfoViewModel(contact, isFriend, isNavigatedFromChatPage, isNavigatedFromGroupChatInfoPage, chatRoomId, isAddressVerified);

            // Subscribed once here, not in CreateLayout, so rebuilding the layout on Android does
            // not add a second handler.
            _contactInfoViewModel.UpdateActionSection += OnUpdateActionSection;

            Title = AppResources.ContactInfoPageTitle;

            BindingContext = _contactInfoViewModel;

            // BindingContext is set first so the IsEnabled bindings made on the cells inside
            // CreateLayout have a source.
            CreateLayout();
            
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            LogManager.Instance.Log("ContactInfoPage - ONAPPEARING");

            // Cells are disabled when tapped, so this re-enables them when the page shows again,
            // for example after returning from a page one of them opened.
            _contactInfoViewModel.ResetViewCellsDefaultEnabledStatus();
        }




        /// <summary>
        /// Builds every cell and section from scratch and replaces Content; on Android it also
        /// serves as the refresh path, producing a new root and section each call.
        /// </summary>
        void CreateLayout()
        {
            var profileImageSize = (double)Application.Current.Resources["LargeAvatarSize"];

            var cancelColor = (Color)Application.Current.Resources["CancelColor"];
            var confirmColor = (Color)Application.Current.Resources["BrandColor"];

            _table = new CustomTableView
            {
                Intent = TableIntent.Menu,
                HasUnevenRows = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 0
            };

            _root = new TableRoot();

            // Friend status is looked up by mobile number in the current contact list, not taken
            // from the constructor flag, so a rebuild reflects contacts added or deleted since the
            // page opened.
            var item = Elronia.Managers.FriendManager.Instance.ContactList.Where(x => x.MobileNumber == _contactInfoViewModel.Contact.MobileNumber).FirstOrDefault();

            bool isFriend = (item != null);
            bool isAddressVerified = _contactInfoViewModel.IsAddressVerified;

            // The binding paths are composed with nameof so they point at Contact's properties
            // through the view model; the last argument is true when the contact is a friend or
            // the address is verified.
            var profileLayout = CommonTemplates.GetProfileVCardTemplate($"{nameof(ContactInfoViewModel.Contact)}.{nameof(ElroniaContact.AvatarImageSource)}",
                                                                        $"{nameof(ContactInfoViewModel.Contact)}.{nameof(ElroniaContact.FullNameWithAlias)}",
                                                                        $"{nameof(ContactInfoViewModel.Contact)}.{nameof(ElroniaContact.PrettyPhoneNumber)}",
                                                                        $"{nameof(ContactInfoViewModel.Contact)}.{nameof(ElroniaContact.Bio)}",
                                                                        isFriend || isAddressVerified);
            _profileViewCell = new ViewCell { View = profileLayout };
            _profileViewCell.Tapped += OnProfileCellSingleTap;
            _profileViewCell.SetBinding(ViewCell.IsEnabledProperty, "IsProfileCellEnabled");

            _copyButtonViewCell = CommonTemplates.GetTableButtonViewCell(AppResources.CopyPhoneNumber, confirmColor, OnCopyCEllSingleTap);

            // The chat history labels are built from plain string concatenation, not bindings, so
            // their values are fixed until the layout is built again.
            var chatRoomTickStackLayout = CommonTemplates.GetTableCellStackLayout(true);
            chatRoomTickStackLayout.Orientation = StackOrientation.Vertical;

            // Existing chat history info
            chatRoomTickStackLayout.Children.Add(CommonTemplates.GetTableCellTextLabel("Chat started: " + _contactInfoViewModel.ChatStartDate));
            chatRoomTickStackLayout.Children.Add(CommonTemplates.GetTableCellTextLabel("Messages Sent: " + _contactInfoViewModel.SentMessageCount));
            chatRoomTickStackLayout.Children.Add(CommonTemplates.GetTableCellTextLabel("Messages Received: " + _contactInfoViewModel.ReceivedMessageCount));

            ((StackLayout)chatRoomTickStackLayout).BackgroundColor = Color.FromHex("#f2f4f7");

            _chatRoomInfoViewCell = new ViewCell { View = chatRoomTickStackLayout};

            _deleteContactButtonViewCell = CommonTemplates.GetTableButtonViewCell(AppResources.DeleteContact, cancelColor, OnDeleteContactCellSingleTap);
            _deleteContactButtonViewCell.SetBinding(ViewCell.IsEnabledProperty, "IsDeleteContactCellEnabled");

            _addContactButtonViewCell = CommonTemplates.GetTableButtonViewCell(AppResources.Add, confirmColor, OnAddContactCellSingleTap);
            _addContactButtonViewCell.SetBinding(ViewCell.IsEnabledProperty, "IsAddContactCellEnabled");

            _inviteButtonViewCell = CommonTemplates.GetTableButtonViewCell(AppResources.Invite, confirmColor, OnInviteCellSingleTap);
            _inviteButtonViewCell.SetBinding(ViewCell.IsEnabledProperty, "IsInviteCellEnabled");

            _sendMessageButtonViewCell = CommonTemplates.GetTableButtonViewCell(AppResources.SendMessage, confirmColor, OnSendMessageCellSingleTap);
            _sendMessageButtonViewCell.SetBinding(ViewCell.IsEnabledProperty, "IsSendMessageCellEnabled");

            // Any runtime platform other than these three matches no case, so Content stays as
            // InitializeComponent left it.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:

                    double profileCellPadding = (double)Application.Current.Resources["CellVerticalPadding"];
                    var buttonCellMargin = new Thickness(24, 8);
                    _androidSection = new TableSection
                    {
                    };

                    profileLayout.BackgroundColor = (Color)Application.Current.Resources["TableSeparatorColor"];
                    // Thickness(h, v) here: with a CellVerticalPadding of 16 this gives 12
                    // horizontal and 28 vertical padding.
                    profileLayout.Padding = new Thickness(profileCellPadding - 4, profileCellPadding + 12);
                    _deleteContactButtonViewCell.View.Margin = buttonCellMargin;
                    _addContactButtonViewCell.View.Margin = buttonCellMargin;
                    _inviteButtonViewCell.View.Margin = buttonCellMargin;
                    _sendMessageButtonViewCell.View.Margin = buttonCellMargin;

                    // Order matters: the profile cell goes first and the chat info cell next,
                    // because SetActionTableSection appends its buttons to the end of this same
                    // section.
                    _androidSection.Add(_profileViewCell);

                    // Existing chatroom info (messages sent & received, start date)
                    if( Settings.EnableLoggingSetting)
                    {
                        if(_contactInfoViewModel.HasChatHistory)
                        {
                            _androidSection.Add(_chatRoomInfoViewCell);
                        }
                    }

                    // Must run after _androidSection exists, since it adds directly to that
                    // section.
                    SetActionTableSection();

                    _root.Add(_androidSection);
                    _table.Root = _root;
                    Content = _table;

                    break;
                case Device.iOS:

                    var stackLayoutContainer = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Margin = 0,
                        Padding = 0,
                        Spacing = 0
                    };

                    // Sections get a single-space title here, unlike the empty titles used on UWP.
                    _profileSection = new TableSection(" ");
                    _chatRoomInfoSection = new TableSection(" ");
                    _actionSection = new TableSection(" ");

                    _profileSection.Add(_profileViewCell);

                    // _actionSection is filled before it is added to the root; the order of the
                    // root adds decides the on-screen order: profile, optional chat info, actions.
                    SetActionTableSection();

                    _root.Add(_profileSection);

                    if( Settings.EnableLoggingSetting)
                    {
                        if(_contactInfoViewModel.HasChatHistory)
                        {
                            _chatRoomInfoSection.Add(_chatRoomInfoViewCell);
                            _root.Add(_chatRoomInfoSection);
                        }
                    }

                    _root.Add(_actionSection);

                    _table.Root = _root;

                    stackLayoutContainer.Children.Add(_table);

                    BackgroundColor = (Color)Application.Current.Resources["TableSeparatorColor"];

                    // The table is wrapped in a StackLayout so the navigation padding and a 48
                    // bottom margin can be applied around it.
                    stackLayoutContainer.Padding = App.iOSNavPagePadding;
                    stackLayoutContainer.Margin = new Thickness(0,0,0, 48);

                    Content = stackLayoutContainer;

                    break;

                case Device.UWP:

                    _profileSection = new TableSection("");
                    _chatRoomInfoSection = new TableSection("");
                    _actionSection = new TableSection("");

                    _profileSection.Add(_profileViewCell);

                    SetActionTableSection();

                    _root.Add(_profileSection);

                    if( Settings.EnableLoggingSetting)
                    {
                        if(_contactInfoViewModel.HasChatHistory)
                        {
                            _chatRoomInfoSection.Add(_chatRoomInfoViewCell);
                            _root.Add(_chatRoomInfoSection);
                        }
                    }

                    _root.Add(_actionSection);

                    _table.Root = _root;

                    Content = _table;

                    break;
            }

        }

        /// <summary>
        /// Adds the action buttons for the current contact. On Android it only appends, so calling
        /// it twice on one section would duplicate cells; on other platforms it clears
        /// _actionSection first and can be rerun.
        /// </summary>
        void SetActionTableSection()
        {
            try
            {
                ElroniaContact user = _contactInfoViewModel.Contact;

                // Recomputed on each call for the same reason as in CreateLayout, so an update
                // event sees the latest contact list.
                var item = Elronia.Managers.FriendManager.Instance.ContactList.Where(x => x.MobileNumber == _contactInfoViewModel.Contact.MobileNumber).FirstOrDefault();

                bool isFriend = (item != null);

                // The four branches cover every friend / app-user pairing. If neither
                // IsElroNiaUser nor IsNotElroniaUser is set, no action cells are added.
                if (Device.RuntimePlatform.Equals(Device.Android))
                {
                    // Example: a friend who uses the app, opened from somewhere other than a chat
                    // page, gets Send Message then Delete; opened from the chat page, only Delete,
                    // since the user is already in that chat.
                    if (isFriend && user.IsElroNiaUser)
                    {
                        if (!_contactInfoViewModel.IsNavigatedFromChatPage)
                        {
                            _androidSection.Add(_sendMessageButtonViewCell);
                        }

                        _androidSection.Add(_deleteContactButtonViewCell);
                    }
                    else if (isFriend && user.IsNotElroniaUser)
                    {
                        _androidSection.Add(_inviteButtonViewCell);
                        _androidSection.Add(_deleteContactButtonViewCell);
                    }
                    else if (!isFriend && user.IsElroNiaUser)
                    {
                        _androidSection.Add(_addContactButtonViewCell);

                        if (!_contactInfoViewModel.IsNavigatedFromChatPage)
                        {
                            _androidSection.Add(_sendMessageButtonViewCell);
                        }
                    }
                    else if (!isFriend && user.IsNotElroniaUser)
                    {
                        _androidSection.Add(_addContactButtonViewCell);
                    }
                }
                else
                {
                    // Clearing here is what lets OnUpdateActionSection refresh iOS and UWP without
                    // rebuilding the whole table.
                    _actionSection.Clear();

                    if (isFriend && user.IsElroNiaUser)
                    {
                        if (!_contactInfoViewModel.IsNavigatedFromChatPage)
                        {
                            _actionSection.Add(_sendMessageButtonViewCell);
                        }
                        _actionSection.Add(_deleteContactButtonViewCell);
                    }
                    else if (isFriend && user.IsNotElroniaUser)
                    {
                        _actionSection.Add(_inviteButtonViewCell);
                        _actionSection.Add(_deleteContactButtonViewCell);
                    }
                    else if (!isFriend && user.IsElroNiaUser)
                    {
                        _actionSection.Add(_addContactButtonViewCell);
                        if (!_contactInfoViewModel.IsNavigatedFromChatPage)
                        {
                            _actionSection.Add(_sendMessageButtonViewCell);
                        }
                    }
                    else if (!isFriend && user.IsNotElroniaUser)
                    {
                        _actionSection.Add(_addContactButtonViewCell);
                    }
                }
            }
            catch(Exception exc)
            {
                // Only the message is logged; cells added before the failure stay in the section.
                LogManager.Instance.Log("ContactInfoPage - SetActionTableSection ERROR: " + exc.Message);
            }
        }

        /********* EVENTS *********/

        void OnUpdateActionSection( object sender, EventArgs e )
        {
            // Table changes are made on the main thread regardless of which thread raises the view
            // model's event.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Device.RuntimePlatform.Equals(Device.Android))
                {
                    // Android has one shared section with no clearing step, so the whole layout is
                    // rebuilt instead of just redoing the action cells.
                    CreateLayout();
                }
                else
                {
                    SetActionTableSection();
                }

                // Runs after the new cells exist, so their bound enabled flags start from the view
                // model's defaults.
                _contactInfoViewModel.ResetViewCellsDefaultEnabledStatus();           
            });
        }

        void OnProfileCellSingleTap( object sender, EventArgs e )
        {
            // Disabling the cell through its bound flag stops a second tap from starting the
            // action again while it runs; the same pattern applies to the handlers below.
            _contactInfoViewModel.IsProfileCellEnabled = false;

            _contactInfoViewModel.HandleViewAvatar();
        }

        void OnCopyCEllSingleTap(object sender, EventArgs e)
        {

        }

        async void OnDeleteContactCellSingleTap(object sender, EventArgs e)
        {
            // Disabled before the confirmation dialog so the cell cannot be tapped again while the
            // dialog is open.
            _contactInfoViewModel.IsDeleteContactCellEnabled = false;

            if (await Application.Current.MainPage.DisplayAlert(AppResources.DeleteContact, AppResources.DeleteContactConfirmation, AppResources.Yes, AppResources.No))
            {
                _contactInfoViewModel.HandleDeleteContact();
            }
            else
            {
                // On No nothing is deleted, so the cell is re-enabled at once rather than waiting
                // for the next OnAppearing.
                _contactInfoViewModel.IsDeleteContactCellEnabled = true;
            }
        }

        void OnAddContactCellSingleTap(object sender, EventArgs e)
        {
            // Stays disabled until ResetViewCellsDefaultEnabledStatus runs, on appearing or after
            // an UpdateActionSection event.
            _contactInfoViewModel.IsAddContactCellEnabled = false;

            _contactInfoViewModel.HandleAddContact();
        }

        void OnInviteCellSingleTap(object sender, EventArgs e)
        {
            // Disabled before the view model handles the invite, and re-enabled only by the reset
            // on appearing or after an update.
            _contactInfoViewModel.IsInviteCellEnabled = false;

            _contactInfoViewModel.HandleInviteToElroNia();
        }

        void OnSendMessageCellSingleTap(object sender, EventArgs e)
        {
            // Disabled before navigation starts; the reset in OnAppearing re-enables it when the
            // user comes back to this page.
            _contactInfoViewModel.IsSendMessageCellEnabled = false;

            _contactInfoViewModel.HandleGoToChatPage();
        }
    }
}
