/*
 * Pairs a bare Jid with a mobile number string.
 */
namespace Elronia.Models.Json
{
	public class ElroNiaContactJson
	{
		public string bareJid { get; set; }

		public string mobile { get; set; }
	}
}
