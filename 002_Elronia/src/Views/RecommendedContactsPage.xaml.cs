using System;
using System.Linq;
using System.Reflection;

using Acr.UserDialogs;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FFImageLoading.Forms;

using Elronia.CustomRenderers;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Templates;
using Elronia.ViewModels;
using Elronia.Resx;
using Elronia.ValueConverters;

namespace Elronia.Views
{
    /// <summary>
    /// RecommendedContactsPage for showing the recommended contacts list
    /// </summary>
    public partial class RecommendedContactsPage : ContentPage
    {
        #region Private Fields

        private RecommendedContactsViewModel _viewModel;
        /// <summary>
        /// This stays null until the first list result arrives. Each later result replaces it with
        /// a new ListView.
        /// </summary>
        private ExtendedListView _listView;

        #endregion

        #region Life Cycle Methods

        /// <summary>
        /// Fires when the page is being newly created
        /// </summary>
        public RecommendedContactsPage()
        {
            // The XAML declares no content, so the page stays empty until one of the view-model or
            // disconnect events sets Content.
            InitializeComponent();

            Title = AppResources.RecommendedContacts;

            // Initiate the _viewModel instance
            _viewModel = new RecommendedContactsViewModel();
            _viewModel.NoUsersFound += ShowNoPeopleFoundMessage;
            _viewModel.NetworkNotAvailable += ShowNetworkNotAvailableMessage;
            // This subscribes to the app-wide helper, so any later disconnect replaces the page
            // content with the reload view, even while the list is showing.
            App.XmppHelper.Disconnected += ShowNetworkNotAvailableMessage;
            _viewModel.UserListReceived += CreateLayout;
            BindingContext = _viewModel;
            // The three subscriptions above must be in place before this call, because its outcome
            // reaches the page only through those events.
            _viewModel.SearchForRecommendedContacts();
        }

        /// <summary>
        /// Fires when the App is navigated back from the second or subsequent pages
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Assign IsEnabled property to true to make ListItems enabled for tapping
            if (_listView != null && _listView.IsEnabled == false)
                _listView.IsEnabled = true;
        }

        #endregion

        #region Messages for Various Search Results

        /// <summary>
        /// Shows a message when recommended contacts are not found
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        void ShowNoPeopleFoundMessage(object sender, EventArgs e)
        {
            // Create page container
            StackLayout pageContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // Create the label
            Label infoLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = AppResources.NoMutualFriendsFound,
            };

            // Add label to the layout
            pageContainer.Children.Add(infoLabel);

            // Only the assignment to Content is marshalled to the main thread, so this handler
            // works even when the event is raised off the UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Set content of the page
                Content = pageContainer;
            });
        }

        /// <summary>
        /// Show a message when the network is unavailable
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        void ShowNetworkNotAvailableMessage(object sender, EventArgs e)
        {
            // The resource lookups below cast directly, so a missing key or a wrong type throws.
            // The exception is logged and the page keeps its previous content.
            try
            {
                // Create page container
                StackLayout pageContainer = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };

                // Create the image which indicates that the network is not available
                Image networkierrorImage = new Image
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Source = ImageSource.FromResource("Vellaren.Resources.NetworkDisconnectImage.png", (Assembly)null),
                };

                // Create the informative message
                Label infoLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = (double)Application.Current.Resources["ListItemTextSize"],
                    Text = AppResources.CheckNetworkSetting,
                };

                // Create reload button
                ExtendedButton reloadbutton = new ExtendedButton
                {
                    Style = (Style)Application.Current.Resources["ButtonStyle"],
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Text = AppResources.Reload,
                    Margin = 16
                };

                // Handle button clicked event
                reloadbutton.Clicked += async (s, ev) =>
                {
                    // Reload reruns the same search. Whichever of the three events it raises
                    // replaces this view again.
                    _viewModel.SearchForRecommendedContacts();
                };

                // Add controls to the layout
                pageContainer.Children.Add(networkierrorImage);
                // The children stack vertically in the order they are added: image, message, then
                // button.
                pageContainer.Children.Add(infoLabel);
                pageContainer.Children.Add(reloadbutton);

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Set content of the page
                    Content = pageContainer;
                });
            }
            catch (Exception ex)
            {
                // The whole exception, with its stack trace, goes to the log here, unlike the tap
                // handler, which logs only the message.
                LogManager.Instance.Log("RecommendedContactsPage - ShowNetworkNotAvailableMessage Error : " + ex);
            }
        }

        #endregion

        #region ListView Creation Methods

        /// <summary>
        /// Creates layout with ListView inside
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        void CreateLayout(object sender, EventArgs e)
        {
            // Create page container
            StackLayout pageContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Padding = 0,
                Spacing = 0,
            };

            // Create ListView
            _listView = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                PlaceholderBackground = Color.FromHex("#00FFFFFF"),
                SeparatorColor = (Color)Application.Current.Resources["SeparatorColor"],
                HasUnevenRows = true,
            };

            // Bind ListView to the viewmodel
            _listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "RecommendedContactList");

            // Handle ListView item tapped event
            _listView.ItemTapped += OnItemTapped;

            // Create DataTemplate for ListView item
            _listView.ItemTemplate = new DataTemplate(() =>
            {
                // Create ViewCell for ListItem
                ConnectWithPeopleViewCell viewcell = new ConnectWithPeopleViewCell(this.GetCustomViewLayout());

                // Only UWP binds the cell's image to the item's AvatarImageSource here; other
                // platforms add no binding at this point.
                if (Device.RuntimePlatform == "UWP")
                    viewcell.AddSourceBinding("AvatarImageSource");
                return viewcell;
            });

            // Normalize the ListView separator and header per platform
            switch (Device.RuntimePlatform)
            {
                // Android drops the separators; other platforms keep SeparatorColor.
                case "Android":
                    _listView.SeparatorVisibility = SeparatorVisibility.None;
                    break;

                case "iOS":
                    // On iOS, screens taller than the 4-inch height get only a top inset equal to
                    // the narrow nav bar height. Shorter screens get the full iOSNavPagePadding
                    // thickness.
                    if (App.ScreenHeight > App.iOS4InchsScreenHeight)
                        _listView.Header = new ContentView { Padding = new Thickness(0, App.iOSNarrowNavBarHeight, 0, 0) };
                    else
                        _listView.Header = new ContentView { Padding = App.iOSNavPagePadding };
                    break;
            }

            // Add listView to the page container
            pageContainer.Children.Add(_listView);

            // Assigning Content replaces whatever message or list was shown before.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Set page content to the page container
                Content = pageContainer;
            });
        }

        /// <summary>
        /// Creates custom view for the ListView
        /// </summary>
        /// <returns>Custom View</returns>
        private StackLayout GetCustomViewLayout()
        {
            // Create container layout for view cell
            StackLayout details = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = 0,
                Padding = 0,
                Spacing = 0,
            };

            // Create label for firstname and lastname
            Label nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            // Bind Text Property of the Label to Item's DisplayName
            nameLabel.SetBinding(Label.TextProperty, "DisplayName");

            // Create label for number of mutual friends
            Label mutualInfoLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            // Bind Text Property of the Label to the mutual friend or location text of the Item
            mutualInfoLabel.SetBinding(Label.TextProperty, new Binding(".", BindingMode.Default, new MutualFriendOrLocationTextConverter()));

            // Normalize font styles
            switch (Device.RuntimePlatform)
            {
                // Android also dims the detail text with LightTextColor. iOS keeps the default
                // colour. UWP uses the platform list styles instead of the app resources.
                case "Android":
                    nameLabel.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
                    mutualInfoLabel.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                    mutualInfoLabel.TextColor = (Color)Application.Current.Resources["LightTextColor"];
                    break;

                case "iOS":
                    nameLabel.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
                    mutualInfoLabel.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                    break;

                case "UWP":
                    nameLabel.Style = Device.Styles.ListItemTextStyle;
                    mutualInfoLabel.Style = Device.Styles.ListItemDetailTextStyle;
                    break;
            }

            // Add controls to the layout
            details.Children.Add(nameLabel);
            // The name label goes above the mutual-friend or location line. The "." binding passes
            // the whole item to the converter, not a single property.
            details.Children.Add(mutualInfoLabel);

            // The DataTemplate calls this once per cell, so each cell gets its own labels.
            return details;
        }

        #endregion

        #region ListView Item Tap Event Handler

        /// <summary>
        /// Fires when an item is tapped in the ListView
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The list is disabled first so a second tap cannot push another profile page before
            // navigation completes. OnAppearing re-enables it. If anything below throws, for
            // example a null selected item, the list stays disabled until the page appears again.
            try
            {
                // Disable taping of the listview items untill the app comes back to this page
                _listView.IsEnabled = false;

                // Get the seleted contact
                ElroniaContact contact = (ElroniaContact)((ListView)sender).SelectedItem;

                // Reset selected item
                ((ListView)sender).SelectedItem = null;

                // Check if the selected user already exists in targetperson list
                bool isExisting = FriendManager.Instance.ContactList.Where(x => x.BareJid == contact.BareJid).FirstOrDefault() != null;

                // isExisting is true when any known contact has the same BareJid as the tapped
                // one.
                await Application.Current.MainPage.Navigation.PushAsync(new ContactInfoPage(contact, isExisting, false, true, -1, false));
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace.
                LogManager.Instance.Log("RecommendedContactsPage - OnItemTapped ERROR: " + ex.Message);
            }
        }

        #endregion
    }
}
