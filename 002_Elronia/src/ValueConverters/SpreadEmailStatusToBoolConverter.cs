/*
 * Turns an email verification status into a visibility bool whose meaning depends on the converter
 * parameter. Without a parameter it is true for every status except Verified. With the
 * VerifyEmailParameter string it is true only for NotVerified, and with the SetEmailParameter
 * string only for NoEmailSet. Any other parameter string gives false, and cast failures are logged
 * and give false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;


using Elronia.Resx;


using Elronia.Managers;

using Elronia.Templates;



namespace Elronia.ValueConverters {
    public class SpreadEmailStatusToBoolConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            try {
                var status = (SpreadEmailStatus)value;
                if (parameter == null) {
                    if (status == SpreadEmailStatus.Verified) {
                        return false;
                    }

                    return true;
                }

                // A non-string parameter throws here and ends in the logged false result.
                var actualParameter = (string)parameter;
                if (actualParameter == Strings.Instance.VerifyEmailParameter) {
                    if (status == SpreadEmailStatus.NotVerified) {
                        return true;
                    }
                    return false;
                }

                if (actualParameter == Strings.Instance.SetEmailParameter) {
                    if (status == SpreadEmailStatus.NoEmailSet) {
                        return true;
                    }
                    return false;
                }

            } catch (Exception ex) {
                LogManager.Instance.Log("SpreadEmailStatusToBoolConverter ERROR: " + ex.Message);
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
