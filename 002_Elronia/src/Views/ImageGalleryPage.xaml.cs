/*
 * Shows a chat's images as a swipeable carousel on a black background, with each image in its own
 * zoomable scroll container on a child page. The constructor creates the view model, then the
 * toolbar, then the layout. The layout loads the images from the view model, adds one child page
 * per image in list order, selects the starting page and subscribes to each image's property
 * changes. Page index and position in ChatImages are used interchangeably when saving, checking
 * downloads and refreshing an image. When an image's ImageFilePath is set, its page shows the
 * full-size source. RemoveEventHandlers detaches those subscriptions.
 */
using Acr.UserDialogs;
using System;
using System.ComponentModel;
using System.Linq;

using Elronia.CustomRenderers;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Elronia.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Elronia.Views
{
    public partial class ImageGalleryPage : ImageGalleryCarouselPage
    {
        #region -- Private helpers --

        /// <summary>
        /// Created in the constructor before the layout is built; its ChatImages order matches the
        /// order of Children.
        /// </summary>
        ImageGalleryViewModel _imageGalleryViewModel;
        /// <summary>
        /// Keeps attach and detach balanced, so repeated calls never subscribe or unsubscribe a
        /// handler twice.
        /// </summary>
        bool areChatImageEventsAttached;

        #endregion

        public ImageGalleryPage(string bareJid, int chatImageId, string avatarFilePath)
        {
            InitializeComponent();
            // Must exist before CreateLayout, which reads ChatImages and InitialPosition from it.
            _imageGalleryViewModel = new ImageGalleryViewModel(bareJid, chatImageId, avatarFilePath);
            CreateToolbarItems();
            CreateLayout();
        }

        private void CreateToolbarItems()
        {
            ToolbarItem saveImageItem = new ToolbarItem
            {
                Text = AppResources.Save,
                Priority = 0,
                Order = ToolbarItemOrder.Primary
            };
            saveImageItem.Clicked += OnSaveImageItemClicked;

            // Only Android, iOS and UWP get an icon; on any other platform Icon stays unset.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    saveImageItem.Icon = "ic_file_download.png";
                    break;
                case Device.iOS:
                    saveImageItem.Icon = "images/download.png";
                    break;
                case Device.UWP:
                    saveImageItem.Icon = "images/save.png";
                    break;
            }
            this.ToolbarItems.Add(saveImageItem);
        }

        private void CreateLayout()
        {
            try
            {
                // Set the background color to black as a nice feature.
                this.BackgroundColor = Color.Black;

                // Loaded before the loop, because the loop's order fixes which child page belongs
                // to which image.
                _imageGalleryViewModel.LoadChatImages();

                foreach (var chatImage in _imageGalleryViewModel.ChatImages)
                {
                    // Uses the small preview source while no full-size file path exists, and the
                    // full image otherwise; OnChatImagePropertyChanged swaps in the full image
                    // later.
                    ExtendedImage image = new ExtendedImage
                    {
                        Aspect = Aspect.AspectFit,
                        Source = string.IsNullOrWhiteSpace(chatImage.ImageFilePath) ? chatImage.SmallImageSource : chatImage.ImageSource,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };
                    // Attach single tap handlers to the images so we can implement toolbar show/hide
                    // behavior.
                    image.SingleTap += OnImageSingleTap;

                    // Create a scroll view content that can be zoomed by the user and add the view content
                    // to the current page.
                    ImageContainerScrollView imageContainer = new ImageContainerScrollView
                    {
                        Orientation = ScrollOrientation.Both,
                        ShowScrollbars = false,
                        Content = image,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };
                    // Child page i wraps ChatImages[i]; the save, download-check and refresh
                    // handlers all depend on this one-to-one order.
                    Children.Add(new ContentPage
                    {
                        Content = imageContainer,
                        BackgroundColor = Color.Black
                    });
                }

                CurrentPageChanged += OnCurrentPageChanged;

                // set the initial position of the gallery
                SelectedItem = Children.ElementAt(_imageGalleryViewModel.InitialPosition);

                // Attached only after every page exists, because the handler looks up Children by
                // the image's index. If any step in this block throws, for example ElementAt with
                // an out-of-range InitialPosition, the exception is only logged and the gallery
                // keeps whatever was built so far.
                AddChatImageEventHandlers();
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("ImageGalleryPage - CreateLayout Error : " + e.ToString());
            }
        }

        /// <summary>
        /// The current page's index in Children equals the image's index in the view model, so that
        /// index tells SaveImage which image to save. Nothing happens when there is no current
        /// page.
        /// </summary>
        void OnSaveImageItemClicked(object sender, EventArgs e)
        {
            var currentItem = this.CurrentPage;
            if (currentItem != null)
            {
                var index = this.Children.IndexOf(currentItem);
                _imageGalleryViewModel.SaveImage(index);
            }
        }

        /// <summary>
        /// Runs on every page change, so the view model can decide whether the newly shown image
        /// still needs downloading.
        /// </summary>
        protected void OnCurrentPageChanged(object sender, EventArgs e)
        {
            var currentItem = this.CurrentPage;
            if (currentItem != null)
            {
                var index = this.Children.IndexOf(currentItem);
                _imageGalleryViewModel.PerformDownloadCheck(index);
            }
        }

        /// <summary>
        /// Each single tap flips the navigation bar, so the user can hide the toolbar and see the
        /// image unobstructed, then bring it back.
        /// </summary>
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
            if (!areChatImageEventsAttached)
            {
                areChatImageEventsAttached = true;
                foreach (var chatImage in _imageGalleryViewModel.ChatImages)
                {
                    chatImage.PropertyChanged += OnChatImagePropertyChanged;
                }
            }
        }

        void RemoveChatImageEventHandlers()
        {
            if (areChatImageEventsAttached)
            {
                areChatImageEventsAttached = false;
                foreach (var chatImage in _imageGalleryViewModel.ChatImages)
                {
                    chatImage.PropertyChanged -= OnChatImagePropertyChanged;
                }
            }
        }

        void OnChatImagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                var chatImage = (ChatImage)sender;
                // Only ImageFilePath changes trigger a refresh; all other property changes are
                // ignored.
                if (e.PropertyName == nameof(ChatImage.ImageFilePath))
                {
                    // PropertyChanged can be raised from whatever thread set the property, so the
                    // UI work is queued on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Hides the loading dialog once the full image is available.
                        UserDialogs.Instance.HideLoading();
                        var index = _imageGalleryViewModel.ChatImages.IndexOf(chatImage);
                        // The casts assume the page structure built in CreateLayout: a ContentPage
                        // whose Content is an ImageContainerScrollView holding an ExtendedImage.
                        var pageToUpdate = (ImageContainerScrollView)Children.ElementAt(index).Content;
                        // The container's LoadNewImage runs before the image source is replaced.
                        pageToUpdate.LoadNewImage();
                        ((ExtendedImage)pageToUpdate.Content).Source = chatImage.ImageSource;
                    });
                }
            }
            catch (Exception exception)
            {
                LogManager.Instance.Log("ImageGalleryPage - OnChatImagePropertyChanged ERROR: " + exception.Message);
            }
        }

        /// <summary>
        /// Runs the base cleanup first, then detaches the per-image handlers, so image updates no
        /// longer reach this page.
        /// </summary>
        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();
            this.RemoveChatImageEventHandlers();
        }
    }
}
