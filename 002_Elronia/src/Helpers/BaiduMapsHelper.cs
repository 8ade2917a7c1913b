/*
 * Looks up addresses and places for coordinates or text, either through the platform geocoder or
 * by calling the Baidu Maps web API over HTTP. The Baidu calls share one static HttpClient that is
 * created on first use with a 15-second timeout. Each Baidu call cancels whatever request is still
 * pending on that client before sending its own, so overlapping calls leave only the newest one
 * running. Every public method catches and logs its exceptions and returns null instead, so
 * callers must treat null as "no result", whether the cause was a network error, a cancellation, a
 * non-success HTTP status or a nonzero Baidu status.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Linq;
using Xamarin.Essentials;
using Elronia.Models.Json;
using BDDTPlaceSearch = Elronia.Models.Json.BDDTPlaceSearch;
using BDDTPlaceSuggestion = Elronia.Models.Json.BDDTPlaceSuggestion;
using BDDTReverseGeocoder = Elronia.Models.Json.BDDTReverseGeocoder;
using BDDTReverseGeocoding = Elronia.Models.Json.BDDTReverseGeocoding;
using Elronia.Managers;

namespace Elronia.Helpers
{
    public class BaiduMapsHelper
    {
        private BaiduMapsHelper() { }
        /// <summary>
        /// Shared by all Baidu calls and created lazily by SetupHttpClient, so an in-flight request
        /// from one method can be cancelled by another.
        /// </summary>
        private static HttpClient _httpClient = null;
        private static string _baseAddress = "https://api.map.baidu.com";
        private static int _clientTimeoutSeconds = 15;

        /// <summary>
        /// Uses the platform geocoder, not the Baidu API. It returns the first placemark, or null
        /// when the list is null or empty or the lookup throws.
        /// </summary>
        public static async Task<Placemark> GetAddressByGPSAsync(double lat, double lon)
        {
            Placemark result = null;

            try
            {
                var placemarks = await Geocoding.GetPlacemarksAsync(lat, lon);
                result = placemarks?.FirstOrDefault();
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("BaiduMapsHelper - GetAddressByGPSAsync ERROR: " + e.ToString());
            }

            return result;
        }

        /// <summary>
        /// Returns the geocoder's full placemark sequence, or null if the lookup throws.
        /// </summary>
        public static async Task<System.Collections.Generic.IEnumerable<Placemark>> GetAddressesByGPSAsync(double lat, double lon)
        {
            System.Collections.Generic.IEnumerable<Placemark> placemarks = null;

            try
            {
                placemarks = await Geocoding.GetPlacemarksAsync(lat, lon);

            }
            catch (Exception e)
            {
                LogManager.Instance.Log("BaiduMapsHelper - GetAddressesByGPSAsync ERROR: " + e.ToString());
            }

            return placemarks;
        }

        /// <summary>
        /// Reverse-geocodes through Baidu and returns the parsed result only when the HTTP status
        /// is a success and the body's status field is 0.
        /// </summary>
        public static async Task<BDDTReverseGeocoding.Result> QueryByGPS(double lat, double lon)
        {
            BDDTReverseGeocoding.Result baiduMapsResult = null;
            try
            {
                if (_httpClient == null)
                {
                    SetupHttpClient();
                }

                // Any earlier request still running on the shared client is cancelled here and
                // surfaces in its own caller as an exception that is logged and turned into null.
                _httpClient.CancelPendingRequests();
                // Latitude comes before longitude in the location parameter. The doubles are
                // formatted with the invariant culture.
                var request = string.Format(CultureInfo.InvariantCulture, "/geocoder/v2/?ak={0}&location={1},{2}&output=json&pois=1",
                                            Strings.Instance.BaiduMapApiKey, lat, lon);
                var httpResponse = await _httpClient.GetAsync(new Uri(_baseAddress + request));
                var responseContent = await httpResponse.Content.ReadAsStringAsync();
                // If the body deserializes to null, reading status throws, and the catch returns
                // null.
                var parsedResponse = JsonConvert.DeserializeObject<BDDTReverseGeocoder.Response>(responseContent);
                if (httpResponse.IsSuccessStatusCode && parsedResponse.status == 0)
                {
                    baiduMapsResult = parsedResponse.result;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("BaiduMapsHelper - QueryByGPS ERROR: " + e.ToString());
            }
            
            return baiduMapsResult;
        }

        /// <summary>
        /// Passing 0 for both lat and lon means "no location": the query is then sent without a
        /// location bias.
        /// </summary>
        public static async Task<BDDTPlaceSuggestion.Result[]> GetSuggestedAddresses(string addressQuery, double lat = 0, double lon = 0)
        {
            BDDTPlaceSuggestion.Result[] results = null;
            try
            {
                if (_httpClient == null)
                {
                    SetupHttpClient();
                }

                _httpClient.CancelPendingRequests();
                string request = string.Empty;
                // The exact point (0, 0) cannot be used as a real bias location because it is
                // taken as "no location".
                if (lat == 0 && lon == 0)
                {
                    request = string.Format("/place/v2/suggestion?query={0}&region=全国&ret_coordtype={1}&output=json&ak={2}",
                                            Uri.EscapeDataString(addressQuery), "gcj02ll", Strings.Instance.BaiduMapApiKey);
                }
                else
                {
                    // Input coordinates are declared as wgs84ll and results are requested as
                    // gcj02ll; with the invariant culture, lat 31.23 and lon 121.47 give
                    // "location=31.23,121.47" even on a comma-decimal device.
                    request = string.Format(CultureInfo.InvariantCulture, "/place/v2/suggestion?query={0}&region=全国&coord_type={1}&ret_coordtype={2}&location={3},{4}&output=json&ak={5}",
                                            Uri.EscapeDataString(addressQuery), "wgs84ll", "gcj02ll", lat, lon, Strings.Instance.BaiduMapApiKey);
                }
                
                var httpResponse = await _httpClient.GetAsync(new Uri(_baseAddress + request));
                var responseContent = await httpResponse.Content.ReadAsStringAsync();
                var parsedResponse = JsonConvert.DeserializeObject<BDDTPlaceSuggestion.Response>(responseContent);
                if (httpResponse.IsSuccessStatusCode && parsedResponse.status == 0)
                {
                    results = parsedResponse.result;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("BaiduMapsHelper - GetSuggestedAddresses ERROR: " + e.ToString());
            }

            return results;
        }

        /// <summary>
        /// Unlike the other Baidu calls, this returns the whole parsed response without checking
        /// the HTTP or Baidu status, so callers must inspect the status themselves.
        /// </summary>
        public static async Task<BDDTPlaceSearch.Response> QueryByAddress(string address)
        {
            BDDTPlaceSearch.Response baiduMapsResponse = null;
            try
            {
                if (_httpClient == null)
                {
                    SetupHttpClient();
                }

                _httpClient.CancelPendingRequests();
                var request = string.Format("/place/v2/search?query={0}&region=全国&output=json&ak={1}",
                                            Uri.EscapeDataString(address), Strings.Instance.BaiduMapApiKey);
                var httpResponse = await _httpClient.GetAsync(new Uri(_baseAddress + request));
                var responseContent = await httpResponse.Content.ReadAsStringAsync();
                baiduMapsResponse = JsonConvert.DeserializeObject<BDDTPlaceSearch.Response>(responseContent);
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("BaiduMapsHelper - QueryByAddress ERROR: " + e.ToString());
            }
            
            return baiduMapsResponse;
        }
        
        /// <summary>
        /// Only called while the shared client is null. It sets the timeout here because HttpClient
        /// does not allow a timeout change after the first request has been sent.
        /// </summary>
        private static void SetupHttpClient()
        {
            _httpClient = new HttpClient();
            _httpClient.Timeout = TimeSpan.FromSeconds(_clientTimeoutSeconds);
        }
    }
}
