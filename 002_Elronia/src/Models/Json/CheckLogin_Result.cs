/*
 * Wraps one untyped CheckLoginResult object, and ToString returns that object's own text.
 */
namespace Elronia.Models.Json
{
	public class CheckLogin_Result
	{
		public object CheckLoginResult { get; set; }

		public override string ToString()
		{
			return CheckLoginResult.ToString();
		}
	}
}
