/*
 * Lists saved locations from MyAddressesViewModel, with an add-address header row and a delete
 * context action on each row. The page binds to its view model: list items come from
 * LocationManagerReference.Locations and header visibility from
 * LocationManagerReference.LocationCount. On first appearance it asks the view model to sync
 * locations if Settings says that has not happened. Tapping the header pushes AddLocationPage.
 * Tapping a row asks for confirmation, then passes the row's BaiduName to VerifyAddress.
 * _cellIsEnabled acts as a latch, so the header tap works once per appearance.
 */
using System;
using Acr.UserDialogs;
using Elronia.CustomRenderers;
using Elronia.Helpers;
using Elronia.Models;
using Elronia.Resx;
using Elronia.Templates;
using Elronia.ValueConverters;
using Elronia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Views
{
    public partial class MyAddressesPage : ContentPage
    {
        MyAddressesViewModel _viewModel;
        ExtendedListView _locationListView;
        /// <summary>
        /// Gates the header tap. It is false until OnAppearing, cleared by the tap itself, and set
        /// true again only by the next OnAppearing, which fires when the page shows again after
        /// AddLocationPage is popped.
        /// </summary>
        bool _cellIsEnabled;
        /// <summary>
        /// Becomes true on the first OnAppearing, so the sync check runs once per page instance.
        /// </summary>
        bool _didPageAppear;

        public MyAddressesPage()
        {
            InitializeComponent();

            _cellIsEnabled = false;

            _viewModel = new MyAddressesViewModel();

            // Binding paths set up in CreateLayout and its helpers resolve against this view
            // model.
            BindingContext = _viewModel;

            Title = AppResources.MyAddressesPageTitle;

            // The layout is built here in the constructor, before the first OnAppearing.
            CreateLayout();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!_didPageAppear)
            {
                _didPageAppear = true;

                // Syncs only while Settings.DidSyncLocations is false.
                if (!Settings.DidSyncLocations)
                {
                    _viewModel.AttemptToSyncLocations();
                }
            }

            if (!_cellIsEnabled)
            {
                _cellIsEnabled = true;
            }
        }

        void CreateLayout()
        {
            var mainWrapper = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Padding = 0,
                Spacing = 0
            };

            // All the interaction background colours use alpha 00, so rows show no coloured
            // highlight from these properties.
            _locationListView = new ExtendedListView(ListViewCachingStrategy.RetainElement)
            {
                Header = GetListHeader(),
                Footer = new ContentView
                {
                    Margin = 0,
                    Padding = 0
                },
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
                HasUnevenRows = true
            };

            _locationListView.ItemTapped += OnLocationListItemTapped;

            // Row items are the view model's LocationManagerReference.Locations collection, so the
            // list follows whatever that property holds.
            _locationListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "LocationManagerReference.Locations");

            // Android hides the built-in separators, while other platforms use SeparatorColor.
            if (Device.RuntimePlatform == "Android")
            {
                _locationListView.SeparatorVisibility = SeparatorVisibility.None;
            }
            
            mainWrapper.Children.Add(_locationListView);            

            Content = mainWrapper;
        }

        StackLayout GetListHeader()
        {
            var headerLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Padding = 0,
                Spacing = 0
            };

            // The header's visibility is derived from the location count through
            // AddAddressVisibilityConverter.
            headerLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("LocationManagerReference.LocationCount", converter: new AddAddressVisibilityConverter()));

            var addAddressLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Padding = new Thickness(16, 16),
                Spacing = 0
            };

            var addAddressImage = new Image
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 24,
                HeightRequest = 24,
                Margin = new Thickness(0, 0, 16, 0)
            };

            // Each platform gets its own icon file. iOS also applies App.iOSNavPagePadding to the
            // whole header.
            switch (Device.RuntimePlatform)
            {
                case "Android":
                    addAddressImage.Source = ImageSource.FromFile("addcircular.png");
                    break;
                case "iOS":
                    headerLayout.Padding = App.iOSNavPagePadding;
                    addAddressImage.Source = ImageSource.FromFile("images/add_circle.png");
                    break;
                case "UWP":
                    addAddressImage.Source = ImageSource.FromFile("images/add_blue.png");
                    break;
            }

			var addAddressLabel = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = (double)Application.Current.Resources["ListItemTextSize"],
                Text = AppResources.AddAddressPageTitle
			};

            var bottomSeparator = CommonTemplates.GetListViewSeparator(true);

            addAddressLayout.Children.Add(addAddressImage);
            addAddressLayout.Children.Add(addAddressLabel);

			var tgr = new TapGestureRecognizer
			{
				NumberOfTapsRequired = 1
			};

			tgr.Tapped += (s, e) =>
			{
                // A second tap before the next OnAppearing finds _cellIsEnabled false and does
                // nothing.
                if (_cellIsEnabled)
                {
                    _cellIsEnabled = false;

                    // The UI changes and navigation run on the main thread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        addAddressLayout.IsEnabled = false;

						// Tints the row with TableSeparatorColor while the push is in progress.
						addAddressLayout.BackgroundColor = (Color)Application.Current.Resources["TableSeparatorColor"];
                        
                        // PushAsync completes once the new page is shown. The row is then
                        // re-enabled and cleared while AddLocationPage is still on top, but taps
                        // remain blocked by _cellIsEnabled.
                        await Application.Current.MainPage.Navigation.PushAsync(new AddLocationPage());

                        addAddressLayout.IsEnabled = true;
                        addAddressLayout.BackgroundColor = Color.Transparent;
                    });
                }
			};

			addAddressLayout.GestureRecognizers.Add(tgr);

            headerLayout.Children.Add(addAddressLayout);
            headerLayout.Children.Add(bottomSeparator);

            return headerLayout;
		}

        DataTemplate GetListDataTemplate()
        {
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = 0,
                    Spacing = 4,
                    Padding = new Thickness(16, 16)
                };

                var locationNameLabel = new ExtendedLabel
                {
                    IgnoreCustomEvents = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = (double)Application.Current.Resources["ListItemTextSize"]
                };
                locationNameLabel.SetBinding(Label.TextProperty, "BaiduName");
                                
				var locationNameImage = new Image
				{
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
					WidthRequest = 24,
					HeightRequest = 24,
                    Margin = new Thickness(16, 0, 0, 0)
				};
                // The icon comes from the row's LocType through LocationTypeImageConverter.
                locationNameImage.SetBinding(Image.SourceProperty, new Binding("LocType", converter: new LocationTypeImageConverter()));

                layout.Children.Add(locationNameLabel);
                layout.Children.Add(locationNameImage);

                var deleteAction = new MenuItem
                {
                    IsDestructive = true,
                    Text = _viewModel.DeleteItemText
                };
                // The cell's BindingContext is its Location item, so the command binding points
                // its Source explicitly at _viewModel to reach RemoveAddressCommand.
                deleteAction.SetBinding(MenuItem.CommandProperty, new Binding()
                {
                    Source = _viewModel,
                    Path = "RemoveAddressCommand"
                });
                // The parameter is the row's own BaiduName, which tells RemoveAddressCommand which
                // location to remove.
                deleteAction.SetBinding(MenuItem.CommandParameterProperty, "BaiduName");

                var dataTemplate = new ViewCell
                {
                    View = layout
                };

                dataTemplate.ContextActions.Add(deleteAction);

                return dataTemplate;
            });
        }

        /// <summary>
        /// This is async void because it is an event handler that awaits a dialog.
        /// </summary>
        async void OnLocationListItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Rows are Location objects from the bound collection. The selection is cleared
                // immediately after so the row does not stay selected behind the dialog.
                var selectedItem = (Location)e.Item;

                ((ListView)sender).SelectedItem = null;

                // DisplayAlert returns true for Confirm and false for Cancel.
                var shouldSetLocation = await Application.Current.MainPage.DisplayAlert(selectedItem.BaiduName, AppResources.VerifyThisLocation, AppResources.Confirm, AppResources.Cancel);

                if (shouldSetLocation)
                {
                    // Verification is identified by BaiduName, not by the Location object itself.
                    _viewModel.VerifyAddress(selectedItem.BaiduName);
                }
            }
            catch (Exception) { }
        }
    }
}
