/*
 * Shows a short Android toast with the given content and does not use the title or the image path;
 * blank content shows nothing.
 */
using System;
using Android.Widget;
using Plugin.CurrentActivity;
using Elronia.Interfaces;
using Elronia.Managers;

[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.ToastNotification_Droid))]
namespace Elronia.Droid.DependencyServices
{
    public class ToastNotification_Droid : IToastNotification
    {
        public void ShowToast(string title, string content, string imageFilePath)
        {
            try
            {
                if (!String.IsNullOrWhiteSpace(content))
                {
                    Toast.MakeText(CrossCurrentActivity.Current.Activity.ApplicationContext, content,
                        ToastLength.Short).Show();
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so a failed toast never reaches the caller.
                LogManager.Instance.Log("ToastNotification_Droid - ERROR: " + e);
            }
        }
    }
}
