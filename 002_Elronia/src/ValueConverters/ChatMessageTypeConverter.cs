/*
 * Tells whether a message's type string equals the type named by the binding parameter, using an
 * ordinal, case-sensitive comparison.
 */
using System;
using Xamarin.Forms;

namespace Elronia.ValueConverters
{
    public class ChatMessageTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var controlParameter = (string)parameter;
                // A message with no type counts as a chat message: it matches the chat subject and
                // nothing else, since any other parameter falls through, throws on the null value
                // and ends in false.
                if (value == null)
                {
                    if (controlParameter.Equals(Strings.Instance.XmppSubjectChat))
                        return true;
                    else if (controlParameter.Equals(Strings.Instance.XmppSubjectImage))
                        return false;
                }
                var messageType = (string)value;
                return messageType.Equals(controlParameter);
            }
            catch (Exception) { }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => false;
    }
}
