/*
 * Shows one chat room in a web view and routes the chat through its view model. On the page's
 * first appearance only, it builds a web view from embedded HTML and wires it both ways: the view
 * model gets the web view's JavaScript evaluator, and messages posted from the page's scripts
 * reach the view model's handler. It then adds toolbar items for the kind of room and starts
 * loading the chat. Title and subtitle stay bound to the view model, and the toolbar handlers open
 * contact or group info pages or a people-nearby action sheet.
 */
using System;
using System.IO;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Elronia.CustomRenderers;
using Elronia.ViewModels;
using Elronia.Models;
using Acr.UserDialogs;
using Elronia.Resx;
using Elronia.Managers;
using Elronia.ValueConverters;

using Elronia.Interfaces;
using Elronia;

using Xamarin.Essentials;
using Plugin.Media;

namespace Elronia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatWebViewPage : ExtendedContentPage
    {
        /// <summary>
        /// Set on the first OnAppearing so that layout, toolbar items and the chat load run once
        /// per page instance, not again each time the page reappears after navigating back.
        /// </summary>
        bool _didPageLoad;
		CustomWebView _webView;
        ChatWebViewViewModel _viewModel;

        /// <summary>
        /// The room goes into a new view model that becomes the binding context, so Title and
        /// Subtitle follow its properties of those names.
        /// </summary>
        public ChatWebViewPage(ChatRoom chatRoom)
        {
            InitializeComponent();
            _didPageLoad = false;
            Subtitle = " ";
            NavigationPage.SetBackButtonTitle(this, AppResources.Back);
            _viewModel = new ChatWebViewViewModel(chatRoom);
            this.BindingContext = _viewModel;
            this.SetBinding(TitleProperty, "Title");
            this.SetBinding(SubtitleProperty, "Subtitle");
		}

        protected override void OnAppearing()
        {
            try
            {
                // True only on the first pass. It gates LoadChat so that it runs after
                // CreateLayout has handed the view model the JavaScript evaluator.
                bool didSetTitle = false;
                if (!_didPageLoad)
                {
                    _didPageLoad = true;
                    didSetTitle = true;

                    CreateLayout();
                    // A room flagged as group chat takes the group buttons even if it is also a
                    // people-nearby room. A room with neither flag gets the single-chat profile
                    // button.
                    if (_viewModel.ChatRoom.IsGroupChat)
                        CreateGroupChatAppBarButtons();
                    else if (_viewModel.ChatRoom.IsPeopleNearbyGroupChatRoom)
                        CreatePeopleNearbyAppBarButtons();
                    else
                        CreateSingleChatAppBarButtons();
                }

                // Unlike the setup above, the group title is recomputed on every appearance.
                if (_viewModel.ChatRoom.IsGroupChat)
                    _viewModel.OnUpdatePageTitle(this, null);

                if (didSetTitle)
                    _viewModel.LoadChat();

            }
            catch (Exception error)
            {
                // _didPageLoad is already true here, so setup that failed part way is not retried
                // on later appearances.
                LogManager.Instance.Log("ChatWebViewpage - OnAppearing ERROR: " + error.ToString());
            }
        }

        private void CreateLayout()
        {
            try
            {
                string js;
                var assembly = typeof(ChatWebViewPage).GetTypeInfo().Assembly;
                // If no embedded resource has this exact name, the stream is null and the
                // StreamReader constructor throws. The catch below then leaves the page without
                // content.
                using (Stream stream = assembly.GetManifestResourceStream("Vellaren.chatpage.html"))
                using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
                {
                    js = reader.ReadToEnd();
                }

                var htmlWebViewSource = new HtmlWebViewSource();
                // The base URL from the platform's IFileIO service is what relative paths inside
                // the HTML resolve against.
                htmlWebViewSource.BaseUrl = DependencyService.Get<IFileIO>().GetBaseUrl();
                htmlWebViewSource.Html = js;

                _webView = new CustomWebView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HtmlSource = htmlWebViewSource
                };

                // This must happen before LoadChat in OnAppearing, because it gives the view model
                // its way to run script inside the page.
                _viewModel.SetEvaluateJavascriptMethod(_webView.EvaluateJavaScriptAsync);

                // Subscribed only once, since CreateLayout runs only on the first appearance.
                _webView.MessagePosted += new EventHandler<Elronia.Models.EventArgs.CustomWebViewJSEventArgs>(_viewModel.HandleMessagePosted);

                this.Content = _webView;
            }
            catch (Exception error)
            {
                LogManager.Instance.Log("ChatWebViewPage - CreateLayout ERROR: " + error.ToString());
            }
        }

        void CreateSingleChatAppBarButtons()
        {
            ToolbarItem viewProfileButtonItem = new ToolbarItem
            {
                Text = AppResources.ViewProfile,
                Priority = 0,
                Order = ToolbarItemOrder.Primary
            };
            viewProfileButtonItem.Clicked += OnViewSingleChatInfoButtonClicked;
            // On any platform other than these three, the button keeps only its text, with no
            // icon.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    viewProfileButtonItem.Icon = (FileImageSource)ImageSource.FromFile("ic_person.png");
                    break;
                case Device.iOS:
                    viewProfileButtonItem.Icon = (FileImageSource)ImageSource.FromFile("images/info.png");
                    break;
                case Device.UWP:
                    viewProfileButtonItem.Icon = (FileImageSource)ImageSource.FromFile("images/info.png");
                    break;
            }

            this.ToolbarItems.Add(viewProfileButtonItem);
        }

        void CreatePeopleNearbyAppBarButtons()
        {
            ToolbarItem peopleNearbyToolbarItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Text = AppResources.ChatInfo
            };
            // The icon follows IsChattingWithPeopleNearby on the binding context, turned into an
            // image by the converter, so it changes when chatting nearby starts or stops.
            peopleNearbyToolbarItem.SetBinding(MenuItem.IconProperty, new Binding("GroupChatManagerReference.IsChattingWithPeopleNearby", converter: new PeopleNearbyChatToolbarIconConverter()));
            peopleNearbyToolbarItem.Clicked += new EventHandler(OnPeopleNearbyToolbarButtonClicked);
            this.ToolbarItems.Add(peopleNearbyToolbarItem);
        }

        void CreateGroupChatAppBarButtons()
        {
            ToolbarItem groupChatInfoItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Text = AppResources.ChatInfo
            };
            groupChatInfoItem.Clicked += OnViewGroupChatInfoButtonClicked;
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    groupChatInfoItem.Icon = (FileImageSource)ImageSource.FromFile("ic_info.png");
                    break;
                case Device.iOS:
                    groupChatInfoItem.Icon = (FileImageSource)ImageSource.FromFile("images/info.png");
                    break;
                case Device.UWP:
                    groupChatInfoItem.Icon = (FileImageSource)ImageSource.FromFile("images/info.png");
                    break;
            }

            this.ToolbarItems.Add(groupChatInfoItem);
        }

        async void OnViewSingleChatInfoButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // An existing contact is passed with true as the second argument. A contact built
                // from the room is passed with false. If neither is available, nothing opens.
                var contact = _viewModel.ChatRoomContact;
                if (contact == null)
                {
                    contact = FriendManager.Instance.CreateContactFromChatRoom(_viewModel.ChatRoom);
                    if (contact != null)
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new ContactInfoPage(contact, false, true, false, _viewModel.ChatRoom.id));
                    }
                }
                else
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new ContactInfoPage(contact, true, true, false, _viewModel.ChatRoom.id));
                }
            }
            catch (Exception error)
            {
                LogManager.Instance.Log("ChatPage - ViewProfileCommand error: " + error.ToString());
                // Any failure while building or pushing the page is logged first and then reported
                // with a generic alert.
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.ViewProfileError, "OK");
            }
        }

        void OnPeopleNearbyToolbarButtonClicked(object sender, EventArgs e)
        {
            var actionSheetConfig = new ActionSheetConfig();
            actionSheetConfig.UseBottomSheet = true;
            // The sheet offers a single action chosen by the current state, stop when already
            // chatting nearby and start otherwise, plus Cancel. Exceptions from either call are
            // discarded without logging.
            if (GroupChatManager.Instance.IsChattingWithPeopleNearby)
            {
                actionSheetConfig.Add(AppResources.ClearLocation, async () =>
                {
                    try
                    {
                        await GroupChatManager.Instance.StopChattingWithPeopleNearby();
                    }
                    catch { }
                });
            }
            else
            {
                actionSheetConfig.Add(AppResources.StartChatting, async () =>
                {
                    try
                    {
                        await GroupChatManager.Instance.StartChattingWithPeopleNearby();
                    }
                    catch { }
                });
            }
            actionSheetConfig.Cancel = new ActionSheetOption(AppResources.Cancel);
            UserDialogs.Instance.ActionSheet(actionSheetConfig);
        }

        async void OnViewGroupChatInfoButtonClicked(object sender, EventArgs e)
        {
            // Opens the info page for ChatManager's current chat room rather than the view model's
            // own room.
            await Application.Current.MainPage.Navigation.PushAsync(new GroupChatInfoPage(ChatManager.Instance.CurrentChatRoom));
        }
    }
}
