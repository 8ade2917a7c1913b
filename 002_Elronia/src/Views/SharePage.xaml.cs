/*
 * Builds a share screen entirely in code: a header with Cancel, a title and Share, then a search
 * bar, a message label and a list of share targets. The constructor wraps the user, chat rooms and
 * contacts in a ShareViewModel and makes it the page's binding context, so every string binding
 * path here names a property on that view model. User input flows back the other way: search text,
 * button clicks and list taps are each forwarded to a matching Handle method on the view model.
 * The two checkbox images are only passed through, either to the item template selector or to the
 * cell template.
 */
using System;
using System.Collections.Generic;
using Elronia.Models;
using Elronia.Models.Json.NSUserDefaults;
using Elronia.Templates;
using Elronia.ViewModels;
using Elronia.ValueConverters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using FFImageLoading.Cache;
using FFImageLoading.Work;
using FFImageLoading.Transformations;
using User = Elronia.Models.Json.NSUserDefaults.User;
using ChatRoom = Elronia.Models.Json.NSUserDefaults.ChatRoom;

namespace Elronia.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SharePage : ContentPage {
        /// <summary>
        /// Assigned once in the constructor; bindings read from it and the event handlers below
        /// call into it.
        /// </summary>
        ShareViewModel _viewModel;

        public SharePage(
            User user,
            ChatRoom[] chatRooms, 
            Contact[] contacts,
            ImageSource checkboxUnchecked,
            ImageSource checkboxChecked,
            ImageSource defaultAvatar,
            ImageSource defaultGroupChatAvatar)
            {
            InitializeComponent();
            // The default avatars go to the view model, while the checkbox images are kept for the
            // layout.
            _viewModel = new ShareViewModel(user, chatRooms, contacts, defaultAvatar, defaultGroupChatAvatar);
            // Views built in CreateLayout get this context through Content, so paths such as
            // "ShareableEndpoints" resolve against _viewModel.
            BindingContext = _viewModel;
            // CreateLayout assigns Content, so it replaces any content set by InitializeComponent.
            CreateLayout(checkboxUnchecked, checkboxChecked);
        }

        private void CreateLayout(
            ImageSource checkboxUnchecked,
            ImageSource checkboxChecked) {
            // Children are stacked top to bottom in the order they are added: header, search bar,
            // message label, list.
            StackLayout layout = new StackLayout() {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Margin = 0,
                Padding = 0,
            };
            Label emptyLabel = new Label() {
                FontSize = 16,
                Margin = new Thickness(16, 2),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.CharacterWrap,
            };
            // The label has no fixed text; what it shows comes entirely from the view model's
            // Message.
            emptyLabel.SetBinding(Label.TextProperty, "Message");
            // RecycleElement reuses cells while scrolling, so each cell must take all of its
            // content from bindings. The background hex has alpha 00, which makes it fully
            // transparent. HasUnevenRows lets each row take its own content height.
            ListView listView = new ListView(ListViewCachingStrategy.RecycleElement) {
                Footer = new ContentView() {
                    HeightRequest = 0,
                    WidthRequest = 0,
                    Margin = 0,
                    Padding = 0,
                },
                ItemTemplate = new ShareEndpointTemplateSelector(checkboxChecked, checkboxUnchecked),
                BackgroundColor = Color.FromHex("#00FFFFFF"),
                SeparatorColor = Color.FromHex("#FFCECED2"),
                IsPullToRefreshEnabled = false,
                HasUnevenRows = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            listView.SetBinding(ListView.ItemsSourceProperty, "ShareableEndpoints");
            // The list is disabled with the same flag that ListView_ItemTapped checks before
            // acting on a tap.
            listView.SetBinding(ListView.IsEnabledProperty, "AreControlsEnabled");
            listView.ItemTapped += ListView_ItemTapped;
            layout.Children.Add(GetHeaderContainer());
            layout.Children.Add(GetSearchBar());
            layout.Children.Add(emptyLabel);
            layout.Children.Add(listView);
            Content = layout;
        }

        private DataTemplate GetListDataTemplate(
            ImageSource checkboxUnchecked,
            ImageSource checkboxChecked) {
            // The factory runs once for each cell the list creates. Each cell is a horizontal row
            // holding an avatar, a bold name and a checkbox image pushed to the end.
            return new DataTemplate(() => {
                StackLayout layout = new StackLayout() {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = 0,
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(16, 8),
                    Spacing = 4,
                };
                // One value sets both the display size and the decode size. With
                // DownsampleUseDipUnits, the bitmap is decoded at 40x40 device-independent units
                // instead of at full resolution.
                int size = 40;
                // Avatars are cached on disk for 365 days and cropped to a circle with a 4-unit
                // #ababab border. Because TransformPlaceholders is true, placeholders are drawn as
                // circles too.
                CachedImage avatarImage = new CachedImage() {
                    Aspect = Aspect.AspectFill,
                    WidthRequest = size,
                    HeightRequest = size,
                    DownsampleWidth = size,
                    DownsampleHeight = size,
                    DownsampleToViewSize = true,
                    DownsampleUseDipUnits = true,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    TransformPlaceholders = true,
                    Margin = 0,
                    CacheType = CacheType.Disk,
                    CacheDuration = TimeSpan.FromDays(365),
                    Transformations = new List<ITransformation>() {
                        new CircleTransformation(4, "#ababab"),
                    },
                };
                avatarImage.SetBinding(CachedImage.SourceProperty, "AvatarImageSource");
                Label nameLabel = new Label() {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                Image checkImage = new Image() {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 24,
                    HeightRequest = 24,
                };
                // The converter receives checked at index 0 and unchecked at index 1, and chooses
                // between them from IsSelected.
                checkImage.SetBinding(Image.SourceProperty, new Binding("IsSelected", converter: new CheckboxImageSourceConverter(), converterParameter: new ImageSource[] { checkboxChecked, checkboxUnchecked }));
                layout.Children.Add(avatarImage);
                layout.Children.Add(nameLabel);
                layout.Children.Add(checkImage);
                return new ViewCell() {
                    View = layout
                };
            });
        }

        /// <summary>
        /// Three equal star columns give each element a third of the width, so the title stays
        /// centred however wide the buttons are. If building the header throws, null is returned
        /// instead.
        /// </summary>
        private Grid GetHeaderContainer() {
            try {
                Grid headerContainer = new Grid() {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    Padding = new Thickness(16, 8, 8, 0),
                };
                headerContainer.RowDefinitions.Add(new RowDefinition() {
                    Height = GridLength.Auto
                });
                headerContainer.ColumnDefinitions.Add(new ColumnDefinition() {
                    Width = GridLength.Star
                });
                headerContainer.ColumnDefinitions.Add(new ColumnDefinition() {
                    Width = GridLength.Star
                });
                headerContainer.ColumnDefinitions.Add(new ColumnDefinition() {
                    Width = GridLength.Star
                });
                Button cancelButton = CreateHeaderButton("Cancel");
                cancelButton.HorizontalOptions = LayoutOptions.Start;
                cancelButton.VerticalOptions = LayoutOptions.Center;
                cancelButton.Clicked += CancelButton_Clicked;
                Label titleLabel = new Label() {
                    FontSize = 17,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Text = "ElroNia",
                };
                // Share starts from the same style as Cancel and differs only in bold text, end
                // alignment and an enabled state bound to IsShareButtonEnabled.
                Button shareButton = CreateHeaderButton("Share");
                shareButton.FontAttributes = FontAttributes.Bold;
                shareButton.HorizontalOptions = LayoutOptions.End;
                shareButton.VerticalOptions = LayoutOptions.Center;
                shareButton.SetBinding(Button.IsEnabledProperty, "IsShareButtonEnabled");
                shareButton.Clicked += ShareButton_Clicked;
                // Grid.Children.Add takes (view, column, row); all three views share row 0.
                headerContainer.Children.Add(cancelButton, 0, 0);
                headerContainer.Children.Add(titleLabel, 1, 0);
                headerContainer.Children.Add(shareButton, 2, 0);
                return headerContainer;
            } catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// Returns null instead of a view if creating the search bar throws.
        /// </summary>
        private View GetSearchBar() {
            try {
                SearchBar searchBar = new SearchBar() {
                    Placeholder = "Search",
                };
                // Disabled together with the list through AreControlsEnabled.
                searchBar.SetBinding(SearchBar.IsEnabledProperty, "AreControlsEnabled");
                searchBar.TextChanged += SearchBar_TextChanged;
                return searchBar;
            } catch (Exception) {
                return null;
            }
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e) {
            // Both the old and the new text are lowercased before being handed over; for example,
            // typing "Ann" passes "ann". The null-conditional operators pass null on to the view
            // model when the event args or either text value is null.
            _viewModel.HandleSearchTextChanged(e?.OldTextValue?.ToLower(), e?.NewTextValue?.ToLower());
        }

        private void CancelButton_Clicked(object sender, EventArgs e) {
			// Handling of the click is left entirely to the view model.
			_viewModel.HandleCancelButtonClicked();
        }
        private void ShareButton_Clicked(object sender, EventArgs e) {
            // Enabling and disabling of this button come from the IsShareButtonEnabled binding,
            // not from this handler.
            _viewModel.HandleShareButtonClicked();
        }

        /// <summary>
        /// A new Style is built for each call. The local FontSize of 17 outranks the style's setter
        /// of 14, so the header buttons render at 17.
        /// </summary>
        private Button CreateHeaderButton(string text) {
            Style style = new Style(typeof(Button)) {
                Setters = {
                    new Setter {
                        Property = Button.TextColorProperty, 
                        Value = Color.FromHex("#FF007AFF"),
                    },
                    new Setter {
                        Property = Button.BackgroundColorProperty,
                        Value = Color.Transparent,
                    },
                    new Setter {
                        Property = Button.CornerRadiusProperty,
                        Value = 0,
                    },
                    new Setter {
                        Property = Button.FontSizeProperty,
                        Value = 14
                    },
                    new Setter {
                        Property = Button.MinimumWidthRequestProperty,
                        Value = 88,
                    },
                    new Setter {
                        Property = Button.HeightRequestProperty,
                        Value = 36,
                    },
                    new Setter {
                        Property = Button.PaddingProperty,
                        Value = new Thickness(8, 0),
                    },
                    new Setter {
                        Property = Button.MarginProperty,
                        Value = new Thickness(8),
                    },
                },
            };
            Button button = new Button() {
                Style = style,
                Text = text,
                FontSize = 17,
            };
            return button;
        }

        /// <summary>
        /// Taps are ignored completely while AreControlsEnabled is false. Only items whose Type is
        /// Normal reach HandleListItemClicked; taps on any other type still clear the selection.
        /// </summary>
        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e) {
            try {
                if (_viewModel.AreControlsEnabled) {
                    // The as cast yields null for any other item type; the member access on the
                    // next line then throws, and the catch below absorbs it.
                    ShareableEndpointItemTemplate itemTemplate = e.Item as ShareableEndpointItemTemplate;
                    if (itemTemplate.Type == ShareableEndpointType.Normal) {
                        _viewModel.HandleListItemClicked(itemTemplate.Item);
                    }
                    ((ListView)sender).SelectedItem = null;
                }
            } catch (Exception) {
                Device.BeginInvokeOnMainThread(() => {
                });
            }
        }
    }
}
