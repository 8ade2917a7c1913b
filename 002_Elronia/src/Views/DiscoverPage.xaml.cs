/*
 * Builds the Discover tab the first time the page appears and picks a layout by platform. On
 * Android it is a list bound to the view model's DiscoverItems. On iOS and UWP it is a menu table
 * of cells whose tap handlers push other pages. The view model's IsListEnabled flag works as a
 * one-shot tap gate: each gated handler checks and clears it before it navigates, and OnAppearing
 * sets it back. That way a quick double tap cannot start two navigations, and coming back to the
 * page makes it tappable again. Errors during setup are logged, and errors in handlers are
 * swallowed.
 */
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Elronia.ViewModels;
using Elronia.Resx;
using Elronia.CustomRenderers;
using Elronia.Templates;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Helpers;

namespace Elronia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiscoverPage : ExtendedContentPage
    {
        /// <summary>
        /// Created in the constructor and set as BindingContext, so bindings such as DiscoverItems
        /// resolve against it. Its IsListEnabled flag is the shared tap gate. Every tap handler
        /// except OnHelpTapped reads and clears it, and OnAppearing restores it.
        /// </summary>
        DiscoverViewModel _viewModel;
        /// <summary>
        /// Only assigned in CreateLayout_Android. On iOS and UWP it stays null, and the page shows
        /// a table instead, which never raises OnDiscoverItemTapped.
        /// </summary>
        ExtendedListView _listView;

        /// <summary>
        /// Starts false and is set on the first OnAppearing, so the toolbar items and layout are
        /// built only once. OnAppearing runs again every time the page becomes visible, and without
        /// this flag each return would add another copy of the toolbar items and rebuild Content.
        /// </summary>
        bool _didPageLoad;
        long _lastTapTime;

        public DiscoverPage()
        {
			InitializeComponent();

			_viewModel = new DiscoverViewModel();
			BindingContext = _viewModel;

            _didPageLoad = false;
            _lastTapTime = TimeStampManager.Instance.CurrentTimeStamp;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // The flag is set before the build calls. If CreateLayout throws, the build is not
                // retried on later appearances.
                if (!_didPageLoad)
                {
                    _didPageLoad = true;

                    CreateToolbarItems();
                    CreateLayout();
                }

                // Runs on every appearance, including the return from a page pushed by a tap
                // handler. The handlers leave the flag false after a push, and this is where it
                // becomes true again.
                if (!_viewModel.IsListEnabled)
                {
                    _viewModel.IsListEnabled = true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the message only and are not rethrown, so the page
                // still appears.
                LogManager.Instance.Log("DiscoverPage - OnAppearing ERROR: " + ex.Message);
            }
        }

        /////////////////////
        // Create Toolbars //
        /////////////////////
        void CreateToolbarItems()
        {
            try
            {
                // Items come from the shared tabbed-page template. Any exception is swallowed,
                // which keeps the items added before the failure and drops the rest.
                var toolbarItems = CommonTemplates.GetTabbedPageToolbarItems();
                foreach (var toolbarItem in toolbarItems)
                {
                    ToolbarItems.Add(toolbarItem);
                }
            }
            catch {}
        }

        ///////////////////////////////
        // Create Main ContentPage's //
        // Layout (Content Property) //
        ///////////////////////////////
        void CreateLayout()
        {
            // Layout is chosen by runtime platform. On a platform that matches no case, nothing is
            // built and Content is left as it was.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    CreateLayout_Android();
                    break;
                case Device.iOS:
                    CreateLayout_iOS();
                    break;
                case Device.UWP:
                    CreateLayout_Windows();
                    break;
            }
        }

        /////////////////////////////////////
        // CreateLayout_Android ////////////
        /////////////////////////////////////
        void CreateLayout_Android()
        {
            try
            {
                var stackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Spacing = 0
                };

                // RecycleElement reuses cell instances as rows scroll. DiscoverListViewCell should
                // therefore take its content from its binding context and not from state kept in
                // the instance. The placeholder colour has zero alpha, so it is transparent.
                _listView = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
                {                
                    PlaceholderBackground = Color.FromHex("#00FFFFFF"),
                    SeparatorVisibility = SeparatorVisibility.None,
                    HasUnevenRows = true,
					IsPullToRefreshEnabled = false
                };
                // Bound by property name against the DiscoverViewModel set as BindingContext in
                // the constructor.
                _listView.SetBinding(ListView.ItemsSourceProperty, "DiscoverItems");
                // Taps go through OnDiscoverItemTapped, which clears the selection and applies the
                // tap gate.
                _listView.ItemTapped += OnDiscoverItemTapped;
                // The factory returns a new cell each time the list needs a new template instance.
                _listView.ItemTemplate = new DataTemplate(() => { return new DiscoverListViewCell(); });


                stackLayout.Children.Add(_listView);

                Content = stackLayout;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("DiscoverPage - CreateLayout_Android ERROR: " + ex.Message);
            }
        }


        /////////////////////////////////////
        // CreateLayout_iOS /////////////////
        /////////////////////////////////////
        void CreateLayout_iOS()
        {
            try
            {
				// Read from application resources and cast directly. A missing key or a value that
				// is not a double throws, and the catch below logs it.
				var labelTextSize = (double)Application.Current.Resources["ListItemTextSize"];

                //Moments
                var momentsIcon = CommonTemplates.GetTableCellImageIcon();
                // iOS rows use image files for icons. The UWP layout uses text icons for every row
                // except Moments.
                momentsIcon.Source = ImageSource.FromFile("images/moments.png");

                var momentsTextLabel = CommonTemplates.GetTableCellTextLabel(AppResources.MomentsPageTitle);
                var momentsLayout = CommonTemplates.GetTableCellStackLayout(true);
                momentsLayout.Children.Add(momentsIcon);
                momentsLayout.Children.Add(momentsTextLabel);
                var momentsCell = new ViewCell()
                {
                    View = momentsLayout
                };
                momentsCell.Tapped += OnMomentsTapped;
                // Every row gets its own section with a one-space title, so each entry is drawn as
                // a separate group.
                var momentsTableSection = new TableSection(" ");
                momentsTableSection.Add(momentsCell);

                //People Nearby
                var nearbyIcon = CommonTemplates.GetTableCellImageIcon();
                nearbyIcon.Source = ImageSource.FromFile("images/peoplenearby.png");

                var nearbyTextLabel = CommonTemplates.GetTableCellTextLabel(AppResources.Neighbourhood);
                var nearbyLayout = CommonTemplates.GetTableCellStackLayout(true);
                nearbyLayout.Children.Add(nearbyIcon);
                nearbyLayout.Children.Add(nearbyTextLabel);
                var nearbyCell = new ViewCell()
                {
                    View = nearbyLayout
                };
                nearbyCell.Tapped += OnPeopleNearbyTapped;
                var nearbyTableSection = new TableSection(" ");
                nearbyTableSection.Add(nearbyCell);

                //Connect With People
                var connectIcon = CommonTemplates.GetTableCellImageIcon();
                connectIcon.Source = ImageSource.FromFile("images/connectwithpeoplesmall.png");

                var connectTextLabel = CommonTemplates.GetTableCellTextLabel(AppResources.ConnectWithPeople);
                var connectLayout = CommonTemplates.GetTableCellStackLayout(true);
                connectLayout.Children.Add(connectIcon);
                connectLayout.Children.Add(connectTextLabel);
                var connectCell = new ViewCell()
                {
                    View = connectLayout
                };
                connectCell.Tapped += OnConnectWithPeopleTapped;
                var connectTableSection = new TableSection(" ");
                connectTableSection.Add(connectCell);

                //Recommended Friends
                var recommendedIcon = CommonTemplates.GetTableCellImageIcon();
                recommendedIcon.Source = ImageSource.FromFile("images/recommendedfriends.png");

                var recommendedTextLabel = CommonTemplates.GetTableCellTextLabel(AppResources.RecommendedFriendsTitle);
                var recommendedLayout = CommonTemplates.GetTableCellStackLayout(true);
                recommendedLayout.Children.Add(recommendedIcon);
                recommendedLayout.Children.Add(recommendedTextLabel);
                var recommendedCell = new ViewCell()
                {
                    View = recommendedLayout
                };
                recommendedCell.Tapped += OnRecommendedFriendsTapped;
                var recommendedTableSection = new TableSection(" ");
                recommendedTableSection.Add(recommendedCell);

                //Help
                var helpIcon = CommonTemplates.GetTableCellImageIcon();
                helpIcon.Source = ImageSource.FromFile("images/help.png");

                var helpTextLabel = CommonTemplates.GetTableCellTextLabel(AppResources.Help);
                var helpLayout = CommonTemplates.GetTableCellStackLayout(true);
                helpLayout.Children.Add(helpIcon);
                helpLayout.Children.Add(helpTextLabel);
                var helpCell = new ViewCell()
                {
                    View = helpLayout
                };
                helpCell.Tapped += OnHelpTapped;
                var helpTableSection = new TableSection(" ");
                helpTableSection.Add(helpCell);

                //Discover Table
                var discoverTable = new CustomTableView
                {
                    Intent = TableIntent.Menu,
                    HasUnevenRows = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0)
                };
                // The table and the page both use TableSeparatorColor as their background, so the
                // space between sections takes that colour.
                discoverTable.BackgroundColor = (Color)Application.Current.Resources["TableSeparatorColor"];

                // Sections appear in the table in the order they are listed here.
                var discoverTableRoot = new TableRoot
                {
                    nearbyTableSection,
                    connectTableSection,
                    recommendedTableSection
                };
                discoverTable.Root = discoverTableRoot;

				var stackLayout = new StackLayout
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Margin = new Thickness(0),
					Padding = new Thickness(0),
					Spacing = 0
				};
				stackLayout.Children.Add(discoverTable);
				BackgroundColor = (Color)Application.Current.Resources["TableSeparatorColor"];

                // When App.ScreenHeight is 568 or less, the layout gets 64 units of top padding
                // and 48 units of bottom margin. On taller screens both stay at zero, as set
                // above.
                if (App.ScreenHeight <= 568)
				{
					stackLayout.Padding = new Thickness(0, 64, 0, 0);
					stackLayout.Margin = new Thickness(0, 0, 0, 48);
				}

                Content = stackLayout;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("DiscoverPage - CreateLayout_iOS ERROR: " + ex.Message);
            }
        }

        /////////////////////////////////////
        // CreateLayout_Windows /////////////
        /////////////////////////////////////
        void CreateLayout_Windows()
        {
            try
            {
                //Moments
                var momentsIcon = CommonTemplates.GetTableCellImageIcon();
                // UWP uses a separate moments image file from iOS.
                momentsIcon.Source = ImageSource.FromFile("images/moments24.png");
                                                                      
                var momentsTextLabel = CommonTemplates.GetTableCellTextLabel(AppResources.MomentsPageTitle);
                var momentsLayout = CommonTemplates.GetTableCellStackLayout(true);
                momentsLayout.Children.Add(momentsIcon);
                momentsLayout.Children.Add(momentsTextLabel);
                var momentsCell = new ViewCell( )
                {
                    View = momentsLayout
                };
                momentsCell.Tapped += OnMomentsTapped;
                // On UWP, section titles come from resource descriptions instead of the blank
                // titles used on iOS.
                var momentsTableSection = new TableSection( AppResources.MomentsDescription);
                momentsTableSection.Add(momentsCell);

                //People Nearby
                var nearbyIcon = CommonTemplates.GetTableCellTextIcon("\uE819");
                var nearbyTextLabel = CommonTemplates.GetTableCellTextLabel(AppResources.Neighbourhood);
                var nearbyLayout = CommonTemplates.GetTableCellStackLayout(true);
                nearbyLayout.Children.Add(nearbyIcon);
                nearbyLayout.Children.Add(nearbyTextLabel);
                var nearbyCell = new ViewCell()
                {
                    View = nearbyLayout
                };
                nearbyCell.Tapped += OnPeopleNearbyTapped;
                var nearbyTableSection = new TableSection(AppResources.PeopleNearby);
                nearbyTableSection.Add(nearbyCell);


                //Connect With People
                var connectIcon = CommonTemplates.GetTableCellTextIcon("\uE716");
                var connectTextLabel = CommonTemplates.GetTableCellTextLabel(AppResources.ConnectWithPeople);
                var connectLayout = CommonTemplates.GetTableCellStackLayout(true);
                connectLayout.Children.Add(connectIcon);
                connectLayout.Children.Add(connectTextLabel);
                var connectCell = new ViewCell()
                {
                    View = connectLayout
                };
                connectCell.Tapped += OnConnectWithPeopleTapped;
                var connectTableSection = new TableSection(AppResources.ConnectWithPeopleDescription);
                connectTableSection.Add(connectCell);


                //Recommended Friends
                var recommendedIcon = CommonTemplates.GetTableCellTextIcon("\uF003");
                var recommendedTextLabel = CommonTemplates.GetTableCellTextLabel(AppResources.RecommendedFriendsTitle);
                var recommendedLayout = CommonTemplates.GetTableCellStackLayout(true);
                recommendedLayout.Children.Add(recommendedIcon);
                recommendedLayout.Children.Add(recommendedTextLabel);
                var recommendedCell = new ViewCell()
                {
                    View = recommendedLayout
                };
                recommendedCell.Tapped += OnRecommendedFriendsTapped;
                var recommendedTableSection = new TableSection(AppResources.RecommendedFriendsDescription);
                recommendedTableSection.Add(recommendedCell);


                //Help
                var helpIcon = CommonTemplates.GetTableCellTextIcon("\uE946");
                var helpTextLabel = CommonTemplates.GetTableCellTextLabel(AppResources.Help);
                var helpLayout = CommonTemplates.GetTableCellStackLayout(true);
                helpLayout.Children.Add(helpIcon);
                helpLayout.Children.Add(helpTextLabel);
                var helpCell = new ViewCell()
                {
                    View = helpLayout
                };
                helpCell.Tapped += OnHelpTapped;
                var helpTableSection = new TableSection(AppResources.Other);
                helpTableSection.Add(helpCell);


                //Discover Table
                var discoverTable = new CustomTableView
                {
                    Intent = TableIntent.Menu,
                    HasUnevenRows = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0)
                };

                var discoverTableRoot = new TableRoot
                {
                    nearbyTableSection,
                    connectTableSection,
                    recommendedTableSection
                };
                discoverTable.Root = discoverTableRoot;

                var stackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Spacing = 0
                };
                // UWP puts a tab border, built from the page Title, above the table.
                stackLayout.Children.Add(CommonTemplates.GetTabPageBorder_UWP(Title));
                stackLayout.Children.Add(discoverTable);

                Content = stackLayout;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("DiscoverPage - CreateLayout_Windows ERROR: " + ex.Message);
            }
        }


		/// <summary>
		/// Clearing SelectedItem first removes the row highlight even when the gate ignores the
		/// tap. Only the first tap reaches ExecuteItemCommand with the tapped item. After that the
		/// flag stays false, because nothing in this class sets it back except OnAppearing.
		/// </summary>
		void OnDiscoverItemTapped(object sender, ItemTappedEventArgs e)
		{
			try
			{
				_listView.SelectedItem = null;
				if(_viewModel.IsListEnabled)
				{
					_viewModel.IsListEnabled = false;
					_viewModel.ExecuteItemCommand(e);
				}
			}
			catch { }
		}


        /// <summary>
        /// The gate is closed before PushAsync is awaited, so a second tap during the transition is
        /// ignored. If the push throws, the exception is swallowed and the flag stays false until
        /// the page next appears.
        /// </summary>
        async void OnMomentsTapped(object sender, EventArgs e)
        {
            try
            {
                if (_viewModel.IsListEnabled)
                {
                    _viewModel.IsListEnabled = false;

                    await Application.Current.MainPage.Navigation.PushAsync(new MomentsPage());
                }
            }
            catch {}
        }


        /// <summary>
        /// Tries to join the group chat. The flag is restored on both paths that do not navigate:
        /// when the join returns false, and when no room is marked IsPeopleNearbyGroupChatRoom.
        /// Because of this, a failed attempt does not lock the page.
        /// </summary>
        async void OnPublicChatTapped(object sender, EventArgs e)
        {
            try
            {
                if (_viewModel.IsListEnabled)
                {
                    _viewModel.IsListEnabled = false;

                    bool joinedChat = await GroupChatManager.Instance.StartChattingWithPeopleNearby();
                    if (joinedChat)
                    {
                        // Takes the first room flagged as the nearby group chat. The result is
                        // null when no such room exists.
                        ChatRoom publicPeopleNearbyChatRoom = ChatManager.Instance.ChatRooms.Where(x => x.IsPeopleNearbyGroupChatRoom).FirstOrDefault();
                        if (publicPeopleNearbyChatRoom != null)
                        {
                            await Application.Current.MainPage.Navigation.PushAsync(ChatPageHelper.CreateChatPage(publicPeopleNearbyChatRoom));
                        }
                        else
                        {
                            _viewModel.IsListEnabled = true;
                        }
                    }
                    else
                    {
                        _viewModel.IsListEnabled = true;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The location-when-in-use permission is checked before navigating, with the resource
        /// message passed to PermissionManager. On a denial the gate is reopened by posting the
        /// reset to the main thread.
        /// </summary>
        async void OnPeopleNearbyTapped(object sender, EventArgs e)
        {
            try
            {
                if (_viewModel.IsListEnabled)
                {
                    _viewModel.IsListEnabled = false;

                    bool locationPermissionGranted = await PermissionManager.CheckPermission<Permissions.LocationWhenInUse>(AppResources.NeedToAccessLocation);

                    if (locationPermissionGranted)
                    {
						await Application.Current.MainPage.Navigation.PushAsync(new PeopleNearbyPage());
					}
                    else
                    {
						Device.BeginInvokeOnMainThread(() =>
						{
							_viewModel.IsListEnabled = true;
						});
					}
                }
            }
            catch { }
        }

        /// <summary>
        /// The gate is closed before the push and is reopened only by OnAppearing.
        /// </summary>
        async void OnConnectWithPeopleTapped(object sender, EventArgs e)
        {
            try
            {
                if (_viewModel.IsListEnabled)
                {
                    _viewModel.IsListEnabled = false;

					await Application.Current.MainPage.Navigation.PushAsync(new ConnectWithPeoplePage());
                }
            }
            catch { }
        }

        /// <summary>
        /// Same gate pattern: the first tap pushes the page, and later taps are ignored until the
        /// page appears again.
        /// </summary>
        async void OnRecommendedFriendsTapped(object sender, EventArgs e)
        {
            try
            {
                if (_viewModel.IsListEnabled)
                {
                    _viewModel.IsListEnabled = false;

					await Application.Current.MainPage.Navigation.PushAsync(new RecommendedContactsPage());
                }
            }
            catch { }
        }

        /// <summary>
        /// Same gate pattern as the other navigation handlers.
        /// </summary>
        async void OnFriendsAndColleaguesTapped(object sender, EventArgs e)
        {
            try
            {
                if (_viewModel.IsListEnabled)
                {
                    _viewModel.IsListEnabled = false;

					await Application.Current.MainPage.Navigation.PushAsync(new FriendsAndColleaguesPage());
                }
            }
            catch { }
        }

        /// <summary>
        /// Unlike the other handlers, it neither checks nor clears IsListEnabled. It shows a fixed
        /// alert, and any exception is swallowed.
        /// </summary>
        async void OnHelpTapped(object sender, EventArgs e)
        {
            try
            {
                await Application.Current.MainPage.DisplayAlert("help", "", "OK");
            }
            catch { }
        }
    }
}
