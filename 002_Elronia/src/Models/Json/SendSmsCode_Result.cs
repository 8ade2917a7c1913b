/*
 * Holds the SendSmsCodeResult reply as a single string.
 */
namespace Elronia.Models.Json
{
	public class SendSmsCode_Result
	{
		public string SendSmsCodeResult { get; set; }
	}
}
