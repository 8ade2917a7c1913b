/*
 * Result with a status, a location, formatted and semantic address text, an AddressComponent, and
 * POI, Road and POIRegion arrays; cityCode is an int here but a string in BDDTGeocoder.Result.
 */
namespace Elronia.Models.Json.BDDTReverseGeocoding
{
    public class Result
    {
        public int status { get; set; }
        public BaiduCoordinates location { get; set; }
        public string formatted_address { get; set; }
        public string business { get; set; }
        public AddressComponent addressComponent { get; set; }
        public POI[] pois { get; set; }
        public Road[] roads { get; set; }
        public POIRegion[] poiRegions { get; set; }
        public string sematic_description { get; set; }
        public int cityCode { get; set; }
    }
}
