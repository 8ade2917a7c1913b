using Elronia.CustomRenderers;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.Templates.EmailMessPageTemplates
{
    /// <summary>
    /// Building blocks of the e-mail pages: the reload/open button, the loading indicator with its
    /// text, the list footer spacing and the unread count of a folder row. Binding arguments are
    /// paths on the page's view model; a null path leaves that property unbound.
    /// </summary>
    public static class NoteCommonTemplates
    {
        /// <summary>
        /// Shows "Reload" unless textBindingPath binds another text (e.g. "Open file").
        /// </summary>
        public static ExtendedButton ReLoadOrReOpenButton(Thickness margin, LayoutOptions horizontalOptions, string textBindingPath, string isVisibleBindingPath)
        {
            // The Resources indexer throws if FlatButtonStyle is missing, and the cast throws if
            // the entry is not a Style.
            var button = new ExtendedButton
            {
                Text = AppResources.Reload,
                Margin = margin,
                HorizontalOptions = horizontalOptions,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)Application.Current.Resources["FlatButtonStyle"]
            };

            // Once bound, the text comes from the view model and no longer stays on the Reload
            // text set above.
            if (textBindingPath != null)
                button.SetBinding(Button.TextProperty, textBindingPath);

            if (isVisibleBindingPath != null)
                button.SetBinding(VisualElement.IsVisibleProperty, isVisibleBindingPath);

            return button;
        }

        public static ExtendedButton ReLoadOrReOpenButton()
        {
            // Nothing is bound, so the button is always shown, always reads Reload, is centred and
            // has no margin.
            return ReLoadOrReOpenButton(new Thickness(0), LayoutOptions.CenterAndExpand, null, null);
        }

        /// <summary>
        /// A running activity indicator beside "Loading...". The bindings, when given, drive the
        /// whole container's visibility, the indicator's visibility and running state, and the
        /// label's visibility and text.
        /// </summary>
        public static StackLayout LoadLabelAndIndicator(Thickness margin, Thickness padding, string containerVisibleBindingPath,
                                                        string indicatorVisibleBindingPath = null, string indicatorRunningBindingPath = null,
                                                        string labelVisibleBindingPath = null, string labelTextBindingPath = null)
        {
            // IsRunning starts true, so an indicator without a running binding spins for as long
            // as it is visible.
            var indicator = new ActivityIndicator
            {
                IsRunning = true,
                HeightRequest = 20,
                WidthRequest = 20,
                Color = (Color)Application.Current.Resources["AccentColor"],
                VerticalOptions = LayoutOptions.Center
            };

            var label = new Label
            {
                Text = AppResources.LoadingWithEllipsis,
                TextColor = (Color)Application.Current.Resources["LightTextColor"],
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            var container = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = margin,
                Padding = padding,
                Spacing = 8,
                Children = { indicator, label }
            };

            // A binding is set only when its path is given. Unbound parts keep the defaults above:
            // visible, running, and reading Loading....
            if (containerVisibleBindingPath != null)
                container.SetBinding(VisualElement.IsVisibleProperty, containerVisibleBindingPath);
            if (indicatorVisibleBindingPath != null)
                indicator.SetBinding(VisualElement.IsVisibleProperty, indicatorVisibleBindingPath);
            if (indicatorRunningBindingPath != null)
                indicator.SetBinding(ActivityIndicator.IsRunningProperty, indicatorRunningBindingPath);
            if (labelVisibleBindingPath != null)
                label.SetBinding(VisualElement.IsVisibleProperty, labelVisibleBindingPath);
            if (labelTextBindingPath != null)
                label.SetBinding(Label.TextProperty, labelTextBindingPath);

            return container;
        }

        public static StackLayout LoadLabelAndIndicator()
        {
            // Nothing is bound, so the container is always shown and the indicator always spins.
            return LoadLabelAndIndicator(new Thickness(0), new Thickness(0), null);
        }

        public static Thickness ListFooterMargin()
        {
            // 8 above and below, with no side margin.
            return new Thickness(0, 8);
        }

        public static Thickness ListFooterPadding()
        {
            // Android gets 16 left and right and 8 top and bottom. Other platforms get 8 on every
            // side.
            return Device.RuntimePlatform == Device.Android ? new Thickness(16, 8) : new Thickness(8);
        }

        /// <summary>
        /// The unread count of the folder row's EmailFolder, hidden while it is 0.
        /// </summary>
        public static View GetUnreadMessageIcon()
        {
            var countLabel = new Label
            {
                TextColor = Color.White,
                FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"],
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // The path is resolved on the row's BindingContext, which must expose
            // UnreadEmailCount.
            countLabel.SetBinding(Label.TextProperty, "UnreadEmailCount");

            var badge = new Frame
            {
                Padding = new Thickness(6, 2),
                CornerRadius = 10,
                HasShadow = false,
                BackgroundColor = (Color)Application.Current.Resources["AccentColor"],
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Content = countLabel
            };

            // The trigger sits on the Frame, so hiding it also hides the label. The badge hides
            // only while the count equals 0, and any other value shows it.
            var hideWhenZero = new DataTrigger(typeof(Frame)) { Binding = new Binding("UnreadEmailCount"), Value = 0 };
            hideWhenZero.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            badge.Triggers.Add(hideWhenZero);

            return badge;
        }
    }
}
