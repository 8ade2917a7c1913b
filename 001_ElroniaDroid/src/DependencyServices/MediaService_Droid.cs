using System;
using System.Linq;
using Android.Content;
using Android.Webkit;
using Elronia.Interfaces;
using Elronia.Managers;

[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.MediaService_Droid))]
namespace Elronia.Droid.DependencyServices
{
    /// <summary>
    /// Opens the phone's photo gallery (the chosen photos come back to MainActivity, which sends
    /// them to the open chat), and names the MIME types of the files that can be sent.
    /// </summary>
    public class MediaService_Droid : IMediaService
    {
        /// <summary>
        /// The file extensions that FileHelper accepts for sending.
        /// </summary>
        private static readonly string[] AllowedFileExtensions = { "txt", "doc", "docx", "pdf", "xls", "xlsx", "mp3", "wav", "aac", "mp4", "ppt", "rar", "zip" };

        public void OpenPhotoGallery(int maxSelection)
        {
            try
            {
                var intent = new Intent(Intent.ActionGetContent);
                intent.SetType("image/*");
                intent.PutExtra(Intent.ExtraAllowMultiple, maxSelection > 1);
                intent.AddCategory(Intent.CategoryOpenable);
                MainActivity.Current.StartActivityForResult(intent, Utils.SELECT_PHOTOS_ACTIVITY_ID);
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("MediaService_Droid - OpenPhotoGallery ERROR: " + e.Message);
            }
        }

        public string[] GetFileAllowedString()
        {
            return AllowedFileExtensions
                .Select(extension => MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension))
                .Where(mimeType => mimeType != null)
                .Distinct()
                .ToArray();
        }
    }
}
