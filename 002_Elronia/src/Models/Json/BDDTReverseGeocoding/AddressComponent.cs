namespace Elronia.Models.Json.BDDTReverseGeocoding
{
    /// <summary>
    /// The address parts of a reverse geocoding result; none of them is read yet, so the JSON
    /// object is taken whole and its fields are skipped.
    /// </summary>
    public class AddressComponent
    {
    }
}
