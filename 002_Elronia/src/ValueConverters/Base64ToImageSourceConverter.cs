/*
 * Turns a base64 string into an image, falling back to a placeholder file named by the binding
 * parameter when the string is blank or building the source fails.
 */
using System;
using System.IO;
using Xamarin.Forms;

namespace Elronia.ValueConverters
{
    public class Base64ToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var base64String = (string)value;
                if (string.IsNullOrWhiteSpace(base64String))
                    return GetPlaceHolder((string)parameter);

                // Decoding sits inside the stream factory, so it runs each time the image asks for
                // a stream, and each request gets a fresh MemoryStream.
                return ImageSource.FromStream(
                    () => new MemoryStream(System.Convert.FromBase64String(base64String))
                );
            }
            catch (Exception)
            {
                return GetPlaceHolder((string)parameter);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => default;

        /// <summary>
        /// Android takes the bare file name, iOS and UWP look under images/, and any other platform
        /// passes an empty path to FromFile.
        /// </summary>
        private ImageSource GetPlaceHolder(string defaultImageFile)
        {
            try
            {
                var fullPath = string.Empty;
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        fullPath = defaultImageFile;
                        break;
                    case Device.iOS:
                    case Device.UWP:
                        fullPath = "images/" + defaultImageFile;
                        break;
                }

                return ImageSource.FromFile(fullPath);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
