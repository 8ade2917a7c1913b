/*
 * Phone, password, apikey and domain strings grouped as one JSON object.
 */
namespace Elronia.Models.Json
{
    public class PhoneAndApiKey
    {
        public string phone { get; set; }
        public string password { get; set; }
        public string apikey { get; set; }
        public string domain { get; set; }
    }
}
