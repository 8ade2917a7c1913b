/*
 * Declares an empty model class with no state beyond a parameterless constructor.
 */
namespace Elronia.Models
{
    public class ChatImageDownloadInfo
    {
        public ChatImageDownloadInfo()
        {
        }
    }
}
