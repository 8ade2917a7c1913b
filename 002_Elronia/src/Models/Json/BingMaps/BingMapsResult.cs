/*
 * Reply code, message, map URL and metadata, the metadata held here as a string.
 */
namespace Elronia.Models.Json.BingMaps
{
	public class BingMapsResult
	{
		public int code { get; set; }
		public string msg { get; set; }
		public string mapurl { get; set; }
		public string metadata { get; set; }
	}
}
