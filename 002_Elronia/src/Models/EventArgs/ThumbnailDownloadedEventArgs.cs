/*
 * EventArgs subclass that names a thumbnail by its ChatFileType and file id, both set through the
 * constructor.
 */
using System;
namespace Elronia.Models.EventArgs
{
    public class ThumbnailDownloadedEventArgs : System.EventArgs
    {
        public ChatFileType Type { get; set; }
        public int FileID { get; set; }

        public ThumbnailDownloadedEventArgs(ChatFileType type, int fileId)
        {
            Type = type;
            FileID = fileId;
        }
    }
}
