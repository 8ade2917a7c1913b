using EmailUtils = Elronia.Helpers.EmailHelpers.Utils;
using Xunit;

namespace Elronia.Tests
{
    // The mail host table: GetEmailMessage_Droid and SendEmailMessage_Droid connect to the server it gives for the
    // account's address (NetEase over POP3, every other domain over IMAP; SMTP for sending).
    public class EmailServerTableTests
    {
        /// <summary>
        /// The display name and quotes are dropped and the domain is matched case-insensitively.
        /// foxmail.com shares QQ's server, and an unlisted domain gets imap.&lt;domain&gt;.
        /// </summary>
        [Theory]
        [InlineData("tester@corp-mail.example", "imap.corp-mail.example", 993)]
        [InlineData("\"Tom Lee\" <Tom@QQ.com>", "imap.qq.com", 993)]
        [InlineData("li@foxmail.com", "imap.qq.com", 993)]
        [InlineData("li@163.com", "pop.163.com", 995)]
        [InlineData("li@yeah.net", "pop.yeah.net", 995)]
        [InlineData("ann@hotmail.com", "outlook.office365.com", 993)]
        [InlineData("ann@unknown-mail.example", "imap.unknown-mail.example", 993)]
        public void MailIsReadFromTheServerOfTheAddressDomain(string address, string server, int port)
        {
            var emailServer = EmailUtils.Instance.GetEmailServerAndPort(address);

            Assert.Equal(server, emailServer.Server);
            Assert.Equal(port, emailServer.Port);
            // The POP servers must be exactly the domains that IsNesteaseEmail flags, because the
            // two tables are read separately.
            Assert.Equal(server.StartsWith("pop."), EmailUtils.Instance.IsNesteaseEmail(EmailUtils.Instance.GetEmailType(address)));
        }

        [Theory]
        [InlineData("tester@corp-mail.example", "smtp.corp-mail.example", 465)]
        [InlineData("tester@corpmail-hk.example", "smtp.corpmail-hk.example", 465)]
        [InlineData("li@163.com", "smtp.163.com", 465)]
        [InlineData("ann@outlook.com", "smtp-mail.outlook.com", 587)]
        public void MailIsSentThroughTheSmtpServerOfTheAddressDomain(string address, string server, int port)
        {
            var emailServer = EmailUtils.Instance.GetSendEmailServerAndPort(address);

            Assert.Equal(server, emailServer.Server);
            Assert.Equal(port, emailServer.Port);
        }
    }
}
