using System;
using System.Threading.Tasks;
using Plugin.Permissions;
using Elronia.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace Elronia.Managers
{
    /// <summary>
    /// Checks and asks for the phone's permissions (location, microphone, contacts) in the way
    /// DeviceControlManager.CheckPermissionStatus does for the plugin permissions.
    /// </summary>
    public static class PermissionManager
    {
        /// <summary>
        /// Returns whether the permission is granted, asking for it only when it was never asked. On
        /// Android the reason, when given, is shown before the system prompt. When the answer is
        /// no and allowAccessMessage is not empty, an alert offers to open the app's settings.
        /// </summary>
        public static async Task<bool> CheckPermission<TPermission>(string allowAccessMessage, string firstTimeReasoning = "")
            where TPermission : Permissions.BasePermission, new()
        {
            bool hasPermission = false;
            try
            {
                // Windows Universal Apps have the permission by default.
                if (Device.RuntimePlatform == Device.UWP)
                    return true;

                PermissionStatus status = await Permissions.CheckStatusAsync<TPermission>();
                if (status == PermissionStatus.Unknown)
                {
                    if (Device.RuntimePlatform == Device.Android && !string.IsNullOrWhiteSpace(firstTimeReasoning))
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.SettingsPermissionNeeded, firstTimeReasoning, "OK");
                    }

                    status = await Permissions.RequestAsync<TPermission>();
                }

                if (status == PermissionStatus.Granted)
                {
                    hasPermission = true;
                }
                else if (!string.IsNullOrWhiteSpace(allowAccessMessage))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        bool answer = await Application.Current.MainPage.DisplayAlert(AppResources.SettingsPermissionNeeded, allowAccessMessage, AppResources.OpenSettings, AppResources.Cancel);
                        if (answer)
                            CrossPermissions.Current.OpenAppSettings();
                    });
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("PermissionManager - CheckPermission ERROR: " + e.Message);
            }
            return hasPermission;
        }
    }
}
