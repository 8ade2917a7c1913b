/*
 * Shows the name of a file in the current chat room, found by the bound file id, and shortens long
 * names.
 */
using System;
using System.Linq;
using Elronia.Managers;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.ValueConverters
{
    public class ChatFileNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string fileName;
            try
            {
                var chatFileId = (int)value;
                // An id of zero or below, an id with no matching file, or a blank name all show
                // the generic File text.
                if (chatFileId > 0)
                {
                    var chatFile = ChatManager.Instance.CurrentChatRoomChatFiles.Where(x => x.id == chatFileId).FirstOrDefault();
                    if (chatFile != null)
                    {
                        if (string.IsNullOrWhiteSpace(chatFile.FileName))
                            return AppResources.File;
                        // Names over 16 characters keep the first 10 and the last 5 around an
                        // ellipsis, so "quarterly_report_final.pdf" becomes "quarterly_...l.pdf"
                        // and a short extension stays visible.
                        fileName = chatFile.FileName.Length <= 16 ?
                                chatFile.FileName :
                                chatFile.FileName.Substring(0, 10) + "..." + chatFile.FileName.Substring(chatFile.FileName.Length - 5, 5);
                        return fileName;
                    }
                }
            }
            catch (Exception) { }
            return AppResources.File;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotImplementedException();
    }
}
