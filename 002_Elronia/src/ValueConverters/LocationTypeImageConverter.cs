/*
 * Maps a location type to a file image source. Home and Work each load their own bundled image,
 * using a bare file name on Android and a path in the images folder on iOS and UWP. Any other
 * type, any other platform, or a value that is not a LocationType yields null.
 */
using System;
using Xamarin.Forms;
using System.Globalization;
using Elronia.Models;
using Elronia.Resx;

namespace Elronia.ValueConverters {
    public class LocationTypeImageConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // This stays null unless a matching type and platform case assigns it; the catch
            // leaves it unchanged.
            FileImageSource source = null;
            try {
                // The unboxing cast throws for null, and the empty catch turns that into a null
                // result.
                var type = (LocationType)value;

                // The Home and Work branches differ only in the file name.
                switch (type) {
                    case LocationType.Home:
                        switch (Device.RuntimePlatform) {
                            case Device.Android:
                                source = (FileImageSource) ImageSource.FromFile ("home.png");
                                break;
                            case Device.iOS:
                                source = (FileImageSource) ImageSource.FromFile ("images/home.png");
                                break;
                            // UWP uses the same path as iOS.
                            case Device.UWP:
                                source = (FileImageSource) ImageSource.FromFile ("images/home.png");
                                break;
                        }
                        break;
                    case LocationType.Work:
                        switch (Device.RuntimePlatform) {
                            case Device.Android:
                                source = (FileImageSource)ImageSource.FromFile ("work.png");
                                break;
                            case Device.iOS:
                                source = (FileImageSource)ImageSource.FromFile ("images/work.png");
                                break;
                            case Device.UWP:
                                source = (FileImageSource)ImageSource.FromFile ("images/work.png");
                                break;
                        }
                        break;
                    default:
                        break;
                }
            } catch (Exception) {
            }
            return source;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
