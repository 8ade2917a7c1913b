/*
 * Holds one location choice for the location picker, together with the map provider it came from.
 * Each constructor sets every property, leaving the ones it does not take as null. Coordinates,
 * Google place data and Bing or Baidu data can all be filled in later through the setters.
 */
using System;
using Xamarin.Forms;
using Elronia.Models;

namespace Elronia.Helpers
{
    public class LocationSearchResult
    {
        public string Description { get; set; }
        /// <summary>
        /// Nullable, so null means the coordinates are not yet known, for example a Google result
        /// that has only a place id.
        /// </summary>
        public Point? Point { get; set; }
        public string GooglePlaceId { get; set; }
        public bool IsLiveLocation { get; set; }

        public GooglePlace GooglePlaceInfo { get; set; }
        /// <summary>
        /// Typed as object, so code that reads these must cast them to the provider's own result
        /// type.
        /// </summary>
        public object BingInfo { get; set; }
        public object BaiduInfo { get; set; }
        public MapType Type { get; set; }

        public LocationSearchResult(string description, bool isLiveLocation, MapType type)
        {
            Description = description;
            Point = null;
            IsLiveLocation = isLiveLocation;
            GooglePlaceId = null;
            GooglePlaceInfo = null;
            BingInfo = null;
            BaiduInfo = null;
            Type = type;
        }

        public LocationSearchResult(string description, Point point, bool isLiveLocation, MapType type)
        {
            Description = description;
            Point = point;
            IsLiveLocation = isLiveLocation;
            GooglePlaceId = null;
            GooglePlaceInfo = null;
            BingInfo = null;
            BaiduInfo = null;
            Type = type;
        }

        /// <summary>
        /// Always sets the type to Google, because a Google place id only makes sense with that
        /// provider.
        /// </summary>
        public LocationSearchResult(string description, string googlePlaceId, bool isLiveLocation)
        {
            Description = description;
            Point = null;
            IsLiveLocation = isLiveLocation;
            GooglePlaceId = googlePlaceId;
            GooglePlaceInfo = null;
            BingInfo = null;
            BaiduInfo = null;
            Type = MapType.Google;
        }
    }
}
