/*
 * Holds the fields of a user-profile reply. The wrapper stores the result as an untyped object,
 * and its ToString forwards to that object's text, which throws when the object is null.
 */
namespace Vellaren.Models.Json
{
    public class GetUserProfileResult
    {
        public string avatarurl { get; set; }
        public string lastavatarsaveutc { get; set; }
        public string bio { get; set; }
        public string name { get; set; }
        public string email { get; set; }
    }

    public class GetUserProfile_Result
    {
        public object GetUserProfileResult { get; set; }
        public override string ToString()
        {
            return GetUserProfileResult.ToString();
        }
    }
}
