namespace Elronia.Interfaces
{
    /// <summary>
    /// Audio file conversion and storage.
    /// </summary>
    public interface IAudioManager
    {
        /// <summary>
        /// Returns success, with the Base64 content in the out value.
        /// </summary>
        bool GetBase64StringsFromAudioFilepath(string filePath, out string videoBase64);

        string SaveBase64AudioToLocalStorage(string base64VideoString);

        // Get full file path given the filename.
        string GetFullAudioPath(string fileName);

        /// <summary>
        /// Saves audio from a URL and returns a string.
        /// </summary>
        string SaveUrlAudio(string url);
    }
}
