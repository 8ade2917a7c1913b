/*
 * Chooses a map provider for the current platform and user, and gathers nearby place names around
 * a coordinate. Three selectors return a MapType based on three inputs: Device.RuntimePlatform,
 * whether App.User.JidBare starts with "86", and Settings.ForceUseGoogleMapsApiFor86.
 * GetAllPossibleCurrentLocationInformation takes such a MapType and routes to a Baidu, Google or
 * Xamarin.Essentials lookup. Each lookup queries the given point, then a small grid of offset
 * points, and keeps only names it has not seen before. Every method except GetBaiduMapHtml catches
 * its own exceptions, logs them and returns a fallback instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Models.Json;

using Xamarin.Forms.GoogleMaps;

using Xamarin.Essentials;
using Xamarin.Forms;

using MapType = Elronia.Models.MapType;
using Location = Xamarin.Essentials.Location;

namespace Elronia.Helpers
{
    /// <summary>
    /// All members are static, so the class keeps no data between calls.
    /// </summary>
    public class MapsHelper
    {
        /// <summary>
        /// Picks the provider for the main map view. On Android and iOS, a JidBare starting with
        /// "86" gives Baidu unless ForceUseGoogleMapsApiFor86 is set; every other user gets Google.
        /// UWP returns Bing, and any other platform returns Default.
        /// </summary>
        public static MapType GetMapViewToShow()
        {
            try
            {
                switch (Device.RuntimePlatform)
                {
                    case "Android":
                        // The prefix test throws if App.User or JidBare is null, and that
                        // exception lands in the catch below, which yields Google.
                        if (App.User.JidBare.StartsWith("86"))
                        {
                            if (Settings.ForceUseGoogleMapsApiFor86)
                            {
                                return MapType.Google;
                            }
                            else
                            {
                                return MapType.Baidu;
                            }
                        }
                        else
                        {
                            return MapType.Google;
                        }
                    case "iOS":
                        if (App.User.JidBare.StartsWith("86"))
                        {
                            if (Settings.ForceUseGoogleMapsApiFor86)
                            {
                                return MapType.Google;
                            }
                            else
                            {
                                return MapType.Baidu;
                            }
                        }
                        else
                        {
                            return MapType.Google;
                        }
                    case "UWP":
                        return MapType.Bing;
                    default:
                        return MapType.Default;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("MapsHelper - GetMapViewToShow ERROR: " + ex.ToString());
                // Google is the fallback whenever anything above throws.
                return MapType.Google;
            }
        }

        /// <summary>
        /// Makes the same decision as GetMapViewToShow, but for chat messages. The "86" case yields
        /// BaiduWeb instead of Baidu, and platforms other than Android, iOS and UWP get Bing
        /// instead of Default.
        /// </summary>
        public static MapType GetMapViewForChatMessage()
        {
            try
            {
                switch (Device.RuntimePlatform)
                {
                    case "Android":
                        if (App.User.JidBare.StartsWith("86"))
                        {
                            if (Settings.ForceUseGoogleMapsApiFor86)
                            {
                                return MapType.Google;
                            }
                            else
                            {
                                return MapType.BaiduWeb;
                            }
                        }
                        else
                        {
                            return MapType.Google;
                        }
                    case "iOS":
                        if (App.User.JidBare.StartsWith("86"))
                        {
                            if (Settings.ForceUseGoogleMapsApiFor86)
                            {
                                return MapType.Google;
                            }
                            else
                            {
                                return MapType.BaiduWeb;
                            }
                        }
                        else
                        {
                            return MapType.Google;
                        }
                    case "UWP":
                        return MapType.Bing;
                    default:
                        return MapType.Bing;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("MapsHelper - GetMapViewForChatMessage ERROR: " + ex.ToString());
                return MapType.Google;
            }
        }

        /// <summary>
        /// Chooses the provider for API lookups. Unlike the two view selectors, every platform, UWP
        /// and unknown ones included, applies the same rule: Baidu for a JidBare starting with "86"
        /// without the force setting, otherwise Google.
        /// </summary>
        public static MapType GetMapAPIToUse()
        {
            try
            {
                switch (Device.RuntimePlatform)
                {
                    case "Android":
                        if (App.User.JidBare.StartsWith("86"))
                        {
                            if (Settings.ForceUseGoogleMapsApiFor86)
                            {
                                return MapType.Google;
                            }
                            else
                            {
                                return MapType.Baidu;
                            }
                        }
                        else
                        {
                            return MapType.Google;
                        }
                    case "iOS":
                        if (App.User.JidBare.StartsWith("86"))
                        {
                            if (Settings.ForceUseGoogleMapsApiFor86)
                            {
                                return MapType.Google;
                            }
                            else
                            {
                                return MapType.Baidu;
                            }
                        }
                        else
                        {
                            return MapType.Google;
                        }
                    case "UWP":
                        if (App.User.JidBare.StartsWith("86"))
                        {
                            if (Settings.ForceUseGoogleMapsApiFor86)
                            {
                                return MapType.Google;
                            }
                            else
                            {
                                return MapType.Baidu;
                            }
                        }
                        else
                        {
                            return MapType.Google;
                        }
                    default:
                        if (App.User.JidBare.StartsWith("86"))
                        {
                            if (Settings.ForceUseGoogleMapsApiFor86)
                            {
                                return MapType.Google;
                            }
                            else
                            {
                                return MapType.Baidu;
                            }
                        }
                        else
                        {
                            return MapType.Google;
                        }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("MapsHelper - GetMapAPIToUse ERROR: " + ex.ToString());
                return MapType.Google;
            }
        }

        /// <summary>
        /// Builds a self-contained HTML page that renders a Baidu map inside a web view.
        /// string.Format puts lon in {0} and lat in {1}, because the page builds its point
        /// longitude first; {2} takes the zoom level and {3} the API key from Strings. Every
        /// literal brace in the CSS and JavaScript is doubled so Format leaves it alone.
        /// </summary>
        public static string GetBaiduMapHtml(double lat, double lon, int zoomLevel)
        {
            // The last script tag loads the Baidu library with initializeMap as its callback, so
            // the map is built only once that library is ready. initializeMap centres on the raw
            // point and asks the conversion service for a translated point; translateCallback then
            // drops a marker on that point and re-centres the map there.
            return string.Format(@"<!DOCTYPE html>
<html>
<head>
	<meta http-equiv=""Content-Type"" content=""text/html; charset=utf-8"" />
	<meta name=""viewport"" content=""initial-scale=1.0, user-scalable=no"" />
	<style type=""text/css"">
	body, html,#allmap {{background-color: #9FD7FC;width: 100%;height: 100%;overflow: hidden;margin:0;font-family:""微软雅黑"";}}
	</style>
	<title>百度地图</title>
</head>
<body>
	<div id=""allmap""></div>
</body>
</html>
<script type=""text/javascript"">
    // https://titanwolf.org/Network/Articles/Article?AID=5eb1d654-9114-4372-8227-9c75e2a41389#gsc.tab=0
	function initializeMap() {{
		(function(){{
			function load_script(xyUrl, callback){{
				var head = document.getElementsByTagName('head')[0];
				var script = document.createElement('script');
				script.type = 'text/javascript';
				script.src = xyUrl;
				script.onload = script.onreadystatechange = function(){{
					if((!this.readyState || this.readyState === ""loaded"" || this.readyState === ""complete"")){{
						callback && callback();
						script.onload = script.onreadystatechange = null;
						if ( head && script.parentNode ) {{
							head.removeChild( script );
						}}
					}}
				}};
				head.insertBefore( script, head.firstChild );
			}}
			function translate(point,type,callback){{
				var callbackName = 'cbk_' + Math.round(Math.random() * 10000);
				var xyUrl = ""http://api.map.baidu.com/ag/coord/convert?from=""+ type + ""&to=4&x="" + point.lng + ""&y="" + point.lat + ""&callback=BMap.Convertor."" + callbackName;
				load_script(xyUrl);
				BMap.Convertor[callbackName] = function(xyResult){{
					delete BMap.Convertor[callbackName];
					var point = new BMap.Point(xyResult.x, xyResult.y);
					callback && callback(point);
				}}
			}}

			window.BMap = window.BMap || {{}};
			BMap.Convertor = {{}};
			BMap.Convertor.translate = translate;
		}})();
	
		var map = new BMap.Map(""allmap"");
		var gpsPoint = new BMap.Point({0}, {1});
		map.centerAndZoom(gpsPoint, {2});
		map.addControl(new BMap.MapTypeControl({{
			mapTypes:[
				BMAP_NORMAL_MAP,
				BMAP_HYBRID_MAP
			]}}));
		map.enableScrollWheelZoom(true);
		
		translateCallback = function (point) {{
			var marker = new BMap.Marker(point);
			map.addOverlay(marker);
			map.setCenter(point);
		}};
		
		BMap.Convertor.translate(gpsPoint, 2, translateCallback);
	}}
</script>
<script type=""text/javascript"" src=""http://api.map.baidu.com/api?v=2.0&ak={3}&callback=initializeMap""></script>", lon, lat, zoomLevel, Strings.Instance.BaiduMapApiKey);
        }

        /// <summary>
        /// Dispatches to the lookup that matches mapType. Apple, Bing and OpenStreetMap leave the
        /// list empty, so for example Bing returns an empty list without any network call. Any
        /// value not listed, BaiduWeb included, falls through to the Xamarin.Essentials default
        /// provider.
        /// </summary>
        public static async Task<List<LocationSearchResult>> GetAllPossibleCurrentLocationInformation(double lat, double lon, MapType mapType)
        {
            // Starts non-null, so callers get an empty list rather than null when a lookup throws.
            List<LocationSearchResult> locations = new List<LocationSearchResult>();

            try
            {
                switch (mapType)
                {
                    case MapType.Baidu:
                        locations = await GetBaiduMapsNearbyLocations(lat, lon);
                        break;
                    case MapType.Google:
                        locations = await GetGoogleMapsNearbyLocations(lat, lon);
                        break;
                    case MapType.Apple:
                    case MapType.Bing:
                    case MapType.OpenStreetMap:
                        break;
                    case MapType.Default:
                    default:
                        locations = await GetDefaultProviderNearbyLocations(lat, lon);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("MapsHelper - GetCurrentLocationInformation ERROR: " + ex.ToString());
            }

            return locations;
        }

        /// <summary>
        /// Uses Xamarin.Essentials reverse geocoding on the point and on a square of neighbouring
        /// points around it. Each neighbour call is awaited before the next one starts, so the
        /// number of calls sets the running time.
        /// </summary>
        public static async Task<List<LocationSearchResult>> GetDefaultProviderNearbyLocations(double lat, double lon)
        {
            List<LocationSearchResult> locations = new List<LocationSearchResult>();

            try
            {
                var mapType = MapType.Default;

                var placemarks = await Geocoding.GetPlacemarksAsync(new Location(lat, lon));
                var placemark = placemarks?.FirstOrDefault();

                // Only the first placemark is used, and CleanGoogleMapsLocality shortens its
                // Locality. A missing placemark or locality gives an empty string.
                var locality = CleanGoogleMapsLocality(placemark?.Locality);

                // Without the Android override, -2..2 on each axis gives 5 x 5 = 25 cells, or 24
                // once the centre is skipped; Android narrows this to -1..1, giving 8 neighbours.
                // Each step is 0.00015 degrees, so with lat 10.0 and i = -2 the probe sits at
                // 9.9997.
                var min = -2;
                var max = 2;
                var distanceDiff = 0.00015;

                if (Device.RuntimePlatform == "Android")
                {
                    min = -1;
                    max = 1;
                    distanceDiff = 0.00015;
                }

                // The centre result needs no duplicate check because the list is empty at this
                // point. Its text may be empty if the placemark has no locality.
                if (placemark != null)
                {
                    locations.Add(new LocationSearchResult(locality, new Point(lat, lon), true, mapType));
                }

                for (int i = min; i <= max; i++)
                {
                    for (int j = min; j <= max; j++)
                    {
                        // The centre was already queried above, so the loop skips it.
                        if (i == 0 && j == 0)
                        {
                            continue;
                        }

                        var tempLat = lat + (i * distanceDiff);
                        var tempLng = lon + (j * distanceDiff);

                        var placemarks_temp = await Geocoding.GetPlacemarksAsync(new Location(tempLat, tempLng));
                        var placemark_temp = placemarks_temp?.FirstOrDefault();

                        var locality_temp = CleanGoogleMapsLocality(placemark_temp?.Locality);

                        // A neighbour is kept only if its cleaned locality differs from every
                        // description already stored. A town seen at many probes therefore appears
                        // once, at the first probe that returned it.
                        if (placemark_temp != null && locations.Where(s => s.Description.Equals(locality_temp)).Count() == 0)
                        {
                            locations.Add(new LocationSearchResult(locality_temp, new Point(tempLat, tempLng), true, mapType));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure partway through the grid still returns whatever was collected before
                // it.
                LogManager.Instance.Log("MapsHelper - GetDefaultProviderNearbyLocations ERROR: " + ex.ToString());
            }

            return locations;
        }

        /// <summary>
        /// Baidu version of the same search. It makes one BaiduMapsHelper.QueryByGPS call on the
        /// point, then 8 more on a 3 x 3 grid with steps of 0.0002 degrees. Results are compared
        /// and stored by formatted_address.
        /// </summary>
        private static async Task<List<LocationSearchResult>> GetBaiduMapsNearbyLocations(double lat, double lon)
        {
            List<LocationSearchResult> locations = new List<LocationSearchResult>();

            try
            {
                var mapType = MapType.Baidu;

                var min = -1;
                var max = 1;
                var distanceDiff = 0.0002;

                var baiduResult = await BaiduMapsHelper.QueryByGPS(lat, lon);
                if (baiduResult != null)
                {
                    // The centre address is stored first, so a neighbour that returns the same
                    // address is dropped below.
                    locations.Add(new LocationSearchResult(baiduResult.formatted_address, new Point(lat, lon), true, mapType));
                }

                for (int i = min; i <= max; i++)
                {
                    for (int j = min; j <= max; j++)
                    {
                        if (i == 0 && j == 0)
                        {
                            continue;
                        }

                        var tempLat = lat + (i * distanceDiff);
                        var tempLng = lon + (j * distanceDiff);

                        baiduResult = await BaiduMapsHelper.QueryByGPS(tempLat, tempLng);
                        // Count forces the Where to run at once, so the filter sees the
                        // baiduResult returned by this iteration's query.
                        if (baiduResult != null && locations.Where(s => s.Description.Equals(baiduResult.formatted_address)).Count() == 0)
                        {
                            locations.Add(new LocationSearchResult(baiduResult.formatted_address, new Point(tempLat, tempLng), true, mapType));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("MapsHelper - GetBaiduMapsNearbyLocations ERROR: " + ex.ToString());
            }

            return locations;
        }

        /// <summary>
        /// Google version: the Xamarin.Forms.GoogleMaps Geocoder returns several address strings
        /// per position, and every non-blank one is kept. The grid matches the default provider, 24
        /// neighbours or 8 on Android, and a single Geocoder instance serves every call.
        /// </summary>
        private static async Task<List<LocationSearchResult>> GetGoogleMapsNearbyLocations(double lat, double lon)
        {
            List<LocationSearchResult> locations = new List<LocationSearchResult>();

            try
            {
                var mapType = MapType.Google;

                var geoCoder = new Geocoder();
                var addresses = await geoCoder.GetAddressesForPositionAsync(new Position(lat, lon));

                var min = -2;
                var max = 2;
                var distanceDiff = 0.00015;

                if (Device.RuntimePlatform == "Android")
                {
                    min = -1;
                    max = 1;
                    distanceDiff = 0.00015;
                }

                // Centre addresses are added without a duplicate check; the check applies only to
                // the neighbour addresses below.
                for (var count = 0; count < addresses.Count(); count++)
                {
                    var address = CleanGoogleMapsLocality(addresses.ElementAt(count));
                    // Entries that are blank, including those that become blank after cleaning,
                    // are skipped. For example, on Android "\nCity" cleans to an empty string and
                    // is dropped.
                    if (string.IsNullOrWhiteSpace(address))
                    {
                        continue;
                    }
                    locations.Add(new LocationSearchResult(address, new Point(lat, lon), true, mapType));
                }

                for (int i = min; i <= max; i++)
                {
                    for (int j = min; j <= max; j++)
                    {
                        if (i == 0 && j == 0)
                        {
                            continue;
                        }

                        var tempLat = lat + (i * distanceDiff);
                        var tempLng = lon + (j * distanceDiff);

                        var position = new Position(tempLat, tempLng);
                        var tempAddresses = await geoCoder.GetAddressesForPositionAsync(position);
                        for (int count = 0; count < tempAddresses.Count(); count++)
                        {
                            var tempAddress = CleanGoogleMapsLocality(tempAddresses.ElementAt(count));
                            if (string.IsNullOrWhiteSpace(tempAddress))
                            {
                                continue;
                            }
                            // Each neighbour address is compared with everything gathered so far,
                            // including earlier addresses from the same position.
                            if (locations.Where(s => s.Description.Equals(tempAddress)).Count() == 0)
                            {
                                locations.Add(new LocationSearchResult(tempAddress, new Point(tempLat, tempLng), true, mapType));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("MapsHelper - GetGoogleMapsNearbyLocations ERROR: " + ex.ToString());
            }

            return locations;
        }

        /// <summary>
        /// Shortens a place string for display. Null or whitespace becomes an empty string. On
        /// Android only the text before the first line break is kept, so "Main St\nCity" becomes
        /// "Main St"; other platforms return the text unchanged.
        /// </summary>
        private static string CleanGoogleMapsLocality(string locality)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(locality))
                {
                    return string.Empty;
                }

                if (Device.RuntimePlatform == "Android")
                {
                    var data = locality.Split('\n');
                    if (data.Length == 0)
                    {
                        return locality;
                    }
                    return data[0];
                }
                else
                {
                    return locality;
                }
            }
            catch (Exception ex)
            {
                // This handler logs only ex.Message and returns the input unchanged.
                LogManager.Instance.Log("MapsHelper - CleanGoogleMapsLocality ERROR: " + ex.Message);
                return locality;
            }
        }
    }
}
