/*
 * Wraps one untyped CheckCodeResult object, and ToString returns that object's own text.
 */
namespace Elronia.Models.Json
{
	public class CheckCode_Result
	{
		public object CheckCodeResult { get; set; }

		public override string ToString()
		{
			return CheckCodeResult.ToString();
		}
	}
}
