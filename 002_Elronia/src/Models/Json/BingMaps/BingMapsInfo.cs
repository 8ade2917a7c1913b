/*
 * Map parameters in JSON shape: an apikey and phone, map type and layer, centre lat and lon, zoom,
 * width and height, format, a pushpin list and an int metadata value.
 */
using System.Collections.Generic;
namespace Elronia.Models.Json.BingMaps
{
	public class BingMapsInfo
	{
		public string apikey { get; set; }

		public string phone { get; set; }

		public string maptype { get; set; }

		public string maplayer { get; set; }

		public double lat { get; set; }

		public double lon { get; set; }

		public int zoom { get; set; }

		public int width { get; set; }

		public int height { get; set; }

		public string format { get; set; }

		public List<BingMapsPushPin> pushpin { get; set; }

		public int metadata { get; set; }
	}
}
