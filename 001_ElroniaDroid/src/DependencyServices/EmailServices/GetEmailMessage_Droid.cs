/*
 * Fetches mail, folder lists, single messages and attachments for a user's mailbox on Android,
 * choosing POP3 or IMAP from the account's type string. Most public methods first point the shared
 * CredentialViewModel.MailBoxUserAddress at the account and read the stored password. They then
 * hand off to PopClientReceiveEmail or ImapClientReceiveEmail, or talk to the server here through
 * AuthenMailBoxUser or OpenPop3Client. Those two helpers catch every exception they meet while
 * connecting and return a fresh unconnected client, which later IsConnected and IsAuthenticated
 * checks turn into a status code. Folder listing and attachment download run on a worker task
 * bounded by a two-minute wait, and they write to App.ElroniaDB or external storage only after a
 * Successful result. Errors are logged and reported as ConnectEmailSeverNote values or an empty
 * MimeMessage rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Pop3;
using MailKit.Search;
using MailKit.Security;
using MimeKit;
using Elronia.Data;
using Elronia.Helpers.EmailHelpers;
using Elronia.Interfaces.EmailInterfaces;
using Elronia.ViewModels.EmailViewModels;
using Elronia.Models.EmailModels;
using Elronia.Managers;

[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.EmailServices.GetEmailMessage_Droid))]
namespace Elronia.Droid.DependencyServices.EmailServices
{
    using Utils = Elronia.Helpers.EmailHelpers.Utils;
    /// <summary>
    /// Registered with the Xamarin.Forms dependency attribute above, so shared code obtains this
    /// class as its IGetEmailMessage through DependencyService.
    /// </summary>
    public class GetEmailMessage_Droid : IGetEmailMessage
    {
        /// <summary>
        /// Two minutes. GetFoldersViaIMAP and DownloadEmailAttachment wait this long for their
        /// worker task before reporting TaskTimeOutCanceled.
        /// </summary>
        private const int EmailConnectServerMilliSeconds = 120000;
        /// <summary>
        /// Three minutes, the longer limit named for POP connections.
        /// </summary>
        private const int POPEmailConnectServerMilliSeconds = 180000;

        /// <summary>
        /// Queues a background task that signs in over IMAP with an OAuth2 access token and opens
        /// one named folder, but does not wait for it. Whatever the task does or throws is not
        /// reported back to the caller.
        /// </summary>
        public ConnectEmailSeverNote TestEmailsViaFolder(MailBoxUser user, string accesstoken, EmailFolder emailFolder)
        {
            try
            {
                Task.Run(() =>
                {
                    try
                    {
                        // The client logs the raw protocol exchange to standard output.
                        var oauth2 = new ImapClient(new ProtocolLogger(Console.OpenStandardOutput()));
                        // PLAIN is removed from the mechanisms the client may use; the sign-in
                        // below passes an explicit OAuth2 mechanism carrying the access token.
                        oauth2.AuthenticationMechanisms.Remove("PLAIN");
                        var host = "imap-mail.outlook.com";
                        int port = 993;
                        // Port 993 with SslOnConnect starts TLS immediately, before any IMAP
                        // traffic.
                        oauth2.Connect(host, port, SecureSocketOptions.SslOnConnect);
                        var oauth2sasl = new SaslMechanismOAuth2("mailuser@mail.example", accesstoken);
                        oauth2.Authenticate(oauth2sasl);

                        // Lists the folders under the first personal namespace only; any exception
                        // here or below is swallowed by the inner catch.
                        foreach (var subfolder in oauth2.GetFolders(oauth2.PersonalNamespaces[0]).ToList())
                        {
                        }

                        // GetFolder needs an exact folder name on the server; a lookup or open
                        // failure ends in the empty inner catch.
                        oauth2.GetFolder("草稿箱").Open(FolderAccess.ReadOnly);

                    }
                    catch (Exception ex)
                    {

                    }
                    return;
                });
            }
            catch (Exception ex)
            {

            }
            // Reached whether or not the task was queued, so this method returns Failed on every
            // path.
            return ConnectEmailSeverNote.Failed;
        }

        #region Get Emails

        /// <summary>
        /// Routes to the POP or IMAP receiver using the password the caller passes rather than the
        /// stored one. The receiver's status is returned unchanged, and any exception thrown here
        /// is logged and becomes Failed.
        /// </summary>
        public ConnectEmailSeverNote GetEmailsViaFolder(MailBoxUser mailBoxUser, string password, EmailFolder emailFolder)
        {
            ConnectEmailSeverNote result = ConnectEmailSeverNote.Failed;

            try
            {
                // IsNesteaseEmail tests this type string below; GetEmailviaServer compares the
                // same value directly against domain names.
                string emailType = Utils.Instance.GetEmailType(mailBoxUser.Username);
                EmailServer emailServer = Utils.Instance.GetEmailServerAndPort(mailBoxUser.Username);
                if (Utils.Instance.IsNesteaseEmail(emailType))
                {
                    PopClientReceiveEmail popCliect = new PopClientReceiveEmail();
                    result = popCliect.GetEmailsViaPop(mailBoxUser, password, emailServer, emailFolder);
                }
                else
                {
                    ImapClientReceiveEmail imapCliect = new ImapClientReceiveEmail();
                    result = imapCliect.GetFolderEmailsViaIMAP(mailBoxUser, password, emailServer, emailFolder);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GetEmailMessage_Droid - GetEmailsViaFolder Error:" + ex.ToString());
                result = ConnectEmailSeverNote.Failed;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Same routing as GetEmailsViaFolder, but the password comes from stored credentials and
        /// the receivers' old-message methods do the work.
        /// </summary>
        public ConnectEmailSeverNote GetOldEmailMessages(MailBoxUser mailBoxUser, EmailFolder emailFolder)
        {
            ConnectEmailSeverNote result = ConnectEmailSeverNote.Failed;
            try
            {
                string emailType = Utils.Instance.GetEmailType(mailBoxUser.Username);
                EmailServer emailServer = Utils.Instance.GetEmailServerAndPort(mailBoxUser.Username);

                // The shared address is set to this account before BackgroundPassword is read;
                // every method here that reads the stored password keeps this order.
                CredentialViewModel.MailBoxUserAddress = mailBoxUser.Username;
                string password = EmailCredentialsData.Instance.BackgroundPassword;

                if (Utils.Instance.IsNesteaseEmail(emailType))
                {
                    PopClientReceiveEmail popCliect = new PopClientReceiveEmail();
                    result = popCliect.GetOldEmailMessagesViaPOP(mailBoxUser, password, emailServer, emailFolder);
                }
                else
                {
                    ImapClientReceiveEmail imapCliect = new ImapClientReceiveEmail();
                    result = imapCliect.GetOldEmailMessagesViaIMAP(mailBoxUser, password, emailServer, emailFolder);
                }
                
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GetEmailMessage_Droid GetOldEmailMessages Error:" + ex.ToString());
                result = ConnectEmailSeverNote.Failed;
            }

            return result;
        }

        /// <summary>
        /// Counterpart of GetOldEmailMessages that calls the receivers' new-message methods, with
        /// the same stored-password lookup and the same error handling.
        /// </summary>
        public ConnectEmailSeverNote GetNewEmailMessages(MailBoxUser mailBoxUser, EmailFolder emailFolder)
        {
            ConnectEmailSeverNote result = ConnectEmailSeverNote.Failed;
            try
            {
                string emailType = Utils.Instance.GetEmailType(mailBoxUser.Username);
                CredentialViewModel.MailBoxUserAddress = mailBoxUser.Username;
                string password = EmailCredentialsData.Instance.BackgroundPassword;                
                EmailServer emailServer = Utils.Instance.GetEmailServerAndPort(mailBoxUser.Username);

                if (Utils.Instance.IsNesteaseEmail(emailType))
                {
                    PopClientReceiveEmail popCliect = new PopClientReceiveEmail();
                    result = popCliect.GetNewEmailMessageViaPOP(mailBoxUser, password, emailServer, emailFolder);
                }
                else
                {
                    ImapClientReceiveEmail imapCliect = new ImapClientReceiveEmail();
                    result = imapCliect.GetNewEmailMessageViaIMAP(mailBoxUser, password, emailServer, emailFolder);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GetEmailMessage_Droid GetNewEmailMessage Error:" + ex.ToString());
                result = ConnectEmailSeverNote.Failed;
            }

            return result;
        }
        /// <summary>
        /// Runs when a worker task misses its deadline. It requests cancellation on the task's
        /// source unless already requested, and returns TaskTimeOutCanceled even if Cancel throws,
        /// for example on a disposed source.
        /// </summary>
        private ConnectEmailSeverNote HandlerTaskTimedOut(CancellationTokenSource cts)
        {
            try
            {
                if (!cts.IsCancellationRequested)
                {
                    cts.Cancel();//取消未结束的通讯任务
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GetEmailMessage_Droid HandlerTaskTimedOut Error:" + ex.ToString());
            }
            return ConnectEmailSeverNote.TaskTimeOutCanceled;
        }

        /// <summary>
        /// Classifies a folder returned by OpenSpecialFolder. A null folder (lookup failed) or a
        /// closed one (open failed) gives FailedToOpenBoxFolder, an open folder with no messages
        /// gives FolderIsEmpty, and anything else is Successful. The null test comes first so
        /// IsOpen and Count are never read on null.
        /// </summary>
        private ConnectEmailSeverNote CheckFolder(ImapClient imapClient,IMailFolder folder)
        {
            ConnectEmailSeverNote result = ConnectEmailSeverNote.Successful;
            try
            {
                if (folder == null)
                {
                    result = ConnectEmailSeverNote.FailedToOpenBoxFolder;
                    return result;
                }

                if (folder.IsOpen == false)
                {
                    result = ConnectEmailSeverNote.FailedToOpenBoxFolder;
                    return result;
                }

                // Count is the message total the server reported when the folder was opened.
                if (folder.Count == 0)
                {
                    result = ConnectEmailSeverNote.FolderIsEmpty;
                    return result;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GetEmailMessage_Droid CheckFolder Error:" + ex.ToString());
                result = ConnectEmailSeverNote.Failed;
            }
            
            return result;
        }

        /// <summary>
        /// Turns the client from AuthenMailBoxUser into a status. A client it returned after any
        /// failure is unconnected and yields FailedToConnectServer; a connected but unauthenticated
        /// client is disconnected and yields FailedToAuthenticateServer. Callers go on only when
        /// the result is Successful.
        /// </summary>
        private ConnectEmailSeverNote ImapClientIsConnectAndAuthenticate(ImapClient imapClient)
        {
            ConnectEmailSeverNote result = ConnectEmailSeverNote.Successful;
            try
            {
                if (imapClient.IsConnected == false)
                {
                    result = ConnectEmailSeverNote.FailedToConnectServer;
                    return result;
                }
                else
                {
                    if (imapClient.IsAuthenticated == false)
                    {
                        result = ConnectEmailSeverNote.FailedToAuthenticateServer;
                        // Disconnect(true) sends LOGOUT before closing the connection.
                        imapClient.Disconnect(true);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GetEmailMessage_Droid ImapClientIsConnectAndAuthenticate Error:" + ex.ToString());
                result = ConnectEmailSeverNote.Failed;
            }

            return result;
        }


        #region Get all folders
        /// <summary>
        /// Lists the account's IMAP folders with total and unread counts on a worker task and waits
        /// up to EmailConnectServerMilliSeconds. The list is saved to the database only when the
        /// task reports Successful. Folders named inbox in any letter case are left out of the
        /// list.
        /// </summary>
        public ConnectEmailSeverNote GetFoldersViaIMAP(MailBoxUser mailBoxUser)
        {
            LogManager.Instance.Log("GetEmailMessage_Droid GetFoldersViaIMAP called");

            ConnectEmailSeverNote result = ConnectEmailSeverNote.Failed;
            try
            {
                var client = new ImapClient();
                // Filled inside the task and read here only after Wait shows the task finished.
                List<EmailFolder> folders = new List<EmailFolder>();                

                CredentialViewModel.MailBoxUserAddress = mailBoxUser.Username;
                string password = EmailCredentialsData.Instance.BackgroundPassword;
                EmailServer emailServer = Utils.Instance.GetEmailServerAndPort(mailBoxUser.Username);

                CancellationTokenSource cts = new CancellationTokenSource();
                CancellationToken canellationToken = cts.Token;

                var imapTask = Task<ConnectEmailSeverNote>.Factory.StartNew(() =>
                {
                    try
                    {

                        client = AuthenMailBoxUser(mailBoxUser.Username, password, emailServer);
                        result = ImapClientIsConnectAndAuthenticate(client);
                        if (result != ConnectEmailSeverNote.Successful)
                        {
                            return result;
                        }

                        // Folders come from the first personal namespace only; an empty result is
                        // reported as NoBoxFolderFound after disconnecting.
                        System.Collections.Generic.List<MailKit.IMailFolder> subfolders = client.GetFolders(client.PersonalNamespaces[0]).ToList();
                        if (subfolders.Count == 0)
                        {
                            client.Disconnect(true);
                            result = ConnectEmailSeverNote.NoBoxFolderFound;
                            return result;
                        }

                        foreach (var subfolder in subfolders)
                        {                            
                            // Every folder is opened read-only, the inbox included, because Count
                            // and the search both need an open folder.
                            subfolder.Open(FolderAccess.ReadOnly);
                            // ToLower makes the test case-insensitive, so INBOX and Inbox are both
                            // skipped. Example: INBOX, Sent with 5 messages of which 2 are unseen,
                            // and Junk with 0 messages give two entries, Sent (5, 2) and Junk (0,
                            // 0).
                            if (subfolder.Name.ToLower() != "inbox")
                            {
                                int unreadCount = 0;
                                // An empty folder skips the server search and keeps an unread
                                // count of 0.
                                if (subfolder.Count > 0)
                                {
                                    // NotSeen matches messages without the \Seen flag, so this
                                    // counts unread messages.
                                    IList<UniqueId> unreadUids = subfolder.Search(SearchQuery.NotSeen).ToList();

                                    unreadCount = unreadUids.Count;
                                }
                                EmailFolder folder = new EmailFolder()
                                {
                                    MailBoxUserId = mailBoxUser.id,
                                    FolderName = subfolder.Name,
                                    TotalEmailCount = subfolder.Count,
                                    UnreadEmailCount = unreadCount
                                };

                                folders.Add(folder);
                            }
                        }

                        result = ConnectEmailSeverNote.Successful;
                        client.Disconnect(true);
                        return result;
                    }
                    catch (Exception ex)
                    {
                        // Any exception, including one from opening a single folder, fails the
                        // whole listing, so nothing is saved.
                        LogManager.Instance.Log("GetEmailMessage_Droid GetFolderEmailsVisIMAP imapTask Error:" + ex.ToString());
                        result = ConnectEmailSeverNote.Failed;
                        return result;
                    }

                });

                // Wait returns true only if the task completed within the limit. The token is
                // cancelled only later, by HandlerTaskTimedOut, so this call ends by completion or
                // timeout.
                var getEmailTimedOut = imapTask.Wait(EmailConnectServerMilliSeconds, canellationToken);
                if (!getEmailTimedOut)
                {
                    return HandlerTaskTimedOut(cts);
                }
                else
                {
                    // The task body catches its own exceptions and returns a status, so Result
                    // yields that status.
                    result = imapTask.Result;

                    if (result == ConnectEmailSeverNote.Successful)
                    {
                        // If every folder was an inbox the list is empty and nothing is written.
                        if (folders.Count > 0)
                        {
                            App.ElroniaDB.AddEmailFolders(folders);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GetEmailMessage_Droid GetFoldersViaIMAP Error:" + ex.ToString());
                result = ConnectEmailSeverNote.Failed;
            }



            return result;
        }
        #endregion

        #region Load Special Email
        /// <summary>
        /// Downloads one full message for a stored EmailMessage: over POP3 for the three listed
        /// domains, otherwise over IMAP by UID from its folder. Failed connects, failed checks and
        /// exceptions all return an empty MimeMessage instead of throwing.
        /// </summary>
        public MimeKit.MimeMessage GetEmailviaServer(MailBoxUser user, EmailMessage email)
        {
            try
            {
                MimeKit.MimeMessage serverEmail = new MimeKit.MimeMessage();
                CredentialViewModel.MailBoxUserAddress = user.Username;
                string password = EmailCredentialsData.Instance.BackgroundPassword;

                string emailType = Utils.Instance.GetEmailType(user.Username);
                EmailServer emailServer = Utils.Instance.GetEmailServerAndPort(user.Username);

                // These three domain strings select POP3 in this method.
                if (emailType == "163.com" || emailType == "126.com" || emailType == "yeah.net")
                {
                    Pop3Client pop3Client = OpenPop3Client(user.Username, password, emailServer);
                    // OpenPop3Client returns an unconnected client on failure, so these checks
                    // catch a failed connect or sign-in.
                    if (pop3Client.IsConnected == false)
                    {
                        return serverEmail;
                    }

                    if (pop3Client.IsAuthenticated == false)
                    {
                        return serverEmail;
                    }

                    var emailUser = App.ElroniaDB.GetMailBoxUserExist(App.User.id, user.Username);

                    // POP3 addresses messages by position, so the stored index for this UniqueId
                    // is looked up from the mailbox record of the current app user.
                    int index = App.ElroniaDB.GetEmailMessageIndex(emailUser, email.UniqueId);

                    // Result blocks this thread until the download finishes; a failure surfaces as
                    // an AggregateException, which the catch below handles.
                    serverEmail = pop3Client.GetMessageAsync(index).Result;

                    pop3Client.Disconnect(true);

                    return serverEmail;

                }
                else
                {
                    ImapClient imapClient = AuthenMailBoxUser(user.Username, password, emailServer);
                    ConnectEmailSeverNote imapClientConnectStatus = ImapClientIsConnectAndAuthenticate(imapClient);
                    if (imapClientConnectStatus != ConnectEmailSeverNote.Successful)
                    {
                        return serverEmail;
                    }
                    // The folder name comes from the database row of the folder the message
                    // belongs to.
                    EmailFolder emailFolder = App.ElroniaDB.GetEmailFolder(email.FolderId);

                    // Opening read-only means fetching the message does not mark it seen on the
                    // server.
                    var emailfldr = OpenSpecialFolder(imapClient, emailFolder.FolderName);
                    var folderChecked = CheckFolder(imapClient, emailfldr);
                    if (folderChecked != ConnectEmailSeverNote.Successful)
                    {
                        return serverEmail;
                    }

                    // The stored UniqueId is used as the IMAP UID inside the opened folder.
                    serverEmail = emailfldr.GetMessage(new UniqueId(email.UniqueId));

                    // closing the fldr
                    emailfldr.Close();

                    imapClient.Disconnect(true);


                    return serverEmail;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GetEmailMessage_Droid GetSpecialEmail Error:" + ex.ToString());
                MimeKit.MimeMessage serverEmail = new MimeKit.MimeMessage();
                return serverEmail;
            }
        }
        #endregion

        #region Download Email Attachment
        /// <summary>
        /// Fetches the message holding an attachment on a worker task within two minutes. It then
        /// writes each attachment whose name equals emailAttachment.FileName to external storage
        /// and records its path and Base64 content in the database. Returns the task's status, or
        /// TaskTimeOutCanceled on timeout.
        /// </summary>
        public ConnectEmailSeverNote DownloadEmailAttachment(EmailMessage email, MailBoxUser mailBoxUser, EmailFolder emailFolder, EmailAttachments emailAttachment)
        {

            ConnectEmailSeverNote result = ConnectEmailSeverNote.Failed;
            try
            {
                // Declared outside the task so the message downloaded inside it is visible after
                // the wait; if no download happens it stays an empty message with no attachments.
                MimeKit.MimeMessage serverEmail = new MimeKit.MimeMessage();
                CredentialViewModel.MailBoxUserAddress = mailBoxUser.Username;
                string password = EmailCredentialsData.Instance.BackgroundPassword;

                string emailType = Utils.Instance.GetEmailType(mailBoxUser.Username);
                EmailServer emailServer = Utils.Instance.GetEmailServerAndPort(mailBoxUser.Username);

                CancellationTokenSource cts = new CancellationTokenSource();
                CancellationToken canellationToken = cts.Token;
                var imapTask = Task<ConnectEmailSeverNote>.Factory.StartNew(() =>
                {
                    try
                    {
                        LogManager.Instance.Log("GetEmailMessage_Droid DownloadEmailAttachment task starting ...");

                        // Here the POP3 position comes straight from email.Index rather than from
                        // a database lookup.
                        if (emailType == "163.com" || emailType == "126.com" || emailType == "yeah.net")
                        {
                            Pop3Client pop3Client = OpenPop3Client(mailBoxUser.Username, password, emailServer);
                            if (pop3Client.IsConnected == false)
                            {
                                result = ConnectEmailSeverNote.FailedToConnectServer;
                                return result;
                            }

                            if (pop3Client.IsAuthenticated == false)
                            {
                                result = ConnectEmailSeverNote.FailedToAuthenticateServer;
                                return result;
                            }

                            serverEmail = pop3Client.GetMessage(email.Index);
                            result = ConnectEmailSeverNote.Successful;
                            pop3Client.Disconnect(true);

                        }
                        else
                        {
                            ImapClient imapClient = AuthenMailBoxUser(mailBoxUser.Username, password, emailServer);
                            result = ImapClientIsConnectAndAuthenticate(imapClient);
                            if (result != ConnectEmailSeverNote.Successful)
                            {
                                return result;
                            }

                            var emailfldr = OpenSpecialFolder(imapClient, emailFolder.FolderName);
                            result = CheckFolder(imapClient, emailfldr);
                            if (result != ConnectEmailSeverNote.Successful)
                            {
                                return result;
                            }

                            serverEmail = emailfldr.GetMessage(new UniqueId(email.UniqueId));

                            // closing the fldr
                            emailfldr.Close();

                            imapClient.Disconnect(true);

                            result = ConnectEmailSeverNote.Successful;
                        }

                        return result;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("GetEmailMessage_Droid DownloadEmailAttachment task Error:" + ex.ToString());
                        // A thrown exception reports Failed, whatever status was set before it.
                        result = ConnectEmailSeverNote.Failed;
                        return result;
                    }


                });

                // True only when the task finished within EmailConnectServerMilliSeconds;
                // otherwise the source is cancelled and TaskTimeOutCanceled returned.
                var getEmailTimedOut = imapTask.Wait(EmailConnectServerMilliSeconds, canellationToken);
                if (!getEmailTimedOut)
                {
                    return HandlerTaskTimedOut(cts);
                }

                LogManager.Instance.Log("GetEmailMessage_Droid DownloadEmailAttachment task run finished before timedout");

                result = imapTask.Result;

                // On any other status nothing is written to storage or the database.
                if (result == ConnectEmailSeverNote.Successful)
                {
                    // Every matching attachment is written and added, so two attachments with the
                    // same name yield two files and two records.
                    foreach (var attachment in serverEmail.Attachments)
                    {

                        // Takes the Content-Disposition filename and falls back to the
                        // Content-Type name parameter; if both are absent fileName is null and
                        // does not match a named attachment.
                        string fileName = attachment.ContentDisposition?.FileName ?? attachment.ContentType.Name;
                        if (fileName == emailAttachment.FileName)
                        {
                            string emailBody = "parse error";
                            // The file name is a 17-digit local timestamp to the millisecond
                            // followed by the attachment name. GetFileName drops any directory
                            // part, so an attachment named docs/report.pdf becomes the timestamp
                            // followed by report.pdf, directly under the external storage root.
                            string path = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, DateTime.Now.ToString("yyyyMMddHHmmssfff") + System.IO.Path.GetFileName(fileName));
                            if (System.IO.File.Exists(path))
                            {
                                System.IO.File.Delete(path);
                            }

                            using (var stream = System.IO.File.Create(path))
                            {
                                // An attached message (message/rfc822) is written whole in MIME
                                // form, and emailBody keeps "parse error", which is what gets
                                // stored as Base64String.
                                if (attachment is MimeKit.MessagePart)
                                {
                                    var rfc822 = (MimeKit.MessagePart)attachment;
                                    rfc822.Message.WriteTo(stream);
                                }
                                else
                                {
                                    var part = (MimeKit.MimePart)attachment;
                                    // The part is decoded once, whatever the transfer encoding:
                                    // its bytes are written to the file and stored as
                                    // Base64String.
                                    var decoded = new System.IO.MemoryStream();
                                    part.Content.DecodeTo(decoded);
                                    decoded.WriteTo(stream);
                                    var encoding = part.ContentTransferEncoding;

                                    emailBody = Convert.ToBase64String(decoded.ToArray());
                                }
                                stream.Close();
                            }
                            // Both values are set on the caller's object before it is saved, so
                            // the caller also sees the path and content.
                            emailAttachment.Base64String = emailBody;
                            emailAttachment.FilePath = path;
                            App.ElroniaDB.AddEmailAttachments(emailAttachment);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception after the task finished, such as a storage error, is logged, and
                // the status already read from the task is returned.
                LogManager.Instance.Log("GetEmailMessage_Droid DownloadEmailAttachment Error:" + ex.ToString());
            }

            return result;

        }
        #endregion

        #region Imap Client
        /// <summary>
        /// Connects with TLS from the start and signs in with username and password. Any exception
        /// is logged by type and a new unconnected ImapClient is returned, so even a rejected
        /// password reaches callers as FailedToConnectServer through
        /// ImapClientIsConnectAndAuthenticate.
        /// </summary>
        private ImapClient AuthenMailBoxUser(string mailAccount, string mailPassword, EmailServer emailServer)
        {
            try
            {
                ImapClient imapClient = new ImapClient();
                LogManager.Instance.Log("GetEmailMessage_Droid AuthenMailBoxUser  mailAccount: " + mailAccount);
                LogManager.Instance.Log("GetEmailMessage_Droid AuthenMailBoxUser  ImapServer: " + emailServer.Server + ", ImapPort:" + emailServer.Port.ToString());
                imapClient.Connect(emailServer.Server, emailServer.Port, SecureSocketOptions.SslOnConnect);
                // The removal must come after Connect, because Connect fills the mechanism list
                // from the server's capabilities; without XOAUTH2, Authenticate uses a password
                // mechanism.
                imapClient.AuthenticationMechanisms.Remove("XOAUTH2");
                imapClient.Authenticate(mailAccount, mailPassword);

                return imapClient;
            }
            catch (ObjectDisposedException ex)
            {
                LogManager.Instance.Log("GetEmailMessage_Droid AuthenMailBoxUser Error ObjectDisposedException:" + ex.ToString());
            }
            catch (InvalidOperationException ex)
            {
                LogManager.Instance.Log("GetEmailMessage_Droid AuthenMailBoxUser error:" + ex.ToString());
            }
            catch (NotSupportedException ex)
            {
                LogManager.Instance.Log("GetEmailMessage_Droid AuthenMailBoxUser Error NotSupportedException:" + ex.ToString());
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                LogManager.Instance.Log("GetEmailMessage_Droid AuthenMailBoxUser Error SocketException:" + ex.ToString());
            }
            catch (System.IO.IOException ex)
            {
                LogManager.Instance.Log("GetEmailMessage_Droid AuthenMailBoxUser Error IOException:" + ex.ToString());
            }
            catch (ImapCommandException ex)
            {
                LogManager.Instance.Log("GetEmailMessage_Droid AuthenMailBoxUser Error ImapCommandException:" + ex.ToString());
            }
            catch (ImapProtocolException ex)
            {
                LogManager.Instance.Log("GetEmailMessage_Droid AuthenMailBoxUser Error ImapProtocolException:" + ex.ToString());
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GetEmailMessage_Droid AuthenMailBoxUser  Error" + ex.ToString());
            }

            return new ImapClient();
        }

        /// <summary>
        /// Returns null if the lookup throws and a closed folder if only Open throws; CheckFolder
        /// turns both into FailedToOpenBoxFolder.
        /// </summary>
        private IMailFolder OpenSpecialFolder(ImapClient imapClient, string folderName)
        {
            IMailFolder emailfldr = null;
            try
            {
                LogManager.Instance.Log("GetEmailMessage_Droid OpenSpecialFolder which folder:" + folderName);
                emailfldr = imapClient.GetFolder(folderName);

                emailfldr.Open(FolderAccess.ReadOnly);

            }
            catch (FolderNotOpenException e)
            {
                LogManager.Instance.Log("GetEmailMessage_Droid OpenSpecialFolder FolderNotOpenException Error FolderNotOpenException:" + e.ToString());
            }
            catch (InvalidOperationException e)
            {
                LogManager.Instance.Log("GetEmailMessage_Droid OpenSpecialFolder Error InvalidOperationException" + e?.ToString());
            }
            catch (ImapCommandException e)
            {
                LogManager.Instance.Log("GetEmailMessage_Droid OpenSpecialFolder Error ImapCommandException:" + e.ToString());
            }
            catch (ImapProtocolException e)
            {
                LogManager.Instance.Log("GetEmailMessage_Droid OpenSpecialFolder Error ImapProtocolException:" + e.ToString());
            }
            catch (FolderNotFoundException e)
            {
                LogManager.Instance.Log("GetEmailMessage_Droid OpenSpecialFolder FolderNotFoundException Error:" + e.ToString());
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GetEmailMessage_Droid OpenSpecialFolder Error:" + ex.ToString());
            }

            return emailfldr;
        }
        #endregion

        #region Pop3 Client
        /// <summary>
        /// POP3 counterpart of AuthenMailBoxUser, which trims leading and trailing whitespace from
        /// the server, account and password before use. On any failure it returns a new unconnected
        /// Pop3Client, which callers detect through IsConnected.
        /// </summary>
        private Pop3Client OpenPop3Client(string mailAccount, string mailPassword, EmailServer emailServer)
        {
            LogManager.Instance.Log("GetEmailMessage_Droid OpenPop3Client called");
            try
            {
                Pop3Client pop3Client = new Pop3Client();
                pop3Client.Connect(emailServer.Server.Trim(), emailServer.Port, SecureSocketOptions.SslOnConnect);
                // As with IMAP, the removal follows Connect, which fills the mechanism list, so
                // Authenticate uses a password mechanism.
                pop3Client.AuthenticationMechanisms.Remove("XOAUTH2");
                pop3Client.Authenticate(mailAccount.Trim(), mailPassword.Trim());

                return pop3Client;
            }
            catch (AuthenticationException ex)
            {
                LogManager.Instance.Log("GetEmailMessage_Droid OpenPop3Client Failed to Authenticate to server" + ex.ToString());
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GetEmailMessage_Droid OpenPop3Client Error:" + ex.ToString());
            }

            return new Pop3Client();
            

        }
        #endregion


    }
}
