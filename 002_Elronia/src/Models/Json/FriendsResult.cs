/*
 * A list of PhoneAndNickname friends with a result code and message.
 */
using System.Collections.Generic;
namespace Elronia.Models.Json
{
	public class FriendsResult
	{
		public List<PhoneAndNickname> friends { get; set; }

		public int code { get; set; }

		public string msg { get; set; }
	}
}
