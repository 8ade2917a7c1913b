/*
 * A sub-entry of a suggestion with a uid, a name and a display name string.
 */
namespace Elronia.Models.Json.BDDTPlaceSuggestion
{
    public class Child
    {
        public string uid { get; set; }
        public string name { get; set; }
        public string show_name { get; set; }
    }
}
