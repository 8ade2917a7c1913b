/*
 * Opens a stored file in another app through an Android view intent, typed with the MIME type
 * looked up from the file's extension or, failing that, from the supplied type. On Android N and
 * later the file is passed as a FileProvider content URI with read permission granted, while
 * earlier versions pass a plain file URI. A missing file does nothing, a missing handler app shows
 * a short toast and is logged, and any other error is only logged.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Java.IO;
using AndroidX.Core.Content;
using Android.Webkit;
using Android.Widget;
using Elronia;
using Elronia.Resx;
using Xamarin.Forms;
using File = Java.IO.File;
using Elronia.Managers;
using Elronia.Interfaces.EmailInterfaces;
[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.EmailServices.OpenFileManager_Droid))]
namespace Elronia.Droid.DependencyServices.EmailServices
{
    public class OpenFileManager_Droid : IOpenFileManager
    {
        public void OpenFile(string type, string filePath, string fileName)
        {
            try
            {
                var file = new Java.IO.File(filePath);
                if (file.Exists())
                {
                    Intent intent = new Intent(Intent.ActionView);
                    // The extension is read from the file URI. A name without one gives an empty
                    // extension, so the supplied extension is used when no MIME type is found.
                    var fileExtension = MimeTypeMap.GetFileExtensionFromUrl(Android.Net.Uri.FromFile(file).ToString())?.ToLowerInvariant();
                    var mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(fileExtension) ?? MimeTypeMap.Singleton.GetMimeTypeFromExtension(type?.ToLowerInvariant());


                    if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                    {
                        // SetFlags replaces any earlier flags, and AddFlags then keeps the read
                        // grant alongside NewTask.
                        intent.SetFlags(ActivityFlags.GrantReadUriPermission);
                        intent.AddFlags(ActivityFlags.NewTask);
                        // The authority string must match the FileProvider declared for this app,
                        // or GetUriForFile throws and the outer catch logs it.
                        Android.Net.Uri apkURI = AndroidX.Core.Content.FileProvider.GetUriForFile(Xamarin.Forms.Forms.Context, "cn.cyrifen.im.fileprovider", file);
                        intent.SetDataAndType(apkURI, mimeType);
                    }
                    else
                    {
                        intent.SetDataAndType(Android.Net.Uri.FromFile(file), mimeType);
                        intent.SetFlags(ActivityFlags.NewTask);
                    }
                    
                    try
                    {
                        var activity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;

                        // Starting from the application context needs the NewTask flag set above,
                        // which both branches do.
                        activity.ApplicationContext.StartActivity(intent);
                    }
                    catch (ActivityNotFoundException ee)
                    {
                        var activity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
                        Toast.MakeText(activity.ApplicationContext, AppResources.CannotOpenFile, ToastLength.Short).Show();
                        LogManager.Instance.Log("OpenFileManager_Droid OpenFile Error ActivityNotFoundException:" + ee.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("OpenFileManager_Droid OpenFile Error:" + ex.ToString());
            }
        }
    }
}
