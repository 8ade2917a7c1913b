/*
 * Json.NET models for Google Places responses. GooglePlace and its nested types match a place
 * details reply, and GooglePlaceAutoCompleteResult with its predictions matches an autocomplete
 * reply. Each JsonProperty maps a snake_case JSON field onto a PascalCase property.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Elronia.Helpers
{
    /// <summary>
    /// The details reply wraps the place in a top-level "result" object, so this wrapper is what
    /// GetPlaceDetails deserializes.
    /// </summary>
    public class GooglePlace
    {
        [JsonProperty("result")]
        public GooglePlaceResult Result { get; set; }
    }

    public class GooglePlaceResult
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("geometry")]
        public GooglePlaceGeometry Geometry { get; set; }

        [JsonProperty("formatted_address")]
        public string FormattedAddress { get; set; }

        [JsonProperty("international_phone_number")]
        public string InternationalPhoneNumber { get; set; }

        [JsonProperty("icon")]
        public string Icon { get; set; }

        [JsonProperty("place_id")]
        public string PlaceID { get; set; }

        [JsonProperty("url")]
        public string URL { get; set; }

        [JsonProperty("website")]
        public string Website { get; set; }

        /// <summary>
        /// A value type, so it reads 0 when the reply has no rating.
        /// </summary>
        [JsonProperty("rating")]
        public double Rating { get; set; }
    }

    public class GooglePlaceGeometry
    {
        [JsonProperty("location")]
        public GooglePlaceGeometryLocation Location { get; set; } // found location
    }

    /// <summary>
    /// Google sends the longitude as "lng", which is mapped to Longitude here.
    /// </summary>
    public class GooglePlaceGeometryLocation
    {
        [JsonProperty("lat")]
        public double Latitude { get; set; }

        [JsonProperty("lng")]
        public double Longitude { get; set; }
    }

    public class GooglePlaceAutoCompletePrediction
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("place_id")]
        public string PlaceId { get; set; }

        [JsonProperty("reference")]
        public string Reference { get; set; }

        [JsonProperty("structured_formatting")]
        public StructuredFormatting StructuredFormatting { get; set; }
    }

    public class StructuredFormatting
    {
        [JsonProperty("main_text")]
        public string MainText { get; set; }

        [JsonProperty("secondary_text")]
        public string SecondaryText { get; set; }
    }

    /// <summary>
    /// Status holds the API's status string unchanged. Predictions come from the "predictions"
    /// array.
    /// </summary>
    public class GooglePlaceAutoCompleteResult
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("predictions")]
        public List<GooglePlaceAutoCompletePrediction> AutoCompletePlaces { get; set; }
    }
}
