/*
 * A settable holder for one string, ActiveUserResult, with an empty constructor.
 */
namespace Elronia.Models.Json
{
	public class ActiveUser_Result
	{
		public ActiveUser_Result()
		{
		}

		public string ActiveUserResult { get; set; }
	}
}
