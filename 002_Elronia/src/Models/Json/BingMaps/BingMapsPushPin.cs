/*
 * One pin with lat, lon, an int style and a label.
 */
namespace Elronia.Models.Json.BingMaps
{
	public class BingMapsPushPin
	{
		public double lat { get; set; }
		public double lon { get; set; }
		public int style { get; set; }
		public string label { get; set; }
	}
}
