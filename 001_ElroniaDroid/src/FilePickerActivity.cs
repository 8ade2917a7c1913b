using System;
using Android.App;
using Android.Content;
using Android.OS;
using Elronia.Managers;
using Xamarin.Forms;

namespace Elronia.Droid
{
    /// <summary>
    /// Lets the user pick a file to attach to an e-mail: it asks the system picker for any
    /// openable file and sends the picked file's path as "AddEmailAttachment", then finishes.
    /// </summary>
    [Activity(Label = "FilePickerActivity")]
    public class FilePickerActivity : Activity
    {
        private const int PickFileRequestCode = 1;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var intent = new Intent(Intent.ActionGetContent);
            intent.SetType("*/*");
            intent.AddCategory(Intent.CategoryOpenable);
            StartActivityForResult(intent, PickFileRequestCode);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            try
            {
                if (requestCode == PickFileRequestCode && resultCode == Result.Ok && data?.Data != null)
                {
                    var filePath = new System.Uri(data.Data.ToString()).LocalPath;
                    MessagingCenter.Send<object, string>(this, "AddEmailAttachment", filePath);
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("FilePickerActivity - OnActivityResult ERROR: " + e.Message);
            }
            Finish();
        }
    }
}
