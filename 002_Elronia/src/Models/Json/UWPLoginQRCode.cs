/*
 * QR login data: anonymous id, user id, password and an expireTime held as a long.
 */
namespace Elronia.Models.Json
{
    public class UWPLoginQRCode
    {
        public string anonymous_id { get; set; }
        public string user_id { get; set; }
        public string password { get; set; }
        public long expireTime { get; set; }
    }
}
