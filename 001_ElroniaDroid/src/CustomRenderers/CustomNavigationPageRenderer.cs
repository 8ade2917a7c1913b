/*
 * Extends the Xamarin.Forms AppCompat navigation page renderer so the Android toolbar shows the
 * current page's subtitle, tints menu icons and shows a small spinner while the app's XMPP helper
 * is connecting. When the navigation page's CurrentPage changes, the renderer refreshes the
 * subtitle and moves its PropertyChanged subscription to the new page, so later Subtitle changes
 * on that page also reach UpdateSubtitle. Connecting and Connected events from the static
 * App.XmppHelper add or remove one lazily created ProgressBar on the toolbar. A flag keeps that
 * spinner from being added or removed twice. Subtitle and spinner changes are posted to the main
 * thread.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppCompat;
using Elronia.CustomRenderers;
using Elronia.Droid.CustomRenderers;
using Elronia.Resx;
using Android.Widget;
using Android.Views;
using Android.Views.InputMethods;
using ProgressBar = Android.Widget.ProgressBar;
using SearchView = AndroidX.AppCompat.Widget.SearchView;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

[assembly: ExportRenderer(typeof(CustomNavigationPage), typeof(CustomNavigationPageRenderer))]
namespace Elronia.Droid.CustomRenderers
{
    public class CustomNavigationPageRenderer : NavigationPageRenderer
    {
        /// <summary>
        /// Cached by GetToolbar; stays null until a Toolbar child of this renderer has been found.
        /// </summary>
        private AndroidX.AppCompat.Widget.Toolbar _toolbar;

        private AndroidX.AppCompat.Widget.SearchView _searchBar;

        /// <summary>
        /// Created once by GetProgressBar, so the instance removed in OnHideProgressBar is the same
        /// one added in OnShowProgressBar.
        /// </summary>
        private ProgressBar _progressBar;

        /// <summary>
        /// The page whose PropertyChanged event this renderer is subscribed to; kept so the handler
        /// can be removed when the page changes.
        /// </summary>
        private Page _current;

        /// <summary>
        /// True only between a successful AddView and the matching RemoveView; it is read and
        /// written only inside main-thread callbacks.
        /// </summary>
        private bool _isProgressBarCurrentlyOnNavBar;

        private bool _isSearchBarCurrentlyOnNavBar;

        /// <summary>
        /// Makes the unsubscribe in Dispose run once even if Dispose is called again.
        /// </summary>
        private bool _disposed;

        private string _searchText = string.Empty;

        private int _searchViewLeftPadding = 32;

        public CustomNavigationPageRenderer(Context context) : base(context)
        {
            _isProgressBarCurrentlyOnNavBar = false;
            _isSearchBarCurrentlyOnNavBar = false;

            // Subscribe to the app's XMPP connection events to know when to
            // show the loading progress spinner.
            App.XmppHelper.Connecting += OnShowProgressBar;
            App.XmppHelper.Connected += OnHideProgressBar;
        }

        /// <summary>
        /// The XMPP events live on a static helper that outlives this renderer, so without this
        /// unsubscribe the helper would keep the renderer alive and keep calling into its disposed
        /// toolbar.
        /// </summary>
        protected override void Dispose(bool disposing){
            if(disposing && !_disposed){
                _disposed = true;
                // Unsubcribe.
                App.XmppHelper.Connecting -= OnShowProgressBar;
                App.XmppHelper.Connected -= OnHideProgressBar;
                _current = null;
            }

            base.Dispose(disposing);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e){
            base.OnElementPropertyChanged(sender,e);

            // Only CurrentPage changes, such as a push or pop, refresh the subtitle and move the
            // page subscription.
            if(e.PropertyName == NavigationPage.CurrentPageProperty.PropertyName){
                UpdateSubtitle();

                // Without this move, Subtitle changes on the new page would not update the
                // toolbar, and changes on the old page still would.
                UpdateCurrentPage(((NavigationPage)Element).CurrentPage);
            }
        }

        protected override void UpdateMenuItemIcon(Context context, IMenuItem menuItem, ToolbarItem toolBarItem)
        {
            base.UpdateMenuItemIcon(context, menuItem, toolBarItem);

            // Tint every added menu item icon with the default icon color.
            try
            {
                // SrcIn keeps the icon's shape from its alpha and replaces its colors with the
                // theme's defaultIconColor; an item without an icon throws here and the error is
                // ignored.
                menuItem.Icon.SetColorFilter(new PorterDuffColorFilter(Resources.GetColor(Resource.Color.defaultIconColor, context.Theme), PorterDuff.Mode.SrcIn));
            }
            catch(Exception){
            }
        }

        protected override void OnToolbarItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnToolbarItemPropertyChanged(sender, e);
        }

        /// <summary>
        /// Reacts only to Subtitle, so other property changes on the current page leave the toolbar
        /// alone.
        /// </summary>
        private void OnCurrentPagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
           if( e.PropertyName == ExtendedContentPage.SubtitleProperty.PropertyName){
               UpdateSubtitle();
           }
        }

        /// <summary>
        /// Keeps exactly one subscription to the current page's PropertyChanged event.
        /// </summary>
        private void UpdateCurrentPage(Page value)
        {
            // C# events accept the same handler twice, so re-subscribing to the same page would
            // make UpdateSubtitle run twice per Subtitle change.
            if (_current == value)
                return;

            if (_current != null)
                _current.PropertyChanged -= OnCurrentPagePropertyChanged;

            _current = value;

            if (_current != null)
                _current.PropertyChanged += OnCurrentPagePropertyChanged;
        }


        private void UpdateToolbarIconColors(){
            try{
                    var toolbar = GetToolbar();

                    if(toolbar != null && toolbar.Menu != null)
                    {
                        var animationAwareFilter = new PorterDuffColorFilter(Resources.GetColor(Resource.Color.defaultIconColor, Context.Theme), PorterDuff.Mode.SrcIn);
                        for (int i = 0; i < toolbar.Menu.Size(); i++)
                        {
                            var menuItem = toolbar.Menu.GetItem(i);
                            if(menuItem != null && menuItem.Icon != null && menuItem.Icon.ColorFilter != animationAwareFilter){
                                menuItem.Icon.SetColorFilter(animationAwareFilter);
                            }
                        }
                    }
            }
            catch(Exception){
            }
        }

        /// <summary>
        /// Shows the current page's subtitle on the toolbar, or clears it when the page has none or
        /// is not an ExtendedContentPage.
        /// </summary>
        private void UpdateSubtitle(){
            try{
                var toolbar = GetToolbar();

                if(toolbar == null){
                    return;
                }

                // IsAssignableFrom also accepts subclasses of ExtendedContentPage; a null
                // CurrentPage throws here and is caught below, leaving the subtitle unchanged.
                if(typeof(ExtendedContentPage).IsAssignableFrom(Element.CurrentPage.GetType())){
                    var currentPage = (ExtendedContentPage)Element.CurrentPage;

                    // A subtitle made only of whitespace counts as empty, so "  " clears the
                    // subtitle instead of showing blank space.
                    if(!string.IsNullOrWhiteSpace(currentPage.Subtitle)){
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                // The text appearance is applied again before each new subtitle is
                                // set.
                                toolbar.SetSubtitleTextAppearance(Context, Resource.Style.Platform_AppCompat);
                                toolbar.Subtitle = currentPage.Subtitle;
                            }
                            catch (Exception)
                            {
                            }
                        });
                    }
                    else{
                        
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                toolbar.Subtitle = null;
                            }
                            catch (Exception)
                            {
                            }
                        });
                    }
                }
                else{
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try{
                            toolbar.Subtitle = null;
                        }
                        catch (Exception)
                        {
                        }
                    });
                }
            }
            catch (Exception)
            {
            }
        }

        private void UpdateSearchBar(){
            try{
                var toolbar = MainActivity.ToolBar;

                if(toolbar == null){
                    return;
                }

                if(typeof(ExtendedContentPage).IsAssignableFrom(Element.CurrentPage.GetType())){
                    var currentPage = (ExtendedContentPage)Element.CurrentPage;

                    // Search only if type is of ContentPage.
                    if(currentPage.HasSearchBar){
                        TryAddSearchBarToToolBar(toolbar,currentPage);
                    }
                    else{
                        TryRemoveSearchBarFromToolBar(toolbar);
                    }
                }
                else{
                    TryRemoveSearchBarFromToolBar(toolbar);
                }
            }
            catch(Exception){
            }
        }

        private void TryAddSearchBarToToolBar(Toolbar toolbar, ExtendedContentPage extendedContentPage){
            Device.BeginInvokeOnMainThread(() =>
            {
                try{
                    if(!_isSearchBarCurrentlyOnNavBar){
                        MainActivity.ToolBar.InflateMenu(Resource.Menu.searchmenu);
                        _searchBar = MainActivity.ToolBar.Menu?.FindItem(Resource.Id.action_search)?.ActionView?.JavaCast<SearchView>();

                        if( _searchBar == null)
                            return;

                        toolbar.Title = null;
                        toolbar.Subtitle = null;

                        toolbar.SetPadding(toolbar.PaddingLeft, toolbar.PaddingTop, toolbar.PaddingRight + _searchViewLeftPadding, toolbar.PaddingBottom);
                        _searchBar.SetBackgroundResource(Resource.Drawable.searchviewshape);

                        _searchBar.OnActionViewExpanded();  
                        _searchBar.QueryHint = AppResources.Search;

                        if(!string.IsNullOrEmpty(extendedContentPage.SearchText)){
                            _searchBar.SetQuery(extendedContentPage.SearchText, false);
                        }

                        _searchBar.QueryTextChange += (s, e) =>
                        {
                            var oldSearchText = _searchText;
                            _searchText = e.NewText;
                            extendedContentPage.OnSearchBarTextChanged(new TextChangedEventArgs(oldSearchText, e.NewText));
                        };

                        _isSearchBarCurrentlyOnNavBar = true;

                        System.Diagnostics.Debug.WriteLine("SEARCH LAYOUT ADDED");
                    }
                }
                catch(Exception){
                }
            });
        }

        private void TryRemoveSearchBarFromToolBar(Toolbar toolbar){
            Device.BeginInvokeOnMainThread(() =>
            {
                if(_isSearchBarCurrentlyOnNavBar){
                    try{
                        toolbar.Menu.RemoveItem(Resource.Id.action_search);
                        toolbar.SetPadding(toolbar.PaddingLeft, toolbar.PaddingTop, toolbar.PaddingRight - _searchViewLeftPadding, toolbar.PaddingBottom);
                        _isSearchBarCurrentlyOnNavBar = false;
                        System.Diagnostics.Debug.WriteLine("SEARCH LAYOUT REMOVED");
                    }
                    catch(Exception){
                    }
                }
            });
        }

        /// <summary>
        /// Adds the spinner to the toolbar when the XMPP helper raises Connecting, unless
        /// App.DisplayConnectingIndicator is off.
        /// </summary>
        private void OnShowProgressBar(object sender, EventArgs e)
        {
            // Exit immediately if the app doesn't want a connecting indicator.
            if( !App.DisplayConnectingIndicator)
                return;
            else{
                // The spinner and toolbar are looked up on the thread that raised the event,
                // before the work is posted to the main thread.
                var progressBar = GetProgressBar();
                if(progressBar == null)
                    return;

                var toolbar = GetToolbar();
                if(toolbar == null)
                    return;

                // Add the progress spinner on the UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // The flag is checked inside the posted callback, so two quick Connecting
                        // events add the spinner only once; calling AddView on a view that already
                        // has a parent would throw.
                        if (!_isProgressBarCurrentlyOnNavBar)
                        {
                            toolbar.AddView(progressBar);
                            _isProgressBarCurrentlyOnNavBar = true;

                            System.Diagnostics.Debug.WriteLine("PROGRESS BAR ADDED!");
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }

        /// <summary>
        /// Not gated by DisplayConnectingIndicator, so a spinner that is already shown is still
        /// removed if that setting is turned off afterwards.
        /// </summary>
        private void OnHideProgressBar(object sender, EventArgs e)
        {
            var progressBar = GetProgressBar();
            if(progressBar == null)
                return;

            var toolbar = GetToolbar();
            if(toolbar == null)
                return;
            
            // Remove the progress spinner on the UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // When nothing was added, for example Connected arriving without an earlier
                    // Connecting, nothing is removed.
                    if (_isProgressBarCurrentlyOnNavBar)
                    {
                        toolbar.RemoveView(progressBar);
                        _isProgressBarCurrentlyOnNavBar = false;

                        System.Diagnostics.Debug.WriteLine("PROGRESS BAR REMOVED!");
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Scans this renderer's direct children for a view whose type is exactly Toolbar, so
        /// subclasses are not matched. When several match, the last one wins. The result is cached,
        /// and if none is found the scan runs again on the next call.
        /// </summary>
        private Toolbar GetToolbar(){
            try{
                if(_toolbar == null){
                    for(var i = 0; i < ChildCount; i++){
                        var child = GetChildAt(i);
                        if(child.GetType() == typeof(Toolbar)){
                            _toolbar = (Toolbar)child;
                        }
                    }
                }
                return _toolbar;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Builds the spinner on first use and reuses it afterwards.
        /// </summary>
        private ProgressBar GetProgressBar(){
            try{
                if(_progressBar == null){
                    // Create a progress spinner shown on the toolbar while the app is connecting.
                    _progressBar = new ProgressBar(Context)
                    {
                        Indeterminate = true,
                        LayoutParameters = new ViewGroup.LayoutParams((int)Utils.DipToPx(20), (int)Utils.DipToPx(20))
                    };
                    // Padding is in pixels; the 10 px left padding separates the spinner from the
                    // toolbar content before it.
                    _progressBar.SetPadding(10,0,0,0);
                }

                return _progressBar;
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
