/*
 * Holds a Success flag, a Message string and an XmppStanzas string array.
 */
namespace Elronia.Models.ShareAPI
{
    public class ShareMessageResponse
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public string[] XmppStanzas { get; set; }
    }
}
