namespace Elronia.Models
{
    /// <summary>
    /// Result codes of the app API's SendFeedback call; 1 is success, as in its other calls.
    /// </summary>
    public enum AppSendFeedbackResponseTypes
    {
        Success = 1,
    }
}
