/*
 * Writes and reads named text files and embedded files, measures database and app data size,
 * checks, deletes and opens files, and returns log and base paths.
 */
namespace Elronia.Interfaces
{
    public interface IFileIO
    {
        void Write(string fileName, string text);

        string Read(string fileName);

        string ReadEmbeddedFile(string fileName);

        long GetDatabaseSize(string path);

        long GetAppDataSize(string documentsPath = null);

        bool DeleteLogFile(string fileName);

        bool DoesFileExist(string filePath);

        void LoopThroughFiles();

        string GetLogFilePath();

        void OpenFile(string filePath);

        string GetBaseUrl();
    }
}
