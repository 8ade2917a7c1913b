/*
 * Copies text or an image file path to the clipboard and reads them back, with
 * GetClipboardContentType telling which getter matches.
 */
namespace Elronia.Interfaces
{
    public interface IClipboard
    {
        void CopyTextToClipboard(string text);

        void CopyImageToClipboard(string filePath);

        ClipboardContentType GetClipboardContentType();

        string GetText();

        string GetImageFilePath();
    }
}
