/*
 * Colors an entry by whether its text is a valid email. It returns the BrandColor resource when
 * EmailManager.Instance.IsEmailValid accepts the string, and red otherwise. A non-string value, or
 * a failure in validation or in the resource lookup, returns null.
 */
using System;
using Xamarin.Forms;

using System.Globalization;


using Elronia.Resx;


using Elronia.Managers;

using Elronia.Templates;


namespace Elronia.ValueConverters.EmailValueConverters {
    public class EntryBackgroundColorConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            try {
                var email = (string)value;
                if (EmailManager.Instance.IsEmailValid(email)) {
                    return (Color)Xamarin.Forms.Application.Current.Resources["BrandColor"];
                } else {
                    return Color.Red;
                }
            } catch (Exception) {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
