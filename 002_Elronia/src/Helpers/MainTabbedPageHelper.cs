using System;
using System.Collections.Specialized;
using System.Linq;
using Elronia.CustomRenderers;
using Elronia.Managers;
using Elronia.Resx;
using Elronia.Views;
using Elronia.Views.EmailViews;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace Elronia.Helpers
{
    /// <summary>
    /// Builds the app's main page, the navigation page that holds MainTabbedPage with its tabs:
    /// chat history (0), e-mail (1), contacts, discover and me. The tab that shows lends its title
    /// and toolbar items to the tabbed page, and the badges of the tabs are passed on to it.
    /// </summary>
    public class MainTabbedPageHelper
    {
        MainTabbedPage _mainTabbedPage;
        Page _toolbarSourcePage;

        public MainTabbedPageHelper()
        {
        }

        /// <summary>
        /// Makes the tabbed page the app's main page, with the chat tab selected and its badge set
        /// to the unread messages of the chat rooms.
        /// </summary>
        public void InitializeMainPage()
        {
            try
            {
                if (_mainTabbedPage != null)
                {
                    _mainTabbedPage.CurrentPageChanged -= OnCurrentPageChanged;
                }
                WatchToolbarItemsOf(null);

                _mainTabbedPage = new MainTabbedPage();
                _mainTabbedPage.Children.Add(new ChatHistoryPage());
                _mainTabbedPage.Children.Add(new MainEmailMasterDetailPage());
                _mainTabbedPage.Children.Add(new ContactsPage());
                _mainTabbedPage.Children.Add(new DiscoverPage());
                _mainTabbedPage.Children.Add(new MePage());
                SetTabTitles();

                _mainTabbedPage.CurrentPageChanged += OnCurrentPageChanged;
                OnCurrentPageChanged(_mainTabbedPage, EventArgs.Empty);

                Application.Current.MainPage = new CustomNavigationPage(_mainTabbedPage);

                int unreadMessageCount = ChatManager.Instance.ChatRooms.Sum(x => x.UnreadMessageCount);
                SetBadgeCount(new Tuple<int, int>(0, unreadMessageCount));
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("MainTabbedPageHelper - InitializeMainPage ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Builds the main page again (after the language changed), on the same tab.
        /// </summary>
        public void Reset()
        {
            int currentTabIndex = _mainTabbedPage == null ? 0 : Math.Max(0, _mainTabbedPage.Children.IndexOf(_mainTabbedPage.CurrentPage));
            InitializeMainPage();
            SwitchToTab(currentTabIndex);
        }

        public void SwitchToTab(int tabIndex)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (_mainTabbedPage != null && tabIndex >= 0 && tabIndex < _mainTabbedPage.Children.Count)
                    {
                        if (Application.Current.MainPage is NavigationPage navigationPage && navigationPage.CurrentPage != _mainTabbedPage)
                        {
                            _ = navigationPage.PopToRootAsync();
                        }
                        _mainTabbedPage.CurrentPage = _mainTabbedPage.Children[tabIndex];
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("MainTabbedPageHelper - SwitchToTab ERROR: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Adds Item2 (which may be negative) to the badge of tab Item1.
        /// </summary>
        public void UpdateBadgeCount(Tuple<int, int> tabAndCount)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    _mainTabbedPage?.OnUpdateBadgeValue(tabAndCount);
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("MainTabbedPageHelper - UpdateBadgeCount ERROR: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Sets the badge of tab Item1 to Item2.
        /// </summary>
        public void SetBadgeCount(Tuple<int, int> tabAndCount)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    _mainTabbedPage?.OnSetBadgeValue(tabAndCount);
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("MainTabbedPageHelper - SetBadgeCount ERROR: " + ex.Message);
                }
            });
        }

        void SetTabTitles()
        {
            _mainTabbedPage.Children[0].Title = AppResources.ChatHistoryPageTitle;
            _mainTabbedPage.Children[1].Title = AppResources.Email;
            _mainTabbedPage.Children[2].Title = AppResources.ContactsPageTitle;
            _mainTabbedPage.Children[3].Title = AppResources.DiscoverPageTitle;
            _mainTabbedPage.Children[4].Title = AppResources.MePageTitle;
        }

        /// <summary>
        /// The navigation bar shows the tabbed page, so it takes the title and the toolbar items
        /// of the tab that shows.
        /// </summary>
        void OnCurrentPageChanged(object sender, EventArgs e)
        {
            Page currentPage = _mainTabbedPage.CurrentPage;
            if (currentPage == null)
            {
                return;
            }

            _mainTabbedPage.Title = currentPage.Title;
            WatchToolbarItemsOf(currentPage);
            CopyToolbarItems();
        }

        void WatchToolbarItemsOf(Page page)
        {
            if (_toolbarSourcePage != null)
            {
                ((INotifyCollectionChanged)_toolbarSourcePage.ToolbarItems).CollectionChanged -= OnTabToolbarItemsChanged;
            }
            _toolbarSourcePage = page;
            if (_toolbarSourcePage != null)
            {
                ((INotifyCollectionChanged)_toolbarSourcePage.ToolbarItems).CollectionChanged += OnTabToolbarItemsChanged;
            }
        }

        void OnTabToolbarItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CopyToolbarItems();
        }

        void CopyToolbarItems()
        {
            _mainTabbedPage.ToolbarItems.Clear();
            if (_toolbarSourcePage == null)
            {
                return;
            }
            foreach (ToolbarItem toolbarItem in _toolbarSourcePage.ToolbarItems.ToList())
            {
                _mainTabbedPage.ToolbarItems.Add(toolbarItem);
            }
        }
    }
}
