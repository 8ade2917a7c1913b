using System;
using System.Globalization;
using Xamarin.Forms;

namespace Elronia.Managers.EmailManagers
{
    /// <summary>
    /// Binding converter that shows mail times the same way as chat message times.
    /// </summary>
    public class EmailMessageTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A value that is not a string throws the cast and shows "00:00".
                return TimeStampManager.Instance.GetFormattedTime((String)value, true, true);
            }
            catch (Exception)
            {
                return "00:00";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }
}
