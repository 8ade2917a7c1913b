/*
 * Builds a list cell that puts a fixed-size avatar image on the left and a caller-supplied view on
 * the right. The constructor creates the image first, then BuildLayout configures it and arranges
 * both views in a grid. Sizes come from application resources, and padding, margins and image
 * rounding differ per platform.
 */
using System.Collections.Generic;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using Elronia.Managers;
using Xamarin.Forms;

namespace Elronia.Templates
{
    public class CachedImageViewCell : ViewCell
    {
        /// <summary>
        /// Protected so derived cells can set the image source or bind it after construction.
        /// </summary>
        protected readonly CachedImage cachedImage;
        public CachedImageViewCell(View customView)
        {
            cachedImage = new CachedImage();
            // The image must already exist here, because BuildLayout configures it and adds it to
            // the grid.
            View = BuildLayout(customView);
        }

        private Grid BuildLayout(View customView)
        {
            // Both casts throw if the resource key is missing or its value is not a double.
            var mAvatarSizeSmall = (double)Application.Current.Resources["SmallAvatarSize"];
            var mCellPadding = (double)Application.Current.Resources["CellVerticalPadding"];

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0,
            };

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    grid.Padding = 0;
                    break;
                case Device.iOS:
                    grid.Padding = 0;
                    // On iOS the row height is the avatar size plus the padding, for example 40 +
                    // 10 = 50.
                    grid.HeightRequest = mAvatarSizeSmall + mCellPadding;
                    break;
                case Device.UWP:
                    grid.BackgroundColor = Color.Transparent;
                    // On UWP the padding is split between top and bottom, so a padding of 10 gives
                    // 5 above and 5 below.
                    grid.Padding = new Thickness(0, mCellPadding / 2);
                    grid.HeightRequest = mAvatarSizeSmall;
                    break;
            }

            var rowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Auto }
            };

            // The Auto column takes the avatar's width, and the default star column gives the
            // custom view the remaining width.
            var columnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition {Width = GridLength.Auto},
                new ColumnDefinition()
            };

            grid.RowDefinitions = rowDefinitions;
            grid.ColumnDefinitions = columnDefinitions;

            cachedImage.Aspect = Aspect.AspectFill; ;
            cachedImage.WidthRequest = mAvatarSizeSmall;
            cachedImage.HeightRequest = mAvatarSizeSmall;

            cachedImage.DownsampleWidth = mAvatarSizeSmall;
            cachedImage.DownsampleHeight = mAvatarSizeSmall;

            // Decoding at view size in device-independent units keeps the cached bitmaps
            // avatar-sized rather than full resolution.
            cachedImage.DownsampleToViewSize = true;
            cachedImage.DownsampleUseDipUnits = true;
            cachedImage.HorizontalOptions = LayoutOptions.Start;
            cachedImage.VerticalOptions = LayoutOptions.CenterAndExpand;
            cachedImage.LoadingPlaceholder = AvatarManager.Instance.DefaultAvatarImageSource;
            cachedImage.ErrorPlaceholder = AvatarManager.Instance.DefaultAvatarImageSource;
            cachedImage.TransformPlaceholders = true;

            // Right margin separating the avatar from the custom view.
            cachedImage.Margin = Device.RuntimePlatform == Device.Android ? new Thickness(0, 0, 16, 0) : new Thickness(0, 0, 8, 0);

            // Only Android and iOS get the circle transformation, so UWP shows the image
            // unrounded.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    cachedImage.Transformations = new List<ITransformation> { (CircleTransformation)Application.Current.Resources["FFCircleTransformation"] };
                    break;
                case Device.iOS:
                    cachedImage.Transformations = new List<ITransformation> { (CircleTransformation)Application.Current.Resources["FFCircleTransformation"] };
                    break;
            }

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    grid.Margin = new Thickness(16, mCellPadding);
                    break;
                case Device.iOS:
                    grid.Margin = new Thickness(8, mCellPadding / 2);
                    break;
                case Device.UWP:
                    grid.Margin = new Thickness(8, mCellPadding / 2);
                    break;
            }

            // The avatar goes in column 0, spanning left 0 to right 1 and top 0 to bottom 2.
            grid.Children.Add(cachedImage, 0, 1, 0, 2);
            // The custom view goes in column 1, row 0.
            grid.Children.Add(customView, 1, 0);

            return grid;
        }
    }
}
