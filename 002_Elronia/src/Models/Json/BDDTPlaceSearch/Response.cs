/*
 * Reply holding a status, a message and an array of place Result entries.
 */
namespace Elronia.Models.Json.BDDTPlaceSearch
{
    public class Response
    {
        public string message { get; set; }
        public Result[] results { get; set; }
        public int status { get; set; }
    }
}
