/*
 * Plain settable properties pairing a MailBoxUser with a mail name and an IsCurrentMail flag; none
 * of the setters raise a change notification.
 */
using Elronia.Models.EmailModels;


namespace Elronia.ViewModels.EmailViewModels
{
	public class EmailUserViewModel:BaseViewModel
	{
		public MailBoxUser MailBoxUser { get; set; }

		public string MailName { get; set; }

		public bool IsCurrentMail { get; set; }

        public EmailUserViewModel()
        {
        }
	}
}
