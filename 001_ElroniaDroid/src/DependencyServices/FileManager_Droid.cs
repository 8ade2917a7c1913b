using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Net.Ypresto.Androidtranscoder;
using Plugin.CurrentActivity;
using Elronia.Droid.Helpers;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Path = System.IO.Path;

[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.FileManager_Droid))]
namespace Elronia.Droid.DependencyServices
{
    /// <summary>
    /// Files in the app's storage: downloads and copies into it, the Downloads folder, and videos
    /// shrunk for sending with a thumbnail of their first frame.
    /// </summary>
    public class FileManager_Droid : IFileManager
    {
        /// <summary>
        /// The result codes of CompressVideo: done; failed; and a video that no smaller size can
        /// help (longer than allowed, or not 16:9).
        /// </summary>
        private const int COMPRESS_SUCCESS = 0;
        private const int COMPRESS_FAILED = -1;
        private const int COMPRESS_NOT_POSSIBLE = -2;

        private const int VIDEO_FRAME_RATE = 30;

        readonly string LOCAL_STORAGE = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

        /// <summary>
        /// This is true only for a file that was read and is not empty. A read failure gives an
        /// empty array, which encodes to an empty string.
        /// </summary>
        public bool GetBase64StringsFromFilepath(string filePath, out string base64String)
        {
            base64String = GetBase64StringFromFilepath(filePath);
            return !string.IsNullOrEmpty(base64String);
        }

        public string GetBase64StringFromFilepath(string filePath)
        {
            return Convert.ToBase64String(FilePathToBytes(filePath));
        }

        public byte[] FilePathToBytes(string filePath)
        {
            try
            {
                return File.ReadAllBytes(filePath);
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"FileManager_Droid - FilePathToBytes ERROR: {e.Message}");
            }
            // An unreadable file and an empty file both give an empty array here.
            return new byte[0];
        }

        public void SaveFile(string filename, byte[] fileData, string extension)
        {
            try
            {
                var downloads = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
                // A timestamp of 17 digits (milliseconds included) goes between the name and the
                // extension. "report" with ".pdf" becomes "report", then the digits, then ".pdf",
                // so repeated saves of one name do not overwrite each other.
                var filePath = Path.Combine(downloads, $"{filename}{DateTime.Now.ToString("yyyyMMddHHmmssfff")}{extension}");
                File.WriteAllBytes(filePath, fileData);
                ScanFile(filePath);
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"FileManager_Droid - SaveFile ERROR: {e.Message}");
            }
        }

        public string SaveBase64FileToLocalStorage(string base64String, string fileName)
        {
            try
            {
                // Only the name part of fileName is kept, so any folders in it are dropped.
                // File.WriteAllBytes overwrites a file of that name that is already there.
                var filePath = GetFullFilePath(Path.GetFileName(fileName));
                File.WriteAllBytes(filePath, Convert.FromBase64String(base64String));
                return filePath;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"FileManager_Droid - SaveBase64FileToLocalStorage ERROR: {e.Message}");
            }
            // Invalid base64 also lands here, since its FormatException is caught.
            return "";
        }

        public string CopyFileToLocalStorage(string filePath)
        {
            try
            {
                // The new name is the current time. File.Copy does not overwrite, so a name that
                // is already taken fails and returns an empty path.
                var newFilePath = GetFullFilePath(DateTime.Now.ToString("yyyyMMddHHmmssfff") + Path.GetExtension(filePath));
                File.Copy(filePath, newFilePath);
                return newFilePath;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"FileManager_Droid - CopyFileToLocalStorage ERROR: {e.Message}");
            }
            return "";
        }

        public string GetFullFilePath(string fileName)
        {
            // A path already under local storage passes through unchanged, so resolving twice is
            // harmless. Path.Combine also returns any other rooted fileName as it is.
            if (fileName.StartsWith(LOCAL_STORAGE))
            {
                return fileName;
            }
            return Path.Combine(LOCAL_STORAGE, fileName);
        }

        /// <summary>
        /// Downloads to the app's storage under the file's own name; an empty path on failure.
        /// </summary>
        public string SaveUrlFile(string url, string fileName)
        {
            try
            {
                var filePath = GetFullFilePath(Path.GetFileName(fileName));
                using (var webClient = new WebClient())
                {
                    webClient.DownloadFile(new System.Uri(url), filePath);
                }
                return filePath;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"FileManager_Droid - SaveUrlFile ERROR: {e.Message}");
            }
            return "";
        }

        /// <summary>
        /// There is no app group container on Android.
        /// </summary>
        public string GetiOSAppGroupContainerDirectory()
        {
            return null;
        }

        public bool CopyFileToDownloadsFolder(string filePath)
        {
            try
            {
                var downloads = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
                var destination = Path.Combine(downloads, Path.GetFileName(filePath));
                // The source is resolved against local storage, while the destination keeps only
                // the file name. A file of that name in Downloads is replaced.
                File.Copy(GetFullFilePath(filePath), destination, true);
                ScanFile(destination);
                return true;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"FileManager_Droid - CopyFileToDownloadsFolder ERROR: {e.Message}");
            }
            return false;
        }

        public string GetTempVideoFilePath(string fileName)
        {
            // ".mp4" is appended, so fileName is given without an extension.
            return Path.Combine(MainActivity.Current.CacheDir.AbsolutePath, fileName + ".mp4");
        }

        /// <summary>
        /// Transcodes to H.264 whose longer side is maxResolution (16:9 videos only; one already
        /// that small keeps its video track), keeping the audio as it is.
        /// </summary>
        public async Task<CompressVideoResult> CompressVideo(string inputPath, string outputPath, int maxResolution, int maxLengthSeconds)
        {
            // The code stays COMPRESS_FAILED unless a step below changes it. Any exception returns
            // it with whatever was filled in so far.
            var result = new CompressVideoResult { Code = COMPRESS_FAILED };
            try
            {
                var retriever = new MediaMetadataRetriever();
                retriever.SetDataSource(inputPath);
                // The duration metadata is in milliseconds. Integer division drops the fraction,
                // so 59.9 s counts as 59 and passes a 59 s limit.
                long durationMs = long.Parse(retriever.ExtractMetadata(MetadataKey.Duration));
                retriever.Release();
                result.DurationSeconds = durationMs / 1000;
                if (result.DurationSeconds > maxLengthSeconds)
                {
                    result.Code = COMPRESS_NOT_POSSIBLE;
                    return result;
                }

                int longer = maxResolution;
                // Integer division rounds down: 640 gives 360, and 1000 gives 562.
                int shorter = maxResolution * 9 / 16;
                // About 0.1 bit a pixel: 640x360 at 30 frames a second is about 690 kbit/s.
                int videoBitrate = longer * shorter * VIDEO_FRAME_RATE / 10;
                var strategy = new CustomMediaFormatStrategy(shorter, longer, VIDEO_FRAME_RATE, videoBitrate);

                var listener = new TranscodeListener();
                using (var input = new Java.IO.FileInputStream(new Java.IO.File(inputPath)))
                {
                    // This is awaited inside the using so the file descriptor stays open until the
                    // transcoder has finished with it.
                    await MediaTranscoder.Instance.TranscodeVideo(input.FD, outputPath, strategy, listener);
                }
                if (listener.Completed)
                {
                    result.Code = COMPRESS_SUCCESS;
                    result.CompressedPath = outputPath;
                }
                else
                {
                    // An output format the strategy cannot provide counts as not possible; any
                    // other failure counts as failed.
                    result.Code = listener.Error is Net.Ypresto.Androidtranscoder.Format.OutputFormatUnavailableException ? COMPRESS_NOT_POSSIBLE : COMPRESS_FAILED;
                    LogManager.Instance.Log($"FileManager_Droid - CompressVideo ERROR: {listener.Error?.Message}");
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"FileManager_Droid - CompressVideo ERROR: {e.Message}");
            }
            return result;
        }

        /// <summary>
        /// The first frame, scaled so that its longer side is desiredSize, as a JPEG in the cache
        /// folder; an empty path on failure.
        /// </summary>
        public async Task<string> GetVideoThumbnail(string videoUrl, int desiredSize)
        {
            // Decoding and scaling run on a thread-pool thread, off the caller's thread.
            return await Task.Run(() =>
            {
                try
                {
                    var retriever = new MediaMetadataRetriever();
                    retriever.SetDataSource(videoUrl);
                    // The time is in microseconds; 0 asks for the frame at the very start.
                    var frame = retriever.GetFrameAtTime(0);
                    retriever.Release();

                    // For example, 1920x1080 with desiredSize 320 gives a scale of 1/6, so
                    // 320x180. Math.Max(1, …) keeps a very thin frame from scaling to a zero side.
                    float scale = (float)desiredSize / Math.Max(frame.Width, frame.Height);
                    var thumbnail = Bitmap.CreateScaledBitmap(frame, Math.Max(1, (int)(frame.Width * scale)), Math.Max(1, (int)(frame.Height * scale)), true);
                    frame.Recycle();

                    // The name comes from the video's name. FileMode.Create makes a second
                    // thumbnail of the same video replace the first.
                    var thumbnailPath = Path.Combine(MainActivity.Current.CacheDir.AbsolutePath, Path.GetFileNameWithoutExtension(videoUrl) + "_thumbnail.jpg");
                    using (var stream = new FileStream(thumbnailPath, FileMode.Create))
                    {
                        // JPEG quality 90 of 100.
                        thumbnail.Compress(Bitmap.CompressFormat.Jpeg, 90, stream);
                    }
                    thumbnail.Recycle();
                    return thumbnailPath;
                }
                catch (Exception e)
                {
                    LogManager.Instance.Log($"FileManager_Droid - GetVideoThumbnail ERROR: {e.Message}");
                }
                return "";
            });
        }

        /// <summary>
        /// The media-scan broadcast makes a new file show up in the phone's file lists.
        /// </summary>
        private void ScanFile(string filePath)
        {
            Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
            mediaScanIntent.SetData(Android.Net.Uri.FromFile(new Java.IO.File(filePath)));
            CrossCurrentActivity.Current.Activity.ApplicationContext.SendBroadcast(mediaScanIntent);
        }

        /// <summary>
        /// CompressVideo reads Completed first. If neither callback ran, the result stays
        /// COMPRESS_FAILED.
        /// </summary>
        private class TranscodeListener : Java.Lang.Object, MediaTranscoder.IListener
        {
            public bool Completed { get; private set; }

            public Exception Error { get; private set; }

            public void OnTranscodeCompleted()
            {
                Completed = true;
            }

            public void OnTranscodeFailed(Java.Lang.Exception exception)
            {
                Error = exception;
            }
        }
    }
}
