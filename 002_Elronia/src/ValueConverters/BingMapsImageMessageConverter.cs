/*
 * Reads a location message's JSON body and returns the map image address on the API server, or the
 * binding parameter as a fallback image when the body or its map path is blank.
 */
using Newtonsoft.Json;
using System;
using Elronia.Models.Json;
using Xamarin.Forms;

namespace Elronia.ValueConverters
{
    public class BingMapsImageMessageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string imageUrl = null;
            try
            {
                if (value == null)
                    return (FileImageSource)parameter;

                string messageBody = (string)value;
                if (string.IsNullOrWhiteSpace(messageBody))
                    return (FileImageSource)parameter;

                ChatLocation chatLocation = JsonConvert.DeserializeObject<ChatLocation>(messageBody);
                if (string.IsNullOrWhiteSpace(chatLocation.mapImageUrl))
                    return (FileImageSource)parameter;

                // The address is the API base, a slash and the stored path, so base "api" and path
                // "maps/7.png" give "api/maps/7.png".
                imageUrl = string.Format("{0}/{1}", Strings.Instance.ElroniaApiUrl, chatLocation.mapImageUrl);

                return imageUrl;
            }
            catch (Exception) { }
            // JSON that fails to parse, or a parameter that is not a FileImageSource, ends here
            // with null rather than the fallback.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
