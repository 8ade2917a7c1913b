/*
 * Highlights a people-nearby cell. When the bound flag is true, the background becomes the active
 * color parsed from the hex string in Strings.Instance. False, null or a non-bool value leaves
 * Color.Default.
 */
using System;
using Xamarin.Forms;

using System.Globalization;


using Elronia.Resx;


using Elronia.Managers;


using Elronia.Models;

namespace Elronia.ValueConverters {
    public class PeopleNearbyCellBackgroundColorConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            try {
                var userIsSendingCoordinate = (bool)value;
                if (userIsSendingCoordinate) {
                    return Color.FromHex(Strings.Instance.PeopleNearbyCellActiveColor);
                }
            } catch (Exception) {
            }
            return Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
