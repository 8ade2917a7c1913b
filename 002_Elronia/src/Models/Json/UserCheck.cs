/*
 * Request fields: phone, apikey, domain, password and an array of phone numbers.
 */
namespace Elronia.Models.Json
{
    public class UserCheck
    {
        public string phone { get; set; }
        public string apikey { get; set; }
        public string domain { get; set; }
        public string password { get; set; }
        public string[] phones { get; set; }
    }
}
