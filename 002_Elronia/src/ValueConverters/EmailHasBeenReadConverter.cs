using System;
using System.Globalization;
using Xamarin.Forms;

namespace Elronia.ValueConverters
{
    /// <summary>
    /// Opacity of a mail row's parts: a read mail is dimmed, an unread one is shown in full.
    /// </summary>
    public class EmailHasBeenReadConverter : IValueConverter
    {
        const double READ_OPACITY = 0.6;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool hasBeenRead && hasBeenRead) ? READ_OPACITY : 1d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
