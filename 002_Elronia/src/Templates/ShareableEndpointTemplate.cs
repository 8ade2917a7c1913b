/*
 * Builds one selectable endpoint row: a circular cached avatar, the endpoint name in bold, and a
 * checkbox image at the right edge. Every binding path starts with Item, so the cell's
 * BindingContext must expose the endpoint through an Item property. A converter picks the checkbox
 * picture from Item.IsSelected, using the two images the caller supplies.
 */
using System;
using System.Collections.Generic;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Elronia.Models;
using Elronia.ValueConverters;
using Xamarin.Forms;

namespace Elronia.Templates
{
    public class ShareableEndpointTemplate : ViewCell
    {
        public ShareableEndpointTemplate(ImageSource checkboxChecked, ImageSource checkboxUnchecked)
        {
            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Spacing = 4,
                Padding = new Thickness(16, 8)
            };

            // Used for both the requested size and the downsample size, so avatars are decoded at
            // about their displayed size in device-independent units.
            int imageSize = 40;

            // TransformPlaceholders is set, so placeholders are also drawn inside the circle with
            // its 4-unit border. Downloaded avatars stay cached for 365 days.
            var image = new CachedImage()
            {
                Aspect = Aspect.AspectFill,
                WidthRequest = imageSize,
                HeightRequest =  imageSize,
                DownsampleWidth = imageSize,
                DownsampleHeight = imageSize,
                DownsampleToViewSize = true,
                DownsampleUseDipUnits = true,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TransformPlaceholders = true,
                Margin = new Thickness(0, 0),
                CacheDuration = TimeSpan.FromDays(365),
                Transformations = new List<FFImageLoading.Work.ITransformation>()
                {
                    new CircleTransformation(4, "#ababab")
                },

            };
            image.SetBinding(CachedImage.SourceProperty, "Item.AvatarImageSource");


            var endpointLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold
            };
            endpointLabel.SetBinding(Label.TextProperty, "Item.Name");

            // EndAndExpand takes up the remaining space and pins the 24-unit checkbox to the end
            // of the row.
            var selectImage = new Image
            {
                WidthRequest = 24,
                HeightRequest = 24,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            // The converter parameter is the image array in checked, then unchecked order. Every
            // row built from this template shares the same two images.
            selectImage.SetBinding(Image.SourceProperty, new Binding("Item.IsSelected", BindingMode.Default, new CheckboxImageSourceConverter(), new ImageSource[] { checkboxChecked, checkboxUnchecked }));

            stackLayout.Children.Add(image);
            stackLayout.Children.Add(endpointLabel);
            stackLayout.Children.Add(selectImage);

            this.View = stackLayout;
        }
    }
}
