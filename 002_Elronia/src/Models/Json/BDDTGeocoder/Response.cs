/*
 * Top-level reply holding a status code, a message, one Result and an untyped results array.
 */
namespace Elronia.Models.Json.BDDTGeocoder
{
    public class Response
    {
        public string msg { get; set; }
        public Result result { get; set; }
        public object[] results { get; set; }
        public int status { get; set; }
    }
}
