/*
 * Holds a URL, its ChatFileType and an array of To strings.
 */
namespace Elronia.Models.ShareAPI
{
    public class ShareMessage
    {
        public string URL { get; set; }

        public ChatFileType Type { get; set; }

        public string[] To { get; set; }
    }
}
