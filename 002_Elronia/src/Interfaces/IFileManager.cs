using System.Threading.Tasks;
using Elronia.Models;

namespace Elronia.Interfaces
{
    /// <summary>
    /// File conversion, saving and copying in app storage.
    /// </summary>
    public interface IFileManager
    {
        /// <summary>
        /// Returns success; the Base64 content comes back through the out value.
        /// </summary>
        bool GetBase64StringsFromFilepath(string filePath, out string base64String);

        string GetBase64StringFromFilepath(string filePath);

        byte[] FilePathToBytes(string filePath);

        // Save a file to device directory.
        void SaveFile(string filename, byte[] fileData, string extension);

        // Save base64image to local storage. Returns filename.
        string SaveBase64FileToLocalStorage(string base64String, string fileName);

        // Copies saved local files to app local storage. Returns the new file name.
        string CopyFileToLocalStorage(string filePath);

        // Get full file path given the filename.
        string GetFullFilePath(string fileName);

        // Saves url image to local storage.
        string SaveUrlFile(string url, string fileName);

        // Get the app group directory.
        string GetiOSAppGroupContainerDirectory();

        /// <summary>
        /// Returns whether the copy succeeded.
        /// </summary>
        bool CopyFileToDownloadsFolder(string filePath);

        string GetTempVideoFilePath(string fileName);

        /// <summary>
        /// Compresses a video to at most the given resolution and length in seconds.
        /// </summary>
        Task<CompressVideoResult> CompressVideo(string inputPath, string outputPath, int maxResolution, int maxLengthSeconds);

        /// <summary>
        /// Returns a thumbnail for the video at the desired size.
        /// </summary>
        Task<string> GetVideoThumbnail(string videoUrl, int desiredSize);
    }
}
