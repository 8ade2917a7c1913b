/*
 * Builds and maintains the info screen for a group chat: the room photo and name, a four-column
 * grid of members, and a delete or leave action, all created in code rather than from XAML. The
 * constructor binds the page to a GroupChatInfoViewModel for the room. CreateLayout rebuilds the
 * whole content on the main thread each time the page appears and each time GroupChatManager
 * raises a member affiliation-changed or member-removed event. Tapping a member cell opens
 * role-dependent options; confirmed choices go to GroupChatManager, whose events then rebuild the
 * page. The event subscriptions exist only between OnAppearing and OnDisappearing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FFImageLoading.Forms;
using FFImageLoading.Transformations;

using Plugin.Connectivity;

using Elronia.CustomRenderers;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Elronia.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Views
{
    public partial class GroupChatInfoPage : ContentPage
    {
        /// <summary>
        /// View model shared by every builder and handler; it supplies the bindings, the room, the
        /// caller's own membership (Me) and the busy flag.
        /// </summary>
        private GroupChatInfoViewModel      _groupChatInfoViewModel;
        /// <summary>
        /// Set from the manager's current member count whenever a member-removed event arrives.
        /// </summary>
        private int                         _prevGroupMemberCount;
        /// <summary>
        /// Room passed to the constructor; the view model also receives it.
        /// </summary>
        private ChatRoom                    groupChatRoom;

        /// <summary>
        /// The edit toolbar item is added only if the room reports the caller as owner at
        /// construction time; a later change of ownership does not add or remove it.
        /// </summary>
        public GroupChatInfoPage(ChatRoom chatRoom)
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, AppResources.Back);

            _groupChatInfoViewModel = new GroupChatInfoViewModel(chatRoom);
            BindingContext = _groupChatInfoViewModel;

            // Page title follows the view model's Title property, so UpdatePageTitle on the view
            // model is enough to change it.
            this.SetBinding(TitleProperty, "Title");

            groupChatRoom = chatRoom;

            // Only owners can open EditGroupPage from here.
            if (chatRoom.IsGroupChatOwner) CreateToolbarItems();
        }

        protected override void OnAppearing()
        {
            LogManager.Instance.Log("GroupChatInfoPage ONAPPEARING");
            
            base.OnAppearing();

            // The layout is built here rather than in the constructor, so returning from an edit,
            // profile or invite page shows fresh room and member data.
            CreateLayout();

            // Subscribing here and unsubscribing in OnDisappearing keeps at most one handler per
            // event attached while the page is visible; without the removal, each appearance would
            // add another handler and rebuild the layout again for every event.
            GroupChatManager.Instance.GroupMemberAffiliationChanged += OnGroupMemberAffiliationChanged;
            GroupChatManager.Instance.GroupMemberRemoved            += OnGroupMemberRemoved;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            GroupChatManager.Instance.GroupMemberAffiliationChanged -= OnGroupMemberAffiliationChanged;
            GroupChatManager.Instance.GroupMemberRemoved            -= OnGroupMemberRemoved;
        }

        /// <summary>
        /// Puts an Edit entry in the secondary (overflow) toolbar area; UWP also gets an icon.
        /// </summary>
        private void CreateToolbarItems()
        {
            ToolbarItem editToobarItem = new ToolbarItem
            {
                Text        = AppResources.Edit,
                Priority    = 0,
                Order       = ToolbarItemOrder.Secondary
            };
            editToobarItem.Clicked += OnEditButtonClicked;
            if (Device.RuntimePlatform == Device.UWP)
            {
                editToobarItem.Icon = (FileImageSource)"images/edit.png";
            }
            ToolbarItems.Add(editToobarItem);
        }

        private async void OnEditButtonClicked(object sender, EventArgs e)
        {
            // Pushes on the app's main navigation stack, not on this page's own Navigation
            // property.
            await Application.Current.MainPage.Navigation.PushAsync(new EditGroupPage(_groupChatInfoViewModel.Room), true);
        }

        /// <summary>
        /// Replaces the page Content with a new table each call, so every builder below runs again
        /// and reads the manager's current member list. The work is posted to the main thread
        /// because it is also reached from GroupChatManager events. Any exception while building
        /// swaps the whole page for a single error label.
        /// </summary>
        private void CreateLayout() 
        {
            Device.BeginInvokeOnMainThread(() => 
            {
                try
                {
                    StackLayout masterStackLayout = new StackLayout
                    {
                        Margin      = 0,
                        Padding     = ((Device.RuntimePlatform == Device.iOS) ? new Thickness(0, 64,0,0) : new Thickness(0)),
                        Spacing     = 0
                    };

                    CustomTableView tableView = new CustomTableView
                    {
                        Intent      = TableIntent.Form,
                        HasUnevenRows = true
                    };

                    TableRoot tableRoot = new TableRoot();
                    
                    TableSection roomNameAndImageSection = new TableSection(AppResources.GroupNameAndPhoto);
                    // The photo and name cell is tappable; the view model decides what a tap does.
                    ViewCell     roomNameAndImageViewCell = new ViewCell { View = CreateRoomNameAndImageLayout() };
                    roomNameAndImageViewCell.Tapped += RoomNameAndImageViewCell_Tapped;
                    
                    roomNameAndImageSection.Add(roomNameAndImageViewCell);
                    tableRoot.Add(roomNameAndImageSection);

                    TableSection groupMembersSection = new TableSection(AppResources.GroupMembers);
                    // The whole member grid sits in a single ViewCell; HasUnevenRows lets that
                    // cell grow to the grid's height.
                    ViewCell     groupMembersGridCell = new ViewCell { View = CreateGroupMembersGrid() };
                    groupMembersSection.Add(groupMembersGridCell);
                    tableRoot.Add(groupMembersSection);

                    TableSection deleteOrLeaveChatRoomSection = new TableSection(" ");
                    // Only one cell is added, and whether it reads Delete or Leave is decided when
                    // the cell is built.
                    deleteOrLeaveChatRoomSection.Add(CreateDeleteOrLeaveChatRoomViewCell());
                    tableRoot.Add(deleteOrLeaveChatRoomSection);

                    tableView.Root = tableRoot;
                    
                    masterStackLayout.Children.Add(tableView);

                    Content = masterStackLayout;
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("GroupChatInfoPage - Createlayout ERROR: " + ex.Message);

                    Content = new Label { Text = AppResources.Error };
                }
            });
        }

        private void RoomNameAndImageViewCell_Tapped(object sender, EventArgs e)
        {
            _groupChatInfoViewModel.HandleGroupChatImageTapped();
        }

        /// <summary>
        /// Builds the red-text action cell. Owners get Delete wired to OnDeleteChatRoomClicked;
        /// everyone else gets Leave wired to OnLeaveChatRoomClicked. The choice reads
        /// Room.IsGroupChatOwner at build time and is refreshed on every layout rebuild.
        /// </summary>
        private ViewCell CreateDeleteOrLeaveChatRoomViewCell()
        {
            ExtendedLabel label = new ExtendedLabel
            {
                Style = (Application.Current.Resources["ViewCellLabelButtonStyle"] as Style),
                TextColor = (Color)Application.Current.Resources["CancelColor"]
            };

            ViewCell viewCell = new ViewCell { View = label };

            if (_groupChatInfoViewModel.Room.IsGroupChatOwner)
            {
                label.Text      = AppResources.Delete;
                viewCell.Tapped += OnDeleteChatRoomClicked;
            }
            else
            {
                label.Text      = AppResources.LeaveRoom;
                viewCell.Tapped += OnLeaveChatRoomClicked;
            }
            
            return viewCell;
        }

        /// <summary>
        /// Builds the centred 75x75 room photo over the bold room name. Both are bindings, so they
        /// resolve against the view model that the table cell inherits, and they update when Room
        /// changes without a rebuild. If building fails, the error is logged and the container is
        /// returned with whatever children were already added.
        /// </summary>
        private StackLayout CreateRoomNameAndImageLayout()
        {
            double  listItemTextSize    = (double)(Application.Current.Resources["ListItemTextSize"]);
            Thickness   cellPadding     = (Thickness)Application.Current.Resources["SettingsCellPadding"];

            StackLayout containerStackLayout = new StackLayout
            {
                HorizontalOptions   = LayoutOptions.FillAndExpand,
                Padding             = cellPadding
            };

            try
            {
                CachedImage photo = new CachedImage
                {
                    Aspect          = Aspect.AspectFill,
                    HeightRequest   = 75,
                    WidthRequest    = 75,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // Only Android and iOS crop the photo to a circle with the shared transformation
                // resource; UWP shows it square.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                    case Device.iOS:
                        photo.Transformations = new List<FFImageLoading.Work.ITransformation>
                        {
                            (CircleTransformation)Application.Current.Resources["FFCircleTransformation"]
                        };
                        break;
                }

                photo.SetBinding(CachedImage.SourceProperty, "Room.RoomImageSource");

                ExtendedLabel groupName = new ExtendedLabel
                {
                    HorizontalOptions   = LayoutOptions.CenterAndExpand,
                    VerticalOptions     = LayoutOptions.Center,
                    FontAttributes      = FontAttributes.Bold,
                    FontSize            = 18
                };
                groupName.SetBinding(Label.TextProperty, "Room.RoomName");

                containerStackLayout.Children.Add(photo);
                containerStackLayout.Children.Add(groupName);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GroupChatInfoPage - CreateRoomNameAndImageLayout ERROR: " + ex.Message);
            }

            return containerStackLayout;
        }

        /// <summary>
        /// Lays the members out four per row, sorted by Affiliation value and then DisplayName.
        /// columnIndex is a running index into the sorted list, not a column number; i is the grid
        /// column. Owners and admins get one extra "add member" cell right after the last member.
        /// Example with 5 members and an owner: row 0 holds members 0 to 3, row 1 holds member 4 at
        /// column 0 and the add cell at column 1. With 5 members and a plain member, row 1 holds
        /// member 4 and the inner loop runs columnIndex up to 8, which ends the outer loop.
        /// </summary>
        private Grid CreateGroupMembersGrid()
        {
            Grid memberGrid = new Grid
            {
                Margin                  = 8,
                HorizontalOptions       = LayoutOptions.FillAndExpand,
                VerticalOptions         = LayoutOptions.FillAndExpand
            };

            // Member data comes from the manager's current room state, not from the view model, so
            // it must be loaded before the layout is built.
            Int32 memberCount   = GroupChatManager.Instance.CurrentGroupChatMembers.Count;
            Int32 rowCount      = memberCount / 4;
            Int32 columnCount   = 4;

            // Rounds up, so 5 members give 2 rows and 8 members give 2 rows.
            if ((memberCount % 4) != 0) rowCount++;

            for (int i = 0; i < rowCount; i++)
            {
                memberGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            }

            for (int i = 0; i < columnCount; i++)
            {
                memberGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }

            Int32 rowIndex                          = 0;
            Int32 columnIndex                       = 0;
            Boolean isAbilityToInviteMemberPossible = false;

            // With no members the grid has no rows and no children, so not even the add cell is
            // shown.
            if (memberCount > 0)
            {
                IOrderedEnumerable<GroupChatMemberItem> groupChatMembers = GroupChatManager.Instance.CurrentGroupChatMembers.OrderBy(x => x.Affiliation).ThenBy(y => y.DisplayName);

                // Without the caller's own entry the role cannot be checked, so the grid is
                // returned with rows and columns defined but empty.
                if (_groupChatInfoViewModel.Me == null)
                {
                    LogManager.Instance.Log("GroupChatInfoPage - CreateGroupMembersGrid ERROR: We are not in the member list for this room");
                    return memberGrid;
                }

                do
                {
                    for (int i = 0; i < columnCount; i++)
                    {
                        // The first index past the last member becomes the add cell, but only for
                        // owners and admins.
                        if (columnIndex >= memberCount && (_groupChatInfoViewModel.Me.Affiliation == (Int32)MucAffiliation.Owner || _groupChatInfoViewModel.Me.Affiliation == (Int32)MucAffiliation.Admin))
                        {
                            CachedImage avatar      = GetAvatar(null);
                            Label       displayName = GetDisplayName(null);
                            memberGrid.Children.Add(GetAddMemberGridCell(), i, rowIndex);
                            isAbilityToInviteMemberPossible = true;
                        }
                        else if (groupChatMembers.Count() > columnIndex)
                        {
                            // groupChatMembers is a deferred sorted query, so Count and ElementAt
                            // work through the current member list on every pass.
                            GroupChatMemberItem memberItem  = groupChatMembers.ElementAt(columnIndex);
                            CachedImage         avatar      = GetAvatar(memberItem);
                            Label               displayName = GetDisplayName(memberItem);

                            memberGrid.Children.Add(GetMemberGridCell(avatar, displayName, memberItem), i, rowIndex);
                        }

                        columnIndex++;

                        // Ends the row at the add cell, so nothing is placed after it.
                        if (isAbilityToInviteMemberPossible)
                        {
                            isAbilityToInviteMemberPossible = false;
                            break;
                        }
                    }

                    // The loop stops only once the index has passed the member count. For 4
                    // members and an owner this happens on row 1 after the add cell (index 5 > 4);
                    // for a plain member it happens after row 1 has run through indexes 4 to 7.
                    if (columnIndex > memberCount) break;

                    rowIndex++;
                } while (true);
            }

            return memberGrid;
        }

        /// <summary>
        /// Builds an avatar image of the size in the AvatarSize resource, downsampled to that size
        /// in device-independent units, with the default avatar as loading placeholder. A null
        /// member yields the platform's "add" icon path. On an exception the fallback image has no
        /// Source, so it shows only the placeholder.
        /// </summary>
        private CachedImage GetAvatar(GroupChatMemberItem member)
        {
            Double  avatarSize          = (Double)(Application.Current.Resources["AvatarSize"]);
            Double  borderSize          = (Double)(Application.Current.Resources["CachedImageBorderSize"]);
            String  borderColor         = (String)(Application.Current.Resources["CachedImageBorderColor"]);

            try
            {
                ImageSource avatarImageSource     = null;

                // If it's added from the grid item.
                if (member == null)
                {
                    // Add member
                    switch (Xamarin.Forms.Device.RuntimePlatform)
                    {
                        // Android loads the icon by bare file name; iOS and UWP use the images/
                        // folder path.
                        case Device.Android:
                            avatarImageSource = ImageSource.FromFile("add_dark.png");
                            break;
                        case Device.iOS:
                        case Device.UWP:
                            avatarImageSource = ImageSource.FromFile("images/add_dark.png");
                            break;
                    }

                    borderSize = 0;
                }
                else
                {
                    // Uses the member's own image source, which may still be loading while the
                    // placeholder shows.
                    avatarImageSource = member.AvatarImageSource;
                    switch (member.Affiliation)
                    {
                        case (Int32)MucAffiliation.Owner:
                        case (Int32)MucAffiliation.Admin:
                            borderSize *= 3;
                            break;
                    }
                }

                CachedImage avatarImageView = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    HorizontalOptions               = LayoutOptions.Center,
                    VerticalOptions                 = LayoutOptions.Center,
                    HeightRequest                   = avatarSize,
                    WidthRequest                    = avatarSize,
                    LoadingPlaceholder              = AvatarManager.Instance.DefaultAvatarImageSource,
                    Source                          = avatarImageSource,
                    DownsampleHeight                = avatarSize,
                    DownsampleWidth                 = avatarSize,
                    DownsampleToViewSize            = true,
                    DownsampleUseDipUnits           = true
                };
                
                // Circle cropping on Android and iOS only, matching the room photo.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                    case Device.iOS:
                        avatarImageView.Transformations = new List<FFImageLoading.Work.ITransformation>
                        {
                            (CircleTransformation)Application.Current.Resources["FFCircleTransformation"]
                        };
                        break;
                }

                return avatarImageView;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GroupChatInfoPage - GetAvatar ERROR: " + ex.Message);

                CachedImage fallbackImageView = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    HorizontalOptions               = LayoutOptions.Center,
                    VerticalOptions                 = LayoutOptions.Center,
                    LoadingPlaceholder              = AvatarManager.Instance.DefaultAvatarImageSource,
                    HeightRequest                   = avatarSize,
                    WidthRequest                    = avatarSize,
                    DownsampleHeight                = avatarSize,
                    DownsampleWidth                 = avatarSize,
                    DownsampleToViewSize            = true,
                    DownsampleUseDipUnits           = true
                };

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                    case Device.iOS:
                        fallbackImageView.Transformations = new List<FFImageLoading.Work.ITransformation>
                        {
                            (CircleTransformation)Application.Current.Resources["FFCircleTransformation"]
                        };
                        break;
                }

                return fallbackImageView;
            }
        }

        /// <summary>
        /// Builds the small caption under an avatar. Members show their display name, bold for
        /// owners and admins; a null member shows the localized Add text. UWP forces a dark grey
        /// colour, while other platforms keep the default. On an exception it returns "???" so the
        /// cell still has a caption.
        /// </summary>
        private Label GetDisplayName(GroupChatMemberItem member)
        {
            try
            {
                String          displayText = "";
                FontAttributes  fontWeight  = FontAttributes.None;

                if (member != null)
                {
                    displayText = member.DisplayName;

                    switch (member.Affiliation)
                    {
                        case (Int32)MucAffiliation.Owner:
                        case (Int32)MucAffiliation.Admin:
                            fontWeight  = FontAttributes.Bold;
                            break;
                    }
                }
                else
                {
                    displayText = AppResources.Add;
                }

                Color textColor = Color.Default;
                // Compares against the literal platform name rather than the Device.UWP constant
                // used elsewhere in this page.
                if (Device.RuntimePlatform == "UWP")
                {
                    textColor = Color.FromHex("#333333");
                }

                return new Label
                {
                    Text                    = displayText,
                    TextColor               = textColor,
                    FontAttributes          = fontWeight,
                    FontSize                = 10,
                    HorizontalOptions       = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin                  = new Thickness(0, 4, 0, 0),
                    LineBreakMode           = LineBreakMode.TailTruncation
                };
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GroupChatInfoPage - GetDisplayName ERROR: " + ex.Message);

                return new Label
                {
                    Text                    = "???",
                    FontSize                = 10,
                    HorizontalOptions       = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin                  = new Thickness(0, 4, 0, 0)
                };
            }
        }

        /// <summary>
        /// Stacks avatar over name and makes the whole cell tappable. The member is stored as the
        /// cell's BindingContext because OnProfileTapped reads it back from the sender to know
        /// which member was tapped. On an exception an empty cell is returned.
        /// </summary>
        private StackLayout GetMemberGridCell(CachedImage avatar, Label name, GroupChatMemberItem member)
        {
            try
            {
                StackLayout memberCell = GetGridCellStackLayout();
                memberCell.Children.Add(avatar);
                memberCell.Children.Add(name);
                TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += OnProfileTapped;
                memberCell.GestureRecognizers.Add(tapGesture);
                memberCell.BindingContext = member;

                return memberCell;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GroupChatInfoPage - GetMemberGridCell ERROR: " + ex.Message);

                return GetGridCellStackLayout();
            }
        }

        /// <summary>
        /// Builds a round add button; CornerRadius is half of the size, e.g. 36 wide with radius 18
        /// on Android and 32 with radius 16 on iOS and UWP. iOS adds a drop shadow and Android an
        /// elevation for the raised look. Any other platform gets the button without size or image
        /// settings. On an exception an empty cell is returned.
        /// </summary>
        private StackLayout GetAddMemberGridCell()
        {
            try 
            {
                StackLayout addMemberCell = GetGridCellStackLayout();

                ExtendedButton addButton = new ExtendedButton
                {
                    HorizontalOptions   = LayoutOptions.CenterAndExpand,
                    VerticalOptions     = LayoutOptions.CenterAndExpand,
                    BackgroundColor     = Color.FromHex(Strings.Instance.AddRoundButtonBackgroundColor),
                    TextColor           = Color.White
                };
                addButton.Clicked += OnAddGroupMemberButtonTapped;

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:

                        addButton.WidthRequest  = 36;
                        addButton.HeightRequest = 36;
                        addButton.CornerRadius  = 18;
                        addButton.Margin        = 0;
                        addButton.Padding       = new Thickness(6);
                        addButton.CustomImage     = "add.png";
                        addButton.Elevation     = 2;
                        break;

                    case Device.iOS:

                        addButton.WidthRequest  = 32;
                        addButton.HeightRequest = 32;
                        addButton.CornerRadius  = 16;
                        addButton.Padding       = new Thickness(6);
                        addButton.ShadowColor   = Color.Black;
                        addButton.ShadowOffsetX = 0D;
                        addButton.ShadowOffsetY = 1.25;
                        addButton.ShadowOpacity = 0.4;
                        addButton.ShadowRadius  = 0.75;
                        addButton.CustomImage     = "images/add.png";
                        break;

                    case Device.UWP:

                        addButton.WidthRequest  = 32;
                        addButton.HeightRequest = 32;
                        addButton.CornerRadius  = 16;
                        addButton.Margin        = 0;
                        addButton.Padding       = new Thickness(6);
                        addButton.CustomImage     = "images/add.png";
                        break;
                }

                addMemberCell.Children.Add(addButton);

                return addMemberCell;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GroupChatInfoPage - GetAddMemberGridCell ERROR: " + ex.Message);

                return GetGridCellStackLayout();
            }
        }

        /// <summary>
        /// Shared container for every grid cell, so member cells, add cells and error fallbacks all
        /// get the same 8-unit padding and fill behaviour.
        /// </summary>
        private StackLayout  GetGridCellStackLayout()
        {
            StackLayout layout = new StackLayout
            {
                HorizontalOptions   = LayoutOptions.FillAndExpand,
                VerticalOptions     = LayoutOptions.FillAndExpand,
                Spacing             = 0,
                Padding             = 8
            };

            return layout;
        }

        /// <summary>
        /// Entry point for taps on member cells. Taps are ignored while the view model is busy or
        /// while the caller's own entry is unknown. Tapping your own cell does nothing. Plain
        /// members go straight to the profile, while owners and admins first pick from an action
        /// sheet. Any exception is logged and a two-second error toast is shown.
        /// </summary>
        private async void OnProfileTapped(object sender, EventArgs e)
        {
            try
            {
                if (_groupChatInfoViewModel.IsBusy || _groupChatInfoViewModel.Me == null) return;

                // The sender is always the StackLayout from GetMemberGridCell, because that is the
                // only place this handler is attached.
                StackLayout memberLayout = (StackLayout)sender;

                // option tapped
                if (memberLayout.BindingContext != null)
                {
                    GroupChatMemberItem member    = (GroupChatMemberItem)memberLayout.BindingContext;

                    // do nothing if the member is me.
                    if (member.PhoneNumber == App.User.JidUser) return;

                    if (_groupChatInfoViewModel.Me.Affiliation == (Int32)MucAffiliation.Member)
                    {
                        HandleOptionTapped(member, AppResources.ViewProfile);
                        return;
                    }

                    String option = await ShowProfileOptions(member);

                    HandleOptionTapped(member, option);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GroupChatInfoPage - OnProfileTapped ERROR: " + ex.Message);

                DeviceControlManager.Instance.ShowToast(AppResources.Error, 2);
            }
        }
        
        /// <summary>
        /// Returns the text of the chosen action-sheet button, or "" when the caller's affiliation
        /// matches none of the cases. Owners can remove anyone and grant or revoke admin depending
        /// on whether the target is already an admin. Admins can remove only targets that are
        /// neither owner nor admin. When called from OnProfileTapped the Member case is never
        /// reached, because members are handled there first.
        /// </summary>
        private async System.Threading.Tasks.Task<String> ShowProfileOptions(GroupChatMemberItem member)
        {
            String result = "";
            switch (_groupChatInfoViewModel.Me.Affiliation)
            {
                case (Int32)MucAffiliation.Owner:
                    // On iOS Remove is passed as the action sheet's destruction button, so it
                    // appears as the destructive choice; other platforms pass null for that slot
                    // and list Remove as an ordinary button.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        if (member.Affiliation == (Int32)MucAffiliation.Admin)
                            result = await Application.Current.MainPage.DisplayActionSheet(member.DisplayName, AppResources.Cancel, AppResources.Remove, AppResources.ViewProfile, AppResources.RevokeAdminStatus);
                        else
                            result = await Application.Current.MainPage.DisplayActionSheet(member.DisplayName, AppResources.Cancel, AppResources.Remove, AppResources.ViewProfile, AppResources.GrantAdminStatus);
                    }
                    else
                    {
                        if (member.Affiliation == (Int32)MucAffiliation.Admin)
                            result = await Application.Current.MainPage.DisplayActionSheet(member.DisplayName, AppResources.Cancel, null, AppResources.ViewProfile, AppResources.RevokeAdminStatus, AppResources.Remove);
                        else
                            result = await Application.Current.MainPage.DisplayActionSheet(member.DisplayName, AppResources.Cancel, null, AppResources.ViewProfile, AppResources.GrantAdminStatus, AppResources.Remove);
                    }
                    break;

                case (Int32)MucAffiliation.Admin:
                    if (Device.RuntimePlatform == "iOS")
                    {
                        if (member.Affiliation == (Int32)MucAffiliation.Owner || member.Affiliation == (Int32)MucAffiliation.Admin)
                            result = await Application.Current.MainPage.DisplayActionSheet(member.DisplayName, AppResources.Cancel, null, AppResources.ViewProfile);
                        else
                            result = await Application.Current.MainPage.DisplayActionSheet(member.DisplayName, AppResources.Cancel, AppResources.Remove, AppResources.ViewProfile);
                    }
                    else
                    {
                        if (member.Affiliation == (Int32)MucAffiliation.Owner || member.Affiliation == (Int32)MucAffiliation.Admin)
                            result = await Application.Current.MainPage.DisplayActionSheet(member.DisplayName, AppResources.Cancel, null, AppResources.ViewProfile);
                        else
                            result = await Application.Current.MainPage.DisplayActionSheet(member.DisplayName, AppResources.Cancel, null, AppResources.ViewProfile, AppResources.Remove);
                    }
                    break;

                case (Int32)MucAffiliation.Member:
                    result = await Application.Current.MainPage.DisplayActionSheet(member.DisplayName, AppResources.Cancel, null, AppResources.ViewProfile);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Acts on the option text by comparing it with the same resource strings used to build the
        /// sheet. Cancel or any other value matches no branch and does nothing. Remove, grant and
        /// revoke each ask for confirmation first. Their results come back through GroupChatManager
        /// events, which rebuild the grid and show a success toast.
        /// </summary>
        private async void HandleOptionTapped(GroupChatMemberItem member, String option)
        {
            if (option == AppResources.Remove)
            {
                Boolean result = await Application.Current.MainPage.DisplayAlert(AppResources.RemoveGroupMemberTitle, AppResources.RemoveGroupMemberConfirmation, AppResources.Yes, AppResources.No);
                // Removal is handed to the manager; the grid refresh happens in
                // OnGroupMemberRemoved, not here.
                if (result) GroupChatManager.Instance.RemoveFromRoom(member);
            }
            else if (option == AppResources.ViewProfile)
            {
                //  1. Get ElroniaContact from member.
                //  2. Show profile page.

                ElroniaContact contact = FriendManager.Instance.ContactList.Where(x => x.BareJid == member.Jid).FirstOrDefault();

                if (contact != null)
                {
                    // Runs once the push completes, and copies the known contact's avatar path to
                    // the member entry.
                    await Application.Current.MainPage.Navigation.PushAsync(new ContactInfoPage(contact, true, false, true), true);
                    
                    member.AvatarFilePath = contact.AvatarFilePath;
                }
                else
                {
                    // It's a stranger.
                    await Application.Current.MainPage.Navigation.PushAsync(new ContactInfoPage(member.ToElroniaContact(), false, false, true), true);
                }
            }
            else if (option == AppResources.GrantAdminStatus)
            {
                Boolean result = await Application.Current.MainPage.DisplayAlert(AppResources.GrantAdminStatus, String.Format(AppResources.GrantAdminStatusDetail, member.DisplayName), AppResources.Yes, AppResources.No);
                // Granting sets the target to Admin; revoking below sets the target back to
                // Member.
                if (result) GroupChatManager.Instance.ChangeAffiliation(member, MucAffiliation.Admin);
            }
            else if (option == AppResources.RevokeAdminStatus)
            {
                Boolean result = await Application.Current.MainPage.DisplayAlert("", AppResources.RevokeAdminStatusConfirmation, AppResources.Yes, AppResources.No);
                if (result) GroupChatManager.Instance.ChangeAffiliation(member, MucAffiliation.Member);
            }
        }
    
        /// <summary>
        /// Loads the inviteable contacts before the push, because SelectGroupMembersPage receives
        /// the manager's InviteableContacts list together with the room's bare JID and name.
        /// Failures are only logged, and no message is shown.
        /// </summary>
        private async void OnAddGroupMemberButtonTapped(object sender, EventArgs e)
        {
            try
            {
                GroupChatManager.Instance.LoadInviteableContacts();

                await Application.Current.MainPage.Navigation.PushAsync(new SelectGroupMembersPage(GroupChatManager.Instance.InviteableContacts, true, _groupChatInfoViewModel.Room.FriendJidBare, _groupChatInfoViewModel.Room.RoomName), true);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GroupChatInfoPage - OnAddGroupMemberButtonTapped ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the whole layout, so the changed member's bold caption and sort position
        /// update, then shows a two-second success toast.
        /// </summary>
        private void OnGroupMemberAffiliationChanged(object sender, EventArgs e)
        {
            CreateLayout();
            DeviceControlManager.Instance.ShowToast(AppResources.Success, 2);
        }

        /// <summary>
        /// Captures the new member count and refreshes the bound title before rebuilding, so the
        /// header and grid reflect the smaller list.
        /// </summary>
        private void OnGroupMemberRemoved(object sender, EventArgs e)
        {
            _prevGroupMemberCount       = GroupChatManager.Instance.CurrentGroupChatMembers.Count;
            _groupChatInfoViewModel.UpdatePageTitle();
            CreateLayout();
            DeviceControlManager.Instance.ShowToast(AppResources.Success, 2);
        }

        /// <summary>
        /// Returns without any message when the device is offline or the XMPP stream is inactive.
        /// After confirmation the room is deleted through the manager and navigation pops to the
        /// root, so this page for the deleted room is no longer on the stack.
        /// </summary>
        private async void OnDeleteChatRoomClicked(object sender, EventArgs e)
        {
            if (!CrossConnectivity.Current.IsConnected || !App.XmppHelper.IsStreamActive()) return;

            Boolean result = await Application.Current.MainPage.DisplayAlert(AppResources.DeleteChatRoomAlertTitle, AppResources.DeleteChatRoomConfirmation, AppResources.Delete, AppResources.Cancel);
            if (result)
            {
                GroupChatManager.Instance.DeleteChatRoom(_groupChatInfoViewModel.Room);
                await Application.Current.MainPage.Navigation.PopToRootAsync();
            }
        }

        /// <summary>
        /// Same connectivity guard and confirm-then-pop-to-root flow as deleting, but leaves the
        /// room through the manager instead of deleting it.
        /// </summary>
        private async void OnLeaveChatRoomClicked(object sender, EventArgs e)
        {
            if (!CrossConnectivity.Current.IsConnected || !App.XmppHelper.IsStreamActive()) return;

            Boolean result = await Application.Current.MainPage.DisplayAlert(AppResources.LeaveRoom, AppResources.LeaveRoomConfirmation, AppResources.Leave, AppResources.Cancel);
            if (result)
            {
                GroupChatManager.Instance.LeaveChatRoom(_groupChatInfoViewModel.Room);
                await Application.Current.MainPage.Navigation.PopToRootAsync();
            }
        }
    }
}
