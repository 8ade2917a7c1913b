/*
 * Implements press-twice-to-exit: the first TryToExit call arms a flag, shows a toast and returns
 * false, and a second call within 2000 ms returns true and disarms the flag.
 */
using System;
using Android.OS;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Resx;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.TapAgainToExit_Droid))]
namespace Elronia.Droid.DependencyServices
{
    public class TapAgainToExit_Droid : ITapAgainToExit
    {
        private bool _canExit;
        public bool TryToExit()
        {
            try
            {
                if (_canExit)
                {
                    _canExit = false;
                    return true;
                }
                _canExit = true;
                DependencyService.Get<IToastNotification>().ShowToast("",AppResources.TapAgainToExit,"");
                var handler = new Handler();
                // new Handler() uses the calling thread's looper, so TryToExit must run on a
                // looper thread such as the UI thread; after 2000 ms the flag resets, and the next
                // call arms it again.
                handler.PostDelayed(() =>
                {
                    _canExit = false;
                }, 2000);
                return false;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("TapAgainToExit_Droid - ERROR: " + e);
                // On any failure the exit is allowed, so an error never blocks leaving.
                return true;
            }
        }
    }
}
