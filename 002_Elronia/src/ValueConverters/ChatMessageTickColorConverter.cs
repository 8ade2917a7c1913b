/*
 * Colors a message's tick from its network state: received by the user gets a fixed hex color, a
 * network error gets red, and any other state gets the Color passed as the binding parameter.
 */
using System;
using Elronia.Models;
using Xamarin.Forms;

namespace Elronia.ValueConverters
{
    class ChatMessageTickColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {

                var state = (NetworkState)value;
                switch (state)
                {
                    case NetworkState.ReceivedByUser:
                        return Color.FromHex("#00AFFF");
                    case NetworkState.NetworkError:
                        return Color.Red;
                    default:
                        return (Color)parameter;
                }
            }
            catch (Exception) { }
            // Gray is used when the value is not a NetworkState or the parameter is not a Color.
            return Color.Gray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => Color.Gray;
    }
}
