/*
 * One place, given as a name, an address string and a BaiduCoordinates location.
 */
namespace Elronia.Models.Json.BDDTPlaceSearch
{
    public class Result
    {
        public string address { get; set; }
        public BaiduCoordinates location { get; set; }
        public string name { get; set; }
    }
}
