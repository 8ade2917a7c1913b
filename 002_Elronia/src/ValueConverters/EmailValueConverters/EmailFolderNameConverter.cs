/*
 * Returns a platform-specific glyph string only when the bound folder name is exactly
 * "SpamSpreadFolder". Every other name, null, and platforms other than Android, iOS and UWP all
 * give an empty string.
 */
using System;
using Xamarin.Forms;

using System.Globalization;


using Elronia.Resx;


using Elronia.Managers;

using Elronia.Templates;


namespace Elronia.ValueConverters.EmailValueConverters {
    public class EmailFolderNameConverter : IValueConverter {
        public object Convert (object value, Type targetType, object parameter, CultureInfo culture) {
            string folderName = string.Empty;
            // Unlike most converters here this one has no try block, so a non-null value that is
            // not a string throws from the cast to the caller.
            if (value!=null && (string)value == "SpamSpreadFolder") {
                switch (Device.RuntimePlatform) {
                    case Device.Android:
                        folderName = "\uE001";
                        break;
                    case Device.iOS:
                        folderName = "\uF35B";
                        break;
                    case Device.UWP:
                        folderName = "\uE723";
                        break;
                    default:
                        break;
                }    
            }
            return folderName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
