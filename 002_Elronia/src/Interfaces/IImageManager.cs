using System;

namespace Elronia.Interfaces
{
    /// <summary>
    /// Image resizing, encoding, download and storage.
    /// </summary>
    public interface IImageManager
    {
        /// <summary>
        /// Resizes image bytes to the given width and height. Crops only when asked to.
        /// </summary>
        byte[] ResizeImage(byte[] imageData, float width, float height, bool shouldCrop = false);

        byte[] FilePathToBytes(string filepath);

        string ImageBytesToBase64String(byte[] imageData);

        string DownloadImageToBase64String(string url);

        byte[] DownloadImageToImageBytes(string url);

        /// <summary>
        /// Produces two Base64 strings, a thumbnail and a full image, bounded by thumbnailSize and
        /// maxSize. The return value reports success.
        /// </summary>
        bool GetBase64StringsFromImageFilepath(string filePath, int thumbnailSize, int maxSize, out string smallImageBase64, out string imageBase64);

        /// <summary>
        /// Takes in a filepath, resizes the image and returns the base64 string.
        /// </summary>
        string ImageFilePathToBase64String(string filePath, int maxPixelSize);

        /// <summary>
        /// Sets the chat background from a resource name.
        /// </summary>
        void SetChatImageBackground(string resourceName);

        /// <summary>
        /// Saves a file to device directory.
        /// </summary>
        void SaveImage(string filename, byte[] imageData);

        /// <summary>
        /// Download image and save to local iElroNia storage.
        /// Returns a string containing the new filename.
        /// </summary>
        string SaveUrlImage(string url, bool saveToSharedStorage = false);

        /// <summary>
        /// Deletes the file at the given path.
        /// </summary>
        void DeleteLocalFile(string filePath);

        /// <summary>
        /// Save base64 image to local storage. Returns filename.
        /// </summary>
        string SaveBase64ImageToLocalStorage(string base64ImageString);

        /// <summary>
        /// Get full image path given the filename.
        /// </summary>
        string GetFullImagePath(string fileName);

        /// <summary>
        /// Returns the pixel width and height as a pair.
        /// </summary>
        Tuple<int, int> GetImageDimensionsPx(string fileName);

        /// <summary>
        /// UWP-only entry point.
        /// </summary>
        void OpenImage_UWP(Models.ChatImage chatImage);

        /// <summary>
        /// Returns the path of the room background file built from the original image.
        /// </summary>
        string GetRoomBackgroundFilePath(string originalImageFilePath, string roomBackgroundFileName);

        /// <summary>
        /// Saves the image as JPEG within maxSize at the given quality.
        /// </summary>
        string SaveBase64StringAsJPEG(string base64ImageString, int maxSize, int compressionQuality);

        /// <summary>
        /// Takes in a filepath, resizes the image and returns the base64 string.
        /// </summary>
        string ImageFilePathToBase64String2(string filePath, int compressionQuality);

        /// <summary>
        /// Re-encodes a Base64 image at the given quality.
        /// </summary>
        string CompressBase64Image(string base64ImageString, int compressionQuality);
    }
}
