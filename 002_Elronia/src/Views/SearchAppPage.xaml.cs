/*
 * Builds a search screen whose input sends each text change, with its old and new text, to the
 * view model's FilterList, and shows the bound Results in a list whose tapped rows open a chat or
 * contact page. The constructor makes the view model the binding context, hooks the inherited
 * SearchBarTextChanged event, then builds a layout per platform. Android gets a custom entry in a
 * card with a clear button, iOS shows the list alone with the default text as its footer, and UWP
 * stacks a SearchBar, the label and the list. Tapped rows are looked up by Id or Jid before
 * navigating.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Elronia.CustomRenderers;
using Elronia.Interfaces;
using Elronia.Helpers;
using Elronia.Managers;
using Elronia.Models;
using Elronia.ViewModels;
using Elronia.Templates;

namespace Elronia.Views
{
    public partial class SearchAppPage : ExtendedContentPage
    {
        #region Private Variables
        /// <summary>
        /// Set on the first OnAppearing so the delayed Android focus runs once, not again each time
        /// the page reappears after a pushed page is popped.
        /// </summary>
        private bool _didPageLoad;
        /// <summary>
        /// Held as a field besides BindingContext so the text-changed handler can call FilterList
        /// without casting.
        /// </summary>
        private SearchAppViewModel _searchAppViewModel;
        #endregion

        #region Views
        /// <summary>
        /// Assigned only in the Android branch of CreateLayout and null on iOS and UWP, which is
        /// why OnAppearing touches it only when running on Android.
        /// </summary>
        private BaseEntry _searchBarAndroid;
        #endregion

        #region Constructors
        public SearchAppPage()
        {
            InitializeComponent();

            Title = Resx.AppResources.Search;

            _searchAppViewModel = new SearchAppViewModel();
            BindingContext = _searchAppViewModel;

            // The Android and UWP inputs built in CreateLayout attach this same handler to their
            // own TextChanged events.
            SearchBarTextChanged += SearchAppPage_SearchBarTextChanged;

            // Must run here because it sets Content and assigns _searchBarAndroid, which
            // OnAppearing reads on Android.
            CreateLayout();
        }
        #endregion

        #region Overrides
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!_didPageLoad)
            {
                _didPageLoad = true;

                if (Device.RuntimePlatform == Device.Android)
                {
                    // The 300 ms wait runs on a pool thread so OnAppearing returns at once. Focus
                    // is a UI call, so it is posted back to the main thread afterwards.
                    Task.Run(async () =>
                    {
                        await Task.Delay(300);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _searchBarAndroid.Focus();
                        });
                    });
                }
            }
        }
        #endregion

        #region Event Handlers
        private void SearchAppPage_SearchBarTextChanged(object sender, TextChangedEventArgs e)
        {
            // Both values are forwarded so the view model can compare them. The Android clear
            // button sets the text to empty, which arrives here with an empty NewTextValue.
            _searchAppViewModel.FilterList(e.OldTextValue, e.NewTextValue);
        }
        #endregion

        #region Private Methods
        void CreateLayout()
        {
            var mainLayout = new StackLayout
            {
                Padding = 0
            };

            // RecycleElement reuses cell views across rows, so the row built by GetListViewCell
            // takes all per-item content from bindings rather than from values set once.
            var listView = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
            {
                PlaceholderBackground = Color.FromHex("#00FFFFFF"),
                SeparatorColor = (Color)Xamarin.Forms.Application.Current.Resources["SeparatorColor"],
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(() =>
                {
                    return new ViewCell
                    {
                        View = GetListViewCell()
                    };
                })
            };
            // Each item in Results is later cast to SearchResultItem in OnListItemTapped.
            listView.SetBinding(ExtendedListView.ItemsSourceProperty, "Results");
            listView.ItemTapped += OnListItemTapped;

            var defaultLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = Resx.AppResources.SearchPageDefaultText,
                TextColor = Color.FromHex(Strings.Instance.AccentColor)
            };
            // ExtendedListView.IsVisibleProperty is the VisualElement property it inherits, so
            // binding it on a Label works.
            defaultLabel.SetBinding(ExtendedListView.IsVisibleProperty, "IsDefaultSearchTextVisible");

            // Stays 0 on iOS and UWP and becomes 8 on Android, where it rounds the card frame.
            var cornerRadius = 0;

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    mainLayout.VerticalOptions = LayoutOptions.FillAndExpand;
                    defaultLabel.VerticalOptions = LayoutOptions.Start;

                    // An empty view that expands at the bottom while the default text shows,
                    // taking the leftover height below the label. It shares the label's visibility
                    // binding.
                    var botmContentView = new ContentView
                    {
                        VerticalOptions = LayoutOptions.EndAndExpand
                    };
                    botmContentView.SetBinding(ContentView.IsVisibleProperty, "IsDefaultSearchTextVisible");

                    var margin = new Thickness(16, 0);
                    cornerRadius = 8;

                    // Only Android hides the list through IsListViewVisible; on iOS and UWP it
                    // stays visible and only the default label's visibility is bound.
                    listView.SetBinding(VisualElement.IsVisibleProperty, "IsListViewVisible");
                    listView.SeparatorVisibility = SeparatorVisibility.None;

                    var frameBorder = new ExtendedFrame
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        CornerRadius = cornerRadius,
                        Elevation = 1d,
                        BackgroundColor = Color.White,
                        Margin = new Thickness(8, 12),
                        Padding = 0
                    };

                    var mainStackLayout = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Margin = 0,
                        Padding = 0,
                        Spacing = 0
                    };

                    var frameStackLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Margin = margin,
                        Padding = new Thickness(0, 0),
                        Spacing = 24
                    };

                    var searchIcon = new ExtendedButton()
                    {
                        VerticalOptions = LayoutOptions.Center,
                        BackgroundColor = Color.Transparent,
                        CustomImage = (FileImageSource)ImageSource.FromFile("ic_search2.png"),
                        ImageTintColor = Color.FromHex(Strings.Instance.AccentColor),
                        Elevation = 0d,
                        Margin = 0,
                        Padding = 0,
                        HeightRequest = 24,
                        WidthRequest = 24
                    };

                    _searchBarAndroid = new BaseEntry
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Placeholder = Resx.AppResources.Search,
                        PlaceholderColor = Color.FromHex(Strings.Instance.EntryPlaceholderColor),
                        HasUnderLine = false,
                        Margin = 0
                    };
                    _searchBarAndroid.SetBinding(Entry.IsFocusedProperty, new Binding("IsSearchBarFocused", BindingMode.TwoWay));
                    // Together with the constructor's subscription, Android text changes reach the
                    // handler through this event.
                    _searchBarAndroid.TextChanged += SearchAppPage_SearchBarTextChanged;
                    

                    var clearSearchIcon = new ExtendedButton()
                    {
                        VerticalOptions = LayoutOptions.Center,
                        BackgroundColor = Color.Transparent,
                        CustomImage = (FileImageSource)ImageSource.FromFile("ic_close.png"),
                        ImageTintColor = Color.FromHex(Strings.Instance.ChatActionButtonImageColor),
                        Elevation = 0d,
                        Margin = 0,
                        Padding = 0,
                        HeightRequest = 24,
                        WidthRequest = 24
                    };
                    clearSearchIcon.SetBinding(ExtendedButton.IsVisibleProperty, "IsClearSearchButtonVisible");
                    clearSearchIcon.Clicked += (s, e) =>
                    {
                        // Clearing the text raises TextChanged, so the list is refiltered through
                        // the usual handler with no separate reset call.
                        _searchBarAndroid.Text = string.Empty;
                    };

                    // Order sets the row left to right: search icon, expanding entry, clear
                    // button, spaced 24 apart.
                    frameStackLayout.Children.Add(searchIcon);
                    frameStackLayout.Children.Add(_searchBarAndroid);
                    frameStackLayout.Children.Add(clearSearchIcon);

                    frameBorder.Content = frameStackLayout;

                    // The grey background around the white card, with the frame's 8 by 12 margin,
                    // makes the card stand out from the page.
                    var contentView = new ContentView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Margin = 0,
                        Padding = 0,
                        BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["TableSeparatorColor"],
                        Content = frameBorder
                    };

                    mainStackLayout.Children.Add(contentView);
                    mainStackLayout.Children.Add(listView);

                    mainLayout.Children.Add(mainStackLayout);
                    mainLayout.Children.Add(defaultLabel);
                    mainLayout.Children.Add(botmContentView);

                    Content = mainLayout;
                    break;
                case Device.iOS:
                    // Before iOS 11 an empty header padded by App.iOSNavPagePadding is added to
                    // the list. From iOS 11 on no header is added.
                    if (!DependencyService.Get<IDeviceInformation>().IsiOS11OrHigher())
                    {
                        listView.Header = new ContentView
                        {
                            Padding = App.iOSNavPagePadding
                        };
                    }

                    // On iOS the default text lives in the list footer with 32 padding, so it sits
                    // below any results instead of in a separate layout.
                    listView.Footer = new ContentView
                    {
                        Margin = 0,
                        Padding = 32,
                        Content = defaultLabel
                    };

                    mainLayout.Children.Add(listView);

                    Content = listView;
                    break;
                case Device.UWP:
                    listView.Margin = 0;
                    defaultLabel.Margin = 24;
                    var stackLayout = new StackLayout
                    {
                        Margin = new Thickness(12, 12),
                        Padding = 0,
                        Spacing = 0
                    };
                    // UWP uses the built-in SearchBar. No clear button, focus binding or delayed
                    // focus is set up for it here.
                    var searchBar = new SearchBar
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Placeholder = Resx.AppResources.Search,
                        PlaceholderColor = Color.FromHex(Strings.Instance.EntryPlaceholderColor),
                        Margin = 0
                    };

                    searchBar.TextChanged += SearchAppPage_SearchBarTextChanged;

                    stackLayout.Children.Add(searchBar);
                    stackLayout.Children.Add(defaultLabel);
                    stackLayout.Children.Add(listView);

                    mainLayout.Children.Add(stackLayout);
                    Content = mainLayout;
                    break;
            }
        }

        /// <summary>
        /// Builds one row as a horizontal stack: a 40-unit avatar bound to ImageSource and a bold
        /// name bound to TitleForDisplay, sized by the ListItemTextSize resource. The DataTemplate
        /// calls it for each cell it creates.
        /// </summary>
        StackLayout GetListViewCell()
        {
            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 8
            };

            View avatarView = CommonTemplates.GetAvatarImage(40, LayoutOptions.Start, LayoutOptions.Center, 0, "ImageSource");
            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = (double)Xamarin.Forms.Application.Current.Resources["ListItemTextSize"],
                FontAttributes = FontAttributes.Bold
            };
            nameLabel.SetBinding(Label.TextProperty, "TitleForDisplay");

            stackLayout.Children.Add(avatarView);
            stackLayout.Children.Add(nameLabel);

            return stackLayout;
        }

        /// <summary>
        /// async void because it is an event handler. Any exception, including a failed cast or
        /// navigation error, is caught and only logged with its message, so nothing reaches the UI
        /// thread.
        /// </summary>
        async void OnListItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // The selection is cleared next so the tapped row does not stay highlighted.
                var item = (SearchResultItem)e.Item;
                ((ListView)sender).SelectedItem = null;

                switch (item.Type)
                {
                    case SearchResultItemType.Chat:
                        // Matches the result's Id against the in-memory room list. If no room
                        // matches, FirstOrDefault gives null and the tap does nothing.
                        var chatItem = ChatManager.Instance.ChatRooms.Where(x => x.id == item.Id).FirstOrDefault();

                        if (chatItem == null)
                            return;

                        await Application.Current.MainPage.Navigation.PushAsync(ChatPageHelper.CreateChatPage(chatItem));
                        break;
                    case SearchResultItemType.Contact:
                        // Contacts are matched by Id in the friend list and opened as a friend
                        // with chatRoomId -1 and no chat or group-info origin.
                        var contactItem = FriendManager.Instance.ContactList.Where(x => x.id == item.Id).FirstOrDefault();

                        if (contactItem == null)
                            return;

                        await Application.Current.MainPage.Navigation.PushAsync(
                            new ContactInfoPage(contactItem,
                            isFriend: true,
                            isNavigatedFromChatPage: false,
                            isNavigatedFromGroupChatInfoPage: false,
                            chatRoomId: -1,
                            isAddressVerified: false));
                        break;
                    case SearchResultItemType.GroupChatMember:
                        // Group members are looked up in the database by Jid, not Id. The first
                        // match is converted to a contact and opened with isFriend false.
                        var groupMember = App.ElroniaDB.GetGroupChatMemberByJid(item.Jid).FirstOrDefault();

                        if (groupMember == null)
                            return;

                        await Application.Current.MainPage.Navigation.PushAsync(
                            new ContactInfoPage(groupMember.ToElroniaContact(),
                            isFriend: false,
                            isNavigatedFromChatPage: false,
                            isNavigatedFromGroupChatInfoPage: false,
                            chatRoomId: -1,
                            isAddressVerified: false));
                        break;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SearchAppPage - OnListItemClicked ERROR: " + ex.Message);
            }
        }
        #endregion
    }
}
