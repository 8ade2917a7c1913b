/*
 * Wraps a BingMapsResult under the GetBingMapsImageResult key.
 */
namespace Elronia.Models.Json.BingMaps
{
	public class Result
	{
		public BingMapsResult GetBingMapsImageResult { get; set; }
	}
}
