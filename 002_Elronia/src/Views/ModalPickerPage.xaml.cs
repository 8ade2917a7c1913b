/*
 * Shows a list of strings as a modal picker with a Cancel button, built entirely in code. The
 * constructor wraps each string in a ModalPickerItem that records its position, and CreateLayout
 * then builds the list, a separator and the button. Tapping a row stores that item in
 * SelectedItemRef, disables the list and pops the modal. Cancel pops the page without touching
 * SelectedItemRef, so on a new page it stays null.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using Elronia.CustomRenderers;
using Elronia.Models;
using Elronia.Resx;
using Elronia.Templates;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalPickerPage : ContentPage
    {
        ExtendedListView _listView;
        /// <summary>
        /// Wrapped copies of the constructor's strings, in the same order. The list view uses this
        /// as its ItemsSource, so each tapped row maps back to its Index.
        /// </summary>
        List<ModalPickerItem> _itemsList;

		/// <summary>
		/// Assigned only in HandleItemTapped, so it remains null if Cancel closes the page.
		/// </summary>
		public ModalPickerItem SelectedItemRef { get; set; }

        public ModalPickerPage(List<string> itemsList)
        {
            InitializeComponent();

            _itemsList = new List<ModalPickerItem>();

            // Example: ["Red", "Blue"] gives items (Item "Red", Index 0) and (Item "Blue", Index
            // 1), so a reader of SelectedItemRef gets both the text and its position.
            for (var i = 0; i < itemsList.Count; i++)
            {
                _itemsList.Add(
                    new ModalPickerItem
                    {
                        Item = itemsList[i],
                        Index = i
                    }                    
                );
            }

            CreateLayout();
        }

        void CreateLayout()
        {
            try
            {
                var layout = new StackLayout
                {
                    Padding = 0,
                    Margin = 0,
                    Spacing = 0
                };

                // The template lambda below reads _listView, which is assigned only after this
                // initializer completes. That works because the template runs later, when rows are
                // created.
                _listView = new ExtendedListView(ListViewCachingStrategy.RetainElement)
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    PlaceholderBackground = Color.FromHex("#00FFFFFF"),
					SeparatorColor = (Color)Application.Current.Resources["SeparatorColor"],
                    ItemsSource = _itemsList,
                    HasUnevenRows = true,
                    ItemTemplate = new DataTemplate(() =>
                    {
                        var viewCell = new ViewCell();

                        var t = new Label();

                        // Each platform gets its own cell layout. On any other platform,
                        // viewCell.View stays unset and only the binding below is applied.
                        switch (Device.RuntimePlatform)
                        {
                            case "Android":

                                // This is set from inside the template, so it takes effect when
                                // the first row is built rather than at construction.
                                _listView.SeparatorVisibility = SeparatorVisibility.None;

								t.Margin = new Thickness(24, 12);
                                t.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
								t.FontAttributes = FontAttributes.Bold;
                                viewCell.View = t;
                                
                                break;
                            case "iOS":

								t.Margin = new Thickness(24, 16);
                                t.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
								t.FontAttributes = FontAttributes.Bold;

								// On iOS the label is wrapped in a StackLayout instead of being
								// the cell's view directly.
								var s = new StackLayout
                                {
                                    Margin = 0,
                                    Padding = 0
                                };

                                s.Children.Add(t);

                                viewCell.View = s;
                                
                                break;
                            case "UWP":
                                t.Margin = new Thickness(24, 12);
                                t.Style = Device.Styles.ListItemTextStyle;
                                viewCell.View = t;
                                break;
                        }

                        // Binds to ModalPickerItem.Item, so each row shows the original string.
                        t.SetBinding(Label.TextProperty, "Item");
                        
                        return viewCell;
                    })
                };

                _listView.ItemTapped += HandleItemTapped;

                // On iOS, a 16-unit list header and a spacer of App.iOSStatusBarHeight placed
                // before the list push the first row down.
                if(Device.RuntimePlatform == "iOS")
                {
                    _listView.Header = new ContentView
                    {
                        Margin = 0,
                        Padding = 0,
                        HeightRequest = 16
                    };

                    layout.Children.Add(
                        new ContentView
                        {
                            Margin = 0,
                            Padding = 0,
                            HeightRequest = App.iOSStatusBarHeight
                        }
                    );
                }

                var cancelButton = new ExtendedButton
                {
                    HorizontalOptions = Device.RuntimePlatform == "Android" ? LayoutOptions.EndAndExpand : LayoutOptions.CenterAndExpand,
                    Style = (Style)Application.Current.Resources["FlatButtonStyle"],
                    Text = AppResources.Cancel
                };
                // Closes the page without setting SelectedItemRef.
                cancelButton.Clicked += async (s, e) =>
                {
                    await Application.Current.MainPage.Navigation.PopModalAsync(true);
                };

                // The order is list, then separator, then button container. The list fills the
                // remaining height, so the button sits at the bottom.
                layout.Children.Add(_listView);

                layout.Children.Add(
                    CommonTemplates.GetListViewSeparator(true)
                );

                layout.Children.Add(
                    new ContentView
                    {                        
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Padding = Device.RuntimePlatform == "iOS" ? 8 : 0,
                        Content = cancelButton
                    }
                );

                Content = layout;
            }
            catch (Exception) { }
        }

        void HandleItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
				SelectedItemRef = (ModalPickerItem)e.Item;

                ((ListView)sender).SelectedItem = null;                

                // Disabling the list blocks a second tap while the page is being popped.
                _listView.IsEnabled = false;

                Application.Current.MainPage.Navigation.PopModalAsync(true);
            }
            catch (Exception) { }
        }
    }
}
