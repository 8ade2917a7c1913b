/*
 * Builds, in code, a page for picking a location to share into a chat room. The constructor
 * creates the view model and makes it the BindingContext. `init` then waits for the current
 * position and builds the layout: a platform-specific search bar, a map and a "Live Location"
 * header when a position was found, and a list bound to the view model's `Locations`. The controls
 * bind to `AreControlsEnabled`, and map views also bind to `IsMapVisible`. A tap on a row or on
 * the header turns controls off before passing the choice to `HandleLocationClicked`, and search
 * text changes go to `HandleSearchTextChanged`.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

using Elronia.Templates;
using Elronia.Interfaces;
using Elronia.Models;
using Elronia.ViewModels;
using Elronia.Resx;
using Elronia.CustomRenderers;

using Acr.UserDialogs;
using FFImageLoading.Transformations;
using Elronia.Helpers;
using Elronia.Managers;

namespace Elronia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GoogleMapSelectLocationPage : ExtendedContentPage
    {

        private const bool ENABLE_SEARCH_BAR = true;

        /// <summary>
        /// Created once in the constructor and shared by every handler. `CreateLayout` also gives
        /// it the list through `ResultsList`.
        /// </summary>
        GoogleMapSelectLocationViewModel _viewModel;
        /// <summary>
        /// `prevPageSubtitle` is only read on Android. When it is null there, the subtitle is left
        /// alone.
        /// </summary>
        public GoogleMapSelectLocationPage(ChatRoom chatRoom, string prevPageSubtitle = null)
        {
            InitializeComponent();

            // Controls built later in `CreateLayout` set no BindingContext of their own. They
            // inherit this one once placed under `Content`, which is how paths such as "Locations"
            // and "AreControlsEnabled" resolve.
            _viewModel = new GoogleMapSelectLocationViewModel(chatRoom);
            BindingContext = _viewModel;
            Title = AppResources.ShareLocationPageTitle;

            // Android hands the earlier page's subtitle to the helper. Every other platform sets
            // `Subtitle` to an empty string instead.
            if (Device.RuntimePlatform == Device.Android)
            {
                if (prevPageSubtitle != null)
                {
                    HidePrevPageSubtitleOnThisPage_Droid(prevPageSubtitle);
                }
            }
            else
            {
                Subtitle = "";
            }

            // `init` is async void and not awaited. The constructor returns before the code-built
            // layout exists, and `Content` is only replaced once the location lookup completes.
            init();
        }

        /// <summary>
        /// The order matters. `UpdateCurrentLocation` must finish first because `CreateMapView`
        /// reads `CurrentLocation`, and its result decides whether the map and header appear.
        /// `GetAllPossibleCurrentLocationInformation` runs only after the layout and `ResultsList`
        /// exist. The method is async void, so this catch is the only place its faults are handled.
        /// </summary>
        public async void init()
        {
            try
            {
                // The bool result becomes `didRetrieveCurrentLocationGPS` in `CreateLayout`.
                var result = await _viewModel.UpdateCurrentLocation();

                CreateLayout(result);

                _viewModel.GetAllPossibleCurrentLocationInformation();

            } catch (Exception e)
            {
                // Logs the full exception text. If the failure happens before `CreateLayout`, the
                // page keeps whatever content it had.
                LogManager.Instance.Log("GoogleMapSelectLocationPage - init ERROR: "+e.ToString());
            }
        }

        /// <summary>
        /// Stacks the children top to bottom: iOS spacer, search bar, then map, header and
        /// separator when GPS succeeded, then the results list. If GPS failed, only the search bar
        /// and list are shown. `Content` is assigned as the last step, so an exception anywhere
        /// earlier leaves the old content in place and logs only `e.Message`.
        /// </summary>
        void CreateLayout(bool didRetrieveCurrentLocationGPS)
        {
            try
            {
                //we handle all the content manually and do not let the xaml define most of it. 
                //the reason is that the inside listview will not update when 
                //we use certain advanced dyanmic features. Oddly only applies to Android platform!
                var stackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0,
                    Padding = new Thickness(0)
                };

                //Very important for devices running iOS 11 and higher to avoid seeing top half of 
                //first cell in the listview displayed underneath the status bar. 
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // The spacer is as tall as the nav bar and status bar combined. Without it the
                    // first row would sit under them on iOS 11+.
                    if (DependencyService.Get<IDeviceInformation>().IsiOS11OrHigher())
                    {
                        stackLayout.Children.Add(new ContentView()
                        {
                            HeightRequest = App.iOSNavBarHeight + App.iOSStatusBarHeight
                        });
                    }
                }

                #region Google Map

                ExtendedListView resultsList;

                // Returns null on iOS or on failure, and then nothing is added for the search bar.
                var searchBar = CreateSearchBarLayout();
                if (searchBar != null)
                {
                    stackLayout.Children.Add(searchBar);
                }

                if (didRetrieveCurrentLocationGPS)
                {
                    // Can be null if building the map threw. The header and separator below are
                    // still added, because they depend only on the GPS flag.
                    var map = CreateMapView();

                    if (map != null)
                    {
                        stackLayout.Children.Add(map);
                    }

                    // The header is hidden when `IsMapVisible` is false, and it is only added at
                    // all when a position was found.
                    stackLayout.Children.Add(GetListHeader());
                    stackLayout.Children.Add(CommonTemplates.GetListViewSeparator(false));
                }


                // With RecycleElement, cells are reused between rows. Cell content therefore has
                // to come entirely from bindings, as the template's `Description` binding does.
                // The footer is an empty view.
                resultsList = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
                {
                    Footer = GetListFooter()
                };

                resultsList.ItemTemplate = GetListDataTemplate();
                // In Xamarin's #AARRGGBB hex form, the 00 alpha makes this fully transparent.
                // Together with the lines that follow, rows show no background color in any drag,
                // hover, press or selected state.
                resultsList.BackgroundColor = Color.FromHex("#00FFFFFF");
                resultsList.DragBackground = Color.FromHex("#00FFFFFF");
                resultsList.PlaceholderBackground = Color.FromHex("#00FFFFFF");
                resultsList.PointerOverBackground = Color.FromHex("#00FFFFFF");
                resultsList.PressedBackground = Color.FromHex("#00FFFFFF");
                resultsList.SelectedBackground = Color.FromHex("#00FFFFFF");
                resultsList.SelectedPointerOverBackground = Color.FromHex("#00FFFFFF");
                resultsList.SelectedPressedBackground = Color.FromHex("#00FFFFFF");

                resultsList.IsPullToRefreshEnabled = false;

                // The cast throws if the resource is missing or is not a Color. The outer catch
                // then skips setting `Content` at all.
                resultsList.SeparatorColor = (Color)Application.Current.Resources["SeparatorColor"];
                resultsList.HasUnevenRows = true;

                // When the map is shown, the list asks for only 50 units and does not expand, so
                // the map takes the remaining height. When there is no map, the list expands to
                // fill the page instead.
                if (didRetrieveCurrentLocationGPS)
                {
                    resultsList.HeightRequest = 50;
                }
                else
                {
                    resultsList.VerticalOptions = LayoutOptions.FillAndExpand;
                }

                // `OnItemSelected` casts the selected item to `LocationSearchResult`, so
                // `Locations` is expected to hold that type.
                resultsList.SetBinding(ListView.ItemsSourceProperty, new Binding("Locations", BindingMode.Default));
                // While `AreControlsEnabled` is false the whole list ignores input, on top of the
                // handler's own guard.
                resultsList.SetBinding(ListView.IsEnabledProperty, "AreControlsEnabled");
                
                resultsList.ItemSelected += OnItemSelected;

                stackLayout.Children.Add(resultsList);
                // The view model keeps this same list instance.
                _viewModel.ResultsList = resultsList;

                Content = stackLayout;

                #endregion
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("GoogleMapSelectLocationPage- CreateLayout ERROR: " + e.Message);
            }
        }
        
        /// <summary>
        /// Builds a 56-high tappable row with a round icon and the text "Live Location". A single
        /// tap goes to `OnLiveLocationClicked`. If building the inside fails, the frame is still
        /// returned, with its bindings but possibly without content.
        /// </summary>
        View GetListHeader()
        {
            var contentView = new ExtendedFrame
            {
                HasShadow = false,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 56
            };

            try
            {
                contentView.SetBinding(ExtendedFrame.IsEnabledProperty, "AreControlsEnabled");
                contentView.SetBinding(ExtendedFrame.IsVisibleProperty, "IsMapVisible");

                contentView.SingleTap += OnLiveLocationClicked;

                var headerContent = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0),
                    Spacing = 4,
                    Padding = new Thickness(16, 0, 0, 0)
                };

                string imageURL = "";

                // Android loads the icon by bare file name, while iOS and UWP use an "images/"
                // path. Any other platform keeps the empty path.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        imageURL = "livelocation2.png";
                        break;
                    case Device.iOS:
                        imageURL = "images/livelocation2.png";
                        break;
                    case Device.UWP:
                        imageURL = "images/livelocation2.png";
                        break;
                }

                // The image is decoded at 24×24 dip to match its requested size. The shared circle
                // transformation from app resources is applied to placeholders too.
                var automaticLocationButton = new FFImageLoading.Forms.CachedImage()
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 24,
                    HeightRequest = 24,
                    DownsampleWidth = 24,
                    DownsampleHeight = 24,
                    DownsampleToViewSize = true,
                    DownsampleUseDipUnits = true,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Source = ImageSource.FromFile(imageURL),
                    TransformPlaceholders = true,
                    Transformations = new List<FFImageLoading.Work.ITransformation>() { (CircleTransformation)Application.Current.Resources["FFCircleTransformation"] }

                };

                string realTimeString = "Live Location";

                var realTimeLocationLabel = new ExtendedLabel
                {
                    IgnoreCustomEvents = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = (double)Application.Current.Resources["ListItemTextSize"],
                    Text = realTimeString,
                };

                headerContent.Children.Add(automaticLocationButton);
                headerContent.Children.Add(realTimeLocationLabel);

                contentView.Content = headerContent;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("GoogleMapSelectLocationPage - GetListHeader ERROR: "+e.ToString());
            }

            return contentView;
        }

        /// <summary>
        /// Supplies the list footer, an empty expanding view with no margin or padding.
        /// </summary>
        View GetListFooter()
        {
            var headerContent = new ContentView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
            };

            return headerContent;
        }

        /// <summary>
        /// Each cell is a horizontal stack with 16 units of padding on every side, holding one
        /// label bound to the item's `Description`.
        /// </summary>
        DataTemplate GetListDataTemplate()
        {

            return new DataTemplate(() =>
            {
                StackLayout headerContent = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0),
                    Spacing = 4,
                    Padding = new Thickness(16, 16)
                };

                var labelName = new ExtendedLabel
                {
                    IgnoreCustomEvents = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = (double)Application.Current.Resources["ListItemTextSize"],
                };

                labelName.SetBinding(Label.TextProperty, "Description");


                headerContent.Children.Add(labelName);

                // A new ViewCell is built each time the list asks the template for a cell. With
                // RecycleElement, those cells are then rebound to other rows.
                return new ViewCell
                {
                    View = headerContent
                };
            }); //Yes! DataTemplate can have this weird Lambda format , with '=>' and '{' '}'
        }

        /// <summary>
        /// Returns the search bar view for Android or UWP, or null for iOS, where nothing is built
        /// here. Failures also return null. On every platform it first wires the page-level search
        /// events and sets `HasSearchBar`.
        /// </summary>
        StackLayout CreateSearchBarLayout()
        {
            //means we won't draw it.

            StackLayout masterSearchBarContent = null;

            try
            {

                // Each call adds one more handler. `init` calls `CreateLayout`, and so this
                // method, once per page.
                this.SearchBarTextChanged += HandleSearchBarTextChanged;

                this.SearchBarCancelButtonClicked += HandleSearchBarCancelButtonClicked;

                this.HasSearchBar = true;

                // `cornerRadius` only takes effect on Android, where it becomes 8 for the card.
                int cornerRadius = 0;
                var innerMarginThinkness = new Thickness(16, 0);

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:

                        cornerRadius = 8;
                        var searchBarAndroid = new BaseEntry
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Center,
                            Placeholder = AppResources.Search,
                            PlaceholderColor = Color.FromHex(Strings.Instance.EntryPlaceholderColor),
                            HasUnderLine = false,
                            Margin = new Thickness(0) //issue is with nested Padding in parent layouts not being managed properly by XF API. Use margin instead.
                        };

                        // Input is allowed only while the view model's `IsSearchBarEnabled` is
                        // true.
                        searchBarAndroid.SetBinding(BaseEntry.IsEnabledProperty, new Binding("IsSearchBarEnabled", BindingMode.Default, null, null, null, null));
                        // The Android entry feeds the same handler as the page-level event, so the
                        // view model sees one text path.
                        searchBarAndroid.TextChanged += HandleSearchBarTextChanged;

                        var searchBarContentAndroid = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Margin = innerMarginThinkness,
                            Padding = new Thickness(0, 0),
                            Spacing = 24
                        };

                        ExtendedButton searchIconAndroid = new ExtendedButton
                        {
                            VerticalOptions = LayoutOptions.Center,
                            BackgroundColor = Color.Transparent,
                            CustomImage = (FileImageSource)ImageSource.FromFile("ic_search2.png"),
                            ImageTintColor = Color.FromHex(Strings.Instance.AccentColor),
                            Elevation = 0,
                            Margin = new Thickness(0),
                            Padding = new Thickness(0),
                            HeightRequest = 24,
                            WidthRequest = 24
                        };

                        ExtendedButton clearSearchAndroid = new ExtendedButton
                        {
                            VerticalOptions = LayoutOptions.Center,
                            BackgroundColor = Color.Transparent,
                            CustomImage = (FileImageSource)ImageSource.FromFile("ic_close.png"),
                            ImageTintColor = Color.FromHex(Strings.Instance.ChatActionButtonImageColor),
                            Elevation = 0,
                            Margin = new Thickness(0),
                            Padding = new Thickness(0),
                            HeightRequest = 24,
                            WidthRequest = 24
                        };
                        // Shown or hidden by the view model through `IsClearSearchButtonVisible`.
                        clearSearchAndroid.SetBinding(ExtendedButton.IsVisibleProperty, "IsClearSearchButtonVisible");
                        // Setting `Text` to empty raises the entry's `TextChanged` when the text
                        // differs. That sends the old text and an empty new value to
                        // `HandleSearchTextChanged`.
                        clearSearchAndroid.Clicked += (s, e) => { searchBarAndroid.Text = string.Empty; };

                        searchBarContentAndroid.Children.Add(searchIconAndroid);
                        searchBarContentAndroid.Children.Add(searchBarAndroid);
                        searchBarContentAndroid.Children.Add(clearSearchAndroid);

                        // The card is white with an 8 corner radius and elevation 1. Its 8
                        // horizontal and 12 vertical margin shows the `TableSeparatorColor` band
                        // of the wrapper around it.
                        var cardViewAndroid = new ExtendedFrame
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            CornerRadius = (float)cornerRadius,
                            Elevation = 1,
                            BackgroundColor = Color.White,
                            Margin = new Thickness(8, 12),
                            Padding = new Thickness(0)
                        };

                        cardViewAndroid.Content = searchBarContentAndroid;

                        var searchBarPaddingAndroid = new ContentView
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Margin = new Thickness(0),
                            Padding = new Thickness(0),
                            BackgroundColor = (Color)Application.Current.Resources["TableSeparatorColor"]
                        };

                        searchBarPaddingAndroid.Content = cardViewAndroid;

                        masterSearchBarContent = new StackLayout
                        {
                            Margin = new Thickness(0),
                            Padding = new Thickness(0),
                            Spacing = 0,
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        };

                        masterSearchBarContent.Children.Add(searchBarPaddingAndroid);
                        break;

                    // iOS builds no in-content bar. Only the page-level subscriptions and
                    // `HasSearchBar = true` set above apply there.
                    case Device.iOS:

                        break;

                    case Device.UWP:

                        // UWP uses the stock `SearchBar` inside a 12-unit margin, bound to the
                        // same enable flag and text handler as Android.
                        masterSearchBarContent = new StackLayout
                        {
                            Orientation = StackOrientation.Vertical,
                            Margin = new Thickness(12, 12),
                            Padding = new Thickness(0),
                            Spacing = 0
                        };

                        SearchBar searchBar = new SearchBar
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Center,
                            Placeholder = AppResources.Search,
                            PlaceholderColor = Color.FromHex(Strings.Instance.EntryPlaceholderColor),
                            Margin = new Thickness(0) //issue is with nested Padding in parent layouts not being managed properly by XF API. Use margin instead.
                        };

                        searchBar.SetBinding(SearchBar.IsEnabledProperty, new Binding("IsSearchBarEnabled", BindingMode.Default, null, null, null, null));
                        searchBar.TextChanged += HandleSearchBarTextChanged;

                        masterSearchBarContent.Children.Add(searchBar);
                        break;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("GoogleMapSelectLocationPage - CreateSearchBarLayout ERROR: " + e.ToString());
            }
            // A null result tells `CreateLayout` to add no search bar.
            return masterSearchBarContent;
        }

        /// <summary>
        /// Builds the map view for the view model's `MapViewType`, centred on `CurrentLocation`.
        /// `CurrentLocation.X` is used as latitude and `Y` as longitude. Google gets a native map,
        /// Baidu gets generated HTML, and all other types load the OpenStreetMap web page. Any
        /// exception is logged with the map type and yields null.
        /// </summary>
        View CreateMapView()
        {
            try
            {
                switch (_viewModel.MapViewType)
                {
                    case Models.MapType.Baidu:
                        // The Baidu HTML is generated by `MapsHelper` for the current point at
                        // zoom 18.
                        var returnValue0 = new WebView
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Source = new HtmlWebViewSource()
                            {
                                Html = MapsHelper.GetBaiduMapHtml(_viewModel.CurrentLocation.X, _viewModel.CurrentLocation.Y, 18)
                            }
                        };

                        
                        returnValue0.SetBinding(WebView.IsEnabledProperty, "AreControlsEnabled");
                        returnValue0.SetBinding(WebView.IsVisibleProperty, "IsMapVisible");

                        return returnValue0;

                    case Models.MapType.Google:

                        // The visible region is a circle of `GoogleMapHelper.DEFAULT_RADIUS`
                        // around the current position.
                        var span = Xamarin.Forms.GoogleMaps.MapSpan.FromCenterAndRadius(new Xamarin.Forms.GoogleMaps.Position(_viewModel.CurrentLocation.X,_viewModel.CurrentLocation.Y), GoogleMapHelper.DEFAULT_RADIUS);

                        // This is a street map with zoom, scroll, compass, toolbar, indoor and
                        // my-location controls enabled. The map shows the device's own location as
                        // well.
                        var returnValue1 = new Xamarin.Forms.GoogleMaps.Map

                        {
                            MapType = Xamarin.Forms.GoogleMaps.MapType.Street,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            UiSettings =
                            {
                                ZoomControlsEnabled = true,
                                ZoomGesturesEnabled = true,
                                MapToolbarEnabled = true,
                                MyLocationButtonEnabled = true,
                                IndoorLevelPickerEnabled = true,
                                CompassEnabled = true,
                                ScrollGesturesEnabled = true
                            },
                            MyLocationEnabled = true,
                            IsIndoorEnabled = true
                        };

                        returnValue1.SetBinding(Xamarin.Forms.GoogleMaps.Map.IsEnabledProperty, "AreControlsEnabled");
                        returnValue1.SetBinding(Xamarin.Forms.GoogleMaps.Map.IsVisibleProperty, "IsMapVisible");

                        //Very important we instantiate it from code not visual pane
                        returnValue1.MoveToRegion(span, true);
                        // The map has already been told to animate to the span before it is
                        // returned.
                        return returnValue1;


                    case Models.MapType.OpenStreetMap:
                        // The URL fragment is zoom 17, then X, then Y, which the OpenStreetMap
                        // site reads as zoom/latitude/longitude.
                        string htmlUR0 = "https://www.openstreetmap.org/#map=17/{0}/{1}&layers=N";

                        // InvariantCulture keeps the decimal point regardless of device culture.
                        // For example, 52.5 is written as "52.5" and not "52,5", which would break
                        // the URL path.
                        string htmlUrlString0 = String.Format(CultureInfo.InvariantCulture, htmlUR0, _viewModel.CurrentLocation.X, _viewModel.CurrentLocation.Y);

                        var returnValue2 = new WebView
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Source = htmlUrlString0
                        };
                        
                        returnValue2.SetBinding(WebView.IsEnabledProperty, "AreControlsEnabled");
                        returnValue2.SetBinding(WebView.IsVisibleProperty, "IsMapVisible");

                        return returnValue2;


                    // The Apple type loads the same OpenStreetMap page as the case above.
                    case Models.MapType.Apple:
                        string htmlUR1 = "https://www.openstreetmap.org/#map=17/{0}/{1}&layers=N";

                        string htmlUrlString1 = String.Format(CultureInfo.InvariantCulture, htmlUR1, _viewModel.CurrentLocation.X, _viewModel.CurrentLocation.Y);
                        var returnValue3 = new WebView
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Source = htmlUrlString1
                        };

                        
                        returnValue3.SetBinding(WebView.IsEnabledProperty, "AreControlsEnabled");
                        returnValue3.SetBinding(WebView.IsVisibleProperty, "IsMapVisible");

                        return returnValue3;

                    // Any other map type also falls back to the OpenStreetMap web page.
                    default:

                        string htmlUR = "https://www.openstreetmap.org/#map=17/{0}/{1}&layers=N";

                        string htmlUrlString = String.Format(CultureInfo.InvariantCulture, htmlUR, _viewModel.CurrentLocation.X, _viewModel.CurrentLocation.Y);
                        var returnValue = new WebView
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Source = htmlUrlString
                        };

                        returnValue.SetBinding(WebView.IsEnabledProperty, "AreControlsEnabled");
                        returnValue.SetBinding(WebView.IsVisibleProperty, "IsMapVisible");

                        return returnValue;
                }

            }
            catch (Exception e)
            {
                // After logging, control falls through to return null. `CreateLayout` then skips
                // the map but still adds the header.
                LogManager.Instance.Log("GoogleMapSelectLocationPage - CreateMapView [MapType: "+_viewModel.MapViewType.ToString()+ "] ERROR: " + e.ToString());
            }

            return null;
        }

        /// <summary>
        /// Ignores taps while controls are off, then turns them off before handling, so a quick
        /// second tap does nothing. Nothing on this page turns `AreControlsEnabled` back on.
        /// </summary>
        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (!_viewModel.AreControlsEnabled)
                {
                    return;
                }

                _viewModel.AreControlsEnabled = false;

                // Clearing the selection lets the same row be picked again. It also raises
                // `ItemSelected` with a null item, but that second call returns at the guard
                // because controls are now off.
                var result = (LocationSearchResult)e.SelectedItem;
                ((ListView)sender).SelectedItem = null;

                // The chosen result is handed to the view model, which decides what sharing the
                // location means.
                _viewModel.HandleLocationClicked(result);

            } catch (Exception ex)
            {
                LogManager.Instance.Log("GoogleMapSelectLocationPage - OnItemSelected ERROR: "+ ex.ToString());
            }
        }

        /// <summary>
        /// Follows the same guard-then-disable order as `OnItemSelected`. It sends the view model's
        /// live-location result instead of a list row, and ignores the tap point.
        /// </summary>
        void OnLiveLocationClicked(object sender, Point e)
        {
            try
            {
                if (!_viewModel.AreControlsEnabled)
                {
                    return;
                }

                _viewModel.AreControlsEnabled = false;
                _viewModel.HandleLocationClicked(_viewModel.GetLiveLocationSearchResult());

            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GoogleMapSelectLocationPage - OnLiveLocationClicked ERROR: "+ ex.ToString());
            }
        }

        /// <summary>
        /// Forwards both the old and new text so the view model can compare them. A null event args
        /// is ignored.
        /// </summary>
        void HandleSearchBarTextChanged(object sender, TextChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            _viewModel.HandleSearchTextChanged(e.OldTextValue, e.NewTextValue);
        }

        /// <summary>
        /// Cancel is reported as a change from null to empty text, the same as clearing the search.
        /// </summary>
        void HandleSearchBarCancelButtonClicked(object sender, EventArgs e)
        {
            _viewModel.HandleSearchTextChanged(null, string.Empty);
        }

    }

}
