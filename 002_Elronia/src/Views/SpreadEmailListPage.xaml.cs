/*
 * Shows a chat room's emails as a scrolling list. A tapped email opens in a web view page, and
 * older emails load when the last row scrolls into view. The constructor builds the view model,
 * starts loading emails and binds the page title properties. The visual tree is built only on the
 * first OnAppearing, so every field holding a control stays null until then. When the address is
 * unverified and no emails are present at that point, a row above the list lets the user switch an
 * email entry between Edit and Save modes. Handlers share state through the view model, such as
 * the unread count and the busy flag.
 */
using System;
using Xamarin.Forms;
using Elronia.Managers;
using Elronia.ViewModels;
using Elronia.Templates;
using Elronia.Resx;
using Elronia.CustomRenderers;
using Elronia.Models;
using System.Linq;

namespace Elronia.Views
{
	public partial class SpreadEmailListPage : ExtendedContentPage
    {
        /// <summary>
        /// Binding context for the page and the source of the list's items, title, subtitle, footer
        /// text and busy flag.
        /// </summary>
        SpreadEmailListViewModel _spreadEmailListViewModel;

        /// <summary>
        /// Created only by CreateSetEmailContainer, so it stays null whenever that row is not
        /// shown.
        /// </summary>
        BaseEntry _emailEntry;
        ExtendedButton _saveButton;

        /// <summary>
        /// Null until CreateLayout runs on the first OnAppearing, which is why OnAppearing checks
        /// it before re-enabling it.
        /// </summary>
        ExtendedListView _emailListView;

        /// <summary>
        /// Set on the first OnAppearing so CreateLayout runs once; later appearances, such as
        /// returning from a web view page, reuse the existing controls.
        /// </summary>
        bool _didPageLoad;
        
		public SpreadEmailListPage (ChatRoom chatRoom)
		{
			InitializeComponent();

            _spreadEmailListViewModel = new SpreadEmailListViewModel(chatRoom);

            // Loading starts before BindingContext is set, and CreateLayout later reads
            // EmailCollection.Count to decide whether to show the set-email row.
            _spreadEmailListViewModel.LoadEmails();

            BindingContext = _spreadEmailListViewModel;

            // BINDINGS

            this.SetBinding(TitleProperty, new Binding("Title"));

            this.SetBinding(SubtitleProperty, new Binding("Subtitle"));

            this.SetBinding(HasLargeTitleProperty, new Binding("HasLargeTitle"));
        }

        //------------------------------
        #region Load
        //------------------------------

        protected override void OnAppearing()
        {
            LogManager.Instance.Log("EmailListPage - ONAPPEARING");

            if (!_didPageLoad)
            {
                _didPageLoad = true;

                CreateLayout();
            }

            // You must reenable the list when you return to the page.
            // Because it MUST be disabled when you tap on a cell.
            if (_emailListView != null && _emailListView.IsEnabled == false)
            {
                _emailListView.IsEnabled = true;
            }

            // Update dynamic content upon appearing.
            _spreadEmailListViewModel.UpdateTitle();
            // Called on every appearance, not only the first, so the bound title and subtitle are
            // recomputed each time the user comes back to the page.
            _spreadEmailListViewModel.UpdateSubtitle();
        }


        private void CreateLayout()
        {
            // Root layout; on iOS it is padded 64 at the top and App.iOSBottomHeight at the
            // bottom, while other platforms get zero padding.
            var stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Padding = Device.RuntimePlatform == "iOS" ? new Thickness(0, 64, 0, App.iOSBottomHeight) : 0,
                Spacing = 0
            };

            // RecycleElement reuses cells as rows scroll, so each cell must take its content from
            // bindings rather than from state set once at creation.
            _emailListView = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
            {
                PlaceholderBackground = Color.FromHex("#00FFFFFF"),
                HasUnevenRows = true,
                Footer = CreateEmailListFooter()
            };

            _emailListView.SetBinding(ListView.ItemsSourceProperty, new Binding("EmailCollection"));
            _emailListView.ItemTapped += OnEmailListViewCellTapped;
            _emailListView.ItemAppearing += OnEmailListViewItemAppearing;

            // Each cell receives binding paths relative to its row item; OnEmailListViewCellTapped
            // reads the same EmailResult and Message members, so renaming them affects both.
            _emailListView.ItemTemplate = new DataTemplate(() =>
            {
                return new SpreadEmailListViewCell(
                    "From",
                    "EmailResult.campaign_subject",
                    "Message.TimeStamp",
                    "Message.HasBeenRead");
            });

            // Android and UWP bind pull-to-refresh state to AreEmailsRefreshing and hide
            // separators; iOS only gets a themed separator color.
            switch (Device.RuntimePlatform)
            {
                case "Android":
                case "UWP":
                {
                    _emailListView.SetBinding(ListView.IsRefreshingProperty, new Binding("AreEmailsRefreshing"));

                    _emailListView.SeparatorVisibility = SeparatorVisibility.None;

                    break;
                }

                case "iOS":
                {
                    _emailListView.SeparatorColor = (Color)Application.Current.Resources["SeparatorColor"];

                    break;
                }
            }

            // The set-email row is added only when the address is unverified and no emails are
            // loaded at this moment; because CreateLayout runs once, the row is never added or
            // removed afterwards.
            if (EmailManager.Instance.SpreadEmailVerificationStatus != SpreadEmailStatus.Verified && _spreadEmailListViewModel.EmailCollection.Count == 0)
            {
                stackLayout.Children.Add(CreateSetEmailContainer());
            }

            stackLayout.Children.Add(_emailListView);

            Content = stackLayout;
        }

        /// <summary>
        /// Builds the list footer: a bold, centered label bound to FooterText with an activity
        /// indicator beneath it.
        /// </summary>
        StackLayout CreateEmailListFooter()
        {
            var stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 4
            };

            var footerLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 11,
                FontAttributes = FontAttributes.Bold
            };

            // Source is set explicitly to the view model already assigned in the constructor, so
            // the label reads FooterText whatever binding context the footer gets inside the list.
            footerLabel.SetBinding(Label.TextProperty, new Binding { Source = BindingContext, Path = "FooterText" });

            var activityIndicator = CommonTemplates.GetActivityIndicator(true, true);

            // FORMATTING
            switch (Device.RuntimePlatform)
            {
                // Android and iOS differ only in margin and vertical padding; the default branch,
                // which covers UWP, leaves the label's text color unset.
                case "Android":
                {
                    stackLayout.Margin = new Thickness(0, 0, 0, 8);
                    stackLayout.Padding = new Thickness(8, 16, 8, 16);

                    footerLabel.TextColor = Color.FromHex(Strings.Instance.SmallDetailTextColor);
                    
                    break;
                }

                case "iOS":
                {
                    stackLayout.Margin = new Thickness(0, 0, 0, 4);
                    stackLayout.Padding = new Thickness(8, 32, 8, 32);

                    footerLabel.TextColor = Color.FromHex(Strings.Instance.SmallDetailTextColor);
                    
                    break;
                }

                case "UWP":
                default:
                {
                    stackLayout.Margin = new Thickness(0, 0, 0, 4);
                    stackLayout.Padding = new Thickness(8, 16, 8, 16);

                    break;
                }
            }

            stackLayout.Children.Add(footerLabel);
            stackLayout.Children.Add(activityIndicator);

            return stackLayout;
        }


        /// <summary>
        /// Builds a horizontal row with an initially disabled email entry and a button labeled
        /// Edit; OnSaveButtonClicked uses the button's text to tell which mode it is in.
        /// </summary>
        private StackLayout CreateSetEmailContainer()
        {
            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = 8,
                Padding = 0,
                Spacing = 0
            };

            _emailEntry = new BaseEntry
            {
                Keyboard = Keyboard.Email,
                MaxLength = 50,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IsEnabled = false
            };

            // The two-way binding writes edits straight into the view model's Email property,
            // separately from the Save step that calls SaveEmail.
            _emailEntry.SetBinding(Entry.TextProperty, new Binding("Email", BindingMode.TwoWay));

            // MaxLength is also set to 50, and OnEmailTextChanged truncates anything longer.
            _emailEntry.TextChanged += OnEmailTextChanged;

            _saveButton = new ExtendedButton
            {
                Text = AppResources.Edit,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Style = (Style)Application.Current.Resources["FlatButtonStyle"]
            };
            _saveButton.Clicked += OnSaveButtonClicked;

            if (Device.RuntimePlatform == "Android")
            {
                _emailEntry.Placeholder = AppResources.Email;
                _emailEntry.PlaceholderColor = Color.FromHex(Strings.Instance.EntryPlaceholderColor);
            }

            else if (Device.RuntimePlatform == "iOS")
            {
                // We do this because Xamarin don't support Placeholder Colors on iOS.
                if (string.IsNullOrWhiteSpace(App.User.Email))
                {
                    // Only wired when the user has no stored address, so an entry already showing
                    // an address is not overwritten with placeholder text.
                    SetUpEmailEntryFocusedAndUnfocusedEvents_iOS(_emailEntry);
                }

                // This must be placed AFTER it assumes that the _emailEntry is still empty
                _emailEntry.HasBorder = false;
            }

            else if (Device.RuntimePlatform == "UWP")
            {
                _emailEntry.Placeholder = AppResources.Email;
                _emailEntry.PlaceholderColor = Color.FromHex(Strings.Instance.EntryPlaceholderColor);
            }

            stackLayout.Children.Add(_emailEntry);
            stackLayout.Children.Add(_saveButton);

            return stackLayout;
        }


        /// <summary>
        /// Emulates a placeholder by copying Placeholder into Text with the placeholder color,
        /// clearing it to black text on focus, and restoring it on unfocus when the entry is left
        /// empty.
        /// </summary>
        private void SetUpEmailEntryFocusedAndUnfocusedEvents_iOS(BaseEntry emailEntry)
        {
            if (string.IsNullOrWhiteSpace(emailEntry.Text))
            {
                emailEntry.Text = emailEntry.Placeholder;
                emailEntry.TextColor = emailEntry.PlaceholderColor;
            }

            emailEntry.Focused += (object s, FocusEventArgs e) =>
            {
                if (emailEntry.Text == emailEntry.Placeholder)
                {
                    emailEntry.Text = "";
                    emailEntry.TextColor = Color.Black;
                }
            };

            emailEntry.Unfocused += (object s, FocusEventArgs e) =>
            {
                if (string.IsNullOrEmpty(emailEntry.Text))
                {
                    emailEntry.Text = emailEntry.Placeholder;
                    emailEntry.TextColor = emailEntry.PlaceholderColor;
                }
            };
        }

        #endregion Load

        //------------------------------
        #region Events
        //------------------------------

        private void OnSaveButtonClicked(object sender, EventArgs e)
        {
            // The button stays disabled while the handler runs and is re-enabled at the end,
            // whichever branch ran.
            _saveButton.IsEnabled = false;

            // Mode is inferred from the button text: Edit means the entry is read-only and this
            // click unlocks it, and any other text means Save.
            if (_saveButton.Text == AppResources.Edit)
            {
                _saveButton.BackgroundColor = (Color)Application.Current.Resources["AccentColor"];
                _saveButton.TextColor = Color.White;
                _saveButton.Text = AppResources.Save;

                if (Device.RuntimePlatform == "UWP")
                {
                    _saveButton.BorderColor = (Color)Application.Current.Resources["AccentColor"];
                }

                _emailEntry.IsEnabled = true;
                _emailEntry.HasBorder = true;
            }
            else
            {
                var email = (_emailEntry.Text ?? "").Replace(" ", "");

                // An empty result is accepted alongside a valid address, so saving a blank entry
                // passes an empty string to SaveEmail; only a non-empty invalid address shows the
                // alert and leaves the entry editable.
                if (string.IsNullOrWhiteSpace(email) || EmailManager.Instance.IsEmailValid(email))
                {
                    _saveButton.BackgroundColor = Color.FromHex("#00FFFFFF");
                    _saveButton.TextColor = (Color)Application.Current.Resources["AccentColor"];
                    _saveButton.Text = AppResources.Edit;

                    if (Device.RuntimePlatform == "UWP")
                    {
                        _saveButton.BorderColor = Color.Transparent;
                    }

                    _emailEntry.IsEnabled = false;
                    _emailEntry.HasBorder = false;

                    EmailManager.Instance.SaveEmail(email, true, true, true);
                }
                else
                {
                    // The alert is posted to the main thread and not awaited, so the handler
                    // carries on and re-enables the button immediately.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert("", AppResources.InvalidEmailAddress, "OK");
                    });
                }
            }

            _saveButton.IsEnabled = true;
        }

        /// <summary>
        /// Cuts text back to MaxLength; for example, 55 characters with MaxLength 50 keeps the
        /// first 50. Setting Text raises this handler again, which then finds the length in range.
        /// When Text is null, the Length access throws and the empty catch leaves the entry
        /// unchanged.
        /// </summary>
        void OnEmailTextChanged(object sender, EventArgs e)
        {
            try
            {
                var entry = (BaseEntry)sender;

                if (entry.Text.Length > entry.MaxLength)
                {
                    entry.Text = entry.Text.Substring(0, entry.MaxLength);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the tapped email's newsletter link in a WebViewPage titled with the campaign
        /// subject; any exception in this sequence, including a failed push, ends in an error
        /// alert.
        /// </summary>
        async void OnEmailListViewCellTapped(object sender, ItemTappedEventArgs e)
        {
            if (_emailListView != null)
            {
                // Disabled to block further taps while navigating; OnAppearing re-enables it when
                // the page shows again.
                _emailListView.IsEnabled = false;
            }

            LogManager.Instance.Log("SpreadEmailListPage - OnEmailListViewCellTapped called");

            try
            {
                // Deselect the cell upon return.
                ((ListView)sender).SelectedItem = null;

                var emailItemTemplate = (EmailItemTemplate)e.Item;

                var webPageUrl = emailItemTemplate.EmailResult.newsletterLinkUrl;
                var emailSubject = emailItemTemplate.EmailResult.campaign_subject;

                // Only the first open of an unread email decrements UnreadEmailCount and saves the
                // message as read, so reopening it does not lower the count twice.
                if (emailItemTemplate.Message.HasBeenRead == false)
                {
                    _spreadEmailListViewModel.UnreadEmailCount--;
                    emailItemTemplate.Message.HasBeenRead = true;
                    App.ElroniaDB.AddMessage(emailItemTemplate.Message);
                }

                await Application.Current.MainPage.Navigation.PushAsync(new WebViewPage(webPageUrl, true, false)
                {
                    Title = emailSubject
                });
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.LoadEmailError, "OK");
            }
        }

        /// <summary>
        /// Paging trigger: when the row that appears is the last item of EmailCollection and no
        /// load is running, older emails are requested.
        /// </summary>
        void OnEmailListViewItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // IsBusy stops a second load from starting while one is running, since rows keep
            // appearing as the user scrolls.
            if (_spreadEmailListViewModel.IsBusy)
            {
                return;
            }

            var item = (EmailItemTemplate)e.Item;
            var lastItemInList = _spreadEmailListViewModel.EmailCollection.ElementAt(_spreadEmailListViewModel.EmailCollection.Count - 1);

            if (item == lastItemInList)
            {
                _spreadEmailListViewModel.LoadOlderEmails();
            }
        }

        #endregion Events
    }
}
