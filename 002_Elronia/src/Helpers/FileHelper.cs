/*
 * Reads a file the user picked and prepares it for sending in chat. It first maps the file
 * extension to a chat file type, then applies a size limit that depends on that type.
 * Document-like files are read fully into memory and stored as Base64, while video and audio files
 * only have their size taken from disk. GetFileInformation returns null whenever the file cannot
 * be sent, and it first shows an alert or a toast to explain why, or only logs the error when an
 * exception occurs.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

using Elronia.Models;
using Elronia.Managers;
using Xamarin.Essentials;
using System.IO.Compression;

namespace Elronia.Helpers
{
    public class FileHelper
    {
        /// <summary>
        /// Limits in megabytes. They are public and writable, and GetFileInformation reads them
        /// again on every call.
        /// </summary>
        public static double MAX_SEND_DOCUMENT_SIZE_MB = 16;
        public static double MAX_SEND_VIDEO_SIZE_MB = 20;
        public static double MAX_SEND_AUDIO_SIZE_MB = 4;

        public static async Task<FileInformation> GetFileInformation(FileResult fileResult)
        {
            FileInformation fileInformation = new FileInformation();
            try
            {
                fileInformation.FileName = fileResult.FileName;
                // An unsupported extension stops the process here with an alert, before any file
                // data is read.
                fileInformation.Type = FileExtensionToChatFileType(fileInformation.FileExtension);
                if (fileInformation.Type == ChatFileType.Null)
                {
                    ShowErrorMessage(Elronia.Resx.AppResources.Error, Elronia.Resx.AppResources.FileTypeNotSupportedError, "OK");
                    return null;
                }

                var maxFileSizeMB = -1.0;
                var getBase64 = true;
                switch (fileInformation.Type)
                {
                    case ChatFileType.Video:
                        maxFileSizeMB = MAX_SEND_VIDEO_SIZE_MB;
                        getBase64 = false;
                        break;
                    case ChatFileType.Audio:
                        maxFileSizeMB = MAX_SEND_AUDIO_SIZE_MB;
                        getBase64 = false;
                        break;
                    // Any supported type other than video or audio, such as PDF, Zip or Rar, gets
                    // the 16 MB document limit and the Base64 path.
                    default:
                        maxFileSizeMB = MAX_SEND_DOCUMENT_SIZE_MB;
                        break;
                }

                if (getBase64)
                {
                    using (var stream = await fileResult.OpenReadAsync())
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            stream.CopyTo(memoryStream);
                            fileInformation.Base64 = Convert.ToBase64String(memoryStream.ToArray());
                        }
                    }
                }
                else
                {
                    // Video and audio are not loaded into memory; only their length on disk is
                    // read from the full path.
                    var fileInfo = new FileInfo(fileResult.FullPath);
                    fileInformation.FileSizeInBytes = fileInfo.Length;
                }

                // The limit is converted to bytes, so 4 MB for audio means 4,194,304 bytes. The
                // toast shows the limit cast to a whole number of megabytes.
                if (fileInformation.FileSizeInBytes > maxFileSizeMB * 1024 * 1024)
                {
                    DeviceControlManager.Instance.ShowToast(String.Format(Elronia.Resx.AppResources.FileSizeTooBigError, ((int)maxFileSizeMB)), 4);
                    return null;
                }

                // Only the Base64 path can fail this way; an empty read leads to a "file read"
                // toast instead of sending an empty file.
                if (getBase64 && String.IsNullOrWhiteSpace(fileInformation.Base64))
                {
                    LogManager.Instance.Log("FileHelper - GetFileInformation - base64 is empty, showing 'File Read Error' toast");
                    DeviceControlManager.Instance.ShowToast(Elronia.Resx.AppResources.FileReadError, 3);
                    return null;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("FileHelper - GetFileInformation ERROR: " + e.ToString());
                return null;
            }

            return fileInformation;
        }

        // convert extension to file type
        public static ChatFileType FileExtensionToChatFileType(string fileExtension)
        {
            var result = ChatFileType.Null;

            try
            {
                fileExtension = fileExtension.ToLower();
                if (!fileExtension.StartsWith("."))
                {
                    fileExtension = "." + fileExtension;
                }

                switch (fileExtension)
                {
                    case ".txt":
                        result = ChatFileType.Txt;
                        break;
                    case ".doc":
                        result = ChatFileType.Doc;
                        break;
                    case ".docx":
                        result = ChatFileType.Docx;
                        break;
                    case ".pdf":
                        result = ChatFileType.PDF;
                        break;
                    case ".xls":
                        result = ChatFileType.Xls;
                        break;
                    case ".xlsx":
                        result = ChatFileType.Xlsx;
                        break;
                    // Three audio extensions share the single Audio type, so they also share the
                    // audio size limit.
                    case ".mp3":
                    case ".wav":
                    case ".aac":
                        result = ChatFileType.Audio;
                        break;
                    case ".mp4":
                        result = ChatFileType.Video;
                        break;
                    case ".ppt":
                        result = ChatFileType.PPT;
                        break;
                    case ".rar":
                        result = ChatFileType.Rar;
                        break;
                    case ".zip":
                        result = ChatFileType.Zip;
                        break;
                    default:
                        result = ChatFileType.Null;
                        break;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("FileHelper - FileExtensionToChatFileType ERROR: " + e.ToString());
            }

            return result;
        }

        /// <summary>
        /// Shows the alert on the main thread without waiting for it, so the caller goes on (and
        /// GetFileInformation returns null) while the alert is still open.
        /// </summary>
        private static void ShowErrorMessage(string title, string message, string cancel)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(title, message, cancel);
            });
        }
    }
}
