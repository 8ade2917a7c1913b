/*
 * Decides whether an address entry is shown from the selected region text, with the binding
 * parameter choosing which of two entry sets is being asked about.
 */
using System;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.ValueConverters
{
    public class AddressEntryVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var conditionParam = (string)parameter;
                var sValue = (string)value;
                // "partial" is visible only for the mainland China resource text and "full" for
                // any other text; an unknown or null parameter, or a value that is not a string,
                // falls through to true.
                switch (conditionParam)
                {
                    case "partial":
                        return sValue == AppResources.MainlandChina;
                    case "full":
                        return sValue != AppResources.MainlandChina;
                }
            }
            catch (Exception) { }
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
