using System.Threading.Tasks;

namespace Elronia.Interfaces
{
    /// <summary>
    /// Video encoding, storage and compression.
    /// </summary>
    public interface IVideoManager
    {
        /// <summary>
        /// Returns success, with the Base64 content in the out value, despite the Async suffix.
        /// </summary>
        bool GetBase64StringsFromVideoFilepathAsync(string filePath, out string videoBase64);

        // Save base64 video to local storage. Returns filename.
        string SaveBase64VideoToLocalStorage(string base64VideoString);

        // Get full file path given the filename.
        string GetFullVideoPath(string fileName);

        string SaveUrlVideo(string url);

        byte[] FilePathToBytes(string filePath);

        void SaveVideoAsync(string filename, byte[] pdfData);

        /// <summary>
        /// Returns a string for the compressed input.
        /// </summary>
        Task<string> CompressVideo(string inputPath);
    }
}
