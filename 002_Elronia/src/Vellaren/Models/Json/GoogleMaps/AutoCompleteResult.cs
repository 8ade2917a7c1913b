/*
 * Mirrors a Google Places autocomplete prediction: the description text, the place id, the main
 * and secondary text, split terms, place types, and which substrings matched the query.
 */
namespace Vellaren.Models.Json.GoogleMaps
{
    public class AutoCompleteResult
    {
        public string description { get; set; }
        public MatchedSubstrings[] matched_substrings { get; set; }
        public string place_id { get; set; }
        public string reference { get; set; }
        public StructuredFormatting structured_formatting { get; set; }
        public Terms[] terms { get; set; }
        public string[] types { get; set; }
    }

    public class StructuredFormatting
    {
        public string main_text { get; set; }
        public MatchedSubstrings[] main_text_matched_substrings { get; set; }
        public string secondary_text { get; set; }
    }

    public class MatchedSubstrings
    {
        /// <summary>
        /// Marks a matched span by its start and size. For example, offset 0 and length 3 cover the
        /// first three characters of the text.
        /// </summary>
        public int length { get; set; }
        public int offset { get; set; }
    }

    public class Terms
    {
        public int offset { get; set; }
        public string value { get; set; }
    }
}
