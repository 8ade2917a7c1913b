/*
 * Formats a message's time stamp string through the shared TimeStampManager, showing "00:00" if
 * the value is not a string or formatting throws.
 */
using Elronia.Managers;
using Xamarin.Forms;
using System;

namespace Elronia.ValueConverters
{
    public class ChatMessageTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                return TimeStampManager.Instance.GetFormattedTime((string)value);
            }
            catch (Exception)
            {
                return "00:00";
            }
        }

        /// <summary>
        /// Converting back always yields an empty string.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => "";
    }
}
