/*
 * Builds the label for a contact or chat room from its name and alias, adding the alias in
 * parentheses only when it differs. The single-value and multi-value paths end in the same
 * Convert, so a label can bind to one item or to an item plus the properties behind its text.
 */
using System;
using Elronia.Models;
using Elronia.ViewModels;
using Xamarin.Forms;

namespace Elronia.ValueConverters
{
    public class AliasAndDisplayNameConverter : IValueConverter, IMultiValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A null value or a ContactsViewModel gives no text at all, unlike failures, which
                // give an empty string.
                if (value == null || value.GetType() == typeof(ContactsViewModel))
                    return null;
                // The chat list's rows are rooms: their name, with the alias when it differs.
                if (value is ChatRoom room)
                    return string.IsNullOrWhiteSpace(room.AliasName) || room.AliasName == room.RoomName ? room.RoomName : string.Format("{0} ({1})", room.RoomName, room.AliasName);
                // Any other type fails this cast and lands in the catch, which returns an empty
                // string.
                var item = (ElroniaContact)value;
                if (item == null) return "Unknown";
                string displayName;
                // The mobile number stands in when there is no display name, so a blank name with
                // number 555 shows 555.
                if (string.IsNullOrWhiteSpace(item.DisplayName))
                    if (string.IsNullOrWhiteSpace(item.MobileNumber))
                        displayName = string.Empty;
                    else
                        displayName = item.MobileNumber;
                else
                    displayName = item.DisplayName.Trim();

                string alias;
                if (string.IsNullOrWhiteSpace(item.Alias))
                    alias = string.Empty;
                else
                    alias = item.Alias.Trim();

                // Trimmed values are compared, so name " Ann " with alias "Ann" shows Ann, while
                // alias "Annie" gives "Ann (Annie)".
                if (displayName == alias || string.IsNullOrWhiteSpace(alias))
                    return displayName;
                return string.Format("{0} ({1})", displayName, alias);
            }
            catch (Exception) { }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotImplementedException();

        // A row's label binds the item first, then the properties its text is made of, so that it follows their changes.
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) => Convert(values[0], targetType, parameter, culture);

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) => throw new NotImplementedException();
    }
}
