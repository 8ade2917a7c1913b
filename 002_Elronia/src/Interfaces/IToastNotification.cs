/*
 * Shows a toast with a title, content text and an image file path.
 */
namespace Elronia.Interfaces
{
    public interface IToastNotification
    {
        void ShowToast(string title, string content, string imageFilePath);
    }
}
