using System;
using System.Globalization;
using Xamarin.Forms;

namespace Elronia.ValueConverters
{
    /// <summary>
    /// Picks the check box image for a selected flag. The parameter holds the two images:
    /// [0] checked, [1] unchecked.
    /// </summary>
    public class CheckboxImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var images = parameter as ImageSource[];
            if (images == null || images.Length < 2)
                return null;

            return (value is bool isSelected && isSelected) ? images[0] : images[1];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
