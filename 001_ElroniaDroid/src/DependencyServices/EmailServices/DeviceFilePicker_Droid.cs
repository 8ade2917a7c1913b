/*
 * Launches FilePickerActivity from the current activity's application context and logs any failure
 * instead of throwing it.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Java;
using Java.IO;
using Plugin.CurrentActivity;
using Elronia.Interfaces.EmailInterfaces;
using Elronia.Managers;

[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.EmailServices.DeviceFilePicker_Droid))]
namespace Elronia.Droid.DependencyServices.EmailServices
{
    public class DeviceFilePicker_Droid : IDeviceFilePickerManager
    {
        public event EventHandler PickFilePathDone;

        public void DeviceFilePicker()
        {
            try
            {
                // NewTask is required because the start comes from an application context rather
                // than an activity; ClearTop makes an already running picker come to the top by
                // closing the activities above it in the task.
                Intent filePicker = new Intent(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.ApplicationContext, typeof(FilePickerActivity)).SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
                Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.ApplicationContext.StartActivity(filePicker);


            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("DeviceFilePicker_Droid DeviceFilePicker Error" + ex.ToString());
            }
        }
        public async Task<string> PickVideo()
        {
            string result = string.Empty;

            return result;
        }
    }
}
