using System;
using System.Globalization;
using Elronia.Models;
using Xamarin.Forms;

namespace Elronia.ValueConverters
{
    /// <summary>
    /// Detail line of a recommended contact: the mutual friend when there is one, else the
    /// place it was recommended for.
    /// </summary>
    public class MutualFriendOrLocationTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var contact = value as RecommendedContact;
            if (contact == null)
                return string.Empty;

            if (contact.MutualContact != null)
                return "You both know " + contact.MutualContact.DisplayName;

            return contact.LocationPretty ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
