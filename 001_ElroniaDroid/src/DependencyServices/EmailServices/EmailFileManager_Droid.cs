/*
 * Turns base64 payloads into files on the device and checks whether a file exists. The save
 * methods decode the string and write the bytes either to a caller-named file under external
 * storage or to a millisecond-timestamp name with the given extension under the personal,
 * Downloads or temp folder. Every built path goes through IsInsideFolder before anything is
 * written, and failures are logged and returned as an empty string rather than thrown.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Elronia.Interfaces.EmailInterfaces;
using Elronia.Managers;
using Environment = Android.OS.Environment;

[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.EmailServices.EmailFileManager_Droid))]
namespace Elronia.Droid.DependencyServices.EmailServices
{
    public class EmailFileManager_Droid : IEmailFileManager
    {
        /// <summary>
        /// Personal special folder, which GenerateLocalStorageFilePath uses only for the txt type.
        /// </summary>
        readonly string LOCAL_STORAGE = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        /// <summary>
        /// Public Downloads directory, used for every type other than txt.
        /// </summary>
        Java.IO.File PATH_FILE = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);

        /// <summary>
        /// Folder picked by the most recent GenerateLocalStorageFilePath call; it is kept between
        /// calls.
        /// </summary>
        string localStorage;

        public byte[] Base64StringToBytes(string base64String)
        {
            try
            {
                var bytesArray = new byte[0];
                try
                {
                    // Invalid base64 throws here and leaves the empty array, so callers get zero
                    // bytes instead of an exception; a null string also throws and ends the same
                    // way.
                    bytesArray = Convert.FromBase64String(base64String);
                }
                catch (Exception)
                {
                    // ignored
                }

                return bytesArray;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailFileManager_Droid Base64StringToBytes Error:" + ex.ToString());
                return new byte[0];
            }

        }


        public string SaveFile(string base64string, string fileName)
        {
            try
            {
                var storagePath = Environment.ExternalStorageDirectory.Path;
                // A rooted fileName makes Path.Combine return it unchanged, and '..' segments can
                // climb out, so the result is checked before any write.
                var filePath = Path.Combine(storagePath, fileName);

                if (!IsInsideFolder(storagePath, filePath))
                {
                    LogManager.Instance.Log("EmailFileManager_Droid SaveFile Error: file name resolves outside the storage folder");
                    return "";
                }

                // Bad base64 throws here and is reported as an empty return, with nothing written.
                System.IO.File.WriteAllBytes(filePath, Convert.FromBase64String(base64string));

                return filePath;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailFileManager_Droid SaveFile Error:" + ex.ToString());
                return "";
            }

        }

        public bool FileExist(string filePath)
        {
            var check = false;
            if (System.IO.File.Exists(filePath))
            {
                check = true;
            }
            return check;
        }

        public string SaveBase64FileToLocalStorage(string base64string, string fileType)
        {
            string finalLocalPath = "";
            try
            {
                // Generate filename
                finalLocalPath = GenerateLocalStorageFilePath(fileType);

                // An empty path means generation failed or the extension was rejected, so nothing
                // is written and the empty string is returned.
                if (!string.IsNullOrWhiteSpace(finalLocalPath))
                {
                    byte[] bytes = Convert.FromBase64String(base64string);

                    System.IO.File.WriteAllBytes(finalLocalPath, bytes);
                }
            }
            catch (Exception e)
            {
                // Error saving
                finalLocalPath = string.Empty;

                LogManager.Instance.Log($"EmailFileManager_Droid - SaveBase64FileToLocalStorage ERROR: {e.Message}");
            }

            return finalLocalPath;
        }

        /// <summary>
        /// Writes the decoded bytes to a new time-named file of the given type in the app's temporary folder; an
        /// empty path on failure.
        /// </summary>
        public string SaveBase64FileToTempStorage(string base64string, string fileType)
        {
            string finalTempPath = "";
            try
            {
                string tempStorage = Path.GetTempPath();
                // The name is the current time as 17 digits, from year down to milliseconds, then
                // a dot and the lower-cased type; a null type throws and yields an empty return.
                finalTempPath = Path.Combine(tempStorage, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "." + fileType.ToLower());
                if (!IsInsideFolder(tempStorage, finalTempPath))
                {
                    LogManager.Instance.Log("EmailFileManager_Droid - SaveBase64FileToTempStorage ERROR: file type resolves outside the temporary folder");
                    return "";
                }

                System.IO.File.WriteAllBytes(finalTempPath, Convert.FromBase64String(base64string));
            }
            catch (Exception e)
            {
                finalTempPath = string.Empty;

                LogManager.Instance.Log($"EmailFileManager_Droid - SaveBase64FileToTempStorage ERROR: {e.Message}");
            }

            return finalTempPath;
        }

        private string GenerateLocalStorageFilePath(string fileType)
        {
            try
            {
                // To get in milliseconds
                string filename = DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".txt";
                // The match ignores case, so 'TXT' also goes to the personal folder, while any
                // other type goes to Downloads with its own extension.
                if (fileType.ToLower() == "txt")
                {
                    filename = DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".txt";
                    localStorage = LOCAL_STORAGE;
                }
                else
                {
                    filename = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "." + fileType.ToLower();

                    localStorage = PATH_FILE.AbsolutePath;
                }


                string filePath = Path.Combine(localStorage, filename);
                // Rejects an extension that carries separators or '..'; for example, type
                // 'x/../../y' would resolve into the parent of the folder.
                if (!IsInsideFolder(localStorage, filePath))
                {
                    LogManager.Instance.Log("GenerateLocalStorageFilePath ERROR: file type resolves outside the storage folder");
                    return "";
                }

                return filePath;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("GenerateLocalStorageFilePath ERROR: " + e.Message);
            }

            return "";
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // GetFullPath resolves '..' segments; trimming and then re-adding one separator makes
            // the prefix test match whole folder names, so with folder /a/b the path /a/b/c passes
            // but /a/bc fails.
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Ordinal, so the comparison is case-sensitive.
            return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
        }
    }
}
