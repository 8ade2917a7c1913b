/*
 * Builds the "Me" tab in code: one table of rows for the profile card, the user's QR code, QR code
 * login, addresses, settings, network status, usage and about, with a separate layout for Android,
 * iOS and UWP. The MeViewModel is the binding context, so its properties feed the profile card,
 * the address count, the connection-status style and the usage size. Each tap handler, whatever
 * its platform signature, calls one shared Handle method. That method uses a per-row flag so that
 * repeated taps start only one navigation, and OnAppearing clears every flag each time the page
 * shows again.
 */
using BottomBar.XamarinForms;
using System;
using Elronia.CustomRenderers;
using Elronia.Helpers;
using Elronia.Managers;
using Elronia.Resx;
using Elronia.Templates;
using Elronia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace Elronia.Views
{
	public partial class MePage : ExtendedContentPage
	{
		/// <summary>
		/// Created in the constructor but only assigned as BindingContext on first appearance; the
		/// same instance is kept for the page's lifetime, so UpdateUsageSize always refreshes the
		/// object the labels are bound to.
		/// </summary>
		MeViewModel _meViewModel;
		/// <summary>
		/// Each flag is set by its Handle method before it navigates, and cleared in OnAppearing,
		/// so a row reacts to at most one tap per visit to this page.
		/// </summary>
		bool _isProfileTapped;
		bool _isAddressesTapped;
		bool _isSettingsTapped;
		bool _isAboutTapped;
		bool _isQRCodeTapped;
		bool _isQRCodeLoginTapped;
		/// <summary>
		/// Guards the one-time build in OnAppearing; without it every return to this page would
		/// append another copy of the toolbar items and rebuild the whole table.
		/// </summary>
		bool _didPageLoad;

		public MePage()
		{
			InitializeComponent();

			_meViewModel = new MeViewModel();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Toolbar and layout are built here rather than in the constructor, and only on the
			// first appearance.
			if (!_didPageLoad)
			{
				_didPageLoad = true;

				BindingContext = _meViewModel;

				CreateToolbarItems();

				CreateLayout();
			}

			// Runs on every appearance, including when a pushed page is popped, so rows become
			// tappable again once the user comes back.
			_isProfileTapped = false;
			_isAddressesTapped = false;
			_isSettingsTapped = false;
			_isAboutTapped = false;
			_isQRCodeTapped = false;
			_isQRCodeLoginTapped = false;

			// Recomputes the value shown by the usage row's label, which is bound to "UsageSize",
			// each time the page appears.
			_meViewModel.UpdateUsageSize();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		void CreateToolbarItems()
		{
			// The null argument is passed straight to the shared template; the returned items are
			// appended to this page's ToolbarItems.
			var toolbarItems = CommonTemplates.GetTabbedPageToolbarItems(null);

			foreach (var toolbarItem in toolbarItems)
				ToolbarItems.Add(toolbarItem);
		}

		void CreateLayout()
		{
			// These resource lookups are cast directly, so the keys must exist in the application
			// resources and hold doubles.
			var largeAvatarSize = (double)Application.Current.Resources["LargeAvatarSize"];
			var listItemTextSize = (double)Application.Current.Resources["ListItemTextSize"];

			// One table view is created for every platform; HasUnevenRows lets the taller profile
			// card sit beside the regular rows.
			var _customTableViewMe = new CustomTableView
			{
				Intent = TableIntent.Form,
				HasUnevenRows = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = 0
			};

			var meTableRoot = new TableRoot();

			// The binding paths resolve against MeViewModel, the BindingContext set in
			// OnAppearing.
			var myVCardStackLayout = CommonTemplates.GetProfileVCardTemplate("UserReference.AvatarImageSource", "UserReference.DisplayName", "UserReference.PrettyPhoneNumber", "UserReference.Bio", true);

			var myQRCodeStackLayout = CommonTemplates.GetTableCellStackLayout();
			var myQRCodeImageIcon = CommonTemplates.GetTableCellImageIcon();
			var myQRCodeTextLabel = CommonTemplates.GetTableCellTextLabel(AppResources.MyQRCode);

			var qrCodeLoginStackLayout = CommonTemplates.GetTableCellStackLayout();
			var qrCodeLoginImageIcon = CommonTemplates.GetTableCellImageIcon();
			var qrCodeLoginTextLabel = CommonTemplates.GetTableCellTextLabel(AppResources.LoginUWP);

			var addressesStackLayout = CommonTemplates.GetTableCellStackLayout();
			var addressesImageIcon = CommonTemplates.GetTableCellImageIcon();
			var addressesTextLabel = CommonTemplates.GetTableCellTextLabel(AppResources.MyAddressesPageTitle);
			// Starts empty and is filled by its binding to the location count; the 4-unit left
			// margin separates it from the title label. Only the Android branch adds it to a row.
			var addressesValueTextLabel = CommonTemplates.GetTableCellTextLabel(string.Empty);
			addressesValueTextLabel.Margin = new Thickness(4, 0, 0, 0);
			addressesValueTextLabel.SetBinding(Label.TextProperty, "LocationManagerReference.LocationCountString");
						
			var settingsStackLayout = CommonTemplates.GetTableCellStackLayout();
			var settingsImageIcon = CommonTemplates.GetTableCellImageIcon();
			var settingsTextLabel = CommonTemplates.GetTableCellTextLabel(AppResources.Settings);

			var networkStackLayout = CommonTemplates.GetTableCellStackLayout();
			var networkImageIcon = CommonTemplates.GetTableCellImageIcon();
			var networkTextLabel = CommonTemplates.GetTableCellTextLabel(AppResources.NetworkStatus);

			// Its Style, not its Text, is bound: ConnectionStatusConverter maps
			// ChatManagerReference.ConnectionStatus to a style, so the converter alone decides how
			// the indicator looks.
			var networkIndicator = new Label { FontSize = listItemTextSize, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center };
			networkIndicator.SetBinding(Label.StyleProperty, new Binding("ChatManagerReference.ConnectionStatus", BindingMode.OneWay, new Elronia.ValueConverters.ConnectionStatusConverter()));

			var myUsageStackLayout = CommonTemplates.GetTableCellStackLayout();
			var myUsageImageIcon = CommonTemplates.GetTableCellImageIcon();
			var myUsageTextLabel = CommonTemplates.GetTableCellTextLabel(AppResources.Usage);
			// Filled through the "UsageSize" binding, which OnAppearing refreshes via
			// UpdateUsageSize.
			var myUsageValueTextLabel = new Label { Text = "", FontSize = listItemTextSize, HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center };
			myUsageValueTextLabel.SetBinding(Label.TextProperty, "UsageSize");
		
			var aboutStackLayout = CommonTemplates.GetTableCellStackLayout();
			var aboutImageIcon = CommonTemplates.GetTableCellImageIcon();
			var aboutTextLabel = CommonTemplates.GetTableCellTextLabel(AppResources.AboutPageTitle);


			// Only Android, iOS and UWP have a branch; on any other RuntimePlatform no table is
			// assigned and Content is left as InitializeComponent set it.
			if (Device.RuntimePlatform == Device.Android)
			{
				var cellVerticalPadding = (double)Application.Current.Resources["CellVerticalPadding"];
				myVCardStackLayout.BackgroundColor = (Color)Application.Current.Resources["TableSeparatorColor"];
				// The two-argument Thickness uses Left for both sides and adds 12 to the top and
				// bottom; for example, a CellVerticalPadding of 8 gives 20 above and below the
				// profile card.
				myVCardStackLayout.Padding = new Thickness(myVCardStackLayout.Padding.Left, cellVerticalPadding + 12);

				// Android loads icons by bare file name, while the iOS branch prefixes "images/";
				// the two sets of paths are not interchangeable.
				myQRCodeImageIcon.Source = ImageSource.FromFile("qrcode.png");
				qrCodeLoginImageIcon.Source = ImageSource.FromFile("qrcode.png");
				addressesImageIcon.Source = ImageSource.FromFile("location.png");
				settingsImageIcon.Source = ImageSource.FromFile("settings.png");
				settingsImageIcon.HorizontalOptions = LayoutOptions.CenterAndExpand;
				settingsImageIcon.VerticalOptions = LayoutOptions.CenterAndExpand;

				networkImageIcon.Source = ImageSource.FromFile("wifi.png");
				myUsageImageIcon.Source = ImageSource.FromFile("usage.png");
				aboutImageIcon.Source = ImageSource.FromFile("info.png");

				// On Android each icon is wrapped in a coloured frame from the template before the
				// text label is added, so the frame is always the row's first child.
				myQRCodeStackLayout.Children.Add(CommonTemplates.GetTableCellImageFrameAndroid(myQRCodeImageIcon, Color.FromHex("#F2E703")));
				myQRCodeStackLayout.Children.Add(myQRCodeTextLabel);

				qrCodeLoginStackLayout.Children.Add(CommonTemplates.GetTableCellImageFrameAndroid(qrCodeLoginImageIcon, Color.FromHex("#F2E703")));
				qrCodeLoginStackLayout.Children.Add(qrCodeLoginTextLabel);

				addressesStackLayout.Children.Add(CommonTemplates.GetTableCellImageFrameAndroid(addressesImageIcon, Color.FromHex("#FF40C4FF")));
				addressesStackLayout.Children.Add(addressesTextLabel);
				addressesStackLayout.Children.Add(addressesValueTextLabel);

				settingsStackLayout.Children.Add(CommonTemplates.GetTableCellImageFrameAndroid(settingsImageIcon, Color.FromHex("#FFDDDDDD")));
				settingsStackLayout.Children.Add(settingsTextLabel);

				networkStackLayout.Children.Add(CommonTemplates.GetTableCellImageFrameAndroid(networkImageIcon, Color.FromHex("#ff72d572")));
				networkStackLayout.Children.Add(networkTextLabel);
				networkStackLayout.Children.Add(networkIndicator);

				myUsageStackLayout.Children.Add(CommonTemplates.GetTableCellImageFrameAndroid(myUsageImageIcon, Color.FromHex("#fff36c60")));
				myUsageStackLayout.Children.Add(myUsageTextLabel);
				myUsageStackLayout.Children.Add(myUsageValueTextLabel);

				aboutStackLayout.Children.Add(CommonTemplates.GetTableCellImageFrameAndroid(aboutImageIcon, Color.FromHex("#448AFF")));
				aboutStackLayout.Children.Add(aboutTextLabel);

				// Android cells get tap handling from GetAndroidTableCellFrame callbacks, which
				// take a Point, instead of ViewCell.Tapped. The network and usage cells pass null,
				// so they have no tap action.
				var myProfileVCardCell = new ViewCell { View = CommonTemplates.GetAndroidTableCellFrame(myVCardStackLayout, OnMyProfileSingleTap_Android, 0, 0) };
				var myQRCodeStackLayoutVCardCell = new ViewCell { View = CommonTemplates.GetAndroidTableCellFrame(myQRCodeStackLayout, OnMyQRCodeSingleTap_Android, 0, 0) };
				var qrCodeLoginVCardCell = new ViewCell { View = CommonTemplates.GetAndroidTableCellFrame(qrCodeLoginStackLayout, OnQRCodeLoginSingleTap_Android, 0, 0) };
				var addressesVCardCell = new ViewCell { View = CommonTemplates.GetAndroidTableCellFrame(addressesStackLayout, OnAddressesSingleTap_Android, 0, 0) };
				var settingsVCardCell = new ViewCell { View = CommonTemplates.GetAndroidTableCellFrame(settingsStackLayout, OnSettingsTapped_Android, 0, 0) };
				var networkStatusCell = new ViewCell { View = CommonTemplates.GetAndroidTableCellFrame(networkStackLayout, null, 0, 0) };
				var usageVCardCell = new ViewCell { View = CommonTemplates.GetAndroidTableCellFrame(myUsageStackLayout, null, 0, 0) };
				var aboutVCardCell = new ViewCell { View = CommonTemplates.GetAndroidTableCellFrame(aboutStackLayout, OnAboutTapped_Android, 0, 0) };

				// Android puts all eight rows, including QR code login, in one untitled section,
				// in the order added here.
				var mySection = new TableSection();
				mySection.Add(myProfileVCardCell);
				mySection.Add(myQRCodeStackLayoutVCardCell);
				mySection.Add(qrCodeLoginVCardCell);
				mySection.Add(addressesVCardCell);
				mySection.Add(settingsVCardCell);
				mySection.Add(networkStatusCell);
				mySection.Add(usageVCardCell);
				mySection.Add(aboutVCardCell);

				meTableRoot.Add(mySection);

				_customTableViewMe.Root = meTableRoot;

				Content = _customTableViewMe;
			}
			else if (Device.RuntimePlatform == Device.iOS)
			{
				// iOS uses the separator colour as the table background and, further down, as the
				// page background.
				_customTableViewMe.BackgroundColor = (Color)Application.Current.Resources["TableSeparatorColor"];

				myQRCodeImageIcon.Source = ImageSource.FromFile("images/qrcode.png");
				qrCodeLoginImageIcon.Source = ImageSource.FromFile("images/qrcode.png");
				addressesImageIcon.Source = ImageSource.FromFile("images/location.png");
				settingsImageIcon.Source = ImageSource.FromFile("images/settings.png");

				networkImageIcon.Source = ImageSource.FromFile("images/wifi.png");
				myUsageImageIcon.Source = ImageSource.FromFile("images/usage.png");
				aboutImageIcon.Source = ImageSource.FromFile("images/infoblue.png");

				myQRCodeStackLayout.Children.Add(myQRCodeImageIcon);
				myQRCodeStackLayout.Children.Add(myQRCodeTextLabel);

				qrCodeLoginStackLayout.Children.Add(qrCodeLoginImageIcon);
				qrCodeLoginStackLayout.Children.Add(qrCodeLoginTextLabel);

				addressesStackLayout.Children.Add(addressesImageIcon);
				addressesStackLayout.Children.Add(addressesTextLabel);

				settingsStackLayout.Children.Add(settingsImageIcon);
				settingsStackLayout.Children.Add(settingsTextLabel);

				networkStackLayout.Children.Add(networkImageIcon);
				networkStackLayout.Children.Add(networkTextLabel);
				networkStackLayout.Children.Add(networkIndicator);

				myUsageStackLayout.Children.Add(myUsageImageIcon);
				myUsageStackLayout.Children.Add(myUsageTextLabel);
				myUsageStackLayout.Children.Add(myUsageValueTextLabel);

				aboutStackLayout.Children.Add(aboutImageIcon);
				aboutStackLayout.Children.Add(aboutTextLabel);

				// iOS wires each cell's ViewCell.Tapped event to the EventArgs overloads of the
				// handlers.
				var myProfileVCardCell = new ViewCell { View = myVCardStackLayout };
				myProfileVCardCell.Tapped += OnMyProfileSingleTap;
				var myQRCodeStackLayoutVCardCell = new ViewCell { View = myQRCodeStackLayout };
				myQRCodeStackLayoutVCardCell.Tapped += OnMyQRCodeSingleTap;
				var qrCodeLoginVCardCell = new ViewCell { View = qrCodeLoginStackLayout };
				qrCodeLoginVCardCell.Tapped += OnQRCodeLoginSingleTap;
				var addressesVCardCell = new ViewCell { View = addressesStackLayout };
				addressesVCardCell.Tapped += OnAddressesSingleTap;
				var settingsVCardCell = new ViewCell { View = settingsStackLayout };
				settingsVCardCell.Tapped += OnSettingsTapped;
				var networkStatusCell = new ViewCell { View = networkStackLayout };
				
				var usageVCardCell = new ViewCell { View = myUsageStackLayout };
				// The usage cell is disabled on iOS and the network cell gets no Tapped handler,
				// so neither reacts to taps.
				usageVCardCell.IsEnabled = false;
				var aboutVCardCell = new ViewCell { View = aboutStackLayout };
				aboutVCardCell.Tapped += OnAboutTapped;

				// Every iOS section is titled with a single space rather than text.
				var mySection = new TableSection(" ");
				var othersSection = new TableSection(" ");
				var settingsSection = new TableSection(" ");
				var myUsageSection = new TableSection(" ");
				var infoSection = new TableSection(" ");

				mySection.Add(myProfileVCardCell);
				mySection.Add(myQRCodeStackLayoutVCardCell);
				mySection.Add(addressesVCardCell);

				othersSection.Add(settingsVCardCell);
				othersSection.Add(qrCodeLoginVCardCell);

				settingsSection.Add(networkStatusCell);
				settingsSection.Add(usageVCardCell);

				infoSection.Add(aboutVCardCell);

				// The sections are added in an order different from the one in which they were
				// declared, so network status and usage appear before settings and QR code login.
				meTableRoot.Add(mySection);
				meTableRoot.Add(settingsSection);
				meTableRoot.Add(othersSection);
				meTableRoot.Add(infoSection);

				_customTableViewMe.Root = meTableRoot;

				var _myProfileStackLayout = new StackLayout
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Margin = 0,
					Padding = 0,
					Spacing = 0
				};

				_myProfileStackLayout.Children.Add(_customTableViewMe);

				BackgroundColor = (Color)Application.Current.Resources["TableSeparatorColor"];
				// On screens whose App.ScreenHeight is 568 or less, the layout is pushed down by
				// App.iOSNavBarHeight.
				if (App.ScreenHeight <= 568)
				{
					_myProfileStackLayout.Padding = new Thickness(0, App.iOSNavBarHeight, 0, 0);
				}

				Content = _myProfileStackLayout;
			}
			else if (Device.RuntimePlatform == Device.UWP)
			{
				// UWP uses font glyph labels from the template instead of image files. The usage
				// glyph depends on whether the idiom is Desktop.
				var myQRCodeImageIconLabel = CommonTemplates.GetTableCellTextIcon("\uE80A");
				var addressesImageIconLabel = CommonTemplates.GetTableCellTextIcon("\uE707");
				var settingsImageIconLabel = CommonTemplates.GetTableCellTextIcon("\uE713");
				
				var networkImageIconLabel = CommonTemplates.GetTableCellTextIcon("\uEC3F");
				var usageImageIconLabel = CommonTemplates.GetTableCellTextIcon(Device.Idiom == TargetIdiom.Desktop ? "\uEDA2" : "\uE7F1");
				var aboutImageIconLabel = CommonTemplates.GetTableCellTextIcon("\uE946");

				// UWP builds no QR code login row; only the QR code, addresses, settings, network,
				// usage and about rows get children here.
				myQRCodeStackLayout.Children.Add(myQRCodeImageIconLabel);
				myQRCodeStackLayout.Children.Add(myQRCodeTextLabel);

				addressesStackLayout.Children.Add(addressesImageIconLabel);
				addressesStackLayout.Children.Add(addressesTextLabel);

				settingsStackLayout.Children.Add(settingsImageIconLabel);
				settingsStackLayout.Children.Add(settingsTextLabel);

				networkStackLayout.Children.Add(networkImageIconLabel);
				networkStackLayout.Children.Add(networkTextLabel);
				networkStackLayout.Children.Add(networkIndicator);

				myUsageStackLayout.Children.Add(usageImageIconLabel);
				myUsageStackLayout.Children.Add(myUsageTextLabel);
				myUsageStackLayout.Children.Add(myUsageValueTextLabel);

				aboutStackLayout.Children.Add(aboutImageIconLabel);
				aboutStackLayout.Children.Add(aboutTextLabel);

				var myProfileVCardCell = new ViewCell { View = myVCardStackLayout };
				myProfileVCardCell.Tapped += OnMyProfileSingleTap;
				var myQRCodeStackLayoutVCardCell = new ViewCell { View = myQRCodeStackLayout };
				myQRCodeStackLayoutVCardCell.Tapped += OnMyQRCodeSingleTap;
				var addressesVCardCell = new ViewCell { View = addressesStackLayout };
				addressesVCardCell.Tapped += OnAddressesSingleTap;
				var settingsVCardCell = new ViewCell { View = settingsStackLayout };
				settingsVCardCell.Tapped += OnSettingsTapped;
				var networkStatusCell = new ViewCell { View = networkStackLayout };

				var usageVCardCell = new ViewCell { View = myUsageStackLayout };
				var aboutVCardCell = new ViewCell { View = aboutStackLayout };
				aboutVCardCell.Tapped += OnAboutTapped;

				// UWP sections take localized titles, and settings sits in the same section as
				// network status and usage.
				var mySection = new TableSection(AppResources.Profile);
				var othersSection = new TableSection(AppResources.Settings);
				var infoSection = new TableSection(AppResources.Other);

				mySection.Add(myProfileVCardCell);
				mySection.Add(myQRCodeStackLayoutVCardCell);
				mySection.Add(addressesVCardCell);

				othersSection.Add(networkStatusCell);
				othersSection.Add(usageVCardCell);
				othersSection.Add(settingsVCardCell);

				infoSection.Add(aboutVCardCell);

				meTableRoot.Add(mySection);
				meTableRoot.Add(othersSection);
				meTableRoot.Add(infoSection);

				_customTableViewMe.Root = meTableRoot;

				var _myProfileStackLayout = new StackLayout
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Margin = 0,
					Padding = 0,
					Spacing = 0
				};

				// The UWP tab border built from the page Title is placed above the table in the
				// same stack.
				var myProfileTabPageBorder = CommonTemplates.GetTabPageBorder_UWP(Title);

				_myProfileStackLayout.Children.Add(myProfileTabPageBorder);
				_myProfileStackLayout.Children.Add(_customTableViewMe);

				Content = _myProfileStackLayout;
			}
		}

		/// <summary>
		/// Handlers come in pairs. The EventArgs versions serve ViewCell.Tapped on iOS and UWP, and
		/// the Point versions serve the Android frame callbacks. Each pair calls one Handle method,
		/// so the guard and the navigation stay in one place.
		/// </summary>
		void OnMyProfileSingleTap(object sender, EventArgs e)
		{
			HandleProfileTapped();
		}

		void OnMyProfileSingleTap_Android(object sender, Point e)
		{
			HandleProfileTapped();
		}

		void OnMyQRCodeSingleTap(object sender, EventArgs e)
		{
			HandleQRCodeTapped();
		}

		void OnQRCodeLoginSingleTap(object sender, EventArgs e)
		{
			HandleQRCodeLoginTapped();
		}

		void OnMyQRCodeSingleTap_Android(object sender, Point e)
		{
			HandleQRCodeTapped();
		}

		void OnQRCodeLoginSingleTap_Android(object sender, Point e)
		{
			HandleQRCodeLoginTapped();
		}

		void OnAddressesSingleTap_Android(object sender, Point e)
		{
			HandleAddressesTapped();
		}

		void OnAddressesSingleTap(object sender, EventArgs e)
		{
			HandleAddressesTapped();
		}

		void OnSettingsTapped(object sender, EventArgs e)
		{
			HandleSettingsTapped();
		}

		void OnSettingsTapped_Android(object sender, Point e)
		{
			HandleSettingsTapped();
		}

		void OnAboutTapped(object sender, EventArgs e)
		{
			HandleAboutTapped();
		}

		void OnAboutTapped_Android(object sender, Point e)
		{
			HandleAboutTapped();
		}

		/// <summary>
		/// async void, so any exception from PushAsync is not returned to the caller. The flag is
		/// set before the await, so a second tap made while the push is still running returns at
		/// once.
		/// </summary>
		async void HandleProfileTapped()
		{
			if (_isProfileTapped)
				return;

			_isProfileTapped = true;

			// Pushed on this page's own Navigation, like the addresses, settings and about rows.
			await Navigation.PushAsync(new MyProfilePage(false, false));
		}

		async void HandleQRCodeTapped()
		{
			if (_isQRCodeTapped)
				return;

			_isQRCodeTapped = true;

			// Unlike the other rows, this page is pushed through Application.Current.MainPage's
			// navigation rather than this page's Navigation property.
			await Application.Current.MainPage.Navigation.PushAsync(new MyQRCodePage());
		}

		/// <summary>
		/// Synchronous. It starts the scan through DeviceControlManager and does not push a page
		/// here, so the flag stays set until OnAppearing runs again.
		/// </summary>
		void HandleQRCodeLoginTapped()
		{
			if (_isQRCodeLoginTapped)
				return;

			_isQRCodeLoginTapped = true;

			DeviceControlManager.Instance.ScanQRCodeLogin();
		}

		/// <summary>
		/// Same guard pattern as the profile row: the flag blocks repeat taps until the page
		/// reappears after MyAddressesPage is popped.
		/// </summary>
		async void HandleAddressesTapped()
		{
			if (_isAddressesTapped)
				return;

			_isAddressesTapped = true;

			await Navigation.PushAsync(new MyAddressesPage());
		}

		/// <summary>
		/// Same guard pattern; reached from the settings row on all three platforms.
		/// </summary>
		async void HandleSettingsTapped()
		{
			if (_isSettingsTapped)
				return;

			_isSettingsTapped = true;

			await Navigation.PushAsync(new SettingsPage());
		}

		/// <summary>
		/// Same guard pattern; the about row is tappable on every platform, via
		/// OnAboutTapped_Android on Android and OnAboutTapped elsewhere.
		/// </summary>
		async void HandleAboutTapped()
		{
			if (_isAboutTapped)
				return;

			_isAboutTapped = true;

			await Navigation.PushAsync(new AboutPage());
		}
	}
}
