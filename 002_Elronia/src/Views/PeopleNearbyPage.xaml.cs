/*
 * Runs a people-nearby search through PeopleNearbyViewModel and replaces the page's whole Content
 * with a layout chosen by whichever event the view model raises: a list of users, a no-results
 * message with a retry button, a prompt to add an address, a location-permission message, or a
 * network-failure message. Each handler builds its views first and then queues the Content
 * assignment onto the main thread with Device.BeginInvokeOnMainThread. The toolbar differs by
 * platform: iOS gets one icon that opens an action sheet, while other platforms get overflow menu
 * items, and the clear-location item is added at most once. Tapping a row disables the list until
 * OnAppearing re-enables it, and opens a ContactInfoPage whose flags depend on whether the tapped
 * user's location matches a verified saved location.
 */
using System;
using System.Linq;
using Elronia.CustomRenderers;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Elronia.Templates;
using Elronia.ViewModels;

using Acr.UserDialogs;

using Plugin.Permissions;

using Xamarin.Forms;

namespace Elronia.Views
{	
	public partial class PeopleNearbyPage : ContentPage
	{
        /// <summary>
        /// Created in the constructor and also used as BindingContext, so the "UserList" and
        /// "DisconnectImage" path bindings in the built layouts resolve against it.
        /// </summary>
        PeopleNearbyViewModel _viewModel;
        /// <summary>
        /// Null until the first UserListReceived event; each CreateLayout call replaces it with a
        /// new list, and OnAppearing and OnItemTapped work on the current one.
        /// </summary>
        ExtendedListView _listView;

        bool isRefreshing;
        /// <summary>
        /// Guards AddClearLocationToolbarItem so the clear-location item is added at most once for
        /// each page instance, even though both the empty-result and list-result handlers call it.
        /// </summary>
        bool _didAddClearLocationOption;

		/// <summary>
		/// Handlers are attached before SearchForPeopleNearby is called, so any event raised during
		/// or after that call already reaches the page.
		/// </summary>
		public PeopleNearbyPage()
		{
			InitializeComponent();

            Title = AppResources.Neighbourhood;

            _viewModel = new PeopleNearbyViewModel();
            _viewModel.NoUsersFound += ShowNoPeopleFoundMessage;
            _viewModel.OnPromptForAddress += ShowPromptForAddressMessage;
            _viewModel.OnUnableToAccessLocation += ShowUnableToAccessLocationMessage;
            _viewModel.NetworkNotAvailable += ShowNetworkNotAvailableMessage;

            // A disconnect from the XMPP helper shows the same network-failure layout as the view
            // model's NetworkNotAvailable event.
            App.XmppHelper.Disconnected += ShowNetworkNotAvailableMessage;

            _viewModel.UserListReceived += CreateLayout;      

            BindingContext = _viewModel;

            CreateToolbarItems();

            // The first search always uses PeopleNearbyAndNeighbors; other search types are only
            // started from the buttons in the message layouts.
            _viewModel.SearchForPeopleNearby(SearchType.PeopleNearbyAndNeighbors);
		}

        /// <summary>
        /// Re-enables the list that OnItemTapped disables, typically when the user comes back from
        /// the contact page. The null check covers the case where no user list has been shown yet.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (_listView != null && !_listView.IsEnabled)
            {
                _listView.IsEnabled = true;
            }
        }

		/// <summary>
		/// On iOS a single primary icon opens an action sheet with the options; on other platforms
		/// each option is a separate secondary (overflow) item.
		/// </summary>
		void CreateToolbarItems()
		{
            ToolbarItem moreOptionsToolbarItem;

            if (Device.RuntimePlatform == Device.iOS) {
                moreOptionsToolbarItem = new ToolbarItem {
                    Order = ToolbarItemOrder.Primary,
                    Icon = (FileImageSource)ImageSource.FromFile("images/ic_more_dots.png")
                };

                moreOptionsToolbarItem.Clicked += ShowToolbarOptions_iOS;

                ToolbarItems.Add(moreOptionsToolbarItem);
            } else {
                // Priority 0 places My Addresses ahead of the clear-location item, which uses
                // priority 1.
                ToolbarItem myAddressesToolbarItem = new ToolbarItem {
                    Text = AppResources.MyAddressesPageTitle,
                    Priority = 0,
                    Order = ToolbarItemOrder.Secondary,
                };

                myAddressesToolbarItem.Clicked += HandleMyAddressesToolbarItemClicked;

                ToolbarItems.Add(myAddressesToolbarItem);
            }
		}

        /// <summary>
        /// Only adds an item on non-iOS platforms; on iOS the action sheet in
        /// ShowToolbarOptions_iOS offers the same option instead.
        /// </summary>
        void AddClearLocationToolbarItem()
        {
            // Clear Location not currently supported for iOS users because it's not clear how to inform the user that it's an option the way
            // other toolbar options are.

            if (Device.RuntimePlatform != Device.iOS && !_didAddClearLocationOption) {
                // The flag is set before the work is queued, so a second call made before the
                // queued lambda runs cannot add a duplicate item.
                _didAddClearLocationOption = true;

                Device.BeginInvokeOnMainThread(() => {
                    ToolbarItem clearLocationToolbarItem = new ToolbarItem {
                        Text = AppResources.ClearLocation,
                        Priority = 1,
                        Order = ToolbarItemOrder.Secondary,
                    };

                    clearLocationToolbarItem.Clicked += HandleClearLocationToolbarItemClicked;

                    ToolbarItems.Add(clearLocationToolbarItem);
                });
            }
        }

        /// <summary>
        /// Builds a new action sheet on every tap, so the clear-location choice reflects the view
        /// model's LastSearchType at the moment of the tap. Any exception is swallowed.
        /// </summary>
        void ShowToolbarOptions_iOS(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => {
                try {
                    if (Device.RuntimePlatform != Device.iOS) {
                        return;
                    }

                    ActionSheetConfig config = new ActionSheetConfig {
                        Cancel = new ActionSheetOption(AppResources.Cancel),
                        UseBottomSheet = true
                    };
                    // Null sender and args are passed because the handler ignores both.
                    config.Add(AppResources.MyAddressesPageTitle, () => HandleMyAddressesToolbarItemClicked(null, null));

                    // Matches the condition under which AddClearLocationToolbarItem is called on
                    // other platforms: only searches that include people nearby offer clearing the
                    // location.
                    if (_viewModel.LastSearchType == SearchType.PeopleNearbyOnly || _viewModel.LastSearchType == SearchType.PeopleNearbyAndNeighbors) {
                        config.Add(AppResources.ClearLocation, () => HandleClearLocationToolbarItemClicked(null, null));
                    }

                    UserDialogs.Instance.ActionSheet(config);
                } catch (Exception) {

                }
            });
        }

        /// <summary>
        /// Receives the search type that produced no users, so the Refresh button repeats that same
        /// search type. Unlike the other message handlers, this one is not wrapped in try/catch, so
        /// a missing resource key throws.
        /// </summary>
        void ShowNoPeopleFoundMessage(object sender, SearchType lastSearchType)
        {
            isRefreshing = false;

            if (lastSearchType == SearchType.PeopleNearbyAndNeighbors || lastSearchType == SearchType.PeopleNearbyOnly) {
                AddClearLocationToolbarItem();
            }
                     
            // The outer container fills the page, and the inner stack is centred within it using
            // CenterAndExpand.
            StackLayout pageContainer = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            StackLayout messageStackContainer = new StackLayout {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 8,
            };

            Label messageLabel = new Label {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                FontSize = (Double)Application.Current.Resources["ListItemTextSize"],
                Text = AppResources.NoMutualFriendsFound,
                Margin = new Thickness(0, 16)
            };

            ExtendedButton retryButton = new ExtendedButton {
                Style = (Style)Application.Current.Resources["ButtonStyle"],
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Text = AppResources.Refresh,
                Padding = new Thickness(8, 0)
            };
            // The button is disabled on click and not re-enabled here; a new layout with a new
            // button replaces it when the view model next raises one of its events.
            retryButton.Clicked += (s, ev) => {
                retryButton.IsEnabled = false;

                _viewModel.SearchForPeopleNearby(lastSearchType);
            };

            messageStackContainer.Children.Add(messageLabel);
            messageStackContainer.Children.Add(retryButton);

            pageContainer.Children.Add(messageStackContainer);

            Device.BeginInvokeOnMainThread(() => {
                Content = pageContainer;
            });
        }

        /// <summary>
        /// Offers three ways forward: adding an address, searching people nearby only, or leaving
        /// the page. Any exception while building the layout is swallowed and the previous Content
        /// remains.
        /// </summary>
        void ShowPromptForAddressMessage(object sender, EventArgs e)
        {
            try {
                StackLayout pageContainer = new StackLayout {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Padding = 16
                };

                Label messageLabel = new Label {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = (Double)Application.Current.Resources["ListItemTextSize"],
                    Text = AppResources.NoAddressesSaved,
                    Margin = new Thickness(0, 16)
                };

                ExtendedButton addAddressButton = new ExtendedButton {
                    Style = (Style)Application.Current.Resources["ButtonStyle"],
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Text = AppResources.AddAddress,
                    Margin = 16
                };
                addAddressButton.Clicked += async (s, ev) => {
                    addAddressButton.IsEnabled = false;

                    // Popping to root first means MyAddressesPage is pushed directly above the
                    // root page rather than on top of this page.
                    await Application.Current.MainPage.Navigation.PopToRootAsync();
                    await Application.Current.MainPage.Navigation.PushAsync(new MyAddressesPage());
                };

                ExtendedButton searchPeopleNearbyButton = new ExtendedButton {
                    Style = (Style)Application.Current.Resources["ButtonStyle"],
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Text = AppResources.SearchPeopleNearbyOnly,
                    Margin = 16
                };
                // Searches with PeopleNearbyOnly instead of the PeopleNearbyAndNeighbors type used
                // by the constructor.
                searchPeopleNearbyButton.Clicked += (s, ev) => {
                    _viewModel.SearchForPeopleNearby(SearchType.PeopleNearbyOnly);
                };

                ExtendedButton backButton = new ExtendedButton {
                    Style = (Style)Application.Current.Resources["FlatButtonStyle"],
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Text = AppResources.GoBack,
                    Margin = 16
                };
                backButton.Clicked += async (s, ev) => {
                    backButton.IsEnabled = false;

                    await Application.Current.MainPage.Navigation.PopAsync();
                };

                pageContainer.Children.Add(messageLabel);
                pageContainer.Children.Add(addAddressButton);
                pageContainer.Children.Add(searchPeopleNearbyButton);
                pageContainer.Children.Add(backButton);

                Device.BeginInvokeOnMainThread(() => {
                    Content = pageContainer;
                });
            } catch (Exception) {

            }
        }

        /// <summary>
        /// Shown when the view model cannot get the device location; the settings button opens the
        /// app's system settings so location access can be granted.
        /// </summary>
        void ShowUnableToAccessLocationMessage(object sender, EventArgs e)
        {
            try {
                isRefreshing = false;

                StackLayout pageContainer = new StackLayout {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Padding = 16
                };

                Label unableToAccessLocationLabel = new Label {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = (Double)Application.Current.Resources["ListItemTextSize"],
                    Text = AppResources.UnableToDetermineLocation,
                    Margin = new Thickness(0, 16)
                };

                Label allowAccessLabel = new Label {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = (Double)Application.Current.Resources["ListItemTextSize"],
                    Text = AppResources.AllowAccessLocation,
                    Margin = new Thickness(0, 16)
                };

                ExtendedButton settingsButton = new ExtendedButton {
                    Style = (Style)Application.Current.Resources["ButtonStyle"],
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Text = AppResources.OpenSettings,
                    Margin = 16
                };
                // OpenAppSettings is not awaited and the button is re-enabled right after the
                // call, so the disable only covers the duration of the call itself.
                settingsButton.Clicked += (s, ev) => {
                    settingsButton.IsEnabled = false;

                    CrossPermissions.Current.OpenAppSettings();

                    settingsButton.IsEnabled = true;
                };

                ExtendedButton backButton = new ExtendedButton {
                    Style = (Style)Application.Current.Resources["FlatButtonStyle"],
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Text = AppResources.GoBack,
                    Margin = 16
                };
                backButton.Clicked += async (s, ev) => {
                    backButton.IsEnabled = false;

                    await Application.Current.MainPage.Navigation.PopAsync();
                };

                pageContainer.Children.Add(unableToAccessLocationLabel);
                pageContainer.Children.Add(allowAccessLabel);
                pageContainer.Children.Add(settingsButton);
                pageContainer.Children.Add(backButton);

                Device.BeginInvokeOnMainThread(() => {
                    Content = pageContainer;
                });
            } catch (Exception) {

            }
        }

        /// <summary>
        /// Reached both from the view model's NetworkNotAvailable event and from
        /// App.XmppHelper.Disconnected. Errors are logged rather than silently swallowed.
        /// </summary>
        void ShowNetworkNotAvailableMessage(object sender, EventArgs e)
        {
            try {
                StackLayout pageContainer = new StackLayout {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                Image loadingImage = new Image {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // Binds by path, so the image source comes from the view model's DisconnectImage
                // once the layout inherits the page's BindingContext.
                loadingImage.SetBinding(Image.SourceProperty, "DisconnectImage");

                Label messageLabel = new Label {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = (Double)Application.Current.Resources["ListItemTextSize"],
                    Text = AppResources.CheckNetworkSetting
                };

                ExtendedButton reloadButton = new ExtendedButton {
                    Style = (Style)Application.Current.Resources["ButtonStyle"],
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Text = AppResources.Reload,
                    Margin = 16
                };
                // Always retries with PeopleNearbyAndNeighbors, whatever search type failed.
                reloadButton.Clicked += async (s, ev) => {
                    _viewModel.SearchForPeopleNearby(SearchType.PeopleNearbyAndNeighbors);
                };

                pageContainer.Children.Add(loadingImage);
                pageContainer.Children.Add(messageLabel);
                pageContainer.Children.Add(reloadButton);

                Device.BeginInvokeOnMainThread(() => {
                    Content = pageContainer;
                });
            } catch (Exception e2) {
                LogManager.Instance.Log("PeopleNearbyPage - ShowNetworkNotAvailableMessage Error : " + e2);
            }
        }

        /// <summary>
        /// Builds a fresh list each time the view model reports a user list; rows come from the
        /// bound UserList, so this method only sets up the structure and templates.
        /// </summary>
        void CreateLayout(object sender, SearchType lastSearchType)
        {
            if (lastSearchType == SearchType.PeopleNearbyOnly || lastSearchType == SearchType.PeopleNearbyAndNeighbors) {
                AddClearLocationToolbarItem();
            }

            StackLayout pageContainer = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Padding = 0,
                Spacing = 0
            };

            // RecycleElement reuses cells as rows scroll, which works because every row value
            // reaches the cell through bindings rather than being set directly.
            _listView = new ExtendedListView(ListViewCachingStrategy.RecycleElement) {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                PlaceholderBackground = Color.FromHex("#00FFFFFF"), // this prevents white background from appearing when scrolling ListView beyond beginning or end
                SeparatorColor = (Color)Application.Current.Resources["SeparatorColor"],
                HasUnevenRows = true,
            };

            _listView.SetBinding(ListView.ItemsSourceProperty, "UserList");
            _listView.ItemTapped += OnItemTapped;
            // The factory runs once for each cell created, and each cell gets its own label layout
            // from GetCustomViewLayout.
            _listView.ItemTemplate = new DataTemplate(() => {
                ConnectWithPeopleViewCell viewCell = new ConnectWithPeopleViewCell(GetCustomViewLayout());

                // Add forward binding to bridge gap between source of Avatar Image and TalkTo.<platform>\ConnectWithPeopleViewCell.cs code binding Source to Image.Source property
                if (Device.RuntimePlatform == Device.UWP)
                    viewCell.AddSourceBinding("AvatarImageSource");
                return viewCell;
            });

            switch (Device.RuntimePlatform) {
                case Device.Android:
                    _listView.SeparatorVisibility = SeparatorVisibility.None;
                    break;
                case Device.iOS:
                    // The header adds space above the first row. Screens taller than
                    // App.iOS4InchsScreenHeight get only a top inset of App.iOSNarrowNavBarHeight;
                    // smaller screens use App.iOSNavPagePadding.
                    if (App.ScreenHeight > App.iOS4InchsScreenHeight) {
                        _listView.Header = new ContentView {
                            Padding = new Thickness(0, App.iOSNarrowNavBarHeight, 0, 0)
                        };
                    } else {
                        _listView.Header = new ContentView {
                            Padding = App.iOSNavPagePadding
                        };
                    }
                    break;
            }

            pageContainer.Children.Add(_listView);

            Device.BeginInvokeOnMainThread(() => {
                Content = pageContainer;
            });
        }

        /// <summary>
        /// Returns a two-line cell body whose labels bind to each item's DisplayName and
        /// Description; only font size, colour or style differ by platform.
        /// </summary>
        StackLayout GetCustomViewLayout()
        {
            StackLayout viewLayout = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = 0,
                Padding = 0,
                Spacing = 0
            };

            // username
            Label displayLabel = new Label {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            displayLabel.SetBinding(Label.TextProperty, "DisplayName");

            // skill
            Label descriptionLabel = new Label {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            descriptionLabel.SetBinding(Label.TextProperty, "Description");

            // Android and iOS take sizes from application resources, and only Android greys the
            // description. UWP uses the platform list-item styles instead. Other platforms keep
            // the default label appearance.
            switch (Device.RuntimePlatform) {
                case Device.Android:
                    displayLabel.FontSize = (Double)Application.Current.Resources["ListItemTextSize"];

                    descriptionLabel.FontSize = (Double)Application.Current.Resources["ListItemTextDetailSize"];
                    descriptionLabel.TextColor = (Color)Application.Current.Resources["LightTextColor"];
                    break;

                case Device.iOS:
                    displayLabel.FontSize = (Double)Application.Current.Resources["ListItemTextSize"];

                    descriptionLabel.FontSize = (Double)Application.Current.Resources["ListItemTextDetailSize"];
                    break;

                case Device.UWP:
                    displayLabel.Style = Device.Styles.ListItemTextStyle;
                    descriptionLabel.Style = Device.Styles.ListItemDetailTextStyle;
                    break;
            }

            viewLayout.Children.Add(displayLabel);
            viewLayout.Children.Add(descriptionLabel);

            return viewLayout;
        }

        /// <summary>
        /// Disables the list first so a second tap cannot push another page while this one is being
        /// opened; OnAppearing turns it back on. Exceptions are logged by message only, and no page
        /// is pushed.
        /// </summary>
        async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            try {
                _listView.IsEnabled = false;

                // The contact is read from SelectedItem rather than from e.Item, and the selection
                // is then cleared so the row loses its highlight and can be tapped again.
                ElroniaContact contact = (ElroniaContact)((ListView)sender).SelectedItem;

                ((ListView)sender).SelectedItem = null;

                // The user counts as a friend when a contact with the same BareJid exists in
                // FriendManager's contact list.
                ElroniaContact contactInContactList = FriendManager.Instance.ContactList.Where(x => x.BareJid == contact.BareJid).FirstOrDefault();
                bool isFriend = contactInContactList != null;

                // The tapped user's Location is split on ';'. For example, "a;Home" gives
                // ["a","Home"], and "Home" is then compared with the Description of the saved
                // locations. A value with no ';' gives a single element and falls through to the
                // default page below.
                string[] location = _viewModel.UserList.Where(x => x.BareJid == contact.BareJid).FirstOrDefault().Location.Split(';');
                if (location.Count() > 1) {
                    LogManager.Instance.Log("PeopleNearbyPage - OnItemTapped Location: " + location?.ToString());
                    Location searchAddress = LocationManager.Instance.Locations.Where(x => x.Description == location[1]).FirstOrDefault();
                    // Only a saved location that matches and is verified leads to the variant with
                    // the fourth argument false and the last argument true; every other case uses
                    // the opposite pair below.
                    if (searchAddress != null && searchAddress.IsVerified) {
                        await Application.Current.MainPage.Navigation.PushAsync(new ContactInfoPage(contact, isFriend, false, false, -1, searchAddress.IsVerified));
                        return;
                    }
                }
                await Application.Current.MainPage.Navigation.PushAsync(new ContactInfoPage(contact, isFriend, false, true, -1, false));
            } catch (Exception e2) {
                LogManager.Instance.Log("PeopleNearbyPage - OnItemTapped ERROR: " + e2.Message);
            }
        }

        /// <summary>
        /// Uses this page's own Navigation, while the other handlers go through
        /// Application.Current.MainPage.Navigation. Failures are swallowed.
        /// </summary>
        async void HandleMyAddressesToolbarItemClicked(object sender, EventArgs e)
        {
            try {
                await Navigation.PushAsync(new MyAddressesPage());
            } catch (Exception) {

            }
        }

        /// <summary>
        /// Asks the XMPP helper to update the people-nearby location with null values and then pops
        /// this page. Any exception, from either step, is swallowed.
        /// </summary>
        async void HandleClearLocationToolbarItemClicked(object sender, EventArgs e)
        {
            try {
                App.XmppHelper.UpdateMessagePeopleNearbyLocation(null, null);

                await Application.Current.MainPage.Navigation.PopAsync();
            } catch (Exception) {

            }
        }
	}
}
