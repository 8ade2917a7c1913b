/*
 * Formats the duration of a chat-room file, found by the bound id, as a short minutes-and-seconds
 * label.
 */
using System;
using System.Linq;
using Elronia.Managers;
using Xamarin.Forms;

namespace Elronia.ValueConverters
{
    public class ChatMessageDurationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // "0''" stays the result when no file matches, the value is not an int, or the lookup
            // throws.
            var result = "0''";
            try
            {
                var chatFileId = (int)value;
                var chatFile = ChatManager.Instance.CurrentChatRoomChatFiles.Where(x => x.id == chatFileId).FirstOrDefault();
                if (chatFile != null)
                {
                    var totalSeconds = chatFile.DurationMS / 1000;
                    // An hour or more collapses to "1h+"; above 60 seconds the minutes and
                    // remaining seconds are shown, and 60 seconds or less shows seconds only, so
                    // exactly 60000 ms gives "60''".
                    if (totalSeconds >= 3600)
                        result = "1h+";
                    else if (totalSeconds > 60)
                        result = string.Format("{0}' {1}''", totalSeconds / 60, totalSeconds % 60);
                    else
                        result = string.Format("{0}''", totalSeconds);
                }
            }
            catch (Exception) { }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotImplementedException();
    }
}
