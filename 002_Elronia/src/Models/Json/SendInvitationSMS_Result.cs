/*
 * Wraps an untyped SendInvitationSMSResult value.
 */
namespace Elronia.Models.Json
{
	public class SendInvitationSMS_Result
	{
		public object SendInvitationSMSResult { get; set; }
	}
}
