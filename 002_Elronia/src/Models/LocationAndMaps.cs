using Xamarin.Essentials;

namespace Elronia.Models
{
    /// <summary>
    /// Zero is Unknown, so an unset location type reads as unknown.
    /// </summary>
    public enum LocationType
    {
        Unknown = 0,

        Home,

        Work,

        School,

        FrequentlyVisited,

        Other
    }

    /// <summary>
    /// Default leaves the map provider unchosen.
    /// </summary>
    public enum MapType
    {
        Default,

        Apple,

        Baidu,

        Bing,

        Google,

        OpenStreetMap,

        /// <summary>
        /// Baidu through the embedded web page instead of the native map.
        /// </summary>
        BaiduWeb,
    }
}
