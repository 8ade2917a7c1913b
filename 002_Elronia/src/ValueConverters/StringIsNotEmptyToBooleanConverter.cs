using System;
using System.Globalization;
using Xamarin.Forms;

namespace Elronia.ValueConverters
{
    /// <summary>
    /// True when the bound text has something other than white space.
    /// </summary>
    public class StringIsNotEmptyToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrWhiteSpace(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
