using System;
using System.Globalization;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.ValueConverters
{
    /// <summary>
    /// Shows the bio text, or the "no bio" text when it is blank.
    /// </summary>
    public class BioTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var bio = value as string;
            return string.IsNullOrWhiteSpace(bio) ? AppResources.BioEmpty : bio.Trim();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
