/*
 * Reply holding a status code and a Result from the BDDTReverseGeocoding namespace.
 */
using Elronia.Models.Json.BDDTReverseGeocoding;

namespace Elronia.Models.Json.BDDTReverseGeocoder
{
    public class Response
    {
        public int status { get; set; }
        public Result result { get; set; }
    }
}
