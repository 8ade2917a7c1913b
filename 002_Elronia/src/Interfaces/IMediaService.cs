/*
 * Opens the photo gallery with a selection limit and lists the allowed file strings.
 */
namespace Elronia.Interfaces
{
    public interface IMediaService
    {
        void OpenPhotoGallery(int maxSelection);

        string[] GetFileAllowedString();
    }
}
