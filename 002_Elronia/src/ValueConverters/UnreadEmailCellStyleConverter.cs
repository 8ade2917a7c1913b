/*
 * Styles an email cell by read state. The converter parameter chooses which property is produced,
 * and the bound bool says whether the email is unread. BackgroundColor gives the AccentColor
 * resource for unread and LatestMessageTextColor for read. FontAttributes gives Bold or None, and
 * TextColor gives Color.Default or LatestMessageTextColor. An unlisted style value, or a missing
 * or wrong-typed parameter or value, returns null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;


using Elronia.Resx;


using Elronia.Managers;

using Elronia.Templates;



namespace Elronia.ValueConverters {
    public class UnreadEmailCellStyleConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            try {
                var unreadEmailStyle = (UnreadEmailStyle)parameter;
                var isUnread = (bool)value;
                switch (unreadEmailStyle) {
                    case UnreadEmailStyle.BackgroundColor:
                        return isUnread ? (Color)Xamarin.Forms.Application.Current.Resources["AccentColor"] : (Color)Xamarin.Forms.Application.Current.Resources["LatestMessageTextColor"];
                    case UnreadEmailStyle.FontAttributes:
                        return isUnread ? FontAttributes.Bold : FontAttributes.None;
                    case UnreadEmailStyle.TextColor:
                        return isUnread ? Color.Default : (Color)Xamarin.Forms.Application.Current.Resources["LatestMessageTextColor"];
                }
            } catch (Exception) {
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
