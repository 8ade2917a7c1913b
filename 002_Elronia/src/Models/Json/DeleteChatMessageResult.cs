/*
 * Reply code, message and the number of deleted files.
 */
namespace Elronia.Models.Json
{
	public class DeleteChatMessageResult
	{
		public int code { get; set; }

		public string msg { get; set; }

		public int deletedfilecount { get; set; }
	}
}
