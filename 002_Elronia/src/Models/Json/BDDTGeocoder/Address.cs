namespace Elronia.Models.Json.BDDTGeocoder
{
    /// <summary>
    /// The address parts of a forward geocoding result; none of them is read yet, so the JSON
    /// object is taken whole and its fields are skipped.
    /// </summary>
    public class Address
    {
    }
}
