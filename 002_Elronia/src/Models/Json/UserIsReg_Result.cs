/*
 * Holds the UserIsRegResult reply as a single string.
 */
namespace Elronia.Models.Json
{
	public class UserIsReg_Result
	{
		public string UserIsRegResult { get; set; }
	}
}
