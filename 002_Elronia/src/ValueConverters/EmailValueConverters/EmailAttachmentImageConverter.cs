/*
 * Produces an attachment image view when the bound count is positive. The view is a vertically
 * centered, end-aligned Image with a right margin, loaded from a bundled file whose path differs
 * between Android and iOS. A count of zero or less, or a failed cast, returns null.
 */
using System;
using Xamarin.Forms;

using System.Globalization;


using Elronia.Resx;


using Elronia.Managers;

using Elronia.Templates;


namespace Elronia.ValueConverters.EmailValueConverters {
    public class EmailAttachmentImageConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            try {
                if ((int) value > 0) {
                    var image = new Image {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.End,
                        Margin = new Thickness (0, 0, 5, 0)
                    };
                    // Only Android and iOS set a Source, so on other platforms the returned Image
                    // has no source and shows nothing.
                    switch (Device.RuntimePlatform) {
                        case Device.Android:
                            image.Source = (FileImageSource)ImageSource.FromFile("attachments_link.png");
                            break;
                        case Device.iOS:
                            image.Source = (FileImageSource)ImageSource.FromFile("images/attachments_link.png");
                            break;
                    }

                    return image;
                }

                return null;
            } catch (Exception) {
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
