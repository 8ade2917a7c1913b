/*
 * A code and message result, and a wrapper that holds it under SendFeedbackResult.
 */
namespace Elronia.Models.Json
{
    public class FeedbackResult
    {
        public int code { get; set; }
        public string msg { get; set; }
    }

    public class FeedbackResponse
    {
        public FeedbackResult SendFeedbackResult { get; set; }
    }
}
