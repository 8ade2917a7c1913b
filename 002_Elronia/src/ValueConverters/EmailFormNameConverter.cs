using System;
using System.Globalization;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.ValueConverters
{
    /// <summary>
    /// Turns a sender such as "Name" &lt;user@host&gt; into the name to show: the quoted or bare
    /// name before the address, else the address itself.
    /// </summary>
    public class EmailFormNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var from = (value as string)?.Trim();
            if (string.IsNullOrEmpty(from))
                return AppResources.Unknown;

            var start = from.IndexOf('<');
            if (start < 0)
                return from;

            var name = from.Substring(0, start).Trim().Trim('"', '\'').Trim();
            if (!string.IsNullOrEmpty(name))
                return name;

            var end = from.IndexOf('>', start);
            return end > start ? from.Substring(start + 1, end - start - 1).Trim() : from.Substring(start + 1).Trim();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
