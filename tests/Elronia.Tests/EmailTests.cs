using System;
using System.IO;
using System.Linq;
using System.Threading;
using Elronia.Data;
using Elronia.Droid.DependencyServices;
using Elronia.Droid.DependencyServices.EmailServices;
using Elronia.Helpers;
using Elronia.Helpers.EmailHelpers;
using Elronia.Interfaces;
using Elronia.Interfaces.EmailInterfaces;
using Elronia.Managers.EmailManagers;
using Elronia.Models;
using Elronia.Models.EmailModels;
using Elronia.Resx;
using Elronia.ViewModels.EmailViewModels;
using Elronia.Views.EmailViews;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;
using Xamarin.Forms;
using Xunit;

namespace Elronia.Tests
{
    // The mail jobs against the mail servers that stubs/servers/start runs for corp-mail.example (IMAPS 993, SMTPS 465,
    // as the app's host table gives them) and for the NetEase domain 163.com (POP3S 995), through the mail services as
    // the app calls them. The mailboxes are the test mailboxes that start creates.
    [Collection(nameof(ElroniaDatabaseTests))]
    public class EmailTests
    {
        const string Alice = "alice@corp-mail.example", Bob = "bob@corp-mail.example", Carol = "carol@163.com";

        static EmailTests()
        {
            Forms.Init(new Android.App.Activity(), null);
            DependencyService.Register<ISQLite, SQLite_Droid>();
            DependencyService.Register<IGetEmailMessage, GetEmailMessage_Droid>();
            DependencyService.Register<ISendEmailMessage, SendEmailMessage_Droid>();
        }

        static IGetEmailMessage Mail => DependencyService.Get<IGetEmailMessage>();

        // A fresh phone: its own data folder (database, account store), and a signed-in app user.
        static void NewPhone()
        {
            App.ElroniaDB = ElroniaDatabaseTests.NewDatabase();
            App.User = new User { JidUser = "mailtester", DisplayName = "Mail tester" };
            App.ElroniaDB.AddUser(App.User);
            App.TabbedPageHelper = new MainTabbedPageHelper();
        }

        // The inbox load goes on parsing in the background after it returns; the app shows "loading" until it ends.
        static void WaitForLoading()
        {
            for (var end = DateTime.UtcNow.AddSeconds(40); EmailMessageManager.Instance.IsLoadingEmails && DateTime.UtcNow < end; Thread.Sleep(50)) { }
        }

        // Adding an account (as EmailMessageManager.ExecuteAuthoUser does it): the inbox is opened with the password,
        // which is kept once accepted; then the account's other folders are listed and stored.
        [Fact]
        public void AnAccountLogsInAndListsItsFolders()
        {
            NewPhone();
            var alice = new MailBoxUser { UserId = App.User.id, Username = Alice };

            var login = Mail.GetEmailsViaFolder(alice, "alicepass", new EmailFolder { FolderName = "INBOX" });
            WaitForLoading();
            Assert.Contains(login, new[] { ConnectEmailSeverNote.Success, ConnectEmailSeverNote.NoEmail });
            EmailCredentialsData.Instance.SaveCredentials(Alice, "alicepass");

            Assert.Equal(ConnectEmailSeverNote.Success, Mail.GetFoldersViaIMAP(alice));
            var folders = App.ElroniaDB.GetEmailFolders(alice.id).Select(f => f.FolderName).Where(n => n != "INBOX").OrderBy(n => n);
            // The mailbox may hold more (the spam handling makes its own folder on the server).
            Assert.Subset(folders.ToHashSet(), new HashSet<string> { "Drafts", "Junk", "Sent", "Trash" });
        }

        // Signing in to a mailbox whose INBOX is empty (as the Sign In page does, through ExecuteAuthoUser): it is accepted,
        // and the account and its INBOX are stored for the mailbox page (MainEmailMasterDetailPage) to open, and so is a
        // spread mail in its Junk. Others use the test mailboxes, so the INBOX's and Junk's mail is first moved to the Trash.
        [Fact]
        public void AnEmptyMailboxSignsIn()
        {
            NewPhone();
            string word = Guid.NewGuid().ToString("N");
            using (var imap = new ImapClient())
            {
                imap.Connect("imap.corp-mail.example", 993, SecureSocketOptions.SslOnConnect);
                imap.Authenticate(Alice, "alicepass");
                imap.Inbox.Open(FolderAccess.ReadWrite);
                if (imap.Inbox.Count > 0)
                    imap.Inbox.MoveTo(UniqueIdRange.All, imap.GetFolder("Trash"));
                var junk = imap.GetFolder("Junk");
                junk.Open(FolderAccess.ReadWrite);
                if (junk.Count > 0)
                    junk.MoveTo(UniqueIdRange.All, imap.GetFolder("Trash"));
                var spread = new MimeMessage(new[] { MailboxAddress.Parse("news@sender.example") }, new[] { MailboxAddress.Parse(Alice) },
                    "Spread " + word, new TextPart("plain") { Text = "News." });
                spread.Headers.Add(HeaderId.Received, $"from sender.example (sender.example [103.71.228.9]) by mx.corp-mail.example; {DateTimeOffset.Now:r}");
                junk.Append(spread);
            }

            Assert.True(EmailMessageManager.Instance.ExecuteAuthoUser(Alice, "alicepass", null));
            WaitForLoading();
            var alice = App.ElroniaDB.GetMailBoxUser(App.User.id);
            Assert.Equal(Alice, alice?.Username);
            Assert.NotNull(App.ElroniaDB.GetEmailFolder(alice.id, "INBOX"));
            // The spread mail in Junk is stored, though the INBOX is empty.
            EmailFolder spreadFolder = null;
            for (var end = DateTime.UtcNow.AddSeconds(15); spreadFolder == null && DateTime.UtcNow < end; Thread.Sleep(100))
                spreadFolder = App.ElroniaDB.GetEmailFolder(alice.id, "SpamSpreadFolder");
            Assert.Equal(new[] { "Spread " + word }, App.ElroniaDB.GetAllEmailsViaFolder(alice.id, spreadFolder?.id ?? -1).Select(m => m.Subject));
        }

        // Writing a mail with an attachment (as SendEmailViewModel sends it, over SMTP); it arrives in the other mailbox,
        // whose inbox load stores it with its attachment, and the attachment downloads (as AttachmentViewModel asks)
        // with the content sent.
        [Fact]
        public void AMailSentWithAnAttachmentArrivesAndItsAttachmentIsRead()
        {
            NewPhone();
            SendReportAndReadIt(Bob, "bobpass");

            // A mail of an attachment alone arrives with it; once it has left the inbox on the server, its attachment
            // is not reported downloaded. A mail whose attachment file is gone is not sent.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "figures");
            var bare = new EmailMessage { To = Bob, Subject = "Bare " + Guid.NewGuid().ToString("N"), TextBody = "", AttachmentsCount = 1 };
            bare.ListEmailAttachments.Add(new EmailAttachments { FilePath = file, FileName = "report.txt" });
            var received = Delivered(bare, "bobpass", out var user, out var inbox);
            var attachment = App.ElroniaDB.GetEmailAttachments(received.id).Single();
            using (var imap = new ImapClient())
            {
                imap.Connect("imap.corp-mail.example", 993, SecureSocketOptions.SslOnConnect);
                imap.Authenticate(Bob, "bobpass");
                imap.Inbox.Open(FolderAccess.ReadWrite);
                imap.Inbox.MoveTo(new UniqueId(received.UniqueId), imap.GetFolder("Trash"));
            }
            Assert.Equal(ConnectEmailSeverNote.Failed, Mail.DownloadEmailAttachment(received, user, inbox, attachment));
            File.Delete(file);
            Assert.False(DependencyService.Get<ISendEmailMessage>().SendEmailMessage(bare, Alice, "alicepass"));

            // Mails from other mail programs: each one of a batch is stored, and a quoted-printable attachment reads as sent.
            var printable = Stored(Bob, "bobpass", PutInInbox("imap.corp-mail.example", Bob, "bobpass")).Last();
            var notes = App.ElroniaDB.GetEmailAttachments(printable.id).Single();
            Assert.Equal(ConnectEmailSeverNote.Success, Mail.DownloadEmailAttachment(printable, user, inbox, notes));
            Assert.Equal("figures = 1 €", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(notes.Base64String)));
        }

        // A NetEase mailbox is read over POP3: a wrong password gives AuthenFailed (the app's "login failed" note), the
        // right one loads the inbox with the mail sent to it, whose attachment downloads over POP3 too.
        [Fact]
        public void ANetEaseMailboxIsReadOverPop3()
        {
            NewPhone();
            var carol = new MailBoxUser { UserId = App.User.id, Username = Carol };
            Assert.Equal(ConnectEmailSeverNote.AuthenFailed, Mail.GetEmailsViaFolder(carol, "wrongpass", new EmailFolder { FolderName = "INBOX" }));
            SendReportAndReadIt(Carol, "carolpass");
            Stored(Carol, "carolpass", PutInInbox("imap.163.com", Carol, "carolpass"));
        }

        // Mails put straight into an inbox (over IMAP), as other mail programs send them: one with no sender, one with an
        // attachment of no name, one with a quoted-printable attachment; their subjects.
        static string[] PutInInbox(string host, string address, string password)
        {
            string word = Guid.NewGuid().ToString("N");
            MimeMessage Message(string subject, params MimeEntity[] attachments)
            {
                var body = new Multipart("mixed") { new TextPart("plain") { Text = subject + "." } };
                foreach (var attachment in attachments)
                    body.Add(attachment);
                return new MimeMessage(new InternetAddress[0], new[] { MailboxAddress.Parse(address) }, subject + " " + word, body);
            }
            var mails = new[]
            {
                Message("No sender"),
                Message("Nameless", new MimePart("application", "octet-stream") { Content = new MimeContent(new MemoryStream(new byte[] { 1, 2, 3 })),
                    ContentDisposition = new ContentDisposition(ContentDisposition.Attachment), ContentTransferEncoding = ContentEncoding.Base64 }),
                Message("Printable", new TextPart("plain") { Text = "figures = 1 €", FileName = "notes.txt",
                    ContentDisposition = new ContentDisposition(ContentDisposition.Attachment) { FileName = "notes.txt" }, ContentTransferEncoding = ContentEncoding.QuotedPrintable })
            };
            mails[1].From.Add(MailboxAddress.Parse(Alice));
            mails[2].From.Add(MailboxAddress.Parse(Alice));
            using var imap = new ImapClient();
            imap.Connect(host, 993, SecureSocketOptions.SslOnConnect);
            imap.Authenticate(address, password);
            foreach (var mail in mails)
                imap.Inbox.Append(mail);
            return mails.Select(m => m.Subject).ToArray();
        }

        static void SendReportAndReadIt(string to, string password)
        {
            string subject = "Report " + Guid.NewGuid().ToString("N");
            string file = Path.Combine(Path.GetTempPath(), subject + ".txt");
            File.WriteAllText(file, "figures of " + subject);
            var mail = new EmailMessage { To = to, Subject = subject, TextBody = "The report is attached.", AttachmentsCount = 1 };
            mail.ListEmailAttachments.Add(new EmailAttachments { FilePath = file, FileName = "report.txt" });
            var received = Delivered(mail, password, out var user, out var inbox);
            // The parse measures an attachment of no stated size in a file of its own, which it leaves no more.
            Assert.Empty(Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "*report.txt"));

            Assert.Contains(Alice, received.From);
            Assert.Contains("The report is attached.", received.MainBody);
            var attachment = App.ElroniaDB.GetEmailAttachments(received.id).Single();
            Assert.Equal("report.txt", attachment.FileName);

            EmailCredentialsData.Instance.SaveCredentials(to, password);
            Assert.Equal(ConnectEmailSeverNote.Success, Mail.DownloadEmailAttachment(received, user, inbox, attachment));
            Assert.Equal("figures of " + subject, File.ReadAllText(attachment.FilePath));
        }

        // Alice sends the mail (as SendEmailViewModel sends it, over SMTP); the inbox of its recipient is loaded until the
        // mail is stored; the stored mail.
        static EmailMessage Delivered(EmailMessage mail, string password, out MailBoxUser user, out EmailFolder inbox)
        {
            Assert.True(DependencyService.Get<ISendEmailMessage>().SendEmailMessage(mail, Alice, "alicepass"));
            return Stored(mail.To, password, new[] { mail.Subject }, out user, out inbox).Single();
        }

        // The inbox of an address is loaded until a mail of each subject is stored; those mails.
        static EmailMessage[] Stored(string address, string password, string[] subjects) => Stored(address, password, subjects, out _, out _);

        static EmailMessage[] Stored(string address, string password, string[] subjects, out MailBoxUser user, out EmailFolder inbox)
        {
            user = new MailBoxUser { UserId = App.User.id, Username = address };
            inbox = new EmailFolder { FolderName = "INBOX" };
            EmailMessage[] received = null;
            for (var end = DateTime.UtcNow.AddSeconds(30); received?.Contains(null) != false && DateTime.UtcNow < end; Thread.Sleep(200))
            {
                var load = Mail.GetEmailsViaFolder(user, password, inbox);
                WaitForLoading();
                Assert.Contains(load, new[] { ConnectEmailSeverNote.Success, ConnectEmailSeverNote.NoEmail });
                var stored = App.ElroniaDB.GetAllEmailsViaFolder(user.id, inbox.id);
                received = subjects.Select(subject => stored.FirstOrDefault(m => m.Subject == subject)).ToArray();
            }
            Assert.DoesNotContain(null, received);
            return received;
        }

        // Searching the stored mail from the search page's tabs: the subject tab finds a mail by a word of its
        // subject, the recipient tab does not; the sender tab finds it by its sender.
        [Fact]
        public void TheSearchFindsAStoredMailBySubjectOrSender()
        {
            NewPhone();
            string word = Guid.NewGuid().ToString("N");
            Delivered(new EmailMessage { To = Bob, Subject = "Minutes " + word, TextBody = "See the minutes." }, "bobpass", out var user, out var inbox);
            CredentialViewModel.CurrentMailBoxUser = user;
            CredentialViewModel.CurrentFolder = inbox;

            string[] Found(string tab, string text)
            {
                SearchTabMarkVM.SearchTab = tab; // the tab's page sets it when it appears
                new SearchEmailViewModel().SearchCommand.Execute(text);
                var results = new SearchEmailShowViewModel();
                results.FilterEmailMessage(results.GetTitle());
                for (var end = DateTime.UtcNow.AddSeconds(10); results.IndicatorVisibleBinding && DateTime.UtcNow < end; Thread.Sleep(50)) { }
                return results.EmailSourcesBinding.Select(m => m.Subject).ToArray();
            }
            Assert.Equal(new[] { "Minutes " + word }, Found(AppResources.SearchEmailSubject, word.ToUpper()));
            Assert.Empty(Found(AppResources.SearchEmailRecipient, word));
            Assert.Contains("Minutes " + word, Found(AppResources.SearchEmailSender, "alice@"));
        }

        // The new-mail check (the app's timer and the background receiver call it) for a signed-in mailbox: a mail that came
        // since the inbox was loaded raises a notification with its subject. The check notifies at most once in 3 s, so
        // the phone is a Peer of its own.
        [Fact]
        public void TheNewMailCheckNotifiesAMailThatCame()
        {
            NewPhone();
            var first = new EmailMessage { To = Bob, Subject = "First " + Guid.NewGuid().ToString("N"), TextBody = "first" };
            Delivered(first, "bobpass", out _, out _);
            var phone = new Peer("mail", typeof(MailUser));
            phone.Text("Start", ChatTests.NewPhone(), "pw");
            Assert.True((bool)phone.Call("SignInToMailbox", Bob, "bobpass"));

            string subject = "News " + Guid.NewGuid().ToString("N");
            Assert.True(DependencyService.Get<ISendEmailMessage>().SendEmailMessage(new EmailMessage { To = Bob, Subject = subject, TextBody = "news" }, Alice, "alicepass"));
            phone.WaitFor("ChecksNewMailAndNotifies", subject);
            phone.Call("Stop");
        }

        // Refresh (the mail list's pull, EmailMessageManager.DownloadNewEmail) after the signed-in mailbox's Junk got two mails:
        // the one whose first Received hop is in a trusted range (EmailIPAddress.GetReasonableIP) joins the Inbox's spread
        // mail, the ordinary one does not; a second spread mail by Refresh adds to the spread mail's unread count, and the
        // folder menu's Inbox row counts them as the list's title does (the INBOX's count and theirs). A file picked in the
        // third composer, two left before it, is attached once. With all INBOX mail read, the title counts the spread mail,
        // and opening a spread mail from the list lowers its count, not the INBOX's. Others use the test mailboxes, so the
        // Junk's mail is first moved to the Trash.
        [Fact]
        public void RefreshTakesASpreadMailFromJunk()
        {
            NewPhone();
            using var imap = new ImapClient();
            imap.Connect("imap.corp-mail.example", 993, SecureSocketOptions.SslOnConnect);
            imap.Authenticate(Bob, "bobpass");
            var junk = imap.GetFolder("Junk");
            junk.Open(FolderAccess.ReadWrite);
            if (junk.Count > 0)
                junk.MoveTo(UniqueIdRange.All, imap.GetFolder("Trash"));
            var bob = new MailBoxUser { UserId = App.User.id, Username = Bob };
            var inbox = new EmailFolder { FolderName = "INBOX" };
            Mail.GetEmailsViaFolder(bob, "bobpass", inbox);
            WaitForLoading();
            EmailCredentialsData.Instance.SaveCredentials(Bob, "bobpass");

            string word = Guid.NewGuid().ToString("N");
            void ToJunk(string kind, string ip)
            {
                var mail = new MimeMessage(new[] { MailboxAddress.Parse("news@sender.example") }, new[] { MailboxAddress.Parse(Bob) },
                    kind + " " + word, new TextPart("plain") { Text = "News." });
                mail.Headers.Add(HeaderId.Received, $"from sender.example (sender.example [{ip}]) by mx.corp-mail.example; {DateTimeOffset.Now:r}");
                junk.Append(mail);
            }
            ToJunk("Spread", "103.71.228.9");
            ToJunk("Ordinary", "198.51.100.7");

            Assert.Equal(ConnectEmailSeverNote.Success, EmailMessageManager.Instance.DownloadNewEmail(bob, inbox));
            var spread = App.ElroniaDB.GetEmailFolder(bob.id, "SpamSpreadFolder");
            Assert.Equal(new[] { "Spread " + word }, App.ElroniaDB.GetAllEmailsViaFolder(bob.id, spread.id).Select(m => m.Subject));
            ToJunk("Spread again", "103.71.228.9");
            Assert.Equal(ConnectEmailSeverNote.Success, EmailMessageManager.Instance.DownloadNewEmail(bob, inbox));
            Assert.Equal(2, App.ElroniaDB.GetEmailFolder(bob.id, "SpamSpreadFolder").UnreadEmailCount);
            CredentialViewModel.CurrentMailBoxUser = bob;
            CredentialViewModel.CurrentFolder = App.ElroniaDB.GetEmailFolder(bob.id, "INBOX");
            var menu = new EmailFolderViewModel();
            menu.LoadEmailFolders();
            Assert.Equal(CredentialViewModel.CurrentFolder.UnreadEmailCount + 2, menu.EmailFoldersList.First().UnreadEmailCount);

            Screen.Show();
            var navigation = Application.Current.MainPage.Navigation;
            for (var left = 0; left < 2; left++)
            {
                navigation.PushAsync(new SendEmailPage()).Wait();
                navigation.PopAsync().Wait();
            }
            navigation.PushAsync(new SendEmailPage()).Wait();
            string file = Path.Combine(Path.GetTempPath(), word + ".txt");
            File.WriteAllText(file, "notes");
            MessagingCenter.Send<object, string>(this, "AddEmailAttachment", file); // as FilePickerActivity sends the picked file
            Assert.Equal(new[] { file }, EmailViewModel.Attachments.Select(a => a.FilePath));

            // All INBOX mail read: the title counts the two spread mails; each spread mail opened from the list lowers the
            // spread mail's count, not the INBOX's, down to the bare name.
            var stored = App.ElroniaDB.GetEmailFolder(bob.id, "INBOX");
            stored.UnreadEmailCount = 0;
            App.ElroniaDB.AddEmailFolder(stored);
            CredentialViewModel.CurrentFolder = App.ElroniaDB.GetEmailFolder(bob.id, "INBOX");
            Assert.Equal(AppResources.EmailFolderInbox + "(2)", EmailFolderHelpers.Instance.EmailListPageTitle(CredentialViewModel.CurrentFolder));
            var listPage = new EmailListShowPage();
            var list = (ListView)((Grid)((AbsoluteLayout)((StackLayout)listPage.Content).Children[3]).Children[0]).Children[0];
            foreach (var left in new[] { 1, 0 })
            {
                int row = list.ItemsSource.Cast<EmailMessage>().ToList().FindIndex(m => m.FolderId == spread.id && !m.HasRead);
                list.NotifyRowTapped(row, list.TemplatedItems[row]);
                Assert.Equal(left, App.ElroniaDB.GetEmailFolder(bob.id, "SpamSpreadFolder").UnreadEmailCount);
                Assert.Equal(0, App.ElroniaDB.GetEmailFolder(bob.id, "INBOX").UnreadEmailCount);
            }
            Assert.Equal(AppResources.EmailFolderInbox, EmailFolderHelpers.Instance.EmailListPageTitle(App.ElroniaDB.GetEmailFolder(bob.id, "INBOX")));
        }

        // A wrong password: the inbox login gives the app's AuthenFailed (ExecuteAuthoUser's "wrong user or password"
        // note), and a mail is not sent.
        [Fact]
        public void AWrongPasswordIsRefused()
        {
            NewPhone();
            var alice = new MailBoxUser { UserId = App.User.id, Username = Alice };

            Assert.Equal(ConnectEmailSeverNote.AuthenFailed, Mail.GetEmailsViaFolder(alice, "wrongpass", new EmailFolder { FolderName = "INBOX" }));
            var mail = new EmailMessage { To = Bob, Subject = "Hello", TextBody = "Hello" };
            Assert.False(DependencyService.Get<ISendEmailMessage>().SendEmailMessage(mail, Alice, "wrongpass"));
        }
    }

    /// <summary>A user with a mailbox signed in (ServicesUser.SignInToMailbox) whose new mail is checked.</summary>
    public class MailUser : ServicesUser
    {
        public bool ChecksNewMailAndNotifies(string subject)
        {
            EmailMessageManager.Instance.DownloadLoggedEmailUsersNewEmail();
            return HasNotice(subject); // only the notification shows the subject
        }
    }
}
