/*
 * Holds a location as latitude and longtitude doubles, with an address, an isLive flag,
 * GooglePlace details, untyped bingInfo and baiduInfo objects, and a map image URL.
 */
using Elronia.Helpers;

namespace Elronia.Models.Json
{
    public class ChatLocation
    {
        #region Properties

        public double latitude { get; set; }

        public double longtitude { get; set; }

        public string address { get; set; }

        public bool isLive { get; set; }

        public GooglePlace googlePlaceInfo { get; set; }

        public object bingInfo { get; set; }

        public object baiduInfo { get; set; }

        public string mapImageUrl { get; set; }

        #endregion
    }
}
