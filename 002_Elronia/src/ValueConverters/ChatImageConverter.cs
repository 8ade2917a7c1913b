/*
 * Returns the small preview source of an image in the current chat room, found by the bound image
 * id; a non-positive or unknown id, an image with no preview yet, or a value that is not an int
 * gives null.
 */
using System;
using System.Linq;
using Elronia.Managers;
using Xamarin.Forms;

namespace Elronia.ValueConverters
{
    public class ChatImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var chatImageId = (int)value;
                if (chatImageId > 0)
                {
                    // When several images share the id, the first one wins.
                    var chatImage = ChatManager.Instance.CurrentChatRoomChatImages.Where(x => x.id == chatImageId).FirstOrDefault();
                    if (chatImage != null && chatImage.SmallImageSource != null)
                        return chatImage.SmallImageSource;
                }
            }
            catch (Exception) { }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotImplementedException();
    }
}
