/*
 * One result with address parts, a formatted address, a BaiduCoordinates location, confidence and
 * precision values, and untyped POI arrays; the property names are lower and snake case, including
 * sematic_description as written.
 */
namespace Elronia.Models.Json.BDDTGeocoder
{
    public class Result
    {
        public Address addressComponent { get; set; }
        public string business { get; set; }
        public string cityCode { get; set; }
        public int confidence { get; set; }
        public string formatted_address { get; set; }
        public string level { get; set; }
        public BaiduCoordinates location { get; set; }
        public object[] poiRegions { get; set; }
        public object[] pois { get; set; }
        public int precise { get; set; }
        public string sematic_description { get; set; }
    }
}
