/*
 * Invitation request with an apikey, my phone and name, a language string and an array of
 * localuser entries from EvriRiaAppServer.
 */
using EvriRiaAppServer;
namespace Elronia.Models.Json
{
	public class smsinvitation
	{
		public string apikey { get; set; }

		public string myphone { get; set; }

		public string myname { get; set; }

		public localuser[] userarr { get; set; }

		public string language { get; set; }
	}
}
