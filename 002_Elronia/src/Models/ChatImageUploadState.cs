/*
 * Upload progress of a chat image. Null is 0 and the default before any upload.
 */
namespace Elronia.Models
{
    public enum ChatImageUploadState
    {
        Null = 0,
        
        Uploading,

        Success,

        Fail,

        Received,
    }
}
