/*
 * Calls the Google Places web API for address autocomplete and for place details, and deserializes
 * the JSON replies into the models in GoogleResultsData. The API key is kept in a static field
 * shared by all instances, and the constructor loads it if it is still blank. Each instance also
 * keeps its own session token, which it sends with both requests and replaces after each details
 * request. This groups a run of autocomplete calls with the details lookup that ends it.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms.GoogleMaps;
using Newtonsoft.Json;
using Elronia.Managers;
using Xamarin.Forms;

namespace Elronia.Helpers
{
	public class GoogleMapHelper
	{		
		#region Fields

		private static string _googleMapsKey;

		/// <summary>
		/// 0.2 miles; this class does not read it.
		/// </summary>
		public static readonly Distance DEFAULT_RADIUS = Distance.FromMiles(0.2);

		private const string ApiBaseAddress = "https://maps.googleapis.com/maps/";
		#endregion

		#region Fields

		private string _sessionToken;

		#endregion

		#region Methods

		/// <summary>
		/// A GUID without dashes, which is 32 hex characters.
		/// </summary>
		public void GenerateNewSessionToken()
		{
			_sessionToken = Guid.NewGuid().ToString().Replace("-", "");
		}

		/// <summary>
		/// A new client is made for each request and disposed by the caller's using block. The base
		/// address ends in "/" and the request paths do not begin with one, so they resolve to
		/// ".../maps/api/place/...".
		/// </summary>
		private HttpClient CreateClient()
		{
			var httpClient = new HttpClient()
			{
                BaseAddress = new Uri(ApiBaseAddress)
            };

            httpClient.DefaultRequestHeaders.Accept.Clear();
			httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			return httpClient;
		}
		#endregion

		public static void Initialize()
        {
            _googleMapsKey = Strings.Instance.GoogleMapApiKey;
        }

		public GoogleMapHelper()
		{
			GenerateNewSessionToken();

			if (String.IsNullOrWhiteSpace(_googleMapsKey))
			{
				Initialize();
			}
		}
        
		/// <summary>
		/// Returns null when the HTTP status is not a success, when the body is blank, or when the
		/// body is the literal "ERROR". This method has no try/catch, so network and JSON errors
		/// reach the caller.
		/// </summary>
		public async Task<GooglePlaceAutoCompleteResult> GetPlaces(string text)
		{
			GooglePlaceAutoCompleteResult results = null;

            using (var httpClient = CreateClient())
			{
                var url = $"api/place/autocomplete/json?input={Uri.EscapeDataString(text)}&key={_googleMapsKey}&sessiontoken={_sessionToken}";
				var httpResponse = await httpClient.GetAsync(url);
				if (httpResponse.IsSuccessStatusCode)
				{
					var ret = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
					if (!String.IsNullOrWhiteSpace(ret) && ret != "ERROR")
					{
						results = JsonConvert.DeserializeObject<GooglePlaceAutoCompleteResult>(ret);
					}
				}
			}

            return results;
		}

		public async Task<GooglePlace> GetPlaceDetails(string placeId)
        {
            GooglePlace result = null;

            try
			{
                using (var httpClient = CreateClient())
                {
                    var url = $"api/place/details/json?placeid={Uri.EscapeUriString(placeId)}&key={_googleMapsKey}&sessiontoken={_sessionToken}";
                    var httpResponse = await httpClient.GetAsync(url);
					if (httpResponse.IsSuccessStatusCode)
					{
						var ret = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
						if (!String.IsNullOrWhiteSpace(ret) && ret != "ERROR")
						{
                            result = JsonConvert.DeserializeObject<GooglePlace>(ret);
						}
                    }
				}

                // The token is renewed even when the details request returned an unsuccessful
                // status, but not when an exception skips this line.
                GenerateNewSessionToken();
			}
			catch (Exception e)
			{
                LogManager.Instance.Log("GoogleMapHelper - GetPlaceDetails ERROR: " + e.ToString());
			}
			
			return result;
		}
	}   
}
