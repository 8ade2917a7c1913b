/*
 * Builds the screen for finding people to connect with: the constructor asks the view model to
 * search, and whichever view-model event fires next decides the page Content. The choices are a
 * list of people, a "no people found" message, a prompt to add an email, or a network-disconnected
 * screen with a reload button. Each handler builds its views first and then assigns Content inside
 * Device.BeginInvokeOnMainThread. A domain-owner flag, raised by App.XmppHelper and kept on the
 * view model, adds a delete action to each row and an Add toolbar button. Tapping a row opens
 * ContactInfoPage, and the list stays disabled until this page appears again.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Elronia.Models;
using Elronia.Resx;
using Elronia.Interfaces;
using Elronia.CustomRenderers;
using Elronia.Templates;
using Elronia.Managers;
using Elronia.Models.EventArgs;
using Elronia.ViewModels;

namespace Elronia.Views
{
    public partial class ConnectWithPeoplePage : ContentPage
    {
        /// <summary>
        /// Created in the constructor and set as BindingContext, so the "PeopleList" binding on the
        /// list and the delete command both resolve against this one instance.
        /// </summary>
        ConnectWithPeopleViewModel _connectWithPeopleViewModel;
        /// <summary>
        /// Stays null until CreateLayout runs, which is why OnAppearing checks it before use.
        /// </summary>
        ExtendedListView _listView;

        public ConnectWithPeoplePage()
        {
			InitializeComponent();

            // Title comes from the localized AppResources strings, as do all texts on this page.
            Title = AppResources.ConnectWithPeoplePageTitle;

            _connectWithPeopleViewModel = new ConnectWithPeopleViewModel();
            // Child views added later inherit this BindingContext, so the list built in
            // CreateLayout can bind to "PeopleList" by name alone.
            BindingContext = _connectWithPeopleViewModel;

            // Every handler is attached before SearchForPeople is called on the last line, so an
            // event raised during the search still finds a subscriber.
            _connectWithPeopleViewModel.NoUsersFound += ShowNoPeopleFoundMessage;

            _connectWithPeopleViewModel.NoEmailsFound += ShowUserHasNoSavedEmailsMessage;

            _connectWithPeopleViewModel.NetworkNotAvailable += ShowNetworkNotAvailableMessage;

            // A lost connection reuses the same handler as a failed search, so either cause shows
            // the reload screen.
            App.XmppHelper.Disconnected += ShowNetworkNotAvailableMessage;

            _connectWithPeopleViewModel.UserListReceived += CreateLayout;

            App.XmppHelper.IsDomainOwner += (s, e) =>
            {
                // The flag is only read later, by CreateLayout and by the row template. Rows and
                // toolbar built before it turns true do not get the delete action or the Add
                // button.
                _connectWithPeopleViewModel.IsDomainOwner = true;
            };
            
            _connectWithPeopleViewModel.SearchForPeople();
        }

        #region Other ContentPages

        /// <summary>
        /// Called only from CreateLayout, and only for a domain owner with no Add item yet.
        /// Clicking the item opens AddColleaguePage.
        /// </summary>
        void CreateToolbarItems()
        {
            var listPickerToolbarItem = new ToolbarItem
            {
                Text = AppResources.Add,
                Priority = 0,
                Order = ToolbarItemOrder.Primary
            };

            listPickerToolbarItem.Clicked += OnAddColleagueItemClick;

            // Android gets the bare file name and every other platform the "images/" path.
            listPickerToolbarItem.Icon = Device.RuntimePlatform == "Android" ?
                (FileImageSource)ImageSource.FromFile("addcontact.png") :
                (FileImageSource)ImageSource.FromFile("images/addcontact.png");

            ToolbarItems.Add(listPickerToolbarItem);
        }

        /// <summary>
        /// Replaces the whole page with one centred label.
        /// </summary>
        void ShowNoPeopleFoundMessage(object sender, EventArgs e)
        {
            StackLayout container = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var noUsersLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = AppResources.NoPeopleFound
            };

            container.Children.Add(noUsersLabel);        

            // Content is swapped on the UI thread whichever thread raised the event.
            Device.BeginInvokeOnMainThread(() =>
            {
                Content = container;
            });
        }

        /// <summary>
        /// Shown when the view model reports no saved emails. It offers two ways off this page.
        /// </summary>
        void ShowUserHasNoSavedEmailsMessage(object sender, EventArgs e)
        {
            try
            {
                StackLayout container = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Padding = 16
                };

                var noUsersLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = (double)Application.Current.Resources["ListItemTextSize"],
                    Text = AppResources.EnterEmailToConnectWithPeople,
                    Margin = new Thickness(0, 16)
                };

                ExtendedButton addEmailButton = new ExtendedButton
                {
                    Style = (Style)Application.Current.Resources["ButtonStyle"],
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Text = AppResources.AddEmail,
                    Margin = 16
                };

                // Pops this page from the app's main navigation stack, then asks
                // App.TabbedPageHelper to switch to the tab at index 1.
                addEmailButton.Clicked += (s, ev) =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.Navigation.PopAsync();
                        App.TabbedPageHelper.SwitchToTab(1);
                    });
                };

                ExtendedButton backButton = new ExtendedButton
                {
                    Style = (Style)Application.Current.Resources["FlatButtonStyle"],
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Text = AppResources.GoBack,
                    Margin = 16
                };

                // Only pops this page, with no tab change.
                backButton.Clicked += (s, ev) =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.Navigation.PopAsync();
                    });
                };

                container.Children.Add(noUsersLabel);
                container.Children.Add(addEmailButton);
                container.Children.Add(backButton);

                Device.BeginInvokeOnMainThread(() =>
                {
                    Content = container;
                });
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Used both for the view model's NetworkNotAvailable event and for
        /// App.XmppHelper.Disconnected.
        /// </summary>
        void ShowNetworkNotAvailableMessage(object sender, EventArgs e)
        {
            try
            {
                StackLayout container = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                // Loaded from an embedded resource by its manifest name.
                var networkDcImage = new Image
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Source = ImageSource.FromResource("Vellaren.Resources.NetworkDisconnectImage.png")
                };

                var networkDcMsg = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = (double)Application.Current.Resources["ListItemTextSize"],
                    Text = AppResources.CheckNetworkSetting
                };

                ExtendedButton reloadButton = new ExtendedButton
                {
                    Style = (Style)Application.Current.Resources["ButtonStyle"],
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Text = AppResources.Reload,
                    Margin = 16
                };

                // Reload runs the search again, and the event it leads to replaces this screen
                // once more.
                reloadButton.Clicked += async (s, ev) =>
                {
                    _connectWithPeopleViewModel.SearchForPeople();
                };

                container.Children.Add(networkDcImage);
                container.Children.Add(networkDcMsg);
                container.Children.Add(reloadButton);

                Device.BeginInvokeOnMainThread(() =>
                {
                    Content = container;
                });
            }
            catch (Exception e2)
            {
                // Unlike the other builders, a failure here is logged instead of ignored.
                LogManager.Instance.Log("ConnectWithPeoplePage - ShowNetworkNotAvailableMessage Error : " + e2);
            }
        }
        #endregion

        /// <summary>
        /// Runs on UserListReceived and rebuilds the list page from scratch each time, replacing
        /// any earlier list held in _listView.
        /// </summary>
        void CreateLayout(object sender, EventArgs e)
        {
            try
            {
                StackLayout pageContainer = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = 0,
                    Padding = 0,
                    Spacing = 0
                };

                // With RecycleElement, rows scrolled off screen are reused for new items by
                // rebinding. The template below runs only when a new cell must be made. The
                // placeholder colour "#00FFFFFF" has zero alpha, so it is transparent.
                _listView = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    PlaceholderBackground = Color.FromHex("#00FFFFFF"),
                    SeparatorColor = (Color)Application.Current.Resources["SeparatorColor"],
                    HasUnevenRows = true
                };

                // The path is resolved on the inherited BindingContext, the view model, once the
                // list is placed in the page.
                _listView.SetBinding(ListView.ItemsSourceProperty, "PeopleList");

                _listView.ItemTapped += OnItemTapped;

                // GetCustomViewLayout is called inside the template so each cell gets its own
                // labels, because one view cannot sit in two cells.
                _listView.ItemTemplate = new DataTemplate(() =>
                {
                    ConnectWithPeopleViewCell cell = new ConnectWithPeopleViewCell(
                        GetCustomViewLayout());

                    if (Device.RuntimePlatform == Device.UWP)
                    {
                        // Only on UWP does the cell get a source binding to the row's
                        // "AvatarImageSource".
                        cell.AddSourceBinding("AvatarImageSource");
                    }

                    // Only domain owner can delete other users from contact list
                    if (_connectWithPeopleViewModel.IsDomainOwner)
                    {
                        var deleteMenuItem = new MenuItem()
                        {
                            IsDestructive = true,
                            Text = _connectWithPeopleViewModel.DeleteItemText
                        };
                        // The cell's own BindingContext is the row item, so the command needs an
                        // explicit Source pointing at the view model. The parameter, by contrast,
                        // binds to the row's Email.
                        deleteMenuItem.SetBinding(MenuItem.CommandProperty,new Binding {
                            Source = _connectWithPeopleViewModel,
                            Path = "RemoveExCollegueCommand",
                        });
                        deleteMenuItem.SetBinding(MenuItem.CommandParameterProperty, "Email");
                        cell.ContextActions.Add(deleteMenuItem);
                    }

                    return cell;
                });

                // Add padding to avoid bar on top
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        // On Android the list draws no separators, so SeparatorColor has no effect
                        // there.
                        _listView.SeparatorVisibility = SeparatorVisibility.None;
                        break;
                    case Device.iOS:
                        // Screens taller than App.iOS4InchsScreenHeight get only a top pad of
                        // App.iOSNarrowNavBarHeight, and shorter ones get the whole
                        // App.iOSNavPagePadding thickness.
                        if (App.ScreenHeight > App.iOS4InchsScreenHeight)
                        {
                            _listView.Header = new ContentView() { Padding = new Thickness(0, App.iOSNarrowNavBarHeight, 0, 0) };
                        }
                        else
                        {
                            _listView.Header = new ContentView() { Padding = App.iOSNavPagePadding };
                        }
                        break;
                    default:
                        break;
                }

                // Checking for an existing item with the Add text keeps repeated CreateLayout
                // runs, such as after a reload, from stacking duplicate buttons.
                if (_connectWithPeopleViewModel.IsDomainOwner &&
                    !ToolbarItems.Any(t => t.Text == AppResources.Add))
                {
                    CreateToolbarItems();
                }

                pageContainer.Children.Add(_listView);

                Device.BeginInvokeOnMainThread(() =>
                {
                    Content = pageContainer;
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gives a vertical stack of two single-line labels, bound to the row's DisplayName and
        /// Email, with overflow cut at the tail. Android and iOS get the same sizes and colour from
        /// app resources, UWP gets the platform list styles, and other platforms keep default label
        /// styling.
        /// </summary>
        StackLayout GetCustomViewLayout()
        {
            StackLayout cellContainer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = 0,
                Spacing = 0,
            };

            var cellName = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            cellName.SetBinding(Label.TextProperty, "DisplayName");

            var cellEmail = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            cellEmail.SetBinding(Label.TextProperty, "Email");

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    cellName.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
                    cellEmail.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                    cellEmail.TextColor = (Color)Application.Current.Resources["LatestMessageTextColor"];
                    break;

                case Device.iOS:
                    cellName.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
                    cellEmail.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                    cellEmail.TextColor = (Color)Application.Current.Resources["LatestMessageTextColor"];
                    break;

                case Device.UWP:
                    cellName.Style = Device.Styles.ListItemTextStyle;
                    cellEmail.Style = Device.Styles.ListItemDetailTextStyle;
                    break;

                default:
                    break;
            }

            cellContainer.Children.Add(cellName);
            cellContainer.Children.Add(cellEmail);

            return cellContainer;
        }

        /// <summary>
        /// Gives a horizontal row: an avatar from CommonTemplates bound to "AvatarImageSource",
        /// then the same name and email labels. Android uses 16 for side margins and avatar gap,
        /// other platforms use 8.
        /// </summary>
        StackLayout GetViewCellLayout()
        {
            double avatarSize = (double)Application.Current.Resources["SmallAvatarSize"];
            double cellPadding = (double)Application.Current.Resources["CellVerticalPadding"];

            Thickness avatarMargin = Device.RuntimePlatform == Device.Android ?
                new Thickness(0, 0, 16, 0) :
                new Thickness(0, 0, 8, 0);

            // The vertical margin is half of CellVerticalPadding on each side. For example, a
            // padding of 10 gives 5 above and 5 below the row.
            StackLayout viewCell = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = Device.RuntimePlatform == Device.Android ?
                    new Thickness(16, cellPadding / 2) :
                    new Thickness(8, cellPadding / 2),
                Padding = 0,
                Spacing = 0,
            };

            if (Device.RuntimePlatform != Device.Android)
            {
                // This HeightRequest is the page's own property. With an avatar size of 40 and a
                // padding of 10 it becomes 50.
                HeightRequest = avatarSize + cellPadding;
            }

            StackLayout cellContent = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };

            var avatarImage = CommonTemplates.GetAvatarImage(
                avatarSize,
                LayoutOptions.Start,
                LayoutOptions.CenterAndExpand,
                avatarMargin,
                "AvatarImageSource");

            // On Android the name sinks to the bottom of its half and the email rises to the top
            // of its half, so the two labels meet in the middle.
            var cellName = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = Device.RuntimePlatform == Device.Android ?
                    LayoutOptions.EndAndExpand : LayoutOptions.CenterAndExpand,
            };
            cellName.SetBinding(Label.TextProperty, "DisplayName");

            var cellEmail = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = Device.RuntimePlatform == Device.Android ?
                    LayoutOptions.StartAndExpand : LayoutOptions.CenterAndExpand,
            };
            cellEmail.SetBinding(Label.TextProperty, "Email");

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    cellName.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
                    cellEmail.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                    cellEmail.TextColor = (Color)Application.Current.Resources["LatestMessageTextColor"];
                    break;

                case Device.iOS:
                    cellName.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
                    cellEmail.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                    cellEmail.TextColor = (Color)Application.Current.Resources["LatestMessageTextColor"];
                    break;

                case Device.UWP:
                    cellName.Style = Device.Styles.ListItemTextStyle;
                    cellEmail.Style = Device.Styles.ListItemDetailTextStyle;
                    break;

                default:
                    break;
            }

            cellContent.Children.Add(cellName);
            cellContent.Children.Add(cellEmail);

            viewCell.Children.Add(avatarImage);
            viewCell.Children.Add(cellContent);

            return viewCell;
        }

        /// <summary>
        /// The tapped contact is read from SelectedItem. Selection is then cleared so the row is
        /// not left highlighted.
        /// </summary>
        async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var contact = (ElroniaContact)((ListView)sender).SelectedItem;

                ((ListView)sender).SelectedItem = null;
                // Blocks further taps while the contact page is pushed. OnAppearing turns the list
                // back on. If the push throws, the catch only logs, and the list stays off until
                // the page appears again.
                _listView.IsEnabled = false;

                // Check if contact was added
                bool contactAdded = FriendManager.Instance.ContactList.Where(
                    x => x.BareJid == contact.BareJid).FirstOrDefault() == null ? false : true;

                await Application.Current.MainPage.Navigation.PushAsync(
                    new ContactInfoPage(contact, contactAdded, false, true));
            }
            catch (Exception error)
            {
                LogManager.Instance.Log("ConnectWithPeoplePage - OnItemTapped ERROR: " + error.Message);
            }
        }

        /// <summary>
        /// Fills in an avatar only for a contact that has neither a local file path nor a URL. It
        /// takes the URL from the view model's JidAndUsernameList entry whose Jid matches the
        /// contact's BareJid.
        /// </summary>
        async void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var contact = (ElroniaContact) e.Item;
            if (string.IsNullOrWhiteSpace(contact.AvatarFilePath) && string.IsNullOrWhiteSpace(contact.AvatarUrl))
            {
                JidAndUsernameEventArgs args = _connectWithPeopleViewModel.JidAndUsernameList.Where(
                    x => x.Jid == contact.BareJid).FirstOrDefault();
                if (args != null && !string.IsNullOrWhiteSpace(args.AvatarUrl))
                {
                    // The URL is passed through ChatUrlManager before use. The result must be
                    // absolute for new Uri to accept it.
                    contact.AvatarUrl = ChatUrlManager.Instance.TryAddElroNiaDomainToImageUrl(args.AvatarUrl);
                    // The image is cached for three days, so repeated appearances of the row do
                    // not fetch it again within that time.
                    contact.AvatarImageSource = new UriImageSource
                    {
                        CacheValidity = TimeSpan.FromDays(3),
                        CachingEnabled = true,
                        Uri = new Uri(contact.AvatarUrl)
                    };
                }
            }
        }

        async void OnAddColleagueItemClick(object sender, EventArgs e)
        {
            // Pushes onto this page's own navigation, unlike the handlers above, which use the
            // app's main page.
            await Navigation.PushAsync(new AddColleaguePage());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The list exists only after CreateLayout has run once. Before that, there is nothing
            // to re-enable.
            if(_listView != null)
            {
                _listView.IsEnabled = true;
            }
        }

    }
}
