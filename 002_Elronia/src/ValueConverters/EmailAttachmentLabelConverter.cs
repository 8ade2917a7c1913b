/*
 * Picks an attachment glyph for list rows. When the bound count is above zero it returns a
 * platform-specific character string for Android, iOS or UWP; otherwise it returns an empty
 * string. Other platforms, zero or negative counts, and values that are not a boxed int all give
 * the empty string.
 */
using System;
using Xamarin.Forms;

using System.Globalization;


using Elronia.Resx;


using Elronia.Managers;

using Elronia.Templates;


namespace Elronia.ValueConverters {
    public class EmailAttachmentLabelConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            string emailAttachment = string.Empty;
            try {
                // A null or non-int value makes the unboxing cast throw, which leaves the empty
                // default in place.
                if ((int) value > 0) {
                    switch (Device.RuntimePlatform) {
                        case Device.Android:
                            emailAttachment = "\uE226";
                            break;
                        case Device.iOS:
                            emailAttachment = "\uF20F";
                            break;
                        case Device.UWP:
                            emailAttachment = "\uE723";
                            break;
                        default:
                            break;
                    }
                }
            } catch (Exception) {
            }
            return emailAttachment;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
