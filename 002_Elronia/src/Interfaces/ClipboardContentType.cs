/*
 * Says what the clipboard holds: text, an image file, a bitmap, or Unsupported for anything else.
 */
namespace Elronia.Interfaces
{
    public enum ClipboardContentType
    {
        Unsupported,
        Text,
        ImageFile,
        Bitmap
    } 
}
