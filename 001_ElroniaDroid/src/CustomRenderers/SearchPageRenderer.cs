/*
 * Renders a SearchPage tabbed page and places a search box in the toolbar that MainActivity holds,
 * keeping the box in step with the page's SearchText. The search view is wired on first attach and
 * again on each CurrentPage change. Typing stores the text, removes spaces, and runs SearchCommand
 * only when the result differs from SearchTabMarkVM.SearchText; submitting only stores the query.
 * Dispose detaches the handlers and removes a toolbar menu item. Each method catches its
 * exceptions and logs them through LogManager instead of throwing.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;

using Elronia.CustomRenderers;
using Elronia.Droid;
using Elronia.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Elronia.Managers;
using Elronia.ViewModels.EmailViewModels;
using Xamarin.Forms.Platform.Android.AppCompat;
using AndroidX.AppCompat.Widget;

[assembly: ExportRenderer(typeof(SearchPage), typeof(SearchPageRenderer))]

namespace Elronia.Droid.CustomRenderers
{        
    public class SearchPageRenderer : Xamarin.Forms.Platform.Android.AppCompat.TabbedPageRenderer
    {
        /// <summary>
        /// The search view found in the toolbar menu, kept so its handlers can be detached before
        /// it is replaced or when the renderer is disposed.
        /// </summary>
        private SearchView _searchView;
        public SearchPageRenderer(Context context) : base(context)
        {}

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            try
            {
                base.OnElementChanged(e);

                // Only a first attach (a new element and no old one) adds the search box; other
                // element changes keep the current toolbar state.
                if (e?.NewElement == null || e.OldElement != null)
                    return;

                AddSearchToToolBar();
            }
            catch (Exception exception)
            {
                LogManager.Instance.Log("SearchPageRenderer OnElementChanged Error:" + exception.ToString());
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                base.OnElementPropertyChanged(sender, e);
                // Each tab switch rebuilds the toolbar title and search box for the page.
                if (e.PropertyName == "CurrentPage")
                {
                    AddSearchToToolBar();
                }
            }
            catch (Exception exception)
            {
                 LogManager.Instance.Log("SearchPageRenderer OnElementPropertyChanged Error:" + exception.ToString());

            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (_searchView != null)
                {
                    _searchView.QueryTextChange -= SearchView_QueryTextChange;
                    _searchView.QueryTextSubmit -= SearchView_QueryTextSubmit;
                }
                // Toolbar and menu may each be null; the null-conditional calls then skip the
                // removal.
                MainActivity.ToolBar?.Menu?.RemoveItem(Resource.Menu.Main);
                base.Dispose(disposing);

            }catch (Exception exception)
            {
                LogManager.Instance.Log("SearchPageRenderer Dispose Error:" + exception.ToString());
            }

        }

        private void AddSearchToToolBar()
        {
            try
            {
                var searchPage = Element as SearchPage;

                // The text is captured before the search view is rebuilt, so the query survives
                // tab switches; a null SearchText becomes an empty query.
                var currentText = string.Empty;

                if (searchPage.SearchText != null)     
                   currentText = searchPage.SearchText;



                // Returns when the toolbar has not been created yet; nothing is wired then.
                if (MainActivity.ToolBar == null || Element == null) return;

                MainActivity.ToolBar.Title = Element.Title;
                // The menu is inflated only when the search item is missing, so repeated calls do
                // not add duplicate items.
                if (MainActivity.ToolBar.Menu?.FindItem(Resource.Id.searchFolders) == null)
                    MainActivity.ToolBar.InflateMenu(Resource.Menu.Main);
                // Handlers come off the previous search view first, so one view never ends up with
                // two subscriptions.
                if (_searchView != null)
                {
                    _searchView.QueryTextChange -= SearchView_QueryTextChange;
                    _searchView.QueryTextSubmit -= SearchView_QueryTextSubmit;
                }
                // ActionView is returned as a plain View and needs JavaCast to become a
                // SearchView; a null at any step leaves _searchView null, and the method returns
                // next.
                _searchView = MainActivity.ToolBar.Menu?.FindItem(Resource.Id.searchFolders)?.ActionView?.JavaCast<SearchView>();
                if (_searchView == null) return;
                // Expanding and focusing shows the search field open and ready for input, rather
                // than as a collapsed icon.
                _searchView.OnActionViewExpanded();
                _searchView.RequestFocus();
                _searchView.QueryTextChange += SearchView_QueryTextChange;
                _searchView.QueryTextSubmit += SearchView_QueryTextSubmit;
                _searchView.QueryHint = (Element as SearchPage)?.SearchPlaceHolderText;
                // int.MaxValue removes the width cap, so the box can span the whole toolbar.
                _searchView.MaxWidth = int.MaxValue;
                _searchView.SetQuery(currentText, false);
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("SearchPageRenderer AddSearchToToolBar ERROR" + e.ToString());
            }
        }

        private void SearchView_QueryTextSubmit(object sender, SearchView.QueryTextSubmitEventArgs e)
        {
            try
            {
                 if (e == null) return;
                 var t = Element as SearchPage;
                         if (t == null) return;

                // A submit only stores the query and does not run SearchCommand; Handled = true
                // stops the default submit handling.
                t.SearchText = e.Query;
                e.Handled = true;

            }
            catch (Exception exception)
            {
                LogManager.Instance.Log("SearchPageRenderer SearchView_QueryTextSubmit Error:" + exception.ToString());

            }
        }

        private void SearchView_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            try
            {
                var t = Element as SearchPage;
                if (t == null) return;
                t.SearchText = e?.NewText;
                var searchText = t.SearchText;
                // Example: " jo hn " becomes "john" after Replace; Trim then strips any other
                // whitespace left at either end.
                searchText = searchText.Replace(" ", "");
                searchText = searchText.Trim();

                // Skips the search when the cleaned text equals the last stored text, so repeated
                // change events for the same query do not rerun it; an empty stored value never
                // blocks. Example: stored "john", typing "jo hn" gives "john" and returns.
                if (!string.IsNullOrEmpty(SearchTabMarkVM.SearchText) && searchText == SearchTabMarkVM.SearchText.Trim())
                {
                    return;
                }

                // The stored text is updated before the command runs, so the next identical query
                // is skipped.
                SearchTabMarkVM.SearchText = searchText;
                t.SearchCommand?.Execute(searchText);

            }
            catch (Exception exception)
            {
                LogManager.Instance.Log("SearchPageRenderer SearchView_QueryTextChange Error" + exception.ToString());

            }

        }
    }
}
