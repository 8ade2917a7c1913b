/*
 * Chooses a toolbar icon from a bool chatting flag, returning an on or off file image for each
 * platform. Android uses its own GPS icon names, while iOS and UWP share the same location icons
 * in the images folder. A platform matching none of the three names returns null. A non-bool value
 * is logged through LogManager and also returns null.
 */
using System;
using Xamarin.Forms;

using System.Globalization;

using Elronia.Resx;


using Elronia.Managers;

using Elronia.Models;

namespace Elronia.ValueConverters {
    public class PeopleNearbyChatToolbarIconConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            try {
                var isChatting = (bool)value;
                // The literal names are compared with the values that Device.RuntimePlatform
                // reports.
                switch (Device.RuntimePlatform) {
                    case "Android":
                        if (isChatting) {
                            return (FileImageSource)ImageSource.FromFile ("ic_gps_on.png");
                        } else {
                            return (FileImageSource)ImageSource.FromFile ("ic_gps_off.png");
                        }
                    case "iOS":
                        if (isChatting) {
                            return (FileImageSource)ImageSource.FromFile ("images/location_on.png");
                        } else {
                            return (FileImageSource)ImageSource.FromFile ("images/location_off.png");
                        }
                    // The UWP branch repeats the iOS branch unchanged.
                    case "UWP":
                        if (isChatting) {
                            return (FileImageSource)ImageSource.FromFile ("images/location_on.png");
                        } else {
                            return (FileImageSource)ImageSource.FromFile ("images/location_off.png");
                        }
                    default:
                        break;
                }
            } catch (Exception ex) {
                LogManager.Instance.Log ("PeopleNearbyChatToolbarIconConverter - Convert ERROR: " + ex.Message);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
