/*
 * An account and password pair, both plain strings.
 */
namespace Elronia.Models.Json.NSUserDefaults
{
	public class User
	{
		public string Account { get; set; }

		public string Password { get; set; }
	}
}
