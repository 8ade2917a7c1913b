/*
 * Wraps an untyped result; ToString forwards to it, so it throws if the result is null.
 */
namespace Elronia.Models.Json
{
    public class GetMyJoinOrCreatRoom_Result
    {
        public object GetMyJoinOrCreatRoomResult { get; set; }

        public override string ToString()
        {
            return GetMyJoinOrCreatRoomResult.ToString();
        }
    }
}
