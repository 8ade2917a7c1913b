/*
 * Sets the page title and creates its view model in the constructor, then builds toolbar items and
 * layout on the first appearance only.
 */
using Elronia.CustomRenderers;
using Elronia.Resx;
using Elronia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Views
{
    public partial class MomentsPage : ExtendedContentPage
    {
        /// <summary>
        /// Set on the first OnAppearing so the build steps do not repeat when the page appears
        /// again.
        /// </summary>
        bool didPageLoad;

        MomentsViewModel _viewModel;

        public MomentsPage()
        {
            InitializeComponent();

            _viewModel = new MomentsViewModel();

            Title = AppResources.MomentsPageTitle;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!didPageLoad)
            {
                didPageLoad = true;

                CreateToolbarItems();

                CreateLayout();
            }
        }

        void CreateToolbarItems()
        {
        }

        void CreateLayout()
        {
        }
    }
}
