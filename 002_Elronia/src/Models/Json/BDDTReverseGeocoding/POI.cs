namespace Elronia.Models.Json.BDDTReverseGeocoding
{
    /// <summary>
    /// A place near a reverse geocoded point; none of its fields is read yet, so the JSON object
    /// is taken whole and its fields are skipped.
    /// </summary>
    public class POI
    {
    }
}
