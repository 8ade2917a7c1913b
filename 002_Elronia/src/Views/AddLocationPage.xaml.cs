/*
 * Builds an address form in code and binds every control by property name to an
 * AddLocationViewModel set as the binding context. There are pickers for address type, country,
 * province and city, and entries for description, full address and detailed address. The selected
 * Country, passed through AddressEntryVisibilityConverter with parameter "full" or "partial",
 * decides which address controls are visible. Text-changed handlers cut overlong values by writing
 * the shortened text back to the bound view model properties. The submit button first disables
 * itself and the entries, then hands control to the view model's HandleSubmitButtonClicked.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Elronia.Managers;
using Elronia.Models;
using Elronia.ViewModels;
using Elronia.CustomRenderers;
using Elronia.Resx;

namespace Elronia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddLocationPage : ExtendedContentPage
    {
        /// <summary>
        /// Created in the constructor and set as BindingContext. Every string-named binding in
        /// CreateLayout resolves against it, and the text and click handlers read and write it
        /// directly.
        /// </summary>
        AddLocationViewModel _viewModel { get; set; }

        public AddLocationPage()
        {
            InitializeComponent();

            _viewModel = new AddLocationViewModel();
            BindingContext = _viewModel;

            Title = AppResources.AddAddressPageTitle;

            CreateLayout();
        }

        void CreateLayout()
        {
            #region Container
            // The scroll view wraps a stack whose 16-unit top padding and 8-unit spacing may be
            // changed per platform further down.
            ScrollView mainScroll = new ScrollView {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Padding = 0,
                Orientation = ScrollOrientation.Vertical
            };
            StackLayout stack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(16, 8),
                Padding = new Thickness(0, 16, 0, 0),
                Spacing = 8
            };
            // Horizontal row that holds the type picker; on Android a marker label is appended to
            // it.
            StackLayout typePackingLayout = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Padding = 0,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            #endregion

            #region Type Picker
            Picker typePicker = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Title = AppResources.AddressType
            };
            typePicker.SetBinding(Picker.ItemsSourceProperty, "LocationTypesList");
            // Two-way: picking an item writes the chosen string to LocationTypeString, and setting
            // that property from the view model selects the matching item.
            typePicker.SetBinding(Picker.SelectedItemProperty, new Binding("LocationTypeString", BindingMode.TwoWay));
            typePackingLayout.Children.Add(typePicker);
            #endregion

            #region Description Entry
            BaseEntry descriptionEntry = new BaseEntry() {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = AppResources.AddressDescriptionPlaceholder,
                PlaceholderColor = Xamarin.Forms.Color.FromHex(Strings.Instance.EntryPlaceholderColor)
            };
            // nameof only yields the property name, so the binding still resolves at run time by
            // that string. AreEntriesEnabled gates this entry, the other two address entries and
            // the province picker, and the submit handler clears it.
            descriptionEntry.SetBinding(Entry.IsEnabledProperty, nameof(_viewModel.AreEntriesEnabled));
            descriptionEntry.SetBinding(Entry.TextProperty, nameof(_viewModel.Description));
            descriptionEntry.TextChanged += HandleDescriptionEntryTextChanged;
            #endregion

            #region Country, Province, City, and Detailed Entries
            StackLayout countryPackingLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Padding = 0,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };

            Picker countryPicker = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Title = AppResources.Country
            };
            countryPicker.SetBinding(Picker.ItemsSourceProperty, "CountryList");
            // Both index and item are bound. The view model can move the selection through
            // CountryPickerSelectedIndex, while the selected item is written back two-way to
            // Country. Country also feeds the visibility converters below.
            countryPicker.SetBinding(Picker.SelectedIndexProperty, "CountryPickerSelectedIndex");
            countryPicker.SetBinding(Picker.SelectedItemProperty, new Binding("Country", BindingMode.TwoWay));
            countryPackingLayout.Children.Add(countryPicker);

            BaseEntry fullAddressEntry = new BaseEntry()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = AppResources.Address,
                PlaceholderColor = Xamarin.Forms.Color.FromHex(Strings.Instance.EntryPlaceholderColor)
            };
            fullAddressEntry.SetBinding(Entry.IsEnabledProperty, nameof(_viewModel.AreEntriesEnabled));
            fullAddressEntry.SetBinding(Entry.TextProperty, nameof(_viewModel.FullAddress));
            // Visibility follows Country through AddressEntryVisibilityConverter with parameter
            // "full". The province and city pickers and the detailed entry use the same converter
            // with "partial", so the converter can show a different set of controls for each
            // country.
            fullAddressEntry.SetBinding(IsVisibleProperty, new Binding("Country", BindingMode.Default, new ValueConverters.AddressEntryVisibilityConverter(), "full"));
            fullAddressEntry.TextChanged += HandleAddressEntryTextChanged;

            StackLayout provCityDistPackingLayout = new StackLayout
            {
                Margin = 0,
                Padding = 0,
                Orientation = StackOrientation.Horizontal,
                Spacing = Device.RuntimePlatform == Device.iOS ? 8 : 0
            };

            Picker provincePicker = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Title = AppResources.Province
            };
            provincePicker.SetBinding(Picker.ItemsSourceProperty, "ProvinceList");
            provincePicker.SetBinding(Picker.SelectedItemProperty, new Binding("Province", BindingMode.TwoWay));
            provincePicker.SetBinding(IsVisibleProperty, new Binding("Country", BindingMode.Default, new ValueConverters.AddressEntryVisibilityConverter(), "partial"));
            provincePicker.SetBinding(Picker.IsEnabledProperty, "AreEntriesEnabled");

            Picker cityPicker = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Title = AppResources.City
            };
            cityPicker.SetBinding(Picker.ItemsSourceProperty, "CityList");
            cityPicker.SetBinding(Picker.SelectedItemProperty, new Binding("City", BindingMode.TwoWay));
            cityPicker.SetBinding(IsVisibleProperty, new Binding("Country", BindingMode.Default, new ValueConverters.AddressEntryVisibilityConverter(), "partial"));
            // Uses its own flag, IsCityPickerAndAllEntriesEnabled, rather than AreEntriesEnabled,
            // so the city picker can stay disabled while the province picker is enabled.
            cityPicker.SetBinding(Picker.IsEnabledProperty, "IsCityPickerAndAllEntriesEnabled");

            provCityDistPackingLayout.Children.Add(provincePicker);
            provCityDistPackingLayout.Children.Add(cityPicker);

            BaseEntry detailedAddressEntry = new BaseEntry()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = AppResources.DetailedAddressPlaceholder,
                PlaceholderColor = Xamarin.Forms.Color.FromHex(Strings.Instance.EntryPlaceholderColor)
            };
            detailedAddressEntry.SetBinding(Entry.IsEnabledProperty, nameof(_viewModel.AreEntriesEnabled));
            detailedAddressEntry.SetBinding(Entry.TextProperty, nameof(_viewModel.DetailedAddress));
            detailedAddressEntry.SetBinding(IsVisibleProperty, new Binding("Country", BindingMode.Default, new ValueConverters.AddressEntryVisibilityConverter(), "partial"));
            detailedAddressEntry.TextChanged += HandleDetailedAddressEntryTextChanged;
            #endregion

            #region Submit Button
            ExtendedButton submitButton = new ExtendedButton()
            {
                Text = AppResources.Search,
                Style = (Style) Application.Current.Resources["ButtonStyle"],
            };
            // Enabled state comes only from IsSearchButtonEnabled, which the click handler also
            // checks before acting.
            submitButton.SetBinding(IsEnabledProperty, nameof(_viewModel.IsSearchButtonEnabled));
            submitButton.Clicked += HandleSubmitButtonClicked;
            #endregion

            #region Platform-Specific Layout Settings
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    // Android appends a bold 10-point ▼ label, 2 units from the picker, to both
                    // the type row and the country row.
                    typePackingLayout.Children.Add(new Label() { VerticalOptions = LayoutOptions.Center, Text = "▼", FontSize = 10, FontAttributes = FontAttributes.Bold, Margin = new Thickness(2, 0, 0, 0) });
                    countryPackingLayout.Children.Add(new Label() { VerticalOptions = LayoutOptions.Center, Text = "▼", FontSize = 10, FontAttributes = FontAttributes.Bold, Margin = new Thickness(2, 0, 0, 0) });
                    break;
                case Device.iOS:
                    // iOS 11 or later keeps the default stack padding. Older iOS replaces the
                    // stack's top padding with the navigation page's top padding plus 16.
                    if (DependencyService.Get<Interfaces.IDeviceInformation>().IsiOS11OrHigher()) break;
                    stack.Padding = new Thickness(0, App.iOSNavPagePadding.Top + 16, 0, 0);
                    break;
                case Device.UWP:
                    // UWP moves the 16-unit horizontal margin from the stack to the scroll view,
                    // clears the stack margin, and gives the left-aligned button a fixed width of
                    // 128.
                    mainScroll.Margin = new Thickness(16, 0);
                    stack.Margin = 0;
                    submitButton.HorizontalOptions = LayoutOptions.Start;
                    submitButton.WidthRequest = 128;
                    break;
            }
            #endregion
            
            #region Packing Layout
            // Children stack top to bottom: type row, country row, full address, province and city
            // row, detailed address, button. Which of the address controls show depends on the
            // Country bindings above.
            stack.Children.Add(typePackingLayout);
            stack.Children.Add(countryPackingLayout);
            stack.Children.Add(fullAddressEntry);
            stack.Children.Add(provCityDistPackingLayout);
            stack.Children.Add(detailedAddressEntry);
            stack.Children.Add(submitButton);

            mainScroll.Content = stack;
            Content = mainScroll;
            #endregion
        }

        #region Event Handlers (View)
        /// <summary>
        /// Null or whitespace-only descriptions return at once, so they are never cut even when
        /// long. A longer value is cut to DESCRIPTION_MAX_LENGTH through the bound view model
        /// property: with a limit of 10, 12 characters keep the first 10.
        /// </summary>
        void HandleDescriptionEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_viewModel.Description)) return;
                if (_viewModel.Description.Length > _viewModel.DESCRIPTION_MAX_LENGTH)
                {
                    _viewModel.Description = _viewModel.Description.Substring(0, _viewModel.DESCRIPTION_MAX_LENGTH);
                    return;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Same rule as the description handler, cutting FullAddress to ADDRESS_MAX_LENGTH and
        /// skipping null or whitespace-only values.
        /// </summary>
        void HandleAddressEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_viewModel.FullAddress)) return;
                if (_viewModel.FullAddress.Length > _viewModel.ADDRESS_MAX_LENGTH)
                {
                    _viewModel.FullAddress = _viewModel.FullAddress.Substring(0, _viewModel.ADDRESS_MAX_LENGTH);
                    return;
                }
            }
            catch (Exception ex) { }
        }
        
        void HandleProvinceCityDistrictEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Cuts DetailedAddress to the same ADDRESS_MAX_LENGTH as FullAddress, again skipping null
        /// or whitespace-only values.
        /// </summary>
        void HandleDetailedAddressEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_viewModel.DetailedAddress)) return;
                if (_viewModel.DetailedAddress.Length > _viewModel.ADDRESS_MAX_LENGTH)
                {
                    _viewModel.DetailedAddress = _viewModel.DetailedAddress.Substring(0, _viewModel.ADDRESS_MAX_LENGTH);
                    return;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Once the first tap has cleared IsSearchButtonEnabled, this check makes further taps do
        /// nothing. The button, the entries and the province picker are disabled before the view
        /// model's HandleSubmitButtonClicked runs, and this page itself never turns them back on.
        /// </summary>
        void HandleSubmitButtonClicked(object sender, EventArgs e)
        {
            if (_viewModel.IsSearchButtonEnabled)
            {
                _viewModel.IsSearchButtonEnabled = false;
                _viewModel.AreEntriesEnabled = false;
                _viewModel.HandleSubmitButtonClicked();
            }
        }
        #endregion
    }
}
