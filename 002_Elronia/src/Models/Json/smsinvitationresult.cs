/*
 * A count and a response code, both ints.
 */
namespace Elronia.Models.Json
{
	public class smsinvitationresult
	{
		public int count { get; set; }

		public int responsecode { get; set; }
	}
}
