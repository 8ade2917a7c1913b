/*
 * Wraps one untyped result object; ToString forwards to it, so a null result makes ToString throw.
 */
namespace Elronia.Models.Json
{
    public class AllowLogin_Result
    {
        public object AllowUWPLoginResult { get; set; }

        public override string ToString()
        {
            return AllowUWPLoginResult.ToString();
        }
    }
}
