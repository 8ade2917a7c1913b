/*
 * Opens a file at a path, using its extension and display name.
 */
namespace Elronia.Interfaces.EmailInterfaces
{
    public interface IOpenFileManager
    {
        void OpenFile(string extension, string filePath,string fileName);
    }
}
