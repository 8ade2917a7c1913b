/*
 * Wraps one untyped CheckByArrResult object, and ToString returns that object's own text.
 */
namespace Elronia.Models.Json
{
    internal class CheckByArr_Result
	{
		public object CheckByArrResult { get; set; }

		public override string ToString()
		{
			return CheckByArrResult.ToString();
		}
	}
}
