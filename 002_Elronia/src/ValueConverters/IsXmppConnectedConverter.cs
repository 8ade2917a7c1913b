using System;
using System.Globalization;
using Elronia.Managers;
using Xamarin.Forms;

namespace Elronia.ValueConverters
{
    /// <summary>
    /// Visibility of the "not connected" notice: true while the chat connection is down (neither
    /// connected nor connecting).
    /// </summary>
    public class IsXmppConnectedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is XmppConnectionStatus status && status == XmppConnectionStatus.NotConnected;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
