/*
 * Handles a broadcast by downloading new email for logged-in users on a thread-pool task while a
 * partial wake lock keeps the CPU awake after OnReceive returns. The lock is released in a finally
 * block, so it is freed whether the download finishes or throws.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Elronia.Helpers;
using Elronia.Managers.EmailManagers;

namespace Elronia.Droid.EmailNotification
{
    /// <summary>
    /// Background receiver
    /// </summary>
    [BroadcastReceiver]
    public class BackgroundReceiver : BroadcastReceiver
    {
        /// <inheritdoc/>
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                // A partial wake lock lets the screen turn off but keeps the CPU running. The
                // class name serves as the lock's tag.
                PowerManager.WakeLock wakeLock = (context.GetSystemService(Context.PowerService) as PowerManager).NewWakeLock(WakeLockFlags.Partial, nameof(BackgroundReceiver));
                wakeLock.Acquire();
                Task.Run(() =>
                {
                    try
                    {
                        EmailMessageManager.Instance.DownloadLoggedEmailUsersNewEmail();
                    }
                    finally
                    {
                        // With reference counting off, this single Release frees the lock however
                        // many times it was acquired.
                        wakeLock.SetReferenceCounted(false);
                        wakeLock.Release();
                    }
                });
            }
            catch (Exception e)
            {

            }
        }
    }
}
