/*
 * Shows the items of one chat room as a scrolling list of cards, and opens an item's content in a
 * web page when it is tapped. The constructor creates the view model, subscribes to its
 * ScrollToBottom event and makes it the binding context. The list itself is built only on the
 * first OnAppearing, which then asks the view model to load items. Each card binds by name to item
 * properties, and the list's ItemsSource binds to the view model's ItemList. Tapping disables the
 * list until the page appears again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Elronia.ViewModels;
using Elronia.CustomRenderers;
using Elronia.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Views
{
	public partial class SubscriptionPage : ExtendedContentPage
    {		
		#region Constructors

		/// <summary>
		/// Nothing visual is built here beyond InitializeComponent; the list is created in
		/// OnAppearing, so _nodeItemList stays null until the page first appears.
		/// </summary>
		public SubscriptionPage (ChatRoom chatRoom)
		{			
			InitializeComponent ();

			_subscriptionViewModel = new SubscriptionViewModel(chatRoom);
			// The handler reads _nodeItemList, which is still null if the event fires before the
			// first OnAppearing; OnScrollToBottom checks for that.
			_subscriptionViewModel.ScrollToBottom += OnScrollToBottom;

			this.BindingContext = _subscriptionViewModel;

			BackgroundColor = Color.FromHex(Strings.Instance.ChatPageBackgroundColor);

			this.Title = chatRoom.RoomName;
		}

		#endregion

		#region Overrides

		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			// _didPageLoad makes layout creation and the initial load run only on the first
			// appearance; later appearances, such as coming back from WebViewPage, reuse the
			// existing list and items.
			if (!_didPageLoad)
			{
				_didPageLoad = true;

				CreateLayout ();

				// Loading follows CreateLayout, so the list is already bound to ItemList when the
				// view model fills it.
				_subscriptionViewModel.LoadNodeItems();
			}

			// OnListViewItemTapped disables the list before navigating away; turning it back on
			// here lets it accept taps again once the user returns.
			if (!_nodeItemList.IsEnabled)
			{
				_nodeItemList.IsEnabled = true;
			}
		}			

		#endregion

		#region Private Methods

		/// <summary>
		/// Every background state uses an alpha of 00, which is fully transparent, so the page
		/// color set in the constructor shows through and tapped or selected rows get no highlight.
		/// Uneven rows are needed because each card's word-wrapped description changes its height.
		/// </summary>
		private void CreateLayout ()
		{			
			// List View with all items from the currently selected Chat Room
			_nodeItemList = new ExtendedListView (ListViewCachingStrategy.RecycleElement) { 
				BackgroundColor = Color.FromHex ("#00FFFFFF"), 
				DragBackground = Color.FromHex ("#00FFFFFF"),
				PlaceholderBackground = Color.FromHex ("#00FFFFFF"),
				PointerOverBackground = Color.FromHex ("#00FFFFFF"),
				PressedBackground = Color.FromHex ("#00FFFFFF"),
				SelectedBackground = Color.FromHex ("#00FFFFFF"),
				SelectedPointerOverBackground = Color.FromHex ("#00FFFFFF"),
				SelectedPressedBackground = Color.FromHex ("#00FFFFFF"),
				SeparatorVisibility = SeparatorVisibility.None,
				HasUnevenRows = true };

			// define DataTemplate for each item
			_nodeItemList.ItemTemplate = new DataTemplate(() => {				
				// With RecycleElement caching, cells are reused, so the template only builds
				// layout and bindings and each item's data arrives through those bindings.
				return GetNodeListViewCell();
			});

			if (Device.RuntimePlatform.Equals("iOS")){
				// The empty header only adds space above the first card. On iOS that space is the
				// top of App.iOSNavPagePadding when HasLargeTitle is set, otherwise a fixed 64; on
				// other platforms it is 10.
				_nodeItemList.Header = new ContentView() { Margin = 0d, Padding = new Thickness(0, HasLargeTitle ? App.iOSNavPagePadding.Top : 64, 0, 0) };
			}
			else{
				_nodeItemList.Header = new ContentView() { Margin = 0d, Padding = new Thickness(0, 10, 0, 0) };
			}		

			_nodeItemList.ItemTapped += OnListViewItemTapped;

			// The binding path resolves against the view model set as BindingContext in the
			// constructor; OnScrollToBottom later reads the same ItemsSource.
			_nodeItemList.SetBinding(ListView.ItemsSourceProperty, "ItemList");

			StackLayout parentStackLayout = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Margin = 0d, Padding = 0d, Spacing = 0d };		

			parentStackLayout.Children.Add(_nodeItemList);

			this.Content = parentStackLayout;
		}

		/// <summary>
		/// This is async void because it is an event handler; the cast requires every list item to
		/// be a PubSubNodeItem.
		/// </summary>
		private async void OnListViewItemTapped (object sender, ItemTappedEventArgs e)
		{						
			PubSubNodeItem item = (PubSubNodeItem)e.Item;

			((ListView)sender).SelectedItem = null;

			// Disabling the list stops further taps from pushing more pages while navigation runs;
			// OnAppearing turns it back on.
			_nodeItemList.IsEnabled = false;

			// Opens the item's content URL under the item's title, pushing through the app's
			// MainPage navigation.
			await Application.Current.MainPage.Navigation.PushAsync(new WebViewPage(item.ItemContentUrl, true, false) { Title = item.LocalTitle });
		}

		/// <summary>
		/// Builds one card: a centered time label in a small frame, above a framed block that holds
		/// the title, the image, a thin divider and the description, each bound by name to an item
		/// property.
		/// </summary>
		private ViewCell GetNodeListViewCell()
		{										
			// Text 
			StackLayout messageLayout = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Margin = 16d, Padding = 0d, Spacing = 8d };

			ExtendedFrame timeFormattedLabel_Frame = new ExtendedFrame()
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Margin = 0d,
				Padding = new Thickness(7, 3),
				BackgroundColor = Color.FromHex("#26000000"),
				HasShadow = false,
				ShadowColor = Device.RuntimePlatform == "Android" ? Color.Default : Color.Black,
				IgnoreCustomEvents = true
			};

			ExtendedLabel timeFormattedLabel = new ExtendedLabel() { HorizontalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.White, FontSize = 12, IgnoreCustomEvents = true };
			timeFormattedLabel.SetBinding(Label.TextProperty, "TimeFormatted");

			ExtendedFrame messageFrame = new ExtendedFrame() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.FromHex(Strings.Instance.FriendMessageBackgroundColor), Margin = 0, Padding = 12, HasShadow = false, ShadowColor = Device.RuntimePlatform == "Android" ? Color.Default : Color.Black, IgnoreCustomEvents = true };

			// Android gets a clear time background, a resource color for the time text and square,
			// elevated cards. iOS gets rounded corners and a thin outline. UWP gets square corners
			// with a black outline of 1. Other platforms keep the values set above.
			switch (Device.RuntimePlatform)
			{
				case "Android":
					timeFormattedLabel_Frame.BackgroundColor = Color.FromHex("#00FFFFFF");
					// The LatestMessageTimeColor resource must exist and hold a Color for this
					// cast to succeed.
					timeFormattedLabel.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["LatestMessageTimeColor"];
					messageFrame.CornerRadius = 0f;
					messageFrame.BorderRadius = 0;
					messageFrame.Elevation = 2;
					break;
				case "iOS":
					timeFormattedLabel_Frame.CornerRadius = 2f;
					timeFormattedLabel_Frame.OutlineThickness = 0;
					messageFrame.CornerRadius = 4f;
					messageFrame.OutlineColor = Color.FromHex("#33000000");
					messageFrame.OutlineThickness = 0.2;
					break;
				case "UWP":
					timeFormattedLabel_Frame.CornerRadius = 0f;
					messageFrame.CornerRadius = 0f;
					messageFrame.OutlineThickness = 1;
					messageFrame.OutlineColor = Color.Black;
					break;
				default:
					break;
			}

			var itemTitleLayout = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Margin = 0d, Padding = 0d, Spacing = 8d };

			// The ListItemTextSize resource must hold a double for the cast to succeed; descLabel
			// reads it the same way.
			var titleLabel = new Label() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.TailTruncation, FontSize = (double)Xamarin.Forms.Application.Current.Resources["ListItemTextSize"], FontAttributes = FontAttributes.Bold };
			titleLabel.SetBinding(Label.TextProperty, "LocalTitle");

			var imageSource = new Image() { Aspect = Aspect.AspectFill, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HeightRequest = 125, BackgroundColor = Color.FromHex(Strings.Instance.BrandColorMediumLight) };
			imageSource.SetBinding(Image.SourceProperty, "ImageSource");

			var descLabel = new Label() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.WordWrap, FontSize = (double)Xamarin.Forms.Application.Current.Resources["ListItemTextSize"] };
			descLabel.SetBinding(Label.TextProperty, "LocalDescription");

			// Acts as a horizontal divider between the image and the description, 0.75 high on iOS
			// and 0.5 elsewhere, filled with semi-transparent black.
			ContentView descContentView = new ContentView() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.FromHex("#33000000"), HeightRequest = Device.RuntimePlatform.Equals("iOS") ? 0.75 : 0.5 };

			// Create inner message View
			itemTitleLayout.Children.Add(titleLabel);
			itemTitleLayout.Children.Add(imageSource);
			itemTitleLayout.Children.Add(descContentView);
			itemTitleLayout.Children.Add(descLabel);
			messageFrame.Content = itemTitleLayout;

			// Create main message layout 
			timeFormattedLabel_Frame.Content = timeFormattedLabel;
			messageLayout.Children.Add(timeFormattedLabel_Frame);
			messageLayout.Children.Add(messageFrame);

			// Add extra bottom spacing on iOS
			if (Device.RuntimePlatform.Equals("iOS"))
			{			
				// A fixed 24-unit spacer adds room below each card, on iOS only.
				messageLayout.Children.Add(new ContentView() { HeightRequest = 24d });
			}								

			return new ViewCell { View = messageLayout };
		}

		/// <summary>
		/// Runs when the view model raises ScrollToBottom. The wait (500 ms on UWP, 150 ms
		/// elsewhere) happens on a background task, and the scroll itself is then posted to the
		/// main thread, because ScrollTo must run on the UI thread.
		/// </summary>
		private void OnScrollToBottom (object sender, EventArgs e)
		{
			Task.Run (async () =>
			{				
				// Make a small delay just so that we make sure the list view has loaded
				if (Device.RuntimePlatform.Equals("UWP"))
				{
					await Task.Delay(500);
				}
				else
				{
					await Task.Delay(150);
				}

				Device.BeginInvokeOnMainThread (() =>
					{
						try
						{							
							// Skips the scroll when the list has not been built yet or has no
							// source, but the initial-scroll flag below is still set in that case.
							if (_nodeItemList != null && _nodeItemList.ItemsSource != null)
							{
								if (Device.RuntimePlatform.Equals("UWP"))
								{
									// Get the last item and bring it into view
									if (_subscriptionViewModel.ItemList.Count > 0)
									{
										// On UWP the scroll runs only when there is at least one
										// item; it aligns the last item to the end and is always
										// animated.
										var currentLastItem = ((ListView)_nodeItemList).ItemsSource.Cast<PubSubNodeItem>().LastOrDefault();

										_nodeItemList.ScrollTo(currentLastItem, ScrollToPosition.End, true);
									}
								}
								else
								{
									// Get the last item and bring it into view
									var currentLastItem = ((ListView)_nodeItemList).ItemsSource.Cast<PubSubNodeItem>().LastOrDefault();
									// Animation follows _hasFinishedInitialScroll. The first call
									// jumps to the last card without animation, and every later
									// call animates.
									_nodeItemList.ScrollTo(currentLastItem, ScrollToPosition.MakeVisible, _hasFinishedInitialScroll);
								}
							}

							if (!_hasFinishedInitialScroll)
							{
								_hasFinishedInitialScroll = true;
							}
						}
						catch (Exception)
						{

						}
					});
			});
		}

		#endregion

		#region Properties

		ExtendedListView _nodeItemList;
		bool _didPageLoad = false;
		bool _hasFinishedInitialScroll = false;

		SubscriptionViewModel _subscriptionViewModel;

		#endregion
	}
}
