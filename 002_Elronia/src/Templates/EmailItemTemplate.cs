using Elronia.Models;
using Elronia.Models.Json;

namespace Elronia.Templates
{
    /// <summary>
    /// One row of a subscription e-mail list: the stored chat message that announced the mail
    /// (read flag, time) and the campaign record it carries. From is the campaign's sender.
    /// </summary>
    public class EmailItemTemplate : BaseModel
    {
        ChatMessage _message;
        public ChatMessage Message
        {
            get { return _message; }
            set { _message = value; OnPropertyChanged("Message"); }
        }

        Email_Result _emailResult;
        public Email_Result EmailResult
        {
            get { return _emailResult; }
            set { _emailResult = value; OnPropertyChanged("EmailResult"); OnPropertyChanged("From"); }
        }

        public string From
        {
            get { return _emailResult?.campaign_from; }
        }
    }
}
