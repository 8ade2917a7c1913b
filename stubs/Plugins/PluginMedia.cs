// Stands in for Plugin.Media: the camera and the gallery are the host's. A photo taken is the file whose path the host
// gives (a "take photo" request of Elronia.Stubs.PhoneHost), stored like a camera photo under the app's data folder
// in options.Directory/options.Name; a picked photo or video is the file whose path the host gives.
using System;
using System.IO;
using System.Threading.Tasks;
using Elronia.Stubs;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public int CompressionQuality { get; set; }
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class PickMediaOptions
    {
        public int CompressionQuality { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path) => Path = path;

        public string Path { get; }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        bool IsPickVideoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
        Task<MediaFile> PickVideoAsync();
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new HostMedia();

        // The host stands for the camera and the gallery, so both are always there.
        class HostMedia : IMedia
        {
            public Task<bool> Initialize() => Task.FromResult(true);
            public bool IsCameraAvailable => true;
            public bool IsTakePhotoSupported => true;
            public bool IsPickPhotoSupported => true;
            public bool IsPickVideoSupported => true;

            public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                var shot = await Ask("take photo");
                if (shot == null)
                    return null;
                var folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), options.Directory ?? string.Empty);
                Directory.CreateDirectory(folder);
                var path = System.IO.Path.Combine(folder, options.Name ?? System.IO.Path.GetFileName(shot));
                File.Copy(shot, path, true);
                return new MediaFile(path);
            }

            public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
            {
                var path = await Ask("pick photo");
                return path == null ? null : new MediaFile(path);
            }

            public async Task<MediaFile> PickVideoAsync()
            {
                var path = await Ask("pick video");
                return path == null ? null : new MediaFile(path);
            }

            // The full path of the file the host gives; null when the user backs out or the file is not there.
            static async Task<string> Ask(string kind)
            {
                var path = await PhoneHost.Ask(kind, null, null);
                return string.IsNullOrWhiteSpace(path) || !File.Exists(path) ? null : System.IO.Path.GetFullPath(path);
            }
        }
    }
}
