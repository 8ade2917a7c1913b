/*
 * Sends, forwards or replies to an EmailMessage using a username and password, and each call
 * returns a bool for its result.
 */
using Elronia.Models.EmailModels;

namespace Elronia.Interfaces
{
    public interface ISendEmailMessage
    {
        bool SendEmailMessage(EmailMessage message, string username, string password);
        bool ForwardEmailMessage(EmailMessage message, string username, string password);
        bool ReplyEmailMessage(EmailMessage message, string username, string password);
    }
}
