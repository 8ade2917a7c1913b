// Stands in for Android-only libraries that 001_ElroniaDroid calls: Google Play services (Android.Gms.Common),
// Firebase (FirebaseApp, Messaging, Iid: the token, and the pushes from the AppServer's FCM stand-in), Square.Picasso,
// ME.Leolin.Shortcutbadger, Net.Ypresto.Androidtranscoder (with the machine's ffmpeg), and the Android parts of
// Plugin.CurrentActivity, Plugin.Permissions, FFImageLoading (CachedImageRenderer) and Xamarin.Forms.GoogleMaps
// (MapRenderer). Called members only, written from the callers.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android;
using Android.Content;
using Android.Graphics;
using Android.Widget;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    /// <summary>The phone has Google Play services, as the usual Android phone (Firebase below).</summary>
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
    }
}

namespace Firebase
{
    /// <summary>Firebase on the phone, started with the app: on the app's first run it issues the phone its token, keeps
    /// it in the app's data folder and starts the app's service for com.google.firebase.INSTANCE_ID_EVENT (OnTokenRefresh);
    /// while the app runs (in front or not) it takes the pushes for its token from the FCM stand-in (the AppServer) and
    /// hands each to the app's service for com.google.firebase.MESSAGING_EVENT (OnMessageReceived).</summary>
    public class FirebaseApp : Java.Lang.Object
    {
        const string Fcm = "http://servicetig.chat-server.example/fcm/";
        static FirebaseApp _instance;

        public static FirebaseApp InitializeApp(Context context)
        {
            if (_instance != null) return _instance;
            _instance = new FirebaseApp();
            var id = Iid.FirebaseInstanceId.Instance;
            var file = System.IO.Path.Combine(Phone.DataDirectory, "firebase-token");
            if (System.IO.File.Exists(file)) id.Token = System.IO.File.ReadAllText(file);
            else
            {
                id.Token = Guid.NewGuid().ToString("N");
                System.IO.File.WriteAllText(file, id.Token);
                Start<Iid.FirebaseInstanceIdService>("com.google.firebase.INSTANCE_ID_EVENT", s => s.OnTokenRefresh());
            }
            Task.Run(() => Receive(id.Token));
            return _instance;
        }

        static void Start<T>(string action, Action<T> work) where T : Android.App.Service
        {
            foreach (var type in Android.Content.PM.PackageManager.Instance.ComponentsFor("service", action))
                Phone.Post(() => work((T)Activator.CreateInstance(type)));
        }

        static async Task Receive(string token)
        {
            using var http = new System.Net.Http.HttpClient();
            while (true)
            {
                try
                {
                    var text = await http.GetStringAsync(Fcm + "receive?token=" + Uri.EscapeDataString(token));
                    foreach (var data in System.Text.Json.JsonSerializer.Deserialize<List<Dictionary<string, string>>>(text))
                        Start<Messaging.FirebaseMessagingService>("com.google.firebase.MESSAGING_EVENT", s => s.OnMessageReceived(new Messaging.RemoteMessage(data)));
                }
                catch (Exception) { } // the FCM server is not reachable now: ask again
                await Task.Delay(2000);
            }
        }
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data) { Data = data; }

        public IDictionary<string, string> Data { get; }
    }

    public abstract class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }
}

namespace Firebase.Iid
{
    /// <summary>The app's Firebase instance id: its token, issued by FirebaseApp.</summary>
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public string Token { get; internal set; }
    }

    public abstract class FirebaseInstanceIdService : Android.App.Service
    {
        public virtual void OnTokenRefresh() { }
    }
}

namespace Square.Picasso
{
    public class Picasso : Java.Lang.Object
    {
        readonly Context _context;

        Picasso(Context context) { _context = context; }

        public static Picasso With(Context context) => new Picasso(context);

        public RequestCreator Load(string path) => new RequestCreator(path);

        public RequestCreator Load(Java.IO.File file) => new RequestCreator(file.Path);
    }

    /// <summary>Loads an image file into an ImageView, scaled as asked.</summary>
    public class RequestCreator : Java.Lang.Object
    {
        readonly string _path;
        int _width, _height;
        bool _onlyScaleDown, _centerInside;

        internal RequestCreator(string path) { _path = path; }

        public RequestCreator Resize(int targetWidth, int targetHeight) { _width = targetWidth; _height = targetHeight; return this; }

        public RequestCreator OnlyScaleDown() { _onlyScaleDown = true; return this; }

        public RequestCreator CenterInside() { _centerInside = true; return this; }

        public void Into(ImageView target)
        {
            var bitmap = BitmapFactory.DecodeFile(_path, null);
            if (bitmap != null && _width > 0 && _height > 0)
            {
                double sx = (double)_width / bitmap.Width, sy = (double)_height / bitmap.Height;
                if (_centerInside) sx = sy = Math.Min(sx, sy);
                if (!_onlyScaleDown || sx < 1 || sy < 1)
                {
                    var scaled = bitmap.Sk.Resize(new SkiaSharp.SKImageInfo(Math.Max(1, (int)(bitmap.Width * sx)), Math.Max(1, (int)(bitmap.Height * sy))), SkiaSharp.SKSamplingOptions.Default);
                    bitmap.Recycle();
                    bitmap = new Bitmap(scaled);
                }
            }
            target.SetImageBitmap(bitmap);
        }
    }
}

namespace ME.Leolin.Shortcutbadger
{
    public static class ShortcutBadger
    {
        /// <summary>Shows the count on the app's launcher icon.</summary>
        public static bool ApplyCount(Context context, int badgeCount)
        {
            Phone.Notify("badge", badgeCount.ToString());
            return true;
        }
    }
}

namespace Net.Ypresto.Androidtranscoder.Format
{
    public interface IMediaFormatStrategy
    {
        Android.Media.MediaFormat CreateVideoOutputFormat(Android.Media.MediaFormat inputFormat);
        Android.Media.MediaFormat CreateAudioOutputFormat(Android.Media.MediaFormat inputFormat);
    }

    public class OutputFormatUnavailableException : Java.Lang.RuntimeException
    {
        public OutputFormatUnavailableException(string detailMessage) : base(detailMessage) { }
    }
}

namespace Net.Ypresto.Androidtranscoder
{
    /// <summary>Transcodes a video to the formats a strategy asks for (done by the machine's ffmpeg): H.264 video
    /// at the strategy's size, bit rate and frame rate, and AAC audio as it asks, or tracks kept as they are
    /// where it asks for none.</summary>
    public class MediaTranscoder : Java.Lang.Object
    {
        public static MediaTranscoder Instance { get; } = new MediaTranscoder();

        public Task TranscodeVideo(Java.IO.FileDescriptor inFileDescriptor, string outPath, Format.IMediaFormatStrategy outFormatStrategy, IListener listener) =>
            Task.Run(() =>
            {
                try
                {
                    var retriever = new Android.Media.MediaMetadataRetriever();
                    retriever.SetDataSource(inFileDescriptor.Path);
                    var input = Android.Media.MediaFormat.CreateVideoFormat("video/avc",
                        int.Parse(retriever.ExtractMetadata(Android.Media.MetadataKey.VideoWidth)), int.Parse(retriever.ExtractMetadata(Android.Media.MetadataKey.VideoHeight)));
                    var video = outFormatStrategy.CreateVideoOutputFormat(input);
                    var args = "-v error -y -i \"" + inFileDescriptor.Path + "\" ";
                    args += video == null ? "-c:v copy " : "-c:v libx264 -pix_fmt yuv420p -vf scale=" + video.GetInteger(Android.Media.MediaFormat.KeyWidth) + ":" +
                        video.GetInteger(Android.Media.MediaFormat.KeyHeight) + " -b:v " + video.GetInteger(Android.Media.MediaFormat.KeyBitRate) +
                        " -r " + video.GetInteger(Android.Media.MediaFormat.KeyFrameRate) + " ";
                    var audioTrack = Android.Media.Ffmpeg.Run("ffprobe", "-v error -select_streams a:0 -show_entries stream=sample_rate,channels -of csv=p=0 \"" + inFileDescriptor.Path + "\"").Trim().Split(',');
                    if (audioTrack.Length < 2) args += "-an ";
                    else
                    {
                        var audio = outFormatStrategy.CreateAudioOutputFormat(Android.Media.MediaFormat.CreateAudioFormat("audio/mp4a-latm", int.Parse(audioTrack[0]), int.Parse(audioTrack[1])));
                        args += audio == null ? "-c:a copy " : "-c:a aac -b:a " + audio.GetInteger(Android.Media.MediaFormat.KeyBitRate) +
                            " -ac " + audio.GetInteger(Android.Media.MediaFormat.KeyChannelCount) + " ";
                    }
                    Android.Media.Ffmpeg.Run("ffmpeg", args + "-f mp4 \"" + outPath + "\"");
                    listener.OnTranscodeCompleted();
                }
                catch (Exception e)
                {
                    listener.OnTranscodeFailed(e as Java.Lang.Exception ?? new Java.Lang.Exception(e.Message));
                }
            });

        public interface IListener
        {
            void OnTranscodeCompleted();
            void OnTranscodeFailed(Java.Lang.Exception exception);
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Android.App.Activity Activity { get; set; }
        void Init(Android.App.Activity activity, Android.OS.Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        sealed class CurrentActivityImplementation : ICurrentActivity
        {
            public Android.App.Activity Activity { get; set; }

            public void Init(Android.App.Activity activity, Android.OS.Bundle bundle) => Activity = activity;
        }
    }
}

namespace Plugin.Permissions
{
    /// <summary>The Android side of Plugin.Permissions: the activity passes on the answers to its requests.</summary>
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// <summary>Keeps each answered permission (by its Android name, e.g. android.permission.CAMERA → Camera).</summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            for (int i = 0; i < permissions.Length && i < grantResults.Length; i++)
            {
                var name = permissions[i].Substring(permissions[i].LastIndexOf('.') + 1).ToLowerInvariant();
                var granted = grantResults[i] == Android.Content.PM.Permission.Granted;
                foreach (var kind in new[] { "Camera", "Contacts", "Location", "Storage", "Photos", "Microphone" })
                    if (name.Contains(kind == "Storage" || kind == "Photos" ? "storage" : kind == "Microphone" ? "record_audio" : kind.ToLowerInvariant()))
                        Elronia.Stubs.PhoneHost.SetPermission(kind, granted);
            }
        }
    }
}

namespace FFImageLoading.Forms.Droid
{
    /// <summary>Shows a CachedImage: an ImageView holding the image of its source (a file) once loaded.</summary>
    public class CachedImageRenderer : Xamarin.Forms.Platform.Android.ViewRenderer<FFImageLoading.Forms.CachedImage, ImageView>
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use CachedImageRenderer(Context) instead.")]
        public CachedImageRenderer() { }

        public CachedImageRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<FFImageLoading.Forms.CachedImage> e)
        {
            if (e.NewElement == null) return;
            if (Control == null) SetNativeControl(new ImageView(Context));
            Load();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == FFImageLoading.Forms.CachedImage.SourceProperty.PropertyName) Load();
        }

        void Load() => Control.SetImageBitmap(Element.Source is Xamarin.Forms.FileImageSource f ? BitmapFactory.DecodeFile(f.File, null) : null);
    }
}

namespace Xamarin.Forms.GoogleMaps.Android
{
    /// <summary>Shows a Map: it keeps the map's pins and region; no map tiles can be had here.</summary>
    public class MapRenderer : Xamarin.Forms.Platform.Android.ViewRenderer<Map, global::Android.Views.View>
    {
        public MapRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Map> e)
        {
            if (e.NewElement != null && Control == null) SetNativeControl(new global::Android.Views.View(Context));
        }
    }
}
