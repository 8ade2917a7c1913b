using System;
using System.Globalization;
using Xamarin.Forms;

namespace Elronia.ValueConverters
{
    /// <summary>
    /// Negates a bool, e.g. to show a prompt while a setting is off. A value that is not a bool
    /// counts as false.
    /// </summary>
    public class BooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
