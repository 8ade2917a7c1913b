using Elronia.Models.EmailModels;

namespace Elronia.ViewModels.EmailViewModels
{
    /// <summary>
    /// The e-mail session state shared by the e-mail pages, managers and services: the mailbox and
    /// folder on screen, the address whose credentials are looked up, and the flags that keep the
    /// new-mail downloads and the one-time clean-up from running twice.
    /// </summary>
    public static class CredentialViewModel
    {
        public enum OperationSendEmail
        {
            Write,
            Reply,
            Forward
        }

        public static MailBoxUser CurrentMailBoxUser { get; set; }

        public static EmailFolder CurrentFolder { get; set; }

        public static string MailBoxUserAddress { get; set; }

        /// <summary>
        /// Cleared while a new-mail download runs, so that the timer and the pages never download at once.
        /// </summary>
        public static bool ShouldGetNewEmail { get; set; } = true;

        /// <summary>
        /// Cleared by the one-time fix that asks for the local e-mail data to be deleted once.
        /// </summary>
        public static bool IsUpdateEmailFinshed { get; set; } = true;

        public static bool NeedToCheckCurrent { get; set; }

        public static bool IsSigning { get; set; }
    }
}
