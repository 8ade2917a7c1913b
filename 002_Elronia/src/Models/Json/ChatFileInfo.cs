/*
 * Describes a chat file by name, URL, long size, ChatFileType, integer DurationMS and thumbnail
 * URL. Every member is a plain settable property.
 */
namespace Elronia.Models.Json
{
    public class ChatFileInfo
    {
        #region Properties

        public string Name { get; set; }

        public string Url { get; set; }

        public long Size { get; set; }

        public ChatFileType Type { get; set; }

        public int DurationMS { get; set; }

        public string ThumbnailURL { get; set; }

        #endregion
    }
}
