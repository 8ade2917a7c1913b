/*
 * Wraps an untyped InviteBySmsResult value.
 */
namespace Elronia.Models.Json
{
	public class InviteBySms_Result
	{
		public object InviteBySmsResult { get; set; }
	}
}
