/*
 * Holds two doubles, lng and lat, as one coordinate pair.
 */
namespace Elronia.Models.Json
{
    public class BaiduCoordinates
    {
        public double lng { get; set; }
        public double lat { get; set; }
    }
}
