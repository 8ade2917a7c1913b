/*
 * Shows users recommended as contacts, or a "none found" message with a Refresh button. The
 * constructor subscribes to the view model's two result events and then starts the search, so
 * whichever event fires decides which content is built. Both handlers build a new layout and swap
 * it into Content on the main thread. Tapping a user opens ContactInfoPage, passing whether that
 * user is already in FriendManager's contact list. The list is disabled during that navigation and
 * re-enabled in OnAppearing. A flag stops Refresh from starting a second search while one is
 * pending.
 */
using System;
using System.Linq;

using Xamarin.Forms;

using Elronia.Models;
using Elronia.Templates;
using Elronia.Resx;
using Elronia.ViewModels;
using Elronia.CustomRenderers;
using Elronia.Managers;

namespace Elronia.Views
{
    public partial class FriendsAndColleaguesPage : ContentPage
    {
        FriendsAndColleaguesViewModel _viewModel;
        /// <summary>
        /// Null until the first UserListReceived; every CreateLayout call replaces it with a new
        /// instance.
        /// </summary>
        ExtendedListView _listView;

        /// <summary>
        /// Set when Refresh starts a search and cleared only when the "no users" content is
        /// rebuilt.
        /// </summary>
        bool isRefreshing;

        public FriendsAndColleaguesPage()
        {
            InitializeComponent();

            Title = AppResources.RecommendedContacts;

            _viewModel = new FriendsAndColleaguesViewModel();
            // Both handlers are attached before the search starts, so neither result event can be
            // raised with nobody listening.
            _viewModel.NoUsersFound += ShowNoPeopleFoundMessage;
            _viewModel.UserListReceived += CreateLayout;
            BindingContext = _viewModel;

            _viewModel.SearchForRecommendedUsers();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Undoes the disabling done in OnItemTapped once the user comes back from the contact
            // page.
            if (_listView != null && _listView.IsEnabled == false)
            {
                _listView.IsEnabled = true;
            }
        }

        void ShowNoPeopleFoundMessage(object sender, EventArgs e)
        {
            // Lets the Refresh button on the new content start another search.
            isRefreshing = false;

            var pageContainer = new StackLayout 
            { 
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = 16
            };

            var refreshLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 8
            };

            var refreshLbl = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                FontSize = (double)Application.Current.Resources["ListItemTextSize"],
                Text = AppResources.NoMutualFriendsFound
            };

            var retryBtn = new ExtendedButton
            {
                Style = (Style)Application.Current.Resources["ButtonStyle"],
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Text = AppResources.Refresh,
                Padding = new Thickness(8, 0)
            };
            retryBtn.Clicked += HandleRetryButtonClicked;

            refreshLayout.Children.Add(refreshLbl);
            refreshLayout.Children.Add(retryBtn);
            pageContainer.Children.Add(refreshLayout);

            // The content swap is marshalled to the UI thread whichever thread raised the event.
            Device.BeginInvokeOnMainThread(() => { Content = pageContainer; });
        }

        void CreateLayout(object sender, EventArgs e)
        {
            var pageContainer = new StackLayout 
            { 
                HorizontalOptions = LayoutOptions.FillAndExpand, 
                VerticalOptions = LayoutOptions.FillAndExpand, 
                Margin = 0, 
                Padding = 0,
                Spacing = 0
            };

            // RecycleElement reuses cells while scrolling, so each cell's content must come
            // entirely from its bindings.
            _listView = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
            {                
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                PlaceholderBackground = Color.FromHex("#00FFFFFF"),
                SeparatorColor = (Color)Application.Current.Resources["SeparatorColor"],
                HasUnevenRows = true
            };
            _listView.SetBinding(ListView.ItemsSourceProperty, "UserList");
            _listView.ItemTapped += OnItemTapped;
            _listView.ItemTemplate = new DataTemplate(() =>
            {
                // Each cell gets its own layout from GetCustomViewLayout, so no views are shared
                // between rows.
                var viewCell = new ConnectWithPeopleViewCell(GetCustomViewLayout());

                if (Device.RuntimePlatform == Device.UWP)
                {
                    // The avatar source binding is added only on UWP.
                    viewCell.AddSourceBinding("AvatarImageSource");
                }

                return viewCell;
            });

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    // Android draws no separators between rows.
                    _listView.SeparatorVisibility = SeparatorVisibility.None;                    
                    break;
                case Device.iOS:
                    // iOS screens taller than 568 get a header with a top padding of -100; a
                    // screen of exactly 568 or less gets the navigation page inset instead.
                    if (App.ScreenHeight > 568)
                    {
                        _listView.Header = new ContentView
                        {
                            Padding = new Thickness(0, -100, 0, 0)
                        };
                    }
                    else
                    {
                        _listView.Header = new ContentView
                        {
                            Padding = App.iOSNavPagePadding
                        };
                    }
                    break;
                default:
                    break;
            }            

            pageContainer.Children.Add(_listView);
                        
            Device.BeginInvokeOnMainThread(() => { Content = pageContainer; });
        }

        StackLayout GetCustomViewLayout()
        {
            var customCell = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = 0,
                Padding = 0,
                Spacing = 0
            };

            var nameLbl = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Bound to DisplayName and Description of each list item.
            nameLbl.SetBinding(Label.TextProperty, "DisplayName");

            var descriptionLbl = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            descriptionLbl.SetBinding(Label.TextProperty, "Description");

            // Android and iOS take sizes from app resources, and only Android also sets the
            // description's colour from them; UWP uses the platform's list item styles.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    nameLbl.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
                    descriptionLbl.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                    descriptionLbl.TextColor = (Color)Application.Current.Resources["LightTextColor"];
                    break;
                case Device.iOS:
                    nameLbl.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
                    descriptionLbl.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                    break;
                case Device.UWP:
                    nameLbl.Style = Device.Styles.ListItemTextStyle;
                    descriptionLbl.Style = Device.Styles.ListItemDetailTextStyle;
                    break;
                default:
                    break;
            }

            customCell.Children.Add(nameLbl);
            customCell.Children.Add(descriptionLbl);

            return customCell;
        }

        async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Blocks further taps while navigating; OnAppearing turns the list back on.
                _listView.IsEnabled = false;

                // The tapped item is read from SelectedItem, then the selection is cleared so the
                // row does not stay highlighted.
                ElroniaContact contact = (ElroniaContact)((ListView)sender).SelectedItem;
                ((ListView)sender).SelectedItem = null;

                // The contact counts as existing if any entry in FriendManager's contact list has
                // the same BareJid.
                bool doesContactExist = FriendManager.Instance.ContactList.Where(x => x.BareJid == contact.BareJid).FirstOrDefault() != null;

                await Application.Current.MainPage.Navigation.PushAsync(new ContactInfoPage(contact, doesContactExist, false, true));
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the list stays disabled until the page appears
                // again.
                LogManager.Instance.Log("FriendsAndColleaguesPage - OnItemTapped ERROR: " + ex.Message);
            }
        }

        void HandleRetryButtonClicked(object sender, EventArgs e)
        {
            // Taps are ignored while a search started here is still pending.
            if (isRefreshing == false)
            {
                isRefreshing = true;

                try
                {
                    ((View)sender).IsEnabled = false;
                    _viewModel.SearchForRecommendedUsers();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
