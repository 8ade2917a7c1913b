// Stands in for Plugin.Vibrate: the phone's vibration is a notice to the host (Elronia.Stubs.PhoneHost, "vibrate").
using System;
using Elronia.Stubs;
using Plugin.Vibrate.Abstractions;

namespace Plugin.Vibrate.Abstractions
{
    public interface IVibrate
    {
        void Vibration(TimeSpan? vibrateSpan = null);
    }
}

namespace Plugin.Vibrate
{
    public static class CrossVibrate
    {
        public static IVibrate Current { get; } = new HostVibrate();

        class HostVibrate : IVibrate
        {
            public void Vibration(TimeSpan? vibrateSpan = null) =>
                PhoneHost.Notify("vibrate", $"{(vibrateSpan ?? TimeSpan.Zero).TotalMilliseconds} ms");
        }
    }
}
