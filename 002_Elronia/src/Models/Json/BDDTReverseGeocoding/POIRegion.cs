/*
 * A named region with a direction description and a tag, all as strings.
 */
namespace Elronia.Models.Json.BDDTReverseGeocoding
{
    public class POIRegion
    {
        public string direction_desc { get; set; }
        public string name { get; set; }
        public string tag { get; set; }
    }
}
