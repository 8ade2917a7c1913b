/*
 * Suggestion reply holding a status code, a message and an array of Result entries.
 */
namespace Elronia.Models.Json.BDDTPlaceSuggestion
{
    public class Response
    {
        public int status { get; set; }
        public string message { get; set; }
        public Result[] result { get; set; }
    }
}
