/*
 * Contact fields for a QR code: phone number, display name, phonetic name and alias name.
 */
namespace Elronia.Models.Json
{
    public class MyQRCodeData
    {
        public string phonenum { get; set; }
        public string displayname { get; set; }
        public string phoneticname { get; set; }
        public string aliasname { get; set; }
    }
}
