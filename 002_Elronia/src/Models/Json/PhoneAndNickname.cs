/*
 * A phone number with a nickname; FriendsResult holds a list of these.
 */
namespace Elronia.Models.Json
{
    public class PhoneAndNickname
    {
        public string phone { get; set; }

        public string nickname { get; set; }
    }
}
