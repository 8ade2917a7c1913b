/*
 * Shows a swipeable, full-screen gallery of profile images held by an AvatarShowingViewModel, with
 * one black carousel page per ChatImage and each image wrapped in a two-way scroll container so it
 * can be pinched and zoomed. When the page changes, the view model is asked to check downloads for
 * the image now on screen. When an image's ImageFilePath changes, the matching page switches from
 * its placeholder to the full image. Image event handlers are attached once after layout and
 * detached through RemoveEventHandlers, and a single tap toggles the navigation bar.
 */
using FFImageLoading.Forms;
using System;
using System.Linq;
using System.ComponentModel;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Elronia.Resx;
using Elronia.Managers;
using Elronia.ViewModels;
using Elronia.CustomRenderers;
using Elronia.Helpers;
using Elronia.Models;

namespace Elronia.Views
{
	public partial class AvatarShowingPage : ImageGalleryCarouselPage
	{
        #region private fields

        /// <summary>
        /// Created in the constructor before CreateLayout, which reads its ChatImages and
        /// InitialPosition; the order of ChatImages also fixes the order of Children.
        /// </summary>
        AvatarShowingViewModel _avatarShowingViewModel;

        // evt handlers for user's own avatar is registered and deregistered when user navigates away from the page
		bool areChatImageEventsAttached;

        #endregion

        #region constructors

		public AvatarShowingPage (string bareJid, int chatImageId, string avatarFilePath, MyProfileViewModel myProfileViewModel)
		{
            InitializeComponent();

            // The view model must exist before CreateLayout runs, because the layout loads and
            // iterates its images.
            _avatarShowingViewModel = new AvatarShowingViewModel(bareJid, chatImageId, avatarFilePath, myProfileViewModel);

            CreateToolbarItems();

            CreateLayout();
		}

        #endregion

        #region private helper methods

		void CreateToolbarItems()
		{
            ToolbarItem tbiTrash = new ToolbarItem
            {
                Text = AppResources.Save,
                Priority = 0,
                Order = ToolbarItemOrder.Primary
            };
			tbiTrash.Clicked += OnChangeAvatarClicked;

			// Android uses the bare file name while iOS and UWP use a path under images; any other
			// platform leaves the item without an icon.
			switch (Device.RuntimePlatform)
			{
				case Device.Android:
					tbiTrash.Icon = "upload.png";
					break;
				case Device.iOS:
					tbiTrash.Icon = "images/upload.png";
					break;
				case Device.UWP:
					tbiTrash.Icon = "images/upload.png";
					break;
			}

			ToolbarItems.Add(tbiTrash);
		}

        void CreateLayout()
		{
            try
            {
               	BackgroundColor = Color.Black;

                // Images are loaded before the loop, since one carousel page is built per entry
                // and a page's index later doubles as its image index.
                _avatarShowingViewModel.LoadChatImages();

                foreach (ChatImage ci in _avatarShowingViewModel.ChatImages)
                {
                    var extendedImage = new ExtendedImage
                    {
                        Aspect = Aspect.AspectFit,

                        // sometimes image might be available already e.g. if the user acrobats through the profile images or users'. 
                        // we need to pick correct source: small image placeholder or actual image file path.
                        Source = string.IsNullOrWhiteSpace(ci.ImageFilePath) ? ci.SmallImageSource : ci.ImageSource,

                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                    };
                    extendedImage.SingleTap += OnImageSingleTap;

                    var contentView = new ImageContainerScrollView
                    {
                        Orientation = ScrollOrientation.Both,
                        ShowScrollbars = false,

                        // we want user to be able to pinch and zoom the image so thats why content is scroll view
                        Content = extendedImage,

                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                    };

                    // Pages are added in ChatImages order, so Children[i] is the page for
                    // ChatImages[i]; OnCurrentPageChanged and OnChatImagePropertyChanged both rely
                    // on this.
                    Children.Add(new ContentPage
                    {
                        Content = contentView,
                        BackgroundColor = Color.Black
                    });
                }

                // The handler is attached before the initial selection is applied, so any page
                // change that selection raises also reaches it.
                CurrentPageChanged += OnCurrentPageChanged;

                // ElementAt throws if InitialPosition is outside 0 to Children.Count - 1, for
                // example when there are no images; the catch logs it and the image handlers below
                // are then never attached.
                SelectedItem = Children.ElementAt(_avatarShowingViewModel.InitialPosition);

                AddChatImageEventHandlers();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("AvatarShowingPage - CreateLayout Error : " + ex.ToString());
            }
		}

        // CHANGE IMAGE - pick new one from gallery or take a new picture
		void OnChangeAvatarClicked(object sender, EventArgs e)
        {
            _avatarShowingViewModel.ChangeAvatar();
        }

        // select new image to show
        protected void OnCurrentPageChanged(object sender, EventArgs e)
        {
            // get index of the new page
            var ci = CurrentPage;
            if (ci != null)
            {
                var curIndex = Children.IndexOf(ci);
                // Because the indexes line up, the view model receives the position in ChatImages
                // of the image now visible.
                _avatarShowingViewModel.PerformDownloadCheck(curIndex);
            }
        }

        // show/hide navigation bar
        void OnImageSingleTap(object sender, Point e)
        {
            if (NavigationPage.GetHasNavigationBar(this))
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }
            else
            {
                NavigationPage.SetHasNavigationBar(this, true);
            }
        }

        void AddChatImageEventHandlers()
        {
            // The flag stops a second call from subscribing every image again, which would
            // otherwise run the handler twice per change.
            if (!areChatImageEventsAttached)
            {
                areChatImageEventsAttached = true;

                foreach (var ci in _avatarShowingViewModel.ChatImages)
                {
                    ci.PropertyChanged += OnChatImagePropertyChanged;
                }
            }
        }

        void RemoveChatImageEventHandlers()
        {
            // It only unsubscribes after a matching attach, so repeated calls do nothing.
            if (areChatImageEventsAttached)
            {
                areChatImageEventsAttached = false;

                foreach (var ci in _avatarShowingViewModel.ChatImages)
                {
                    ci.PropertyChanged -= OnChatImagePropertyChanged;
                }
            }
        }

        void OnChatImagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                var chatImage = (ChatImage)sender;
                // Only the file path matters here: once it is set, the full image can replace the
                // small placeholder chosen in CreateLayout.
                if (e.PropertyName == "ImageFilePath")
                {
                    // The UI work is queued on the main thread, whichever thread raised the
                    // change, and the loading indicator is hidden before the image is swapped.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        UserDialogs.Instance.HideLoading();
                        // The image's position in ChatImages is also its page index; for example,
                        // the third image maps to Children[2].
                        var ind = _avatarShowingViewModel.ChatImages.IndexOf(chatImage);
                        var curr = (ImageContainerScrollView)Children.ElementAt(ind).Content;
                        curr.LoadNewImage();
                        ((ExtendedImage)curr.Content).Source = chatImage.ImageSource;
                    });
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("AvatarShowingPage - OnChatImagePropertyChanged ERROR: " + ex.Message);
            }
        }

        public override void RemoveEventHandlers()
        {
            // Runs the base cleanup first, then detaches the per-image PropertyChanged handlers
            // added in CreateLayout.
            base.RemoveEventHandlers();
            RemoveChatImageEventHandlers();
        }

        #endregion
	}
}
