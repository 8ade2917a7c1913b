/*
 * A road name with its distance, the distance kept as a string.
 */
namespace Elronia.Models.Json.BDDTReverseGeocoding
{
    public class Road
    {
        public string name { get; set; }
        public string distance { get; set; }
    }
}
