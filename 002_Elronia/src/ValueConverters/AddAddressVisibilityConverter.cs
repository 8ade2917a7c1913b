/*
 * Returns true only while the bound count is below LocationManager's MaxLocationsCount, so a
 * control bound to it is visible until that limit is reached.
 */
using System;
using Elronia.Managers;
using Xamarin.Forms;

namespace Elronia.ValueConverters
{
    public class AddAddressVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool isVisible = false;
            try
            {
                // A value that is not a boxed int, including null, throws here and leaves the
                // result false, so the control stays hidden.
                isVisible = (int)value < LocationManager.Instance.MaxLocationsCount;
            }
            catch (Exception) { }
            return isVisible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
