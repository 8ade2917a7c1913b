/*
 * Builds the email sign-in screen in code and binds every control to one LoginViewModel, which
 * holds the username, password, button text and visibility flags. Keystrokes in either entry call
 * back into the view model to re-check the input. Tapping an address suggestion copies it into the
 * username and hides the list. Sign-in shows a busy state (a loading dialog on Android, the bound
 * indicator on iOS) and disables the button. If the device is online it runs authentication on a
 * background thread, then goes back to the main thread either to raise ChangeToEmailListShowPage
 * or to restore the button.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Connectivity;
using Elronia.CustomRenderers;
using Elronia.Managers;
using Elronia.Managers.EmailManagers;
using Elronia.Resx;
using Elronia.ViewModels;
using Elronia.ViewModels.EmailViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Views.EmailViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Created in the constructor and set as BindingContext, so every flag written here reaches
        /// the bound controls.
        /// </summary>
        LoginViewModel _loginViewModel;
        /// <summary>
        /// Raised on the main thread after a successful authentication, with null event args;
        /// subscribers choose what to show next.
        /// </summary>
        public event EventHandler ChangeToEmailListShowPage;
        BaseEntry emailName;
        public LoginPage()
        {
            // Any exception from XAML init, view-model creation or layout is logged and swallowed,
            // so the page is still constructed, possibly without content.
            try
            {
                InitializeComponent();

                _loginViewModel = new LoginViewModel(Navigation);

                BindingContext = _loginViewModel;

                // Assigns Content in code, replacing whatever the XAML set.
                CreateLayout();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("LoginPage constructor Error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Each time the page appears, resets to the same state OnListItemTapped leaves: password
        /// and button shown, suggestion list hidden.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            _loginViewModel.PasswordIsVisible = true;

            _loginViewModel.LoginButtonIsVisible = true;

            _loginViewModel.EmailAddressListIsVisible = false;
        }

        /// <summary>
        /// Entry.TextChanged fires on any change to Text, including updates pushed through the
        /// TwoWay binding, such as the username set in OnListItemTapped.
        /// </summary>
        private void EmailAddressTextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs before the check, so the check sees whatever this step leaves in the view
            // model.
            _loginViewModel.FomattedEmailDomain();

            _loginViewModel.CheckEmailAddressAndPassword();
        }

        private void PasswordTextChanged(object sender, TextChangedEventArgs e)
        {
            _loginViewModel.CheckEmailAddressAndPassword();
        }

        /// <summary>
        /// Each cell binds its label to EmailAddressItem.EmailAddress, so list items must expose
        /// that property. The font size is cast from the app resource "ListItemTextSize", and a
        /// missing key throws when a cell is created.
        /// </summary>
        DataTemplate GetDataAddressTemplate()
        {
            return new DataTemplate(() =>
            {             
                ContentView emailAddressContent = new ContentView()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,                 
                };

                Label emailAddressLabel = new Label()
                {
                    FontSize = (double)Xamarin.Forms.Application.Current.Resources["ListItemTextSize"],
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(10, 15, 0, 10)
                };
                emailAddressLabel.SetBinding(Label.TextProperty, nameof(EmailAddressItem.EmailAddress));

                emailAddressContent.Content = emailAddressLabel;

                return new ViewCell { View = emailAddressContent };
            });
        }

        /// <summary>
        /// Children are added in on-screen order: indicator, address entry, suggestion list,
        /// password, sign-in button, note label, alternate-login label. Content is assigned only at
        /// the end, so an exception partway leaves the page's previous content.
        /// </summary>
        void CreateLayout()
        {
            try
            {
                StackLayout mainLayout = new StackLayout()
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Style = (Style)Xamarin.Forms.Application.Current.Resources["RegistrationPageContainer"],
                };

                ActivityIndicator activityIndicator = new ActivityIndicator()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Color = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["BrandColorMediumLight"],
                    Margin = 0,
                    IsRunning = false
                };
                mainLayout.Children.Add(activityIndicator);

                // Visible and spinning only while IsBusy is true; sign-in sets IsBusy only on iOS,
                // so on Android this stays hidden and a dialog is used instead.
                activityIndicator.SetBinding(IsVisibleProperty, "IsBusy", BindingMode.Default, null, null);
                activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy", BindingMode.Default, null, null);

                emailName = new BaseEntry
                {
                    MaxLength = App.MAX_USERNAME_LENGTH,
                    Keyboard = Keyboard.Email,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    PlaceholderColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["EntryPlaceholderColor"],
                    Placeholder = AppResources.MailBox,
                    FontSize = 18,
                    AddClearButton = true,
                    FirstFocus = false,
                    Margin = 0,
                };
                // TwoWay, so typing updates Username and a tapped suggestion written to Username
                // shows up in the entry.
                emailName.SetBinding(Entry.TextProperty, nameof(LoginViewModel.Username), BindingMode.TwoWay);
                emailName.TextChanged += new EventHandler<TextChangedEventArgs>(EmailAddressTextChanged);
                mainLayout.Children.Add(emailName);

                Grid gridEmailList = new Grid();

                // RecycleElement reuses cells, so the template must depend only on bindings. The
                // placeholder background has zero alpha, which makes it fully transparent.
                ExtendedListView emailAddressListView = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
                {
                    PlaceholderBackground = Xamarin.Forms.Color.FromHex("#00FFFFFF"),
                    SeparatorColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["SeparatorColor"],
                    HasUnevenRows = true,
                    ItemTemplate = GetDataAddressTemplate()
                };

                // Row separators are hidden on iOS only.
                if (Xamarin.Forms.Device.RuntimePlatform.Equals("iOS"))
                {
                    emailAddressListView.SeparatorVisibility = SeparatorVisibility.None;
                }

                emailAddressListView.SetBinding(ListView.ItemsSourceProperty, nameof(LoginViewModel.EmailAddressList));
                // OnAppearing and OnListItemTapped set this flag false; the shown code never sets
                // it true.
                emailAddressListView.SetBinding(IsVisibleProperty, nameof(LoginViewModel.EmailAddressListIsVisible));
                emailAddressListView.ItemTapped += new EventHandler<ItemTappedEventArgs>(OnListItemTapped);

                gridEmailList.Children.Add(emailAddressListView, 0, 0);
                mainLayout.Children.Add(gridEmailList);

                BaseEntry passwordEntry = new BaseEntry
                {
                    MaxLength = App.MAX_USERNAME_LENGTH,
                    Keyboard = Keyboard.Default,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Placeholder = AppResources.Password,
                  
                    PlaceholderColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["EntryPlaceholderColor"],
                    FontSize = 18,
                    IsPassword = true,
                    AddClearButton = true,               
                    Margin = 0
                };
                // Entry.Text binds TwoWay by default, so the typed password still reaches the view
                // model, where TaskAsyncAuthenticEmail reads it.
                passwordEntry.SetBinding(Entry.TextProperty, nameof(LoginViewModel.Password), BindingMode.Default);
                // Once the binding resolves, it overrides the Placeholder set in the initializer.
                passwordEntry.SetBinding(Entry.PlaceholderProperty, nameof(LoginViewModel.PasswordPlaceholder));
                passwordEntry.SetBinding(IsVisibleProperty, nameof(LoginViewModel.PasswordIsVisible));
                passwordEntry.TextChanged += new EventHandler<TextChangedEventArgs>(PasswordTextChanged);
                mainLayout.Children.Add(passwordEntry);

                Button loginButton = new Button
                {
                    Text = AppResources.SignIn,
                    BackgroundColor = Xamarin.Forms.Color.FromHex(Strings.Instance.ConfirmationColor),
                    TextColor = Xamarin.Forms.Color.White
                };

                // Overrides the initial text; sign-in switches it to SigningIn, and each
                // completion path sets it back to SignIn.
                loginButton.SetBinding(Button.TextProperty, nameof(LoginViewModel.ButtonTextChange));
                // Disabled while sign-in runs, so a second tap cannot start another attempt; every
                // completion path enables it again.
                loginButton.SetBinding(Button.IsEnabledProperty, nameof(LoginViewModel.IsEnabled));
                loginButton.SetBinding(Button.IsVisibleProperty, nameof(LoginViewModel.LoginButtonIsVisible));
                loginButton.Clicked += LoginButtonClicked;
                mainLayout.Children.Add(loginButton);

                Label forgetPasswordLabel = new Label()
                {
                    IsVisible = true,
                    FontSize = 8,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                // The binding replaces the IsVisible = true set in the initializer.
                forgetPasswordLabel.SetBinding(IsVisibleProperty, nameof(LoginViewModel.LabelLoginNoteIsVisible));
                forgetPasswordLabel.SetBinding(Label.TextProperty, nameof(LoginViewModel.LabelLoginNoteText));
                mainLayout.Children.Add(forgetPasswordLabel);

                Label provideAccountLabel = new Label()
                {
                    IsVisible = false,
                    TextColor = Xamarin.Forms.Color.FromHex(Strings.Instance.ConfirmationColor),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                provideAccountLabel.SetBinding(IsVisibleProperty, nameof(LoginViewModel.OtherLoginLabelIsVisible));
                provideAccountLabel.SetBinding(Label.TextProperty, nameof(LoginViewModel.OtherLoginLabelText));

                TapGestureRecognizer tap = new TapGestureRecognizer();
                // The lambda is async, so exceptions from OtherLoginEvent are not caught by
                // CreateLayout's try/catch.
                tap.Tapped += async (s, e) =>
                {
                    await _loginViewModel.OtherLoginEvent();
                };
                provideAccountLabel.GestureRecognizers.Add(tap);
                mainLayout.Children.Add(provideAccountLabel);


                Content = mainLayout;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("LoginPage CreatLayout Error:" + ex.ToString());
            }
        }

        private void OnListItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Selection is cleared so the row does not stay highlighted.
            try
            {
                ((ListView)sender).SelectedItem = null;

                // The as cast yields null for any other item type; the next line would then throw,
                // and the catch logs it.
                EmailAddressItem emailAddress = e.Item as EmailAddressItem;
                // Through the TwoWay binding this updates the entry and fires
                // EmailAddressTextChanged again.
                _loginViewModel.Username = emailAddress.EmailAddress;
                // Replaces the suggestions with a new empty collection instead of clearing the
                // existing one.
                _loginViewModel.EmailAddressList = new System.Collections.ObjectModel.ObservableCollection<EmailAddressItem>();
                _loginViewModel.EmailAddressListIsVisible = false;
                _loginViewModel.PasswordIsVisible = true;
                _loginViewModel.LoginButtonIsVisible = true;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("LoginPage OnListItemTapped Error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Order: show the busy state, disable the button, then either start authentication or undo
        /// the busy state when offline.
        /// </summary>
        void LoginButtonClicked(object sender, EventArgs e)
        {
            try
            {
                
                // Android uses a modal loading dialog with a black mask; iOS uses the bound
                // ActivityIndicator through IsBusy.
                if (Xamarin.Forms.Device.RuntimePlatform.Equals("Android"))
                {
                    UserDialogs.Instance.ShowLoading(AppResources.PleaseWaitWithEllipsis, MaskType.Black);
                }
                else if (Xamarin.Forms.Device.RuntimePlatform.Equals("iOS"))
                {
                    _loginViewModel.IsBusy = true;
                }

                _loginViewModel.IsEnabled = false;
                _loginViewModel.ButtonTextChange = AppResources.SigningIn;

                // Connectivity is checked once, before authentication starts.
                if (CrossConnectivity.Current.IsConnected)
                {              
                    // Not awaited: this returns at once and the result arrives later on the main
                    // thread.
                    TaskAsyncAuthenticEmail();
                }
                else
                {
                    if (Xamarin.Forms.Device.RuntimePlatform.Equals("Android"))
                    {
                        UserDialogs.Instance.HideLoading();
                    }
                    else if (Xamarin.Forms.Device.RuntimePlatform.Equals("iOS"))
                    {
                        _loginViewModel.IsBusy = false;
                    }

                    // The offline path shows a toast with duration 2.5 and restores the button
                    // immediately.
                    DeviceControlManager.Instance.ShowToast(AppResources.NoInternetConnection, 2.5);
                    _loginViewModel.IsEnabled = true;
                    _loginViewModel.ButtonTextChange = AppResources.SignIn;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("LoginPage - ExecuteButtonClicked Error:" + ex.ToString());
            }
        }

        /// <summary>
        /// ExecuteAuthoUser runs synchronously on a thread-pool thread, and its bool result picks
        /// the branch. All UI and view-model updates are marshalled with BeginInvokeOnMainThread
        /// because bound controls must change on the UI thread. Exceptions inside Task.Run are not
        /// seen by LoginButtonClicked's try/catch.
        /// </summary>
        public void TaskAsyncAuthenticEmail()
        {
            Task.Run(() =>
            {
                // Username and Password are read from the background thread at the moment it
                // starts.
                if (EmailMessageManager.Instance.ExecuteAuthoUser(_loginViewModel.Username, _loginViewModel.Password, Navigation))
                {
                   
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (Xamarin.Forms.Device.RuntimePlatform.Equals("iOS"))
                        {
                            _loginViewModel.IsBusy = false;
                        }

                        _loginViewModel.IsEnabled = true;
                        _loginViewModel.ButtonTextChange = AppResources.SignIn;
                        // The static IsSigning flag is set before the event, so subscribers
                        // already see it as true.
                        CredentialViewModel.IsSigning = true;                  
                        // Does nothing when no handler is attached.
                        ChangeToEmailListShowPage?.Invoke(this, null);
                    });                 
                }
                else
                {                  
                    // Failure path: restores the button without showing any message from this
                    // page.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (Device.RuntimePlatform.Equals("Android"))
                        {
                            UserDialogs.Instance.HideLoading();
                        }
                        else if (Device.RuntimePlatform.Equals("iOS"))
                        {
                            _loginViewModel.IsBusy = false;
                        }                      
                        _loginViewModel.IsEnabled = true;
                        _loginViewModel.ButtonTextChange = AppResources.SignIn;
                    });
                }
            });
        }
    }
}
