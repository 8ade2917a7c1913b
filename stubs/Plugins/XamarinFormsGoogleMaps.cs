// Stands in for Xamarin.Forms.GoogleMaps (the Forms part; the Android MapRenderer is in stubs/Android): the Map control
// keeps its region, pins and settings for whatever shows it, and raises MapClicked/MapLongClicked when the one who
// shows it reports a tap. Geocoder asks the geocoding service at maps.googleapis.com as the phone's geocoder asks its
// maker's service (here the map services' stand-in, stubs/Maps), for the places nearest a position.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Forms.GoogleMaps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        const double MetersPerMile = 1609.344;

        Distance(double meters) => Meters = meters;

        public double Meters { get; }

        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
    }

    public sealed class MapSpan
    {
        MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }
        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }

    public sealed class CameraUpdate
    {
        internal CameraUpdate(Position position, double zoom)
        {
            Position = position;
            Zoom = zoom;
        }

        public Position Position { get; }
        public double Zoom { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewPositionZoom(Position position, double zoom) => new CameraUpdate(position, zoom);
    }

    public enum MapType
    {
        Street
    }

    public enum PinType
    {
        Place
    }

    public class Pin
    {
        public string Label { get; set; }
        public PinType Type { get; set; }
        public Position Position { get; set; }
    }

    public sealed class UiSettings
    {
        public bool ZoomControlsEnabled { get; set; }
        public bool ZoomGesturesEnabled { get; set; }
        public bool MapToolbarEnabled { get; set; }
        public bool ScrollGesturesEnabled { get; set; }
        public bool RotateGesturesEnabled { get; set; }
        public bool TiltGesturesEnabled { get; set; }
        public bool MyLocationButtonEnabled { get; set; }
        public bool IndoorLevelPickerEnabled { get; set; }
        public bool CompassEnabled { get; set; }
    }

    public sealed class MapClickedEventArgs : EventArgs
    {
        internal MapClickedEventArgs(Position point) => Point = point;

        public Position Point { get; }
    }

    public sealed class MapLongClickedEventArgs : EventArgs
    {
        internal MapLongClickedEventArgs(Position point) => Point = point;

        public Position Point { get; }
    }

    public class Map : View
    {
        public MapType MapType { get; set; }
        public UiSettings UiSettings { get; } = new UiSettings();
        public bool MyLocationEnabled { get; set; }
        public bool IsIndoorEnabled { get; set; }
        public CameraUpdate InitialCameraUpdate { get; set; }
        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        /// <summary>The region last moved to; null until the first move.</summary>
        public MapSpan VisibleRegion { get; private set; }

        public event EventHandler<MapClickedEventArgs> MapClicked;
        public event EventHandler<MapLongClickedEventArgs> MapLongClicked;

        public void MoveToRegion(MapSpan mapSpan, bool animate = true) => VisibleRegion = mapSpan;

        /// <summary>For the one who shows the map: the user tapped it at this point.</summary>
        public void SendMapClicked(Position point) => MapClicked?.Invoke(this, new MapClickedEventArgs(point));

        /// <summary>For the one who shows the map: the user pressed it long at this point.</summary>
        public void SendMapLongClicked(Position point) => MapLongClicked?.Invoke(this, new MapLongClickedEventArgs(point));
    }

    public class Geocoder
    {
        static readonly HttpClient Client = new HttpClient { BaseAddress = new Uri("https://maps.googleapis.com/maps/api/") };

        public async Task<IEnumerable<string>> GetAddressesForPositionAsync(Position position) =>
            (await ResultsFor(position.Latitude, position.Longitude)).Select(r => r.GetProperty("formatted_address").GetString());

        /// <summary>The geocoding service's results for the point, nearest first (Xamarin.Essentials' Geocoding asks it too).</summary>
        internal static async Task<List<JsonElement>> ResultsFor(double latitude, double longitude)
        {
            var json = await Client.GetStringAsync(string.Format(CultureInfo.InvariantCulture, "geocode/json?latlng={0},{1}", latitude, longitude));
            return JsonDocument.Parse(json).RootElement.TryGetProperty("results", out var results) ? results.EnumerateArray().ToList() : new List<JsonElement>();
        }
    }
}
