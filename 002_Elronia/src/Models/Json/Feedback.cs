/*
 * Feedback payload with an apikey, a phone, the message text and an extra data string.
 */
namespace Elronia.Models.Json
{
    public class Feedback
    {
        public string apikey { get; set; }
        public string phone { get; set; }
        public string message { get; set; }
        public string data { get; set; }
    }
}
