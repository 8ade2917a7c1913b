/*
 * Holds the country, region and city of a user-country reply. The wrapper keeps the result as an
 * untyped object, and its ToString throws when that object is null.
 */
namespace Vellaren.Models.Json
{
    public class GetUserCountryResult
    {
        public string country { get; set; }
        public string region { get; set; }
        public string city { get; set; }
    }

    public class GetUserCountry_Result
    {
        public object GetUserCountryResult { get; set; }
        public override string ToString()
        {
            return GetUserCountryResult.ToString();
        }
    }
}
