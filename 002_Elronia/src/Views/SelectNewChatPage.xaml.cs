/*
 * Builds a page for starting a chat with one contact. It shows a list bound to the view model's
 * ElroNiaContacts, and its header offers to add a friend or invite contacts when
 * HasNoElroNiaContacts is true. The same page works as a modal page or pushed onto the navigation
 * stack. _isModal chooses the navigation calls, adds a Cancel button and a header title in modal
 * mode, and sets the page Title otherwise. All four handlers share the _isClosing flag, so once
 * one has begun leaving the page the others do nothing. The tap and cancel handlers clear the flag
 * again if they throw, and every build step and handler logs its own exceptions.
 */
using System;
using Elronia.CustomRenderers;
using Elronia.Helpers;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Elronia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectNewChatPage : ContentPage
    {
        /// <summary>
        /// Set at construction and read by CreateLayout and by every handler, so the layout and the
        /// navigation style always match.
        /// </summary>
        private readonly bool _isModal;
        /// <summary>
        /// Whichever handler acts first sets this to true. It stays true from then on, except after
        /// an exception in the tap handler or the cancel handler.
        /// </summary>
        private bool _isClosing;
        SelectNewChatViewModel _viewModel;

        public SelectNewChatPage(bool isModal)
        {
            InitializeComponent();

            _isModal = isModal;
            _isClosing = false;
            _viewModel = new SelectNewChatViewModel();
            BindingContext = _viewModel;

            // CreateLayout reads _isModal, so _isModal must be assigned before this call.
            CreateLayout();
        }
        private void CreateLayout()
        {
            try
            {
                // On iOS the root takes the shared nav page padding; other platforms get none.
                var rootLayout = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0,
                    Margin = 0,
                    Padding = Device.RuntimePlatform == Device.iOS ? App.iOSNavPagePadding : 0,
                };

                // Every background state uses the same transparent colour, so hovering over,
                // pressing or selecting a row shows no highlight. The header is built once here
                // and is null if GetHeaderContainer fails. The footer is an empty view of zero
                // size.
                var listView = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
                {
                    Header = GetHeaderContainer(),
                    Footer = new ContentView() { HeightRequest = 0, WidthRequest = 0, Margin = 0, Padding = 0 },
                    BackgroundColor = Color.FromHex("#00FFFFFF"),
                    DragBackground = Color.FromHex("#00FFFFFF"),
                    PlaceholderBackground = Color.FromHex("#00FFFFFF"),
                    PointerOverBackground = Color.FromHex("#00FFFFFF"),
                    PressedBackground = Color.FromHex("#00FFFFFF"),
                    SelectedBackground = Color.FromHex("#00FFFFFF"),
                    SelectedPointerOverBackground = Color.FromHex("#00FFFFFF"),
                    SelectedPressedBackground = Color.FromHex("#00FFFFFF"),
                    IsPullToRefreshEnabled = false,
                    SeparatorColor = (Color)Xamarin.Forms.Application.Current.Resources["SeparatorColor"],
                    HasUnevenRows = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };

                // Items are ElroniaContact; the tap handler casts e.Item to that type.
                listView.SetBinding(ListView.ItemsSourceProperty, "ElroNiaContacts");
                listView.ItemTapped += ContactsList_ItemTapped;

                listView.ItemTemplate = new DataTemplate(() =>
                {
                    var viewCell = new ContactListViewCell(null);
                    return viewCell;
                });

                rootLayout.Children.Add(listView);

                // In modal mode, a Cancel button below the list closes the page and the header
                // holds the title. When the page is pushed, the title goes into the page's Title
                // instead.
                if (_isModal)
                {
                    Button cancelButton = new Button()
                    {
                        Style = (Style)Application.Current.Resources["FlatButtonStyle"],
                        Text = AppResources.Cancel,
                        FontAttributes = FontAttributes.Bold,
                        VerticalOptions = LayoutOptions.End,
                    };
                    cancelButton.Clicked += CancelButton_Clicked;

                    rootLayout.Children.Add(cancelButton);
                }
                else
                {
                    Title = AppResources.NewChatToolbarTitle;
                }

                Content = rootLayout;
            }
            catch (Exception ex)
            {
               // ToString records the exception type, message and stack trace. If the failure
               // happens before the last step, the new layout is not assigned to Content.
               LogManager.Instance.Log("SelectNewChatPage - CreateLayout ERROR: " + ex.ToString());
            }
        }
        /// <summary>
        /// The message and both buttons are all bound to HasNoElroNiaContacts, so they show or
        /// hide together. The modal title label has no binding and is always visible. On error this
        /// returns null and the list has no header.
        /// </summary>
        StackLayout GetHeaderContainer()
        {
            try
            {
                var mainContainer = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    Spacing = 16,
                    Margin = 0,
                    Padding = 0
                };

                var noContactsLabel = new ExtendedLabel()
                {
                    FontSize = (double)Xamarin.Forms.Application.Current.Resources["ListItemTextSize"],
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    Text = AppResources.YouCurrentlyHaveNoElroNiaFriends,
                    Margin = 16,
                };
                noContactsLabel.SetBinding(ExtendedLabel.IsVisibleProperty, new Binding("HasNoElroNiaContacts"));

                var addContactButton = new Button()
                {
                    Style = (Style)Application.Current.Resources["FlatButtonStyle"],
                    Text = AppResources.AddFriend,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                };
                addContactButton.SetBinding(Button.IsVisibleProperty, new Binding("HasNoElroNiaContacts"));
                addContactButton.Clicked += AddContactsButton_Clicked;

                var inviteContactsButton = new Button()
                {
                    Style = (Style)Application.Current.Resources["FlatButtonStyle"],
                    Text = AppResources.InviteContactsPageTitle,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                };
                inviteContactsButton.SetBinding(Button.IsVisibleProperty, new Binding("HasNoElroNiaContacts"));
                inviteContactsButton.Clicked += InviteContactsButton_Clicked;

                // The title label is added first, so it sits above the message and the two
                // buttons.
                if (_isModal)
                {
                    var titleLabel = new ExtendedLabel()
                    {
                        FontSize = (double)Xamarin.Forms.Application.Current.Resources["ListItemTextSize"],
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        Text = AppResources.NewChatToolbarTitle,
                    };

                    mainContainer.Children.Add(titleLabel);
                }

                mainContainer.Children.Add(noContactsLabel);
                mainContainer.Children.Add(addContactButton);
                mainContainer.Children.Add(inviteContactsButton);

                return mainContainer;
            }
            catch (Exception ex)
            {
               LogManager.Instance.Log("SelectNewChatPage - GetNoFriendsContainer ERROR: " + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Replaces this page with an InviteContactsPage, using PopModalThenPush in modal mode and
        /// PopThenPush when pushed. An exception here leaves _isClosing true, so later taps and
        /// clicks on this page are ignored.
        /// </summary>
        private void InviteContactsButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!_isClosing)
                {
                    _isClosing = true;

                    if (_isModal)
                        App.PopModalThenPush(new InviteContactsPage(false));
                    else
                        App.PopThenPush(new InviteContactsPage(false));
                }
            }
            catch (Exception ex)
            {
               LogManager.Instance.Log("SelectNewChatPage - InviteContactsButton_Clicked ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Follows the same pattern as the invite button but leads to an AddContactPage, and a
        /// failure here also leaves _isClosing true.
        /// </summary>
        private void AddContactsButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!_isClosing)
                {
                    _isClosing = true;

                    if (_isModal)
                        App.PopModalThenPush(new AddContactPage());
                    else
                        App.PopThenPush(new AddContactPage());
                }
            }
            catch (Exception ex)
            {
               LogManager.Instance.Log("SelectNewChatPage - AddContactsButton_Clicked ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Uses e.Item rather than SelectedItem. If the item is not a ElroniaContact, null is
        /// passed on as is.
        /// </summary>
        private void ContactsList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // With two quick taps, for example, the first sets _isClosing and opens the chat,
                // and the second finds the flag true and does nothing.
                if (!_isClosing)
                {
                    _isClosing = true;
                    var tappedContact = e.Item as ElroniaContact;
                    ((ListView)sender).SelectedItem = null;
                    // The view model gets _isModal along with the contact, so it learns how this
                    // page was shown.
                    _viewModel.EnterChatRoomWithContact(tappedContact, _isModal);
                }
            }
            catch (Exception ex)
            {
               LogManager.Instance.Log("SelectNewChatPage - ContactsList_ItemTapped ERROR: " + ex.ToString());
                // Clearing the flag after a failure lets the user tap another contact.
                _isClosing = false;
            }
        }
        /// <summary>
        /// Closes the page the same way it was shown: PopModalAsync in modal mode, PopAsync when
        /// pushed, both through the app MainPage's Navigation. Because the method is async void, an
        /// exception from the awaited pop cannot reach the event's caller, so the catch here is
        /// where it is handled.
        /// </summary>
        private async void CancelButton_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                if (!_isClosing)
                {
                    _isClosing = true;

                    if (_isModal)
                        await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
                    else
                        await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
               LogManager.Instance.Log("SelectNewChatPage - CancelButton_Clicked ERROR: " + ex.ToString());
                // Resetting the flag lets Cancel be tried again after a pop fails.
                _isClosing = false;
            }
        }
    }
}
