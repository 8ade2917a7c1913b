/*
 * Builds the contact invitation screen in code. It shows a list of contacts with checkboxes bound
 * to the view model's ContactList, plus an Invite toolbar item bound to InviteButtonCommand.
 * During registration, a Skip button above the list leads to the main page after confirmation.
 * Otherwise a two-column grid holds a select/deselect-all toggle and a button that opens a mail
 * draft to every contact with an email. Checkbox changes and row taps both report the contact and
 * its new state to the view model through SelectContact. The binding context is set before the
 * toolbar and layout are built, so their bindings resolve against the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elronia.CustomRenderers;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Elronia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using CheckBox = Elronia.CustomRenderers.CheckBox;


namespace Elronia.Views
{
    public partial class InviteContactsPage : ContentPage
    {
        #region Private Helpers

        /// <summary>
        /// Binding context of the whole page; created in the constructor before any layout.
        /// </summary>
        private InviteContactsViewModel _inviteContactsViewModel;
        private ExtendedListView _inviteableContactList;
        /// <summary>
        /// Chooses between the Skip layout and the select-all/email layout, and drops the iOS
        /// navigation padding while registering.
        /// </summary>
        private bool _isDuringRegistration;
        /// <summary>
        /// Set on the first appearance; every later appearance returns early without doing
        /// anything.
        /// </summary>
        private bool _didAppear;

        #endregion

        public InviteContactsPage(bool isDuringRegistration)
        {
            InitializeComponent();

            this._isDuringRegistration = isDuringRegistration;

            this._inviteContactsViewModel = new InviteContactsViewModel(isDuringRegistration);
            BindingContext = this._inviteContactsViewModel;

            Title = AppResources.InviteContactsPageTitle;

            CreateToolbarItems();
            CreateLayout();
        }

        protected override void OnAppearing()
        {
            if (this._didAppear)
            {
                return;
            }
            this._didAppear = true;
        }

        private void CreateLayout()
        {
            // Padding is App.iOSNavPagePadding only on iOS outside registration, and zero
            // everywhere else.
            StackLayout rootStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Margin = 0,
                Padding = Device.RuntimePlatform == Device.iOS && !this._isDuringRegistration ? App.iOSNavPagePadding : 0,
            };

            // "#00FFFFFF" has alpha 00 in the ARGB hex format, so the button background is fully
            // transparent and only the brand-colored text shows.
            ExtendedButton skipButton = new ExtendedButton
            {
                Style = (Style)Application.Current.Resources["ButtonStyle"],
                BackgroundColor = Color.FromHex("#00FFFFFF"),
                TextColor = (Color)Application.Current.Resources["BrandColor"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = AppResources.Skip,
                Margin = new Thickness(12d, 8d, 12d, 0d),
                Elevation = 0d
            };
            skipButton.Clicked += SkipPage;

            // With RecycleElement, cells are reused, so each row's content comes only from the
            // bindings set in GetListDataTemplate.
            _inviteableContactList = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
            {
                ItemTemplate = GetListDataTemplate(),
                BackgroundColor = Color.FromHex("#00FFFFFF"),
                DragBackground = Color.FromHex("#00FFFFFF"),
                PlaceholderBackground = Color.FromHex("#00FFFFFF"),
                PointerOverBackground = Color.FromHex("#00FFFFFF"),
                PressedBackground = Color.FromHex("#00FFFFFF"),
                SelectedBackground = Color.FromHex("#00FFFFFF"),
                SelectedPointerOverBackground = Color.FromHex("#00FFFFFF"),
                SelectedPressedBackground = Color.FromHex("#00FFFFFF"),
                IsPullToRefreshEnabled = false,
                SeparatorColor = (Color)Application.Current.Resources["SeparatorColor"],
                HasUnevenRows = true,
            };
            // ItemSelected serves as a tap handler; the handler clears SelectedItem afterwards, so
            // tapping the same row again fires again.
            _inviteableContactList.ItemSelected += OnContactListItemTapped;

            // Resolves ContactList by name on the binding context, the InviteContactsViewModel.
            _inviteableContactList.SetBinding(ListView.ItemsSourceProperty, "ContactList");

            if (Device.RuntimePlatform == Device.Android)
            {
                _inviteableContactList.SeparatorVisibility = SeparatorVisibility.None;
            }

            if (this._isDuringRegistration)
            {
                rootStackLayout.Children.Add(skipButton);
            }
            else
            {
                // A snapshot of contacts with a non-blank ContactBookEmail, taken once when the
                // layout is built; the email button keeps this list.
                var contactsWithEmail = _inviteContactsViewModel.ContactList.Where(x => !string.IsNullOrWhiteSpace(x.Contact.ContactBookEmail)).ToList();
                // Android and UWP share one case, and iOS builds the same grid: one auto-height
                // row, two equal star columns, select-all in column 0 and invite-by-email in
                // column 1.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                    case Device.UWP:
                        Grid androidButtonGrid = new Grid
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Margin = 0,
                            Padding = 0,
                            RowSpacing = 0,
                            ColumnSpacing = 0,
                            RowDefinitions =
                            {
                                new RowDefinition {Height = GridLength.Auto},
                            },

                            ColumnDefinitions =
                            {
                                new ColumnDefinition {Width = GridLength.Star},
                                new ColumnDefinition {Width = GridLength.Star},
                            },
                        };
                        androidButtonGrid.Children.Add(GetSelectAllContactButton(), 0, 0);
                        androidButtonGrid.Children.Add(GetInviteByEmailButton(contactsWithEmail), 1, 0);
                        rootStackLayout.Children.Add(androidButtonGrid);

                        break;
                    case Device.iOS:
                        Grid iosButtonGrid = new Grid
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Margin = 0,
                            Padding = 0,
                            RowSpacing = 0,
                            ColumnSpacing = 0,
                            RowDefinitions =
                            {
                                new RowDefinition {Height = GridLength.Auto},
                            },

                            ColumnDefinitions =
                            {
                                new ColumnDefinition {Width = GridLength.Star},
                                new ColumnDefinition {Width = GridLength.Star},
                            },
                        };
                        iosButtonGrid.Children.Add(GetSelectAllContactButton(), 0, 0);
                        iosButtonGrid.Children.Add(GetInviteByEmailButton(contactsWithEmail), 1, 0);
                        rootStackLayout.Children.Add(iosButtonGrid);

                        break;
                }
            }

            // Added last, so the list sits below the Skip button or the button grid.
            rootStackLayout.Children.Add(_inviteableContactList);

            this.Content = rootStackLayout;
            if (!_isDuringRegistration)
            {
                // The footer is set only outside registration, after Content has been assigned.
                SetListFooter();
            }
        }

        /// <summary>
        /// The toggle state lives in the local selectAll captured by the click handler, so each
        /// button keeps its own state. Creating the button also selects every contact, so the page
        /// starts fully selected and the button reads Deselect All.
        /// </summary>
        private ExtendedButton GetSelectAllContactButton()
        {
            bool selectAll = true;
            ExtendedButton button = new ExtendedButton
            {
                Style = (Style)Application.Current.Resources["FlatButtonStyle"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = AppResources.DeselectAll,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0d, 4d) : new Thickness(8d),
            };
            _inviteContactsViewModel.SelectAllContacts();
            // Trace: the first click sees selectAll true, unselects everything, shows Select All
            // and stores false; the second click selects everything, shows Deselect All and stores
            // true.
            button.Clicked += (s, e) =>
            {
                try
                {
                    if (!selectAll)
                    {
                        // select all 
                        _inviteContactsViewModel.SelectAllContacts();
                        button.Text = AppResources.DeselectAll;
                        selectAll = true;
                    }
                    else
                    {
                        // deselect all
                        _inviteContactsViewModel.UnSelectAllContacts();
                        button.Text = AppResources.SelectAll;
                        selectAll = false;
                    }
                }
                catch (Exception exception)
                {
                    LogManager.Instance.Log("InviteContactsPage - SelectAllContactButton Click ERROR: " + exception.Message);
                }
            };
            return button;
        }

        /// <summary>
        /// Joins the addresses with commas and no leading separator: for contacts with emails A and
        /// B the text is "A,B", and an empty list gives an empty string. The text is built once,
        /// when the button is created.
        /// </summary>
        private ExtendedButton GetInviteByEmailButton(List<InviteModelTemplate> contactsWithEmail)
        {
            StringBuilder emails = new StringBuilder();
            foreach (var contact in contactsWithEmail)
            {
                if (emails.Length == 0)
                {
                    emails.Append(contact.Contact.ContactBookEmail);
                }
                else
                {
                    emails.Append(",").Append(contact.Contact.ContactBookEmail);
                }
            }
            ExtendedButton button = new ExtendedButton
            {
                Style = (Style)Application.Current.Resources["FlatButtonStyle"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = AppResources.InviteByEmail,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0d, 4d) : new Thickness(8d),
            };
            button.Clicked += (s, e) =>
            {
                try
                {
                    // Addresses go into bcc as they are; the subject is formatted with the user's
                    // display name, and both subject and body are URI-escaped. Any exception from
                    // building or opening the URI is discarded.
                    Device.OpenUri(new Uri(string.Format("mailto:?bcc={0}&subject={1}&body={2}", emails.ToString(),
                    Uri.EscapeDataString(string.Format(AppResources.InviteToElroNiaEmailSubject, App.User.DisplayName)),
                    Uri.EscapeDataString(AppResources.InviteToElroNiaEmailBody))));
                }
                catch (Exception)
                {
                }
            };
            return button;
        }

        /// <summary>
        /// Hands the brand name to the platform's ISpecificPlatformFunctions implementation,
        /// obtained through DependencyService, to share.
        /// </summary>
        private ExtendedButton GetShareButton()
        {
            ExtendedButton button = new ExtendedButton
            {
                Style = (Style)Application.Current.Resources["FlatButtonStyle"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = AppResources.Share,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0d, 4d) : new Thickness(8d),
            };
            button.Clicked += (s, e) =>
            {
                DependencyService.Get<ISpecificPlatformFunctions>().Share(AppResources.BrandName);
            };
            return button;
        }

        /// <summary>
        /// One-way: the first click unselects all contacts and sets selectAll to false, so every
        /// later click does nothing.
        /// </summary>
        private ExtendedButton GetDeselectAllContactButton()
        {
            bool selectAll = true;
            ExtendedButton button = new ExtendedButton
            {
                Style = (Style)Application.Current.Resources["FlatButtonStyle"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = AppResources.DeselectAll,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0d, 4d) : new Thickness(8d),
            };
            button.Clicked += (s, e) =>
            {
                try
                {
                    if (selectAll)
                    {
                        _inviteContactsViewModel.UnSelectAllContacts();
                        selectAll = false;
                    }
                }
                catch (Exception exception)
                {
                    LogManager.Instance.Log("InviteContactsPage - DeselectAllContactButton Click ERROR: " + exception.Message);
                }
            };
            return button;
        }

        /// <summary>
        /// Each row is a horizontal stack: a checkbox bound to IsSelected and a bold label bound to
        /// Contact.DisplayName, both resolved against the row's InviteModelTemplate.
        /// </summary>
        private DataTemplate GetListDataTemplate()
        {
            return new DataTemplate(() =>
            {
                StackLayout rootLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = 0,
                    Spacing = 4,
                    Padding = 8,
                };

                CheckBox checkBox = new CheckBox
                {
                    VerticalOptions = LayoutOptions.Center,
                };
                checkBox.SetBinding(CheckBox.CheckedProperty, "IsSelected");
                checkBox.CheckedChanged += OnCheckboxChanged;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    checkBox.Margin = 4;
                }

                Label displayName = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = (double)Application.Current.Resources["ListItemTextSize"],
                };
                displayName.SetBinding(Label.TextProperty, "Contact.DisplayName");

                rootLayout.Children.Add(checkBox);
                rootLayout.Children.Add(displayName);

                return new ViewCell
                {
                    View = rootLayout,
                };
            });
        }

        private async void SetListFooter()
        {
        }

        private void CreateToolbarItems()
        {
            ToolbarItem inviteToolbarItem = new ToolbarItem
            {
                Text = AppResources.Invite,
                Priority = 0,
                Order = ToolbarItemOrder.Primary
            };
            // The command comes from the view model's InviteButtonCommand; only UWP gets an icon,
            // and other platforms show the text.
            inviteToolbarItem.SetBinding(MenuItem.CommandProperty, "InviteButtonCommand");

            if (Device.RuntimePlatform == Device.UWP)
            {
                inviteToolbarItem.Icon = new FileImageSource
                {
                    File = "images/check.png",
                };
            }
            this.ToolbarItems.Add(inviteToolbarItem);
        }

        /// <summary>
        /// The confirmation dialog opens on the application's main page. Only a Skip answer calls
        /// GotoMainPage; Cancel leaves the page as it is.
        /// </summary>
        private async void SkipPage(object sender, EventArgs e)
        {
            if (await Application.Current.MainPage.DisplayAlert("", AppResources.SkipConfirmation,
                   AppResources.Skip, AppResources.Cancel))
            {
                _inviteContactsViewModel.GotoMainPage();
            }
        }

        /// <summary>
        /// The sender's BindingContext is the row's InviteModelTemplate; its contact and the new
        /// checked state go to the view model.
        /// </summary>
        private void OnCheckboxChanged(object sender, bool isChecked)
        {
            try
            {
                var inviteModel = ((InviteModelTemplate)((CheckBox)sender).BindingContext);
                var contact = inviteModel.Contact;
                _inviteContactsViewModel.SelectContact(contact, isChecked);
            }
            catch (Exception exception)
            {
                LogManager.Instance.Log("InviteContactsPage - OnCheckboxChanged ERROR: " + exception.Message);
            }
        }

        /// <summary>
        /// Flips IsSelected on the tapped item and reports the new state. SelectedItem is reset to
        /// null after the try, even when it throws, so the row can be tapped again. That reset
        /// raises ItemSelected again with a null item, which returns early.
        /// </summary>
        private void OnContactListItemTapped(object sender, EventArgs e)
        {
            try
            {
                var inviteModel = (InviteModelTemplate)((ListView)sender).SelectedItem;
                if (inviteModel == null)
                {
                    return;
                }
                inviteModel.IsSelected = !inviteModel.IsSelected;
                _inviteContactsViewModel.SelectContact(inviteModel.Contact, inviteModel.IsSelected);
            }
            catch (Exception exception)
            {
                LogManager.Instance.Log("InviteContactsPage - OnContactListItemTapped ERROR: " + exception.Message);
            }
            ((ListView)sender).SelectedItem = null;
        }
    }
}
