/*
 * Formats the size of a chat-room file, found by the bound id, in megabytes above 1048576 bytes
 * and in kilobytes otherwise.
 */
using System;
using System.Linq;
using Elronia.Managers;
using Xamarin.Forms;

namespace Elronia.ValueConverters
{
    public class ChatFileSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var chatFileId = (int)value;
                if (chatFileId > 0)
                {
                    var chatFile = ChatManager.Instance.CurrentChatRoomChatFiles.Where(x => x.id == chatFileId).FirstOrDefault();
                    if (chatFile != null)
                    {
                        // 1048576 is 1024 × 1024: 1572864 bytes show as 1.5 MB and exactly 1048576
                        // as 1024 KB, and KB are rounded to a whole number with Math.Round's
                        // round-to-even default, so 512 bytes show 0 KB.
                        return chatFile.FileSizeBytes > 1048576 ? string.Format("{0} MB", Math.Round(chatFile.FileSizeBytes / 1048576.0, 2)) : string.Format("{0} KB", Math.Round(chatFile.FileSizeBytes / 1024.0));
                    }
                }
            }
            catch (Exception) { }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotImplementedException();
    }
}
