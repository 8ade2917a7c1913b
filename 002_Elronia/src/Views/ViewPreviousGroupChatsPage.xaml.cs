/*
 * Lists previous group chats that the user can rejoin. The page is built entirely in code and
 * bound to a view model that supplies JoinableGroupChats, ListFooterLabelText and IsBusy, and
 * whose DoneLoading event hides the loading dialog. Tapping a row locks the list and shows an
 * action sheet; choosing rejoin asks the XMPP helper whether the room exists. A 10-second timer
 * and the server reply race over the shared timerElapsed flag. A reply that arrives after the
 * timer is reported as a server error; one that arrives in time stores and joins the room and
 * removes it from the list. The timer, the reply, a cancel and any caught error each clear the
 * lock and re-enable the list.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using Elronia.ViewModels;
using Xamarin.Forms;
using Elronia.Managers;
using Elronia.Resx;
using Elronia.Models;
using Elronia.Models.EventArgs;
using Elronia.CustomRenderers;

namespace Elronia.Views
{
    public partial class ViewPreviousGroupChatsPage : ContentPage
    {
        /// <summary>
        /// Serves as the page's binding context, and is also called directly to remove a room once
        /// it has been rejoined.
        /// </summary>
        ViewPreviousGroupChatsViewModel _viewPreviousGroupChatsViewModel;
        ActivityIndicator _activityIndicator;
        ExtendedListView _list;
        /// <summary>
        /// Set while a tap is being handled, so further taps are ignored until the rejoin finishes,
        /// is cancelled or fails.
        /// </summary>
        bool _isListItemActive;
        /// <summary>
        /// Starts true. HandleRejoin sets it to false and the timer sets it back to true, so a
        /// server reply that finds it true is treated as having arrived too late.
        /// </summary>
        private bool timerElapsed = true;
        /// <summary>
        /// Incremented by each rejoin so a timer only acts on the request that started it.
        /// </summary>
        private int _rejoinRequestId;

        public ViewPreviousGroupChatsPage()
        {
            // Load layout
            InitializeComponent();
            this.Title = AppResources.GroupChatHistory;

            // Create view model
            _viewPreviousGroupChatsViewModel = new ViewPreviousGroupChatsViewModel();
            // Hiding is sent to the main thread, so it works whichever thread raises DoneLoading.
            _viewPreviousGroupChatsViewModel.DoneLoading += (s, e) =>
            {
                Device.BeginInvokeOnMainThread(delegate
                {
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                });
            };

            // Set binding context
            this.BindingContext = _viewPreviousGroupChatsViewModel;

            // Create layout
            CreateLayout();
        }

        #region -----Init-----

        /// <summary>
        /// Builds the page's only content: a stack holding the list. If anything throws, it logs
        /// the error and shows a plain error label instead.
        /// </summary>
        void CreateLayout()
        {
            try
            {
                #region Stacklayout

                // On iOS, App.iOSNavPagePadding is applied; other platforms get no padding.
                StackLayout layout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0,
                    Margin = 0,
                    Padding = Device.RuntimePlatform == Device.iOS ? App.iOSNavPagePadding : 0
                };

                #endregion

                #region ActivityIndicator

                _activityIndicator = new ActivityIndicator
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0, 8, 0, 8)
                };

                if (Device.RuntimePlatform == Device.Android)
                {
                    _activityIndicator.Color = Color.FromHex(Strings.Instance.BrandColor);
                }

                _activityIndicator.SetBinding(ActivityIndicator.IsEnabledProperty, "IsBusy");
                _activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

                #endregion

                #region List
                // RecycleElement reuses cells, so each row must get all its data through bindings,
                // as GetDataTemplate does. Every background state uses alpha 00, so pressing or
                // selecting a row shows no highlight colour.
                _list = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
                {
                    BackgroundColor = Color.FromHex("#00FFFFFF"),
                    DragBackground = Color.FromHex("#00FFFFFF"),
                    PlaceholderBackground = Color.FromHex("#00FFFFFF"),
                    PointerOverBackground = Color.FromHex("#00FFFFFF"),
                    PressedBackground = Color.FromHex("#00FFFFFF"),
                    SelectedBackground = Color.FromHex("#00FFFFFF"),
                    SelectedPointerOverBackground = Color.FromHex("#00FFFFFF"),
                    SelectedPressedBackground = Color.FromHex("#00FFFFFF"),
                    SeparatorColor = (Color)Application.Current.Resources["SeparatorColor"],
                    HasUnevenRows = true,
                    ItemTemplate = GetDataTemplate()
                };

                // Android drops the separators entirely, even though a separator colour is set
                // above.
                if (Device.RuntimePlatform == Device.Android)
                {
                    _list.SeparatorVisibility = SeparatorVisibility.None;
                }

                _list.SetBinding(ListView.ItemsSourceProperty, "JoinableGroupChats");
                _list.Footer = GetListFooter();

                _list.ItemTapped += OnGroupChatListItemTapped;
                #endregion

                #region Add Layout

                layout.Children.Add(_list);

                #endregion

                Content = layout;
            }
            catch (Exception ex)
            {
                Managers.LogManager.Instance.Log($"ViewPreviousGroupChatsPage - CreateLayout ERROR: {ex.ToString()}");
                Content = new Label
                {
                    Text = AppResources.Error
                };
            }
        }

        /// <summary>
        /// The try block only covers creating the DataTemplate. The factory lambda runs later, once
        /// for each cell the list creates, outside this try.
        /// </summary>
        DataTemplate GetDataTemplate()
        {
            try
            {
                return new DataTemplate(() =>
                {
                    ViewCell viewCell = new ViewCell();

                    StackLayout stackLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Margin = 0,
                        Padding = new Thickness(16, 24),
                        Spacing = 8
                    };

                    Label name = new Label
                    {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        FontAttributes = FontAttributes.Bold,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        FontSize = (double)Application.Current.Resources["ListItemTextSize"],
                        Margin = 0
                    };

                    // EndAndExpand pushes the date to the right edge. The 120 minimum width keeps
                    // a long name from squeezing the date; the name is tail-truncated instead.
                    Label date = new Label
                    {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        Margin = 0,
                        FontSize = 12,
                        MinimumWidthRequest = 120
                    };

                    // These bind to RoomName and RoomCreationDate on each list item.
                    name.SetBinding(Label.TextProperty, "RoomName");
                    date.SetBinding(Label.TextProperty, "RoomCreationDate");

                    stackLayout.Children.Add(name);
                    stackLayout.Children.Add(date);

                    viewCell.View = stackLayout;

                    return viewCell;
                });
            }
            catch (Exception ex)
            {
                Managers.LogManager.Instance.Log($"ViewPreviousGroupChatsPage - GetDataTemplate ERROR: {ex.Message}");
                return new DataTemplate();
            }
        }

        /// <summary>
        /// Builds the footer label that shows the view model's ListFooterLabelText below the list.
        /// </summary>
        StackLayout GetListFooter()
        {
            StackLayout layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            Label label = new Label()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 11,
                FontAttributes = FontAttributes.Bold
            };

            // Source is taken from BindingContext at this moment. This relies on the constructor
            // setting BindingContext before calling CreateLayout; in the other order the source
            // would be null.
            label.SetBinding(Label.TextProperty, new Binding { Source = BindingContext, Path = "ListFooterLabelText" });

            // Only Android and iOS set a text colour. The default branch keeps the label's default
            // colour and only sets spacing.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    layout.Margin = new Thickness(0, 0, 0, 8);
                    layout.Padding = new Thickness(8, 16, 8, 8);
                    label.TextColor = Color.FromHex(Strings.Instance.SmallDetailTextColor);
                    break;
                case Device.iOS:
                    layout.Margin = new Thickness(0, 0, 0, 4);
                    layout.Padding = new Thickness(8, 32, 8, 64);
                    label.TextColor = Color.FromHex(Strings.Instance.SmallDetailTextColor);
                    break;
                default:// UWP
                    layout.Margin = new Thickness(0, 0, 0, 4);
                    layout.Padding = new Thickness(8, 16, 8, 8);
                    break;
            }
            
            layout.Children.Add(label);

            return layout;
        }
        #endregion

        #region -----Events-----

        /// <summary>
        /// Runs when a row is tapped. It blocks further taps, then asks the user whether to rejoin
        /// the chat or cancel.
        /// </summary>
        async void OnGroupChatListItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (_isListItemActive)
            {
                return;
            }
            _isListItemActive = true;
            // The list is disabled as well as flagged, so no taps reach it until one of the unlock
            // paths runs.
            _list.IsEnabled = false;

            try
            {
                // Clearing SelectedItem stops the row from staying selected after the tap.
                PreviousGroupChatItem groupChat = (PreviousGroupChatItem)e.Item;
                ((ListView)sender).SelectedItem = null;

                // DisplayActionSheet returns the text of the button that was pressed, so the
                // result is compared against the same resource strings.
                string groupChatHistoryResult = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet(groupChat.RoomName, AppResources.Cancel, null, AppResources.RejoinGroupChat);

                // In the rejoin branch the lock stays held; HandleRejoin is responsible for
                // releasing it.
                if (groupChatHistoryResult.Equals(AppResources.RejoinGroupChat))
                {
                    HandleRejoin(groupChat);
                }
                else if (groupChatHistoryResult.Equals(AppResources.Cancel))
                {
                    _isListItemActive = false;
                    _list.IsEnabled = true;
                }
            }
            catch (Exception)
            {
                // On any failure, the error is logged and the list is unlocked so the user can try
                // again.
                LogManager.Instance.Log("ViewPreviousGroupChatsPage - OnGroupChatListItemTapped ERROR");
                _isListItemActive = false;
                _list.IsEnabled = true;
            }
        }

        /// <summary>
        /// Checks that the room still exists on the server, then re-creates it locally and joins
        /// it. The list stays locked until the reply arrives or the 10-second timer fires.
        /// </summary>
        void HandleRejoin(PreviousGroupChatItem groupChat)
        {
            timerElapsed = false;
            // Example: the first rejoin gets id 1. If a second rejoin starts before the first
            // timer fires, the counter becomes 2, and the first timer returns without touching any
            // state.
            int requestId = ++_rejoinRequestId;
            if (App.XmppHelper.IsStreamActive())
            {
                // This timer runs only once because the callback returns false. It always releases
                // the list after 10 seconds, even if the server never answers, unless a newer
                // rejoin has started. It is not cancelled
                // when the reply comes first, so it also fires after a successful rejoin.
                Device.StartTimer(TimeSpan.FromSeconds(10), () =>
                {
                    if (requestId != _rejoinRequestId)
                    {
                        return false;
                    }
                    timerElapsed = true;
                    _isListItemActive = false;
                    Device.BeginInvokeOnMainThread(() => { _list.IsEnabled = true; });
                    return false;
                });

                // The callback's e carries GroupExists, RoomJid and RoomName. Its work is sent to
                // the main thread because it updates UI and page state.
                App.XmppHelper.MUC_DoesGroupExist(groupChat.RoomJid, (s, e) =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            // The timer has already released the list, so this late reply is
                            // dropped, and a server-error toast with a fixed suffix is shown.
                            if (timerElapsed)
                            {
                                DeviceControlManager.Instance.ShowToast($"{AppResources.ServerError} - vpgcp-hr", 2.5);
                                return;
                            }
                            else
                            {

                                if (e.GroupExists)
                                {
                                    // The user counts as owner when the room JID contains their
                                    // JidUser. The latest-message and image fields start out
                                    // empty, and id starts at 0.
                                    ChatRoom newGroupChat = new ChatRoom()
                                    {
                                        IsGroupChat = true,
                                        IsGroupChatOwner = e.RoomJid.Contains(App.User.JidUser),
                                        RoomName = e.RoomName,
                                        MyJidBare = App.User.JidBare,
                                        FriendJidBare = e.RoomJid,
                                        LatestMessage = "",
                                        LatestMessageTime = "",
                                        id = 0,
                                        RoomImageFilePath = "",
                                        RoomImageUrl = ""
                                    };

                                    // The room is stored in the database, then the chat manager is
                                    // updated, then the room is joined, in that order.
                                    App.ElroniaDB.AddChatRoom(newGroupChat);
                                    ChatManager.Instance.UpdateChatRoom(newGroupChat, false, false, false);
                                    App.XmppHelper.MUC_JoinMucRoom(e.RoomJid, App.User.JidUser, new DateTime(1970, 1, 1, 0, 0, 0, 0), 10);

                                    // Removing the room stops the same chat from being offered for
                                    // rejoin again.
                                    _viewPreviousGroupChatsViewModel.RemoveFromGroupChatList(e.RoomJid);
                                    DeviceControlManager.Instance.ShowToast(AppResources.RejoinGroupChatSuccess, 2.5);
                                }
                                else
                                {
                                    // The alert is awaited, so the list stays locked until the
                                    // user dismisses it.
                                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.GroupChatDoesNotExist, "OK");
                                }
                            }
                        }
                        catch (Exception)
                        {
                            DeviceControlManager.Instance.ShowToast(AppResources.Error, 2.5);
                        }

                        // Reached after a success, after the not-exists alert, after an error, and
                        // also after a late reply.
                        _isListItemActive = false;
                        _list.IsEnabled = true;
                    });    
                });
            }
            else
            {
                // The stream is inactive, so no timer or request is started and the list is
                // unlocked at once.
                DeviceControlManager.Instance.ShowToast(AppResources.ServerError, 2.5);
                _isListItemActive = false;
                _list.IsEnabled = true;
            }

        }

        #endregion
    }
}
