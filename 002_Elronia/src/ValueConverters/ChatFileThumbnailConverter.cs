/*
 * Picks the icon for a file message in the current chat room. The file is found by the bound id, a
 * per-platform folder prefix is chosen, and the file type selects a bundled icon name, except that
 * videos use their own thumbnail when one is loaded. A non-positive or unknown id, or any failure,
 * gives null.
 */
using System;
using System.Linq;
using Elronia.Managers;
using Elronia.Models;
using Xamarin.Forms;

namespace Elronia.ValueConverters
{
    public class ChatFileThumbnailConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var chatFileId = (int)value;
                if (chatFileId > 0)
                {
                    var chatFile = ChatManager.Instance.CurrentChatRoomChatFiles.Where(x => x.id == chatFileId)
                        .FirstOrDefault();
                    if (chatFile != null)
                    {
                        string imageFilePath = string.Empty;
                        // Android leaves the prefix empty and iOS and UWP use images/, the same
                        // per-platform paths the other converters here use.
                        switch (Device.RuntimePlatform)
                        {
                            case Device.Android:
                                break;
                            case Device.iOS:
                            case Device.UWP:
                                imageFilePath = "images/";
                                break;
                        }

                        // Doc and Docx share one icon, as do Xls and Xlsx; any type not listed,
                        // such as Audio, Image or Null, gets the generic file icon.
                        switch (chatFile.FileType)
                        {
                            case ChatFileType.Doc:
                            case ChatFileType.Docx:
                                imageFilePath += "docfile.png";
                                break;
                            case ChatFileType.PDF:
                                imageFilePath += "pdffile.png";
                                break;
                            case ChatFileType.PPT:
                                imageFilePath += "pptfile.png";
                                break;
                            case ChatFileType.Txt:
                                imageFilePath += "txtfile.png";
                                break;
                            case ChatFileType.Xls:
                            case ChatFileType.Xlsx:
                                imageFilePath += "xlsfile.png";
                                break;
                            case ChatFileType.Rar:
                                imageFilePath += "rarfile.png";
                                break;
                            case ChatFileType.Zip:
                                imageFilePath += "zipfile.png";
                                break;
                            case ChatFileType.Video:
                                // A video with a thumbnail returns that ImageSource directly;
                                // without one the path is only the platform prefix, which on
                                // Android is empty and yields null.
                                if (chatFile != null && chatFile.ThumbnailImageSource != null)
                                    return chatFile.ThumbnailImageSource;
                                break;
                            default:
                                imageFilePath += "filefile.png";
                                break;
                        }
                        // Only a blank path gives null; any other path is loaded as a file image.
                        return string.IsNullOrWhiteSpace(imageFilePath) ? null : ImageSource.FromFile(imageFilePath);
                    }
                }
            }
            catch (Exception) { }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotImplementedException();
    }
}
