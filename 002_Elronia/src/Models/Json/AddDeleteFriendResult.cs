/*
 * A plain data shape: an integer code, a msg string and an integer count.
 */
namespace Elronia.Models.Json
{
    public class AddDeleteFriendResult
    {
        public int code { get; set; }
        public string msg { get; set; }
        public int count { get; set; }
    }
}
