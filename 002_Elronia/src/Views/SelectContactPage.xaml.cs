/*
 * Shows the friend manager's contact list so the user can pick a contact, and opens a
 * ContactInfoPage for the tapped contact. The constructor sets a SelectContactViewModel as the
 * binding context, and the list's bindings in CreateLayout resolve against it under
 * FriendManagerReference. OnAppearing builds the view in code the first time, then re-enables the
 * list on every appearance. Pull-to-refresh runs RefreshContactList, which asks the friend manager
 * to reload, and the bound IsContactListRefreshing drives the spinner.
 */
using System;
using Elronia.CustomRenderers;
using Elronia.Managers;
using Elronia.Models;
using Elronia.ViewModels;
using Xamarin.Forms;

namespace Elronia.Views
{
    public partial class SelectContactPage : ExtendedContentPage
    {
        private SelectContactViewModel _selectContactViewModel;
        private StackLayout _pageContainer;
        private ExtendedListView _contactListView;
        private Grid _contactListContainer;
        /// <summary>
        /// Guards CreateLayout so the view tree is built once per page instance rather than on
        /// every appearance.
        /// </summary>
        private bool _didPageLoad;
        private bool _cellIsEnabled = true;

        public SelectContactPage()
        {
            InitializeComponent();
            _selectContactViewModel = new SelectContactViewModel();
            BindingContext = _selectContactViewModel;
        }

        protected override void OnAppearing()
        {
            try
            {
                if (!_didPageLoad)
                {
                    // The flag is set before building, so the layout is attempted only once even
                    // if CreateLayout logs an error.
                    _didPageLoad = true;
                    CreateLayout();
                }

                if (_selectContactViewModel.IsNavigatingForward)
                {
                    _selectContactViewModel.IsNavigatingForward = false;
                }
                else
                {
                    _selectContactViewModel.IsNavigatingForward = false;
                }

                // Runs on every appearance, including on return from a page this one pushed.
                _cellIsEnabled = true;
                _contactListView.IsEnabled = true;
            }
            catch (Exception exc)
            {
                LogManager.Instance.Log("SelectContactPage - OnAppearing ERROR: " + exc.Message);
            }
        }

        private void CreateLayout()
        {
            try
            {
                _pageContainer = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = 0,
                    Padding = 0,
                    Spacing = 0
                };

                _contactListContainer = new Grid() { RowSpacing = 0, Margin = 0 };

                // RecycleElement reuses cells while scrolling, so each SelectContactViewCell is
                // re-bound to different contacts over its lifetime. The placeholder color has
                // alpha 00, so it is fully transparent.
                _contactListView = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
                {
                    PlaceholderBackground = Color.FromHex("#00FFFFFF"),
                    SeparatorColor = (Color)Application.Current.Resources["SeparatorColor"],
                    HasUnevenRows = true
                };

                // These paths are relative to the BindingContext set in the constructor, so
                // ItemsSource and the refreshing state follow the view model's
                // FriendManagerReference.
                _contactListView.SetBinding(ListView.ItemsSourceProperty, "FriendManagerReference.ContactList");
                _contactListView.SetBinding(ListView.IsRefreshingProperty, "FriendManagerReference.IsContactListRefreshing");
                _contactListView.ItemTapped += OnContactTapped;
                _contactListView.IsPullToRefreshEnabled = true;
                _contactListView.RefreshCommand = new Command(RefreshContactList);

                _contactListView.ItemTemplate = new DataTemplate(() => 
                {
                    // Every cell receives the same page view model instance.
                    return new SelectContactViewCell(_selectContactViewModel);
                });

                // On Android the list is the whole content with separators hidden, iOS wraps it in
                // the stack, and UWP nests it in a grid inside the stack. Other platforms leave
                // Content unset.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        _contactListView.SeparatorVisibility = SeparatorVisibility.None;
                        Content = _contactListView;
                        break;
                    case Device.iOS:
                        _pageContainer.Children.Add(_contactListView);
                        Content = _pageContainer;
                        break;
                    case Device.UWP:
                        _contactListContainer.Children.Add(_contactListView);
                        _pageContainer.Children.Add(_contactListContainer);
                        Content = _pageContainer;
                        break;
                }
            }
            catch (Exception exc)
            {
                LogManager.Instance.Log("SelectContactPage - CreateLayout ERROR: " + exc.Message);
            }
        }

        /// <summary>
        /// The try covers the awaited push, so a failed navigation is logged instead of escaping
        /// this async void handler.
        /// </summary>
        private async void OnContactTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // A tapped item that isn't a ElroniaContact throws here and is only logged.
                ElroniaContact contact = (ElroniaContact)e.Item;

                ((ListView)sender).SelectedItem = null; // Deselect immediately

                // Pushes through the main page's navigation stack, not this page's own Navigation.
                await Application.Current.MainPage.Navigation.PushAsync(new ContactInfoPage(contact, true, false, false, -1, false));
            }
            catch (Exception exc)
            {
                LogManager.Instance.Log("SelectContactPage - Contact_Tapped ERROR: " + exc.Message);
            }
        }

        private void RefreshContactList()
        {
            // If the view model or its FriendManagerReference is null, nothing is reloaded.
            _selectContactViewModel?.FriendManagerReference?.LoadContactList(false, true);
        }
    }
}
