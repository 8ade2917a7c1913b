/*
 * Moves PDF data between files, byte arrays, base64 strings and URLs for Android, registered with
 * the Xamarin.Forms dependency service as the IPdfManager implementation.
 * SaveBase64PdfToLocalStorage and SaveUrlPdf both write to a new timestamp-named file in private
 * storage. GetBase64StringsFromPdfFilepath chains FilePathToBytes into PdfBytesToBase64String.
 * SavePdf instead writes to the public Documents folder, asks the media scanner to index the file
 * and shows a toast. Failures are logged and reported as an empty string, an empty array or false
 * rather than thrown.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Plugin.CurrentActivity;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Resx;

[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.PdfManager_Droid))]
namespace Elronia.Droid.DependencyServices
{
    public class PdfManager_Droid : IPdfManager
    {
        /// <summary>
        /// Base folder for the files created by the two local-storage save methods and resolved by
        /// GetFullPdfPath.
        /// </summary>
        private readonly string LOCAL_STORAGE = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

        private string GenerateLocalStorageFilePath()
        {
            try
            {
                // Timestamp down to milliseconds, so names sort by creation time; two calls in the
                // same millisecond get the same name and the later write overwrites the earlier
                // file.
                string filename = DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".pdf";
                return System.IO.Path.Combine(LOCAL_STORAGE, filename);
            }
            catch(Exception ex)
            {
                LogManager.Instance.Log("GenerateLocalStorageFilePath ERROR: " + ex.Message);
            }
            // Empty string is the failure signal that the save methods test with
            // IsNullOrWhiteSpace.
            return "";
        }

        public byte[] FilePathToBytes(string filepath)
        {
            try
            {
                // Blocks the calling thread until the read finishes; a read failure surfaces
                // through Result as an AggregateException and is caught below.
                return Task.Run(async () =>
                {
                    return await File.ReadAllBytesAsync(filepath);
                }).Result;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("PdfManager_Droid - FilePathToBytes ERROR: " + ex.Message);
                // An empty array marks failure, which callers cannot tell apart from an existing
                // zero-length file.
                return new byte[] { };
            }
        }

        public string PdfBytesToBase64String(byte[] pdfData)
        {
            try
            {
                return System.Convert.ToBase64String(pdfData);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("PdfManager_Droid - PdfBytesToBase64String ERROR: " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Returns true only when the file yields at least one byte; on any failure pdfBase64 stays
        /// an empty string.
        /// </summary>
        public bool GetBase64StringsFromPdfFilepath(string filePath, out string pdfBase64)
        {
            pdfBase64 = "";
            byte[] pdfBytes = null;
            try
            {

                //To Bytes
                pdfBytes = FilePathToBytes(filePath);
                if (pdfBytes.Length == 0)
                {
                    return false;
                }

                //To Base64
                pdfBase64 = PdfBytesToBase64String(pdfBytes);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("PdfManager_Droid - GetBase64StringsFromPdfFilepath ERROR: " + ex.Message);
                return false;
            }

            return true;
        }

        public string SaveBase64PdfToLocalStorage(string base64PdfString)
        {
            string filePath = "";
            try
            {
                filePath = GenerateLocalStorageFilePath();
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    // Invalid base64 throws here before any file is created, and the catch clears
                    // filePath so no path is returned for a file that was never written.
                    var pdfBytes = System.Convert.FromBase64String(base64PdfString);
                    File.WriteAllBytes(filePath, pdfBytes);
                }
            }
            catch (Exception ex)
            {
                filePath = "";
                LogManager.Instance.Log("PdfManager_Droid - SaveBase64PdfToLocalStorage ERROR: " + ex.Message);
            }
            return filePath;
        }

        public string GetFullPdfPath(string fileName)
        {
            return System.IO.Path.Combine(LOCAL_STORAGE, fileName);
        }

        public string SaveUrlPdf(string url)
        {
            string filePath = "";
            try
            {
                filePath = GenerateLocalStorageFilePath();
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    var bytes = DownloadPdfToPdfBytes(url);
                    // An empty result means the download failed, so no file is created and an
                    // empty path is returned.
                    if (bytes.Length == 0)
                    {
                        return "";
                    }

                    File.WriteAllBytes(filePath, bytes);
                }
            }
            catch (Exception)
            {
                filePath = "";
                LogManager.Instance.Log("PdfManager_Droid - SaveUrlPdf ERROR");
            }
            return filePath;
        }

        public byte[] DownloadPdfToPdfBytes(string url)
        {
            try
            {
                // A malformed URL throws here and ends in the catch, giving an empty array.
                var uri = new System.Uri(url);
                var webClient = new WebClient();
                byte[] bytes = webClient.DownloadData(uri);
                webClient.Dispose();
                return bytes;
            }
            catch(Exception ex)
            {
                LogManager.Instance.Log("PdfManager_Droid - DownloadPdfToPdfBytes ERROR: " + ex.Message);
                return new byte[] { };
            }
        }

        public void SavePdf(string filename, byte[] pdfData)
        {
            try
            {
                // Writes to the shared Documents directory, unlike the other save methods, which
                // use private storage.
                var externalDir = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments).AbsolutePath;
                // The timestamp and extension are appended directly after the given name, so
                // "report" becomes "report" followed by 17 digits and ".pdf".
                string filenameUtc = filename + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".pdf";
                string fullFilePath = Path.Combine(externalDir, filenameUtc);
                File.WriteAllBytes(fullFilePath, pdfData);
            
                // Asks the media scanner to index the new file so other apps can see it.
                Intent mediaScanIntent = new Intent("android.intent.action.MEDIA_SCANNER_SCAN_FILE");
                mediaScanIntent.SetData(Android.Net.Uri.FromFile(new Java.IO.File(fullFilePath)));
                CrossCurrentActivity.Current.Activity.ApplicationContext.SendBroadcast(mediaScanIntent);
                DeviceControlManager.Instance.ShowToast(AppResources.PdfSaveSuccess, 2);
            }
            catch (Exception ex)
            {
                // On failure no toast is shown and the caller is not told, because the method
                // returns nothing.
                LogManager.Instance.Log("PdfManager_Droid - SavePdf ERROR: " + ex.Message);
            }
        }
    }
}
