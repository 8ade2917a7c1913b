/*
 * A contact's account, name, avatar URL and local avatar file path.
 */
namespace Elronia.Models.Json.NSUserDefaults
{
	public class Contact
	{
		public string Account { get; set; }

		public string Name { get; set; }

		public string AvatarUrl { get; set; }

		public string AvatarFilePath { get; set; }
	}
}
