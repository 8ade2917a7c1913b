/*
 * Returns the first character of the bound string in upper case, using ToUpper with the current
 * culture. Null, an empty string or a non-string value throws inside the try and yields an empty
 * string instead.
 */
using System;
using Xamarin.Forms;

using System.Globalization;


using Elronia.Resx;


using Elronia.Managers;

using Elronia.Templates;



namespace Elronia.ValueConverters {
    public class FirstLetterValueConverter: IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            string firstChar = string.Empty;
            try {
                firstChar = ((string)value).Substring (0, 1).ToUpper ();
            
            } catch (Exception) {
            }
            return firstChar;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
