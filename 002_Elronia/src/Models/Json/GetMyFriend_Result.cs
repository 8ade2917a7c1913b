/*
 * Wraps an untyped GetMyFriendResult value, with no further parsing.
 */
namespace Elronia.Models.Json
{
	public class GetMyFriend_Result
	{
		public object GetMyFriendResult { get; set; }
	}
}
