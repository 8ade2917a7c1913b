/*
 * Carries the same five settable strings: errcode, isactive, mail, password, phone.
 */
namespace Elronia.Models.Json
{
	public class CheckLogin
	{
		public string errcode { get; set; }
		public string isactive { get; set; }
		public string mail { get; set; }
		public string password { get; set; }
		public string phone { get; set; }
	}
}
