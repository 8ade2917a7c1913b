/*
 * Wraps faceurl and state; ToString returns the inner type's name, or throws if the inner object
 * is null.
 */
namespace Elronia.Models.Json
{
    public class GetRoomFaceurl_Result
    {
        public GetRoomFaceurlResult GetRoomFaceurlResult { get; set; }

        public override string ToString()
        {
            return this.GetRoomFaceurlResult.ToString();
        }
    }

    public class GetRoomFaceurlResult
    {
        public string faceurl { get; set; }
        public string state { get; set; }
    }
}
