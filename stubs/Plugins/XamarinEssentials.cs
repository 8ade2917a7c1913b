// Stands in for Xamarin.Essentials: only the members that the shared code calls. The served package's platform calls
// throw here (its work is the phone's), so the shared code builds on this instead. Permissions, the file picker and
// the browser go to the host through Elronia.Stubs.PhoneHost; Geocoding asks the phone's geocoding service, as the map
// Geocoder does (stubs/Plugins/XamarinFormsGoogleMaps.cs), and each place it gives is a placemark of that locality.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Elronia.Stubs;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Has only Unknown, Denied and Granted, where Xamarin.Essentials also has Disabled and
    /// Restricted, so a refused permission reads Denied here.
    /// </summary>
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().RequestAsync();

        /// <summary>A phone permission, by the name that PhoneHost keeps it under (shared with Plugin.Permissions).</summary>
        public abstract class BasePermission
        {
            protected abstract string Name { get; }

            public Task<PermissionStatus> CheckStatusAsync()
            {
                var granted = PhoneHost.Permission(Name);
                return Task.FromResult(granted == null ? PermissionStatus.Unknown : granted.Value ? PermissionStatus.Granted : PermissionStatus.Denied);
            }

            public async Task<PermissionStatus> RequestAsync() =>
                await PhoneHost.RequestPermission(Name) ? PermissionStatus.Granted : PermissionStatus.Denied;
        }

        public class LocationWhenInUse : BasePermission
        {
            protected override string Name => "Location";
        }

        public class Microphone : BasePermission
        {
            protected override string Name => "Microphone";
        }

        public class ContactsRead : BasePermission
        {
            protected override string Name => "Contacts";
        }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string _name;

        DevicePlatform(string name) => _name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform UWP { get; } = new DevicePlatform("UWP");

        public bool Equals(DevicePlatform other) => _name == other._name;
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? string.Empty;
    }

    public class FilePickerFileType
    {
        readonly IDictionary<DevicePlatform, IEnumerable<string>> _fileTypes;

        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes) => _fileTypes = fileTypes;

        /// <summary>
        /// Joins every platform's list, where Xamarin.Essentials gives only the running platform's
        /// list.
        /// </summary>
        public IEnumerable<string> Value => _fileTypes.Values.Where(v => v != null).SelectMany(v => v);
    }

    public class PickOptions
    {
        public FilePickerFileType FileTypes { get; set; }
        public string PickerTitle { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }
        public string FileName { get; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public static class FilePicker
    {
        /// <summary>The host answers with the path of the picked file; null when the user backs out or the file is not there.</summary>
        public static async Task<FileResult> PickAsync(PickOptions options = null)
        {
            var types = options?.FileTypes?.Value.ToList() ?? new List<string>();
            var title = options?.PickerTitle ?? string.Empty;
            if (types.Count > 0)
                title += " (" + string.Join(", ", types) + ")";
            var path = await PhoneHost.Ask("pick file", title, null);
            return string.IsNullOrWhiteSpace(path) || !File.Exists(path) ? null : new FileResult(Path.GetFullPath(path));
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        /// <summary>
        /// launchMode is ignored: the address only goes to the host as a "url" notice, and the task
        /// completes at once.
        /// </summary>
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            PhoneHost.Notify("url", uri);
            return Task.CompletedTask;
        }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class Placemark
    {
        public string Locality { get; set; }
    }

    public static class Geocoding
    {
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(Location location) =>
            GetPlacemarksAsync(location.Latitude, location.Longitude);

        /// <summary>
        /// A result with no locality component makes First throw InvalidOperationException on
        /// enumeration, where Xamarin.Essentials gives a null Locality.
        /// </summary>
        public static async Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude) =>
            (await Xamarin.Forms.GoogleMaps.Geocoder.ResultsFor(latitude, longitude)).Select(r => new Placemark
            {
                Locality = r.GetProperty("address_components").EnumerateArray()
                    .First(c => c.GetProperty("types").EnumerateArray().Any(t => t.GetString() == "locality")).GetProperty("long_name").GetString()
            });
    }
}
