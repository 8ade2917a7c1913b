using System;
using System.IO;
using System.Threading.Tasks;
using Elronia.Interfaces;
using Elronia.Models;
using Elronia.Models.Json;
using Elronia.Helpers;
using Xamarin.Forms;

namespace Elronia.Managers
{
    /// <summary>
    /// Shrinks videos to fit the send limit and uploads their thumbnails.
    /// </summary>
    public class VideoManager
    {
        public const int VIDEO_THUMBNAIL_SIZE = 160;
        public const int MAX_VIDEO_DURATION_SECONDS = 180;

        /// <summary>
        /// Runs off the calling thread and tries up to 3 passes, target width 640, then 320, then
        /// 213, until the file is at most MAX_SEND_VIDEO_SIZE_MB. Returns the last result, which
        /// has no Video set if no pass fit; null if the outer task throws.
        /// </summary>
        public async Task<CompressVideoResult> CompressVideo(string videoFilePath)
        {
            try
            {
                return await Task.Run<CompressVideoResult>(async () =>
                {
                    CompressVideoResult compressedVideoResult = null;
                    try
                    {
                        string videoFileName = "tempvideo";
                        int qualityReductionRatio = 1;
                        int maxAttempts = 3;

                        do
                        {
                            // Each pass writes to its own temp file, e.g. tempvideo1, tempvideo2,
                            // so an earlier output is not overwritten while the next pass reads
                            // the source.
                            string newVideoFileName = videoFileName + qualityReductionRatio.ToString();
                            string destVideoPath = DependencyService.Get<IFileManager>().GetTempVideoFilePath(newVideoFileName);

                            compressedVideoResult =
                                    await DependencyService.Get<IFileManager>().CompressVideo(videoFilePath, destVideoPath,
                                    (int)Math.Floor(640d / qualityReductionRatio),
                                    VideoManager.MAX_VIDEO_DURATION_SECONDS);

                            // Code -2 or no output path stops the retries, since a smaller width
                            // is not tried after such a result.
                            if (compressedVideoResult.Code == -2 || string.IsNullOrWhiteSpace(compressedVideoResult.CompressedPath))
                                break;

                            FileInfo videoFileInfo = new FileInfo(compressedVideoResult.CompressedPath);
                            // Integer division rounds down, so a file of 10.9 MB counts as 10 MB
                            // against the limit.
                            if (videoFileInfo.Length/1024/1024 <= FileHelper.MAX_SEND_VIDEO_SIZE_MB)
                            {
                                // Create thumbnail
                                var metaVideoThumbnail = await DependencyService.Get<IFileManager>().GetVideoThumbnail(compressedVideoResult.CompressedPath,
                                    VideoManager.VIDEO_THUMBNAIL_SIZE);

                                compressedVideoResult.Video = new VideoFile()
                                {
                                    FilePath = compressedVideoResult.CompressedPath,
                                    DurationMS = compressedVideoResult.DurationSeconds * 1000L,
                                    Thumbnail = metaVideoThumbnail
                                };
                                break;
                            }

                            qualityReductionRatio++;
                        } while (qualityReductionRatio <= maxAttempts);

                    }
                    catch(Exception ex)
                    {
                        LogManager.Instance.Log($"VideoManager - CompressVideo (in Task) ERROR: {ex.ToString()}");
                    }
                    return compressedVideoResult;
                });
            }
            catch(Exception ex)
            {
                LogManager.Instance.Log($"VideoManager - CompressVideo ERROR: {ex.ToString()}");
            }
            return null;
        }

        /// <summary>
        /// Returns the uploaded thumbnail URL, or an empty string when conversion or upload throws.
        /// </summary>
        public async Task<string> UploadThumbnail(string thumbnailFilepath)
        {
            string thumbnailUrl = string.Empty;
            try
            {
                var thumbnailBase64 = DependencyService.Get<IImageManager>().ImageFilePathToBase64String(thumbnailFilepath, VideoManager.VIDEO_THUMBNAIL_SIZE);

                var timestamp = TimeStampManager.Instance.GetCurrentTimeStamp();
                var fileName = Utils.GenerateRandomFileName("");
                ElroniaAPI api = new ElroniaAPI();
                // The random file name is used; the timestamp above is not passed to the upload.
                thumbnailUrl = await api.UploadSingleImage(45, fileName, thumbnailBase64);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"VideoManager - UploadThumbnail ERROR: {ex.ToString()}");
            }
            return thumbnailUrl;
        }
    }
}
