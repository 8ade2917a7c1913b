/*
 * Builds a tabbed email search page. The constructor binds a new SearchEmailViewModel, resets the
 * shared SearchTabMarkVM to the all-emails tab with empty text, and adds SearchEmailShowPage
 * children. Android gets four titled tabs (all, subject, sender, recipient) and iOS gets one
 * untitled page. Each time the page appears, the SearchTabMarkVM text is copied back into the view
 * model. Exceptions in either step are logged and not rethrown.
 */
using System;
using System.Linq;
using Elronia.Managers;
using Elronia.Resx;
using Elronia.ViewModels.EmailViewModels;
using Elronia.Views.EmailViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Views.EmailViews
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class SearchEmailPage : CustomRenderers.SearchPage
    {
        /// <summary>
        /// Set only in the constructor. If InitializeComponent throws first, this stays null and
        /// OnAppearing's exception is caught and logged.
        /// </summary>
        private SearchEmailViewModel _searchEmailViewModel;

        public SearchEmailPage()
        {
            try
            {
                InitializeComponent();
                _searchEmailViewModel = new SearchEmailViewModel();
                BindingContext = _searchEmailViewModel;

                // Only Android and iOS add children, so on any other platform the page has no
                // tabs.
                if (Device.RuntimePlatform.Equals(Device.Android))
                {
                    SearchTabMarkVM.IsSearch = true;
                    SearchTabMarkVM.SearchTab = AppResources.SearchEmailAll;
                    SearchTabMarkVM.SearchText = string.Empty;
                    _searchEmailViewModel.SeachPlaceHolder = AppResources.Search;
                    var _searchResults = _searchEmailViewModel.SearchResult;
                    var searchTab1 = new SearchEmailShowPage { Title = AppResources.SearchEmailAll };
                    Children.Add(searchTab1);
                    var searchTab2 = new SearchEmailShowPage { Title = AppResources.SearchEmailSubject };
                    Children.Add(searchTab2);
                    var searchTab3 = new SearchEmailShowPage { Title = AppResources.SearchEmailSender };
                    Children.Add(searchTab3);
                    var searchTab4 = new SearchEmailShowPage { Title = AppResources.SearchEmailRecipient };
                    Children.Add(searchTab4);
                }
                else if (Device.RuntimePlatform.Equals(Device.iOS))
                {
                    SearchTabMarkVM.SearchTab = AppResources.SearchEmailAll;
                    SearchTabMarkVM.SearchText = string.Empty;
                    var searchEmailShowPage = new SearchEmailShowPage();
                    Children.Add(searchEmailShowPage);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailTextFileDisplayPage constructor Error:" + ex.ToString());
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // The search text and the placeholder both take the shared text. Right after
                // construction that text is empty, so the Android placeholder set above is
                // replaced by an empty string.
                _searchEmailViewModel.SearchText = SearchTabMarkVM.SearchText;
                _searchEmailViewModel.SeachPlaceHolder = SearchTabMarkVM.SearchText;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SearchEmailPage OnAppearing Error:" + ex.ToString());
            }
        }
    }
}
