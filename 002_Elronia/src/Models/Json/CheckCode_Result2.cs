/*
 * Carries five settable strings: errcode, isactive, mail, password and phone.
 */
namespace Elronia.Models.Json
{
	public class CheckCode_Result2
	{
		public string errcode { get; set; }
		public string isactive { get; set; }
		public string mail { get; set; }
		public string password { get; set; }
		public string phone { get; set; }
	}
}
