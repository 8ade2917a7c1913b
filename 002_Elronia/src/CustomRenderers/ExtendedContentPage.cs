/*
 * Extends ContentPage with bindable page settings (subtitle, icon font and glyph, badge count,
 * background, and large-title and search-bar flags) that the page stores for other code to read.
 * Search-bar input comes in through two public methods. Each one first updates SearchText and then
 * raises the matching event. On Android only, a subclass can register a subtitle with
 * HidePrevPageSubtitleOnThisPage_Droid. After that, the page's Subtitle is blanked each time the
 * page appears and set to the registered text each time it disappears.
 */
using System;
using Elronia.Managers;
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
    public class ExtendedContentPage : ContentPage
    {
        public static readonly BindableProperty SubtitleProperty = BindableProperty.Create("Subtitle", typeof(string), typeof(ExtendedContentPage), string.Empty, BindingMode.OneWay);
        /// <summary>
        /// Besides SetValue, the setter raises PropertyChanged itself, so listeners are notified on
        /// every assignment, even when the new value equals the old one.
        /// </summary>
        public string Subtitle { get { return (string)GetValue(SubtitleProperty); } set { SetValue(SubtitleProperty, value); OnPropertyChanged("Subtitle"); } }

        public static readonly BindableProperty UWPFontFamilyProperty = BindableProperty.Create("UWPFontFamily", typeof(string), typeof(ExtendedContentPage), string.Empty, BindingMode.OneWay);
        public string UWPFontFamily { get { return (string)GetValue(UWPFontFamilyProperty); } set { SetValue(UWPFontFamilyProperty, value); } }

        public static readonly BindableProperty UWPFontIconProperty = BindableProperty.Create("UWPFontIcon", typeof(string), typeof(ExtendedContentPage), string.Empty, BindingMode.OneWay);
        public string UWPFontIcon { get { return (string)GetValue(UWPFontIconProperty); } set { SetValue(UWPFontIconProperty, value); } }

        /// <summary>
        /// Defaults to 0, and nothing checks the range, so a negative value is stored as given.
        /// </summary>
        public static readonly BindableProperty UWPBadgeCountProperty = BindableProperty.Create("UWPBadgeCount", typeof(int), typeof(ExtendedContentPage), 0, BindingMode.OneWay);
        public int UWPBadgeCount { get { return (int)GetValue(UWPBadgeCountProperty); } set { SetValue(UWPBadgeCountProperty, value); OnPropertyChanged("UWPBadgeCount"); } }

        public static readonly BindableProperty CustomBackgroundProperty = BindableProperty.Create("CustomBackground", typeof(string), typeof(ExtendedContentPage), string.Empty, BindingMode.OneWay);
        public string CustomBackground { get { return (string)GetValue(CustomBackgroundProperty); } set { SetValue(CustomBackgroundProperty, value); OnPropertyChanged("CustomBackground"); } }

        /// <summary>
        /// Defaults to true, unlike HasSearchBar, so a page gets a large title unless it sets this
        /// to false.
        /// </summary>
        public static readonly BindableProperty HasLargeTitleProperty = BindableProperty.Create("HasLargeTitle", typeof(bool), typeof(ExtendedContentPage), true, BindingMode.OneWay);
        public bool HasLargeTitle { get { return (bool)GetValue(HasLargeTitleProperty); } set { SetValue(HasLargeTitleProperty, value); } }

        public static readonly BindableProperty HasSearchBarProperty = BindableProperty.Create("HasSearchBar", typeof(bool), typeof(ExtendedContentPage), false, BindingMode.OneWay);
        public bool HasSearchBar { get { return (bool)GetValue(HasSearchBarProperty); } set { SetValue(HasSearchBarProperty, value); } }

        public event EventHandler<TextChangedEventArgs> SearchBarTextChanged;
        public static readonly BindableProperty SearchTextProperty = BindableProperty.Create("SearchText", typeof(string), typeof(ExtendedContentPage), string.Empty, BindingMode.OneWay);
        public string SearchText { get { return (string)GetValue(SearchTextProperty); } set { SetValue(SearchTextProperty, value); } }

        public event EventHandler<EventArgs> SearchBarCancelButtonClicked;

        public void OnSearchBarTextChanged(TextChangedEventArgs e)
        {
            // SearchText is updated before subscribers run, so a handler that reads the page's
            // SearchText already sees the new text.
            this.SearchText = e.NewTextValue;
            this.SearchBarTextChanged?.Invoke(this, e);
        }

        public void OnSearchBarCancelButtonClicked(EventArgs e)
        {
            // Cancel resets SearchText to an empty string, not null, which matches the property's
            // default, and only then notifies subscribers.
            this.SearchText = string.Empty;
            this.SearchBarCancelButtonClicked?.Invoke(this, e);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Pairs with the restore step in OnDisappearing, so each appear and disappear cycle
            // switches Subtitle between blank and the registered text.
            HidePrevPageSubtitle_Droid();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ShowPrevPageSubtitle_Droid();
        }

        /// <summary>
        /// Stays null until a subclass registers a subtitle, and while it is null the hide and show
        /// steps do nothing on any platform.
        /// </summary>
        private string PrevPageSubTitle { get; set; }

        /// <summary>
        /// This only records the text, and the visible Subtitle changes at the next OnAppearing.
        /// Passing null turns the behaviour off again.
        /// </summary>
        protected void HidePrevPageSubtitleOnThisPage_Droid(string prevPageSubTitle)
        {
            PrevPageSubTitle = prevPageSubTitle;
        }

        protected void HidePrevPageSubtitle_Droid()
        {
            try
            {
                if (Device.RuntimePlatform == Device.Android && PrevPageSubTitle != null)
                {
                    // The subtitle becomes five spaces instead of an empty string, and the
                    // registered text stays in PrevPageSubTitle so it can be put back later.
                    this.Subtitle = "     ";
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so a failure here does not propagate
                // out of OnAppearing.
                LogManager.Instance.Log("ExtendedContentPage - HidePrevPageSubtitle_Droid ERROR: " + ex.ToString());
            }
        }

        protected void ShowPrevPageSubtitle_Droid()
        {
            try
            {
                if (Device.RuntimePlatform == Device.Android && PrevPageSubTitle != null)
                {
                    // This writes the registered text, not the Subtitle held before hiding. For
                    // example, if Subtitle was "A" and "B" was registered, the page shows "B"
                    // after it disappears.
                    this.Subtitle = PrevPageSubTitle;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ExtendedContentPage - ShowPrevPageSubtitle_Droid ERROR: " + ex.ToString());
            }
        }
    }
}
