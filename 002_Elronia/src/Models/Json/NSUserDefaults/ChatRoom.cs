/*
 * One chat room entry: friend account, room name, group flag, avatar URL and last message time as
 * text.
 */
namespace Elronia.Models.Json.NSUserDefaults
{
	public class ChatRoom
	{
		public string FriendAccount { get; set; }

		public string ChatRoomName { get; set; }

		public bool IsGroupChat { get; set; }

		public string AvatarUrl { get; set; }

		public string LastMessageTime { get; set; }
	}
}
