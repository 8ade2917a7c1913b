// Stands in for Android (Mono.Android): Android.Media, with the members that 001_ElroniaDroid calls. What is played
// and asked to be recorded goes to the host (PhoneHost); video files are read with the machine's ffprobe/ffmpeg.
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        string _path;
        bool _prepared;

        public bool IsPlaying { get; private set; }

        public event EventHandler Completion;

        public void Reset()
        {
            _path = null;
            _prepared = false;
            IsPlaying = false;
        }

        public Task SetDataSourceAsync(Java.IO.FileDescriptor fd)
        {
            _path = fd.Path;
            return Task.CompletedTask;
        }

        public void Prepare()
        {
            if (_path == null || !File.Exists(_path)) throw new Java.IO.IOException("Prepare failed.: status=0x1");
            _prepared = true;
        }

        /// <summary>Plays the file on the phone's speaker; Completion follows when it has been played.</summary>
        public void Start()
        {
            if (!_prepared) throw new Java.Lang.RuntimeException("start called in state " + (_path == null ? "idle" : "initialized"));
            IsPlaying = true;
            Phone.Notify("audio", _path);
            Phone.Post(() =>
            {
                if (!IsPlaying) return;
                IsPlaying = false;
                Completion?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// The player stays prepared, so Start works again at once. On Android a stopped player
        /// must be prepared again before start.
        /// </summary>
        public void Stop() => IsPlaying = false;

        /// <summary>
        /// The player stays usable, as after Reset. On Android a released player cannot be used
        /// again.
        /// </summary>
        public void Release() => Reset();
    }

    public enum AudioSource { Default = 0, Mic = 1 }

    public enum OutputFormat { Default = 0, ThreeGpp = 1, Mpeg4 = 2, AacAdts = 6 }

    public enum AudioEncoder { Default = 0, AmrNb = 1, Aac = 3 }

    /// <summary>Records from the phone's microphone into the output file: the user answers the "record audio"
    /// request with the path of a sound file, which is what the microphone took.</summary>
    public class MediaRecorder : Java.Lang.Object
    {
        string _output;
        Elronia.Stubs.PhoneHost.Request _recording;

        public AudioSource Source { get; private set; }
        public OutputFormat Format { get; private set; }
        public AudioEncoder Encoder { get; private set; }
        public int Channels { get; private set; }
        public int BitRate { get; private set; }
        public int SamplingRate { get; private set; }

        public void SetAudioSource(AudioSource source) => Source = source;
        public void SetOutputFormat(OutputFormat format) => Format = format;
        public void SetAudioEncoder(AudioEncoder encoder) => Encoder = encoder;
        public void SetAudioChannels(int channels) => Channels = channels;
        public void SetAudioEncodingBitRate(int bitRate) => BitRate = bitRate;
        public void SetAudioSamplingRate(int rate) => SamplingRate = rate;
        public void SetOutputFile(string path) => _output = path;

        public void Prepare()
        {
            if (_output == null) throw new Java.Lang.RuntimeException("No output file specified");
        }

        public void Start() => _recording = Elronia.Stubs.PhoneHost.Ask("record audio", _output, null);

        /// <summary>Ends the recording and writes what the microphone took to the output file.</summary>
        public void Stop()
        {
            if (_recording == null) throw new Java.Lang.RuntimeException("stop called in an invalid state");
            var recording = _recording;
            _recording = null;
            recording.Cancel();
            var taken = recording.GetAwaiter().GetResult();
            if (taken == null || !File.Exists(taken)) throw new Java.Lang.RuntimeException("stop failed: nothing was recorded");
            File.Copy(taken, _output, true);
        }

        public void Reset() { _recording?.Cancel(); _recording = null; }

        public void Release() => Reset();
    }

    /// <summary>The format of a media track: its MIME type and integer keys.</summary>
    public class MediaFormat : Java.Lang.Object
    {
        public const string KeyMime = "mime";
        public const string KeySampleRate = "sample-rate";
        public const string KeyChannelCount = "channel-count";
        public const string KeyAacProfile = "aac-profile";
        public const string KeyBitRate = "bitrate";
        public const string KeyWidth = "width";
        public const string KeyHeight = "height";
        public const string KeyFrameRate = "frame-rate";
        public const string KeyIFrameInterval = "i-frame-interval";
        public const string KeyColorFormat = "color-format";

        readonly Dictionary<string, int> _ints = new Dictionary<string, int>();

        public string Mime { get; private set; }

        public static MediaFormat CreateAudioFormat(string mime, int sampleRate, int channelCount)
        {
            var f = new MediaFormat { Mime = mime };
            f.SetInteger(KeySampleRate, sampleRate);
            f.SetInteger(KeyChannelCount, channelCount);
            return f;
        }

        public static MediaFormat CreateVideoFormat(string mime, int width, int height)
        {
            var f = new MediaFormat { Mime = mime };
            f.SetInteger(KeyWidth, width);
            f.SetInteger(KeyHeight, height);
            return f;
        }

        public int GetInteger(string name) =>
            _ints.TryGetValue(name, out var v) ? v : throw new Java.Lang.NullPointerException("No integer " + name);

        public void SetInteger(string name, int value) => _ints[name] = value;
    }

    public enum MediaCodecProfileType { Aacobjectlc = 2 }

    public enum MediaCodecCapabilities { Formatsurface = 0x7f000789 }

    public class Image : Java.Lang.Object { }

    public enum MetadataKey { Duration = 9, VideoWidth = 18, VideoHeight = 19 }

    /// <summary>Reads a video file's length, size and frames (with the machine's ffprobe and ffmpeg).</summary>
    public class MediaMetadataRetriever : Java.Lang.Object
    {
        string _path;

        public void SetDataSource(string path)
        {
            if (!File.Exists(path)) throw new Java.Lang.RuntimeException("setDataSource failed: " + path);
            _path = path;
        }

        public string ExtractMetadata(MetadataKey key)
        {
            var probe = Ffmpeg.Run("ffprobe", "-v error -select_streams v:0 -show_entries format=duration:stream=width,height -of default=nw=1 \"" + _path + "\"");
            string Value(string name)
            {
                foreach (var line in probe.Split('\n'))
                    if (line.StartsWith(name + "=")) return line.Substring(name.Length + 1).Trim();
                return null;
            }
            switch (key)
            {
                case MetadataKey.Duration:
                    var d = Value("duration");
                    return d == null ? null : ((long)(double.Parse(d, CultureInfo.InvariantCulture) * 1000)).ToString();
                case MetadataKey.VideoWidth: return Value("width");
                default: return Value("height");
            }
        }

        /// <summary>The frame at a time (microseconds).</summary>
        public Graphics.Bitmap GetFrameAtTime(long timeUs)
        {
            var frame = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            try
            {
                Ffmpeg.Run("ffmpeg", "-v error -y -ss " + (timeUs / 1e6).ToString(CultureInfo.InvariantCulture) + " -i \"" + _path + "\" -frames:v 1 \"" + frame + "\"");
                return Graphics.BitmapFactory.DecodeFile(frame, null);
            }
            finally { File.Delete(frame); }
        }

        public void Release() => _path = null;
    }

    static class Ffmpeg
    {
        /// <summary>Runs ffmpeg or ffprobe and gives its output; a failure (or a machine without it) throws.</summary>
        internal static string Run(string tool, string arguments)
        {
            var psi = new ProcessStartInfo(tool, arguments) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            Process p;
            try { p = Process.Start(psi); }
            catch (Exception e) { throw new Java.IO.IOException(tool + " is not available: " + e.Message); }
            using (p)
            {
                var err = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new Java.IO.IOException(tool + " failed: " + err.Result);
                return output;
            }
        }
    }
}
