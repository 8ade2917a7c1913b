/*
 * Shows a read-only detail page for a chat location, built in code. The constructor wraps the
 * location in a view model, makes it the binding context, then builds a vertical stack of
 * label/value rows plus a close button. Each row binds its text and its visibility to one view
 * model property by name, and the URL row opens the site in a browser when tapped. Closing pops
 * the modal stack of the application's main page, guarded by a flag so repeated taps pop only
 * once.
 */
using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Elronia.Managers;
using Elronia.Resx;
using Elronia.Models.Json;
using Elronia.ValueConverters;
using Elronia.ViewModels;
using Elronia.CustomRenderers;

namespace Elronia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewChatLocationInfoPage : ExtendedContentPage
    {
        /// <summary>
        /// Set on the first close tap and never cleared, so later taps while the pop is in progress
        /// do nothing.
        /// </summary>
        bool _isClosing;


        ViewChatLocationInfoViewModel _viewModel;


        public ViewChatLocationInfoPage(ChatLocation chatLocation)
        {
            InitializeComponent();

            _isClosing = false;
            _viewModel = new ViewChatLocationInfoViewModel(chatLocation);
            // Row bindings created in CreateLayout resolve their property paths against this view
            // model.
            this.BindingContext = _viewModel;

            CreateLayout();
        }
        

        private void CreateLayout()
        {
            try
            {
                // The cast throws if the resource is missing or not a double; the catch below then
                // logs it and the page is left without content.
                double fontSize = (double)Application.Current.Resources["ListItemTextSize"];
                StackLayout layout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0),
                    Padding = new Thickness(16, 16, 16, 16)
                };

                // Property names come from nameof, so binding paths follow renames of view model
                // members.
                layout.Children.Add(CreateTextInfoGrid(fontSize, AppResources.Name, nameof(_viewModel.Name)));
                layout.Children.Add(CreateTextInfoGrid(fontSize, AppResources.Address, nameof(_viewModel.Address)));
                layout.Children.Add(CreateTextInfoGrid(fontSize, AppResources.Phone, nameof(_viewModel.PhoneNumber)));
                layout.Children.Add(CreateTextInfoGrid(fontSize, "GPS", nameof(_viewModel.FormattedCoordinates)));
                // Only the website row gets a colour, underline and tap handler; the handler reads
                // WebsiteUrl at tap time, so it uses the current value rather than the one at
                // layout time.
                layout.Children.Add(CreateTextInfoGrid(fontSize, "URL", nameof(_viewModel.WebsiteUrl), Color.FromHex("#0094FF"), true,
                    new EventHandler<Point>(async (s, e) => 
                    {
                        try
                        {
                            // Any exception from launching the browser is caught and dropped, so a
                            // failed launch leaves the page unchanged.
                            await Browser.OpenAsync(_viewModel.WebsiteUrl, BrowserLaunchMode.SystemPreferred);
                        }
                        catch (Exception)
                        { }                        
                    })));
                layout.Children.Add(CreateCloseButton(fontSize));
                
                Content = layout;

            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ViewChatLocationInfoPage - CreateLayout ERROR: " + ex.ToString());
            }
        }        

        /// <summary>
        /// Builds one row: a bold caption in the left column and the bound value in the right. On
        /// an exception the partly built grid is still returned, so the caller always gets a child
        /// to add.
        /// </summary>
        private Grid CreateTextInfoGrid(double fontSize, string label, string textBindingPropertyName, Color? color = null, bool hasUnderline = false,
            EventHandler<Point> onTextClickedHandler = null )
        {
            Grid grid = new Grid();
            try
            {
                grid.RowDefinitions.Add(new RowDefinition());
                // Star widths split the row 30/70; for example 300 units of width give 90 to the
                // caption and 210 to the value.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) });

                // Visibility uses the same binding path as the value text, passed through a
                // converter, so the whole row's visibility follows that property.
                grid.SetBinding(
                    VisualElement.IsVisibleProperty,
                        new Binding(
                        textBindingPropertyName,
                        BindingMode.OneWay,
                        new StringIsNotEmptyToBooleanConverter()
                        ));

                // The caption is right-aligned and ends with a colon, e.g. "GPS: ", so it sits
                // against the value column.
                var labelField = new Label
                {
                    Text = string.Format("{0}: ", label),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = fontSize,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    VerticalTextAlignment = TextAlignment.Start,
                };


                var textField = new ExtendedLabel()
                {
                    FontSize = fontSize,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    VerticalTextAlignment = TextAlignment.Start,
                    HasUnderline = hasUnderline
                };
                textField.SetBinding(Label.TextProperty, textBindingPropertyName);

                if (color.HasValue && color is Color)
                {
                    textField.TextColor = (Color)color;
                }

                if(onTextClickedHandler != null)
                {
                    textField.SingleTap += onTextClickedHandler;
                }
                
                grid.Children.Add(labelField, 0, 0);
                grid.Children.Add(textField, 1, 0);

            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ViewChatLocationInfoPage - CreateTextInfoGrid ERROR: " + ex.ToString());
            }

            return grid;
        }


        private Button CreateCloseButton(double fontSize)
        {
            var button = new Xamarin.Forms.Button()
            {
                Text = AppResources.Close,
                FontSize = fontSize,
                FontAttributes = FontAttributes.Bold,
                Padding = new Thickness(32, 16),
                Margin = new Thickness(0, 32)
            };
            button.Clicked += CloseButton_Clicked;

            return button;
        }

        private async void CloseButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!_isClosing)
                {
                    _isClosing = true;

                    // The pop goes through the main page's navigation rather than this page's own,
                    // so it removes the top modal page on that stack.
                    await ((Xamarin.Forms.Page)Xamarin.Forms.Application.Current.MainPage).Navigation.PopModalAsync();
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ViewChatLocationInfoPage - CloseButton_Clicked ERROR: " + ex.ToString());
            }
        }
    }

}
