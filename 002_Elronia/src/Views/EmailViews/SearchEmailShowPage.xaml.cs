/*
 * Shows the emails that match a search, using the shared email list template, and filters the list
 * again when the search kind changes or an "UpdateSearchEmail" message arrives. The current kind
 * and search text live in static members of SearchTabMarkVM, which this page writes to. On first
 * appearance and on a kind change, filtering runs only when the search text is non-empty, using
 * the title the view model derives. The message handler filters without that check. On iOS the
 * list sits below a tappable bar that shows the current kind and opens an action sheet to change
 * it; other platforms show the list alone.
 */
namespace Elronia.Views.EmailViews
{
    using System;

    using Elronia.CustomRenderers;
    using Elronia.Resx;
    using Elronia.Templates.EmailMessPageTemplates;
    using Elronia.ViewModels.EmailViewModels;
    using Xamarin.Forms;

    /// <summary>
    /// 用于显示精确搜索的页面
    /// </summary>
    public partial class SearchEmailShowPage : ContentPage
    {
        private readonly SearchEmailShowViewModel _searchEmailShowViewModel = new SearchEmailShowViewModel();
        /// <summary>
        /// Set on the first OnAppearing, so the initial filter and the message subscription happen
        /// once per page instance.
        /// </summary>
        private bool PageLoaded;

        public SearchEmailShowPage()
        {
            this.InitializeComponent();
            this.BindingContext = this._searchEmailShowViewModel;
            this.CreateLayout();
        }


        //__________________________创建邮件列表________________________
        //_____________________________________________________________
        private void CreateLayout()
        {
            // Each string is a binding path on the view model for one part of the template:
            // reload, indicator, note, list source and footer.
            var emailListView = EmailDisplayTemplates.CreateEmailsListViewLayout("ReLoadVisibleBinding",
                "ReloadClickBinding", "IndicatorVisibleBinding", "NoteVisibleBinding", "NoteTextBinding",
                "EmailSourcesBinding",
                "EmailListVisibleBinding", "FooterIndicatorVisibleBinding", "FooterIndicatorRunningBinding",
                "FooterNoteTextBinding");

            if (Device.RuntimePlatform.Equals("iOS"))
            {
                // 装饰View
                var stackLayoutDecoration = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(0, 64, 0, 0),
                };

                var stackLayoutSearchTab = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = 10,
                    Padding = 10,
                    BackgroundColor = (Color)Application.Current.Resources["TableSeparatorColor"]
                };

                // The gesture is attached to the whole bar, so a tap anywhere on it, not only on
                // the label or arrow, opens the kind picker.
                var tapGestureRecognize = new TapGestureRecognizer();
                tapGestureRecognize.Tapped += this.GetSearchKind;
                stackLayoutSearchTab.GestureRecognizers.Add(tapGestureRecognize);
                
                
                var stackLayoutSearch = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Orientation = StackOrientation.Horizontal
                };

                var labelSearchKind = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = 0,
                    FontSize = (double) Application.Current.Resources["ListItemTextSize"]
                };
                // The label text follows SearchEmailKind, which GetSearchKind updates.
                labelSearchKind.SetBinding(Label.TextProperty, nameof(this._searchEmailShowViewModel.SearchEmailKind));

                var imageDropDown = new Image
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = 0,
                    Source = (FileImageSource) ImageSource.FromFile("images/dropdown.png")
                };

                stackLayoutSearch.Children.Add(labelSearchKind);
                stackLayoutSearch.Children.Add(imageDropDown);

                stackLayoutSearchTab.Children.Add(stackLayoutSearch);

                stackLayoutDecoration.Children.Add(stackLayoutSearchTab);
                stackLayoutDecoration.Children.Add(emailListView);

                this.Content = stackLayoutDecoration;
            }
            else
            {
                this.Content = emailListView;
            }
        }

        private async void GetSearchKind(object sender, EventArgs e)
        {
            // A null result becomes an empty string so the Equals checks below cannot throw;
            // Cancel or an empty result matches none of the four options and changes nothing.
            var result = await Application.Current.MainPage.DisplayActionSheet("", AppResources.Cancel, null,
                AppResources.SearchEmailAll, AppResources.SearchEmailRecipient, AppResources.SearchEmailSender,
                AppResources.SearchEmailSubject) ?? string.Empty;
            if (result.Equals(AppResources.SearchEmailAll) ||
                result.Equals(AppResources.SearchEmailRecipient) ||
                result.Equals(AppResources.SearchEmailSender) ||
                result.Equals(AppResources.SearchEmailSubject))
            {
                // The shared static tab and the view model's kind are both updated before any
                // filtering, so GetTitle sees the new kind.
                SearchTabMarkVM.SearchTab = result;
                this._searchEmailShowViewModel.SearchEmailKind = result;
                if (!string.IsNullOrEmpty(SearchTabMarkVM.SearchText))
                {
                    var title = this._searchEmailShowViewModel.GetTitle();
                    this._searchEmailShowViewModel.FilterEmailMessage(title);
                }
            }
        }


        /// <summary>
        /// 用于处理邮件的相关响应的，主要是首次加载
        /// </summary>
        protected override void OnAppearing()
        {
            // 用于底部导航 页面的切换
            if (!this.PageLoaded)
            {
                // On first appearance the page title seeds the shared search tab.
                SearchTabMarkVM.SearchTab = this.Title;
                // 用于首次加载
                this.PageLoaded = true;
                if (!string.IsNullOrEmpty(SearchTabMarkVM.SearchText))
                {
                    var title = this._searchEmailShowViewModel.GetTitle();
                    this._searchEmailShowViewModel.FilterEmailMessage(title);
                }

                // Each message resets the shared tab to this page's title, replacing any kind
                // picked from the action sheet, and filters without checking SearchText.
                MessagingCenter.Subscribe<object>(this, "UpdateSearchEmail", (s) =>
                {
                    SearchTabMarkVM.SearchTab = this.Title;
                    var title = this._searchEmailShowViewModel.GetTitle();
                    this._searchEmailShowViewModel.FilterEmailMessage(title);
                });
            }
            base.OnAppearing();
        }
    }
}
