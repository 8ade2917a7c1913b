// Stands in for Plugin.Geolocator: the position is the one the host sets (Elronia.Stubs.PhoneHost.Location). A
// request for the position waits, up to its timeout, for the host to set one; listeners hear each new position that
// is at least their minimum distance from the last one they heard, and a position error when the host clears it.
using System;
using System.Threading.Tasks;
using Elronia.Stubs;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position) => Position = position;

        public Position Position { get; }
    }

    public enum GeolocationError
    {
        PositionUnavailable
    }

    public class PositionErrorEventArgs : EventArgs
    {
        public PositionErrorEventArgs(GeolocationError error) => Error = error;

        public GeolocationError Error { get; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsListening { get; }
        Task<Position> GetLastKnownLocationAsync();
        Task<Position> GetPositionAsync(TimeSpan? timeout = null);
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false);
        Task<bool> StopListeningAsync();
        event EventHandler<PositionEventArgs> PositionChanged;
        event EventHandler<PositionErrorEventArgs> PositionError;
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new HostGeolocator();

        class HostGeolocator : IGeolocator
        {
            double _minimumDistance;
            Position _lastHeard;

            /// <summary>
            /// DesiredAccuracy is stored but has no effect in this stub, while Plugin.Geolocator
            /// uses it to choose how precise a fix to ask for.
            /// </summary>
            public double DesiredAccuracy { get; set; }
            public bool IsListening { get; private set; }
            public event EventHandler<PositionEventArgs> PositionChanged;
            public event EventHandler<PositionErrorEventArgs> PositionError;

            static Position Now() =>
                PhoneHost.Location is { } fix ? new Position(fix.Latitude, fix.Longitude) : null;

            public Task<Position> GetLastKnownLocationAsync() => Task.FromResult(Now());

            public async Task<Position> GetPositionAsync(TimeSpan? timeout = null)
            {
                var fix = new TaskCompletionSource<Position>(TaskCreationOptions.RunContinuationsAsynchronously);
                Action changed = () => { if (Now() is Position p) fix.TrySetResult(p); };
                PhoneHost.LocationChanged += changed;
                try
                {
                    changed();
                    var waited = await Task.WhenAny(fix.Task, Task.Delay(timeout ?? System.Threading.Timeout.InfiniteTimeSpan));
                    if (waited != fix.Task)
                        throw new TaskCanceledException("No position within the timeout.");
                    return fix.Task.Result;
                }
                finally
                {
                    PhoneHost.LocationChanged -= changed;
                }
            }

            /// <summary>
            /// minimumTime and includeHeading are ignored here, and a call while already listening
            /// returns true, where Plugin.Geolocator throws InvalidOperationException.
            /// </summary>
            public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false)
            {
                if (!IsListening)
                {
                    _minimumDistance = minimumDistance;
                    _lastHeard = null;
                    IsListening = true;
                    PhoneHost.LocationChanged += OnLocationChanged;
                }
                return Task.FromResult(true);
            }

            public Task<bool> StopListeningAsync()
            {
                if (IsListening)
                {
                    IsListening = false;
                    PhoneHost.LocationChanged -= OnLocationChanged;
                }
                return Task.FromResult(true);
            }

            void OnLocationChanged()
            {
                var position = Now();
                if (position == null)
                {
                    PositionError?.Invoke(this, new PositionErrorEventArgs(GeolocationError.PositionUnavailable));
                    return;
                }
                if (_lastHeard != null && Meters(_lastHeard, position) < _minimumDistance)
                    return;
                _lastHeard = position;
                PositionChanged?.Invoke(this, new PositionEventArgs(position));
            }

            // Great-circle distance on a sphere of the Earth's mean radius.
            static double Meters(Position a, Position b)
            {
                const double rad = Math.PI / 180;
                var h = Math.Pow(Math.Sin((b.Latitude - a.Latitude) * rad / 2), 2) +
                        Math.Cos(a.Latitude * rad) * Math.Cos(b.Latitude * rad) * Math.Pow(Math.Sin((b.Longitude - a.Longitude) * rad / 2), 2);
                return 2 * 6371000 * Math.Asin(Math.Sqrt(h));
            }
        }
    }
}
