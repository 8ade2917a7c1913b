using MailKit.Net.Pop3;
using System;
using System.Collections.Generic;
using System.Linq;
using Elronia.Interfaces.EmailInterfaces;
using Elronia.Managers;
using Elronia.Managers.EmailManagers;
using Elronia.Models.EmailModels;

namespace Elronia.Droid.DependencyServices.EmailServices
{
    /// <summary>
    /// Downloads POP3 mail in batches of at most 15 messages. A message's position in the mailbox
    /// is used as both its Index and its UniqueId.
    /// </summary>
    public class PopClientReceiveEmail
    {
        /// <summary>
        /// Time limit for one whole POP3 session (connect, log in, download, disconnect): 180000
        /// ms, which is three minutes.
        /// </summary>
        private const int POPEmailConnectServerMilliSeconds = 180000;

        /// <summary>
        /// Loads the newest batch of a folder. It stores the mailbox user (INBOX only) and the
        /// folder counts, then passes the messages on for parsing. An empty mailbox still saves the
        /// folder, with zero counts.
        /// </summary>
        public ConnectEmailSeverNote GetEmailsViaPop(MailBoxUser mailBoxUser, string password,
               EmailServer emailServer, EmailFolder emailFolder)
        {

            LogManager.Instance.Log("GetEmailMessage_iOS GetEmailsViaPop called");
            ConnectEmailSeverNote result = ConnectEmailSeverNote.ConnectEmailSeverError;
            // Declared outside the task so the lambda can assign the client it opens.
            Pop3Client pop3 = null;
            try
            {
                List<MimeEmails> resultEmails = new List<MimeEmails>();
                int pop3TotalCount = 0;

                var cts = new System.Threading.CancellationTokenSource();
                var token = cts.Token;
                // The POP3 work runs on a worker task so the caller can stop waiting after the
                // time limit. The result is read from the task, not from the shared variable.
                var pop3Task = System.Threading.Tasks.Task<ConnectEmailSeverNote>.Factory.StartNew(() =>
                {
                    try
                    {
                        pop3 = OpenPop3Client(mailBoxUser.Username, password, emailServer);
                        result = PopClientIsConnectAndAuthenticate(pop3);
                        if (result != ConnectEmailSeverNote.ConnectEmailServerSuccessfully)
                        {
                            return result;
                        }

                        result = CheckPop3ClientCount(pop3);
                        if (result != ConnectEmailSeverNote.ConnectEmailServerSuccessfully)
                        {
                            return result;
                        }

                        int newEmailCount = pop3.Count;
                        pop3TotalCount = pop3.Count;

                        // More than 15 messages means older ones stay on the server. LoadAllEmails
                        // = false tells the folder that more can be fetched.
                        if (pop3.Count > 15)
                        {
                            emailFolder.LoadAllEmails = false;
                            newEmailCount = 15;
                        }
                        else
                        {
                            emailFolder.LoadAllEmails = true;
                        }

                        // Walks from newest to oldest. With Count 40 and newEmailCount 15, it
                        // fetches positions 39 down to 25.
                        for (int i = pop3.Count - 1; i >= pop3.Count - newEmailCount; i--)
                        {
                            var message = pop3.GetMessage(i);
                            resultEmails.Add(new MimeEmails { Index = i, UniqueId = Convert.ToUInt32(i), Email = message, HasRead = false });
                        }

                        pop3.Disconnect(true);
                        result = ConnectEmailSeverNote.ConnectEmailServerSuccessfully;
                        return ConnectEmailSeverNote.ConnectEmailServerSuccessfully;
                    }
                    catch (Exception e)
                    {
                        LogManager.Instance.Log($"GetEmailMessage_iOS GetEmailsViaPop pop3Task Error:{e}");
                        result = ConnectEmailSeverNote.ConnectEmailSeverError;
                        return result;
                    }

                }, token);

                // False here means the task is still running after the limit, so the method
                // reports a timeout instead of a result.
                bool isPop3TaskCompleted = pop3Task.Wait(POPEmailConnectServerMilliSeconds, token);
                if (!isPop3TaskCompleted)
                {
                    return HandlerTaskTimedOut(cts);
                }


                result = pop3Task.Result;

                if (result == ConnectEmailSeverNote.ConnectEmailServerSuccessfully)
                {
                    // Only the INBOX call stores the mailbox user. Other folders keep whatever
                    // MailBoxUserId they already have.
                    if (emailFolder.FolderName == "INBOX")
                    {
                        int mailUserId = App.ElroniaDB.AddMailBoxUser(mailBoxUser);
                        emailFolder.MailBoxUserId = mailUserId;
                    }

                    // Every message in this batch is created with HasRead false, so this equals
                    // resultEmails.Count, at most 15.
                    int unreadEmailCount = resultEmails.Where(x => !x.HasRead).Count();
                    emailFolder.TotalEmailCount = pop3TotalCount;
                    emailFolder.UnreadEmailCount = unreadEmailCount;

                    int folderId = App.ElroniaDB.AddEmailFolder(emailFolder);

                    ParseEmail.Instance.ParseEmailsList(resultEmails, emailFolder.MailBoxUserId, folderId);
                    App.TabbedPageHelper.UpdateBadgeCount(new Tuple<int, int>(1, unreadEmailCount));
                }
                else if (result == ConnectEmailSeverNote.EmailFolderEmpty)
                {
                    if (emailFolder.FolderName == "INBOX")
                    {
                        int mailUserId = App.ElroniaDB.AddMailBoxUser(mailBoxUser);
                        emailFolder.MailBoxUserId = mailUserId;
                    }

                    // With nothing on the server, there is nothing older to load.
                    emailFolder.LoadAllEmails = true;
                    emailFolder.TotalEmailCount = 0;
                    emailFolder.UnreadEmailCount = 0;
                    App.ElroniaDB.AddEmailFolder(emailFolder);
                }

                return result;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"GetEmailMessage_iOS GetEmailsViaPop Error{e}");
                result = ConnectEmailSeverNote.ConnectEmailSeverError;
            }

            return result;
        }

        /// <summary>
        /// Loads the batch just older than the oldest stored message of this folder.
        /// </summary>
        public ConnectEmailSeverNote GetOldEmailMessagesViaPOP(MailBoxUser mailBoxUser, string password,
            EmailServer emailServer, EmailFolder emailFolder)
        {

            LogManager.Instance.Log("GetEmailMessage_iOS - GetOldEmailMessagesViaPOP Called");
            ConnectEmailSeverNote result = ConnectEmailSeverNote.ConnectEmailSeverError;
            try
            {
                Pop3Client pop3 = new Pop3Client();
                List<MimeEmails> resultEmails = new List<MimeEmails>();
                var cts = new System.Threading.CancellationTokenSource();
                var token = cts.Token;
                var pop3Task = System.Threading.Tasks.Task<ConnectEmailSeverNote>.Factory.StartNew(() =>
                {
                    try
                    {
                        pop3 = OpenPop3Client(mailBoxUser.Username, password, emailServer);
                        result = PopClientIsConnectAndAuthenticate(pop3);
                        if (result != ConnectEmailSeverNote.ConnectEmailServerSuccessfully)
                        {
                            return result;
                        }

                        // The oldest message already stored for this folder. Its position is where
                        // the backward walk starts.
                        int lastIndex = App.ElroniaDB.GetEarlyEmailMessage(mailBoxUser.id, emailFolder.id).Index;
                        int startIndex = 0;

                        // A partial batch is taken only when lastIndex is above 15. Otherwise
                        // everything down to position 0 is fetched, and the folder is marked fully
                        // loaded.
                        if (pop3.Count > lastIndex + 15
                            && lastIndex > 15)
                        {
                            emailFolder.LoadAllEmails = false;
                            startIndex = lastIndex - 15;
                        }
                        else
                        {
                            emailFolder.LoadAllEmails = true;
                            startIndex = 0;
                        }

                        // Both ends are inclusive, and the walk starts at lastIndex itself. With
                        // lastIndex 40 and startIndex 25, positions 40 down to 25 are fetched,
                        // which is 16 messages.
                        for (int i = lastIndex; i >= startIndex; i--)
                        {
                            var message = pop3.GetMessage(i);
                            // Older messages are marked as read, so the unread count computed
                            // below is always 0.
                            resultEmails.Add(new MimeEmails { UniqueId = Convert.ToUInt32(i), Email = message, Index = i, HasRead = true });
                        }

                        pop3.Disconnect(true);
                        result = ConnectEmailSeverNote.ConnectEmailServerSuccessfully;
                        return result;
                    }
                    catch (Exception e)
                    {
                        LogManager.Instance.Log($"GetEmailMessage_iOS - GetOldEmailMessagesViaPOP pop3Task Error:{e}");
                        result = ConnectEmailSeverNote.ConnectEmailSeverError;
                        return result;
                    }

                });

                bool isPop3TaskCompleted = pop3Task.Wait(POPEmailConnectServerMilliSeconds, token);
                if (!isPop3TaskCompleted)
                {
                    return HandlerTaskTimedOut(cts);
                }

                result = pop3Task.Result;

                if (result == ConnectEmailSeverNote.ConnectEmailServerSuccessfully)
                {
                    ParseEmail.Instance.ParseEmailsList(resultEmails, mailBoxUser.id, emailFolder.id);
                    int unreadEmailCount = resultEmails.Where(x => x.HasRead == false).Count();
                    int totalUnreadEmailCount = emailFolder.UnreadEmailCount + unreadEmailCount;
                    emailFolder.UnreadEmailCount = totalUnreadEmailCount;
                    App.ElroniaDB.AddEmailFolder(emailFolder);
                    App.TabbedPageHelper.UpdateBadgeCount(new Tuple<int, int>(1, unreadEmailCount));
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"GetEmailMessage_iOS - GetOldEmailMessagesViaPOP Error:{e}");
            }

            return result;
        }

        /// <summary>
        /// Fetches messages that arrived after the newest stored one. It notifies about them and
        /// raises the badge by their number.
        /// </summary>
        public ConnectEmailSeverNote GetNewEmailMessageViaPOP(MailBoxUser mailBoxUser, string password,
                EmailServer emailServer, EmailFolder emailFolder)
        {

            LogManager.Instance.Log("GetEmailMessage_iOS GetNewEmailMessageViaPOP Called");
            ConnectEmailSeverNote result = ConnectEmailSeverNote.ConnectEmailSeverError;
            try
            {
                Pop3Client pop3 = new Pop3Client();
                List<MimeEmails> resultEmails = new List<MimeEmails>();
                List<EmailMessage> newEmails = new List<EmailMessage>();
                var cts = new System.Threading.CancellationTokenSource();
                var token = cts.Token;
                var pop3Task = System.Threading.Tasks.Task<ConnectEmailSeverNote>.Factory.StartNew(() =>
                {
                    try
                    {
                        pop3 = OpenPop3Client(mailBoxUser.Username, password, emailServer);
                        result = PopClientIsConnectAndAuthenticate(pop3);
                        if (result != ConnectEmailSeverNote.ConnectEmailServerSuccessfully)
                        {
                            return result;
                        }

                        result = CheckPop3ClientCount(pop3);
                        if (result != ConnectEmailSeverNote.ConnectEmailServerSuccessfully)
                        {
                            return result;
                        }

                        var lastMail = App.ElroniaDB.GetLatestEmailMessage(mailBoxUser.id, emailFolder.id);
                        int index = 0;

                        // Nothing is stored yet, so this behaves like a first load. With Count 40,
                        // index becomes 25 and positions 25 to 39 are fetched.
                        if (lastMail == null)
                        {
                            if (pop3.Count > 15)
                            {
                                emailFolder.LoadAllEmails = false;
                                index = pop3.Count - 15;
                            }
                            else
                            {
                                emailFolder.LoadAllEmails = true;
                                index = 0;
                            }
                        }
                        else
                        {
                            // Messages are appended at the end of the mailbox, so new ones start
                            // right after the latest stored position.
                            index = lastMail.Index + 1;
                        }

                        // The server holds exactly as many messages as are stored, so there is
                        // nothing new. The session is closed before returning.
                        if (pop3.Count == index)
                        {
                            result = ConnectEmailSeverNote.NoNewEmailMessage;
                            pop3.Disconnect(true);
                            return result;
                        }

                        // When index is above Count, neither branch runs. The success value from
                        // the count check is returned, with no messages fetched.
                        if (pop3.Count > index)
                        {
                            emailFolder.TotalEmailCount = pop3.Count;
                            for (int i = pop3.Count - 1; i >= index; i--)
                            {
                                var message = pop3.GetMessage(i);
                                resultEmails.Add(new MimeEmails { UniqueId = Convert.ToUInt32(i), Email = message, Index = i, HasRead = false });
                                // A lighter copy of each new message, used for the notification
                                // and the badge count.
                                newEmails.Add(new EmailMessage { Index = i, UniqueId = Convert.ToUInt32(i), From = message.From.ToString(), Subject = message.Subject, HasRead = false });
                            }

                            pop3.Disconnect(true);
                            result = ConnectEmailSeverNote.ConnectEmailServerSuccessfully;
                        }

                        return result;
                    }
                    catch (Exception e)
                    {

                        // The result keeps its last assigned value, so an exception thrown after
                        // the checks is returned as success.
                        LogManager.Instance.Log($"GetEmailMessage_iOS GetNewEmailMessageViaPOP pop3task Error:{e}");
                        return result;
                    }
                });

                bool isPop3TaskCompleted = pop3Task.Wait(POPEmailConnectServerMilliSeconds, token);
                if (!isPop3TaskCompleted)
                {
                    return HandlerTaskTimedOut(cts);
                }

                result = pop3Task.Result;

                if (result == ConnectEmailSeverNote.ConnectEmailServerSuccessfully)
                {
                    ParseEmail.Instance.ParseEmailsList(resultEmails, mailBoxUser.id, emailFolder.id);
                    int totalUnreadEmailCount = emailFolder.UnreadEmailCount + newEmails.Count;
                    emailFolder.UnreadEmailCount = totalUnreadEmailCount;
                    emailFolder.TotalEmailCount = App.ElroniaDB.AddEmailFolder(emailFolder);
                    EmailMessageManager.Instance.NewEmailsNotification(mailBoxUser, newEmails);

                    App.TabbedPageHelper.UpdateBadgeCount(new Tuple<int, int>(1, newEmails.Count));
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"GetEmailMessage_iOS GetNewEmailMessageViaPOP Error:{e}");
            }

            return result;
        }

        /// <summary>
        /// Opens a POP3 session over TLS from the first byte. On any failure it returns the client as
        /// it stands instead of null (unconnected, or connected but not signed in), so the caller's
        /// IsConnected and IsAuthenticated checks report the error.
        /// </summary>
        public Pop3Client OpenPop3Client(string mailAccount, string mailPassword, EmailServer emailServer)
        {
            LogManager.Instance.Log("GetEmailMessage_iOS OpenPop3Client called");
            Pop3Client pop3 = new Pop3Client();
            try
            {
                pop3.Connect(emailServer.Server.Trim(), emailServer.Port, MailKit.Security.SecureSocketOptions.SslOnConnect);
                // Dropping XOAUTH2 keeps authentication on the password mechanisms, since only a
                // password is supplied.
                pop3.AuthenticationMechanisms.Remove("XOAUTH2");
                // Account and password are trimmed, so leading or trailing spaces in either are
                // never sent.
                pop3.Authenticate(mailAccount.Trim(), mailPassword.Trim());
                return pop3;
            }
            catch (MailKit.Security.AuthenticationException e)
            {
                LogManager.Instance.Log($"GetEmailMessage_iOS OpenPop3Client Failed to Authenticate to server{e}");
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"GetEmailMessage_iOS OpenPop3Client Error:{e}");
            }

            return pop3;
        }

        /// <summary>
        /// Reports success only when the client is both connected and authenticated. A connected
        /// client that failed to log in is disconnected here.
        /// </summary>
        private ConnectEmailSeverNote PopClientIsConnectAndAuthenticate(Pop3Client pop3Client)
        {
            ConnectEmailSeverNote result = ConnectEmailSeverNote.ConnectEmailServerSuccessfully;
            try
            {
                if (!pop3Client.IsConnected)
                {
                    result = ConnectEmailSeverNote.ConnectEmailServerError;
                }
                else if (!pop3Client.IsAuthenticated)
                {
                    result = ConnectEmailSeverNote.ConnectEmailServerAuthenticationFailed;
                    pop3Client.Disconnect(true);
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"GetEmailMessage_iOS PopClientIsConnectAndAuthenticate Error:{e}");
                result = ConnectEmailSeverNote.ConnectEmailSeverError;
            }

            return result;
        }

        /// <summary>
        /// An empty mailbox disconnects the client here, so callers can return EmailFolderEmpty
        /// without closing the session themselves.
        /// </summary>
        private ConnectEmailSeverNote CheckPop3ClientCount(Pop3Client pop3Client)
        {
            ConnectEmailSeverNote result = ConnectEmailSeverNote.ConnectEmailServerSuccessfully;
            try
            {
                if (pop3Client.Count == 0)
                {
                    pop3Client.Disconnect(true);
                    result = ConnectEmailSeverNote.EmailFolderEmpty;
                    return result;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"GetEmailMessage_iOS CheckPop3ClientCount Error:{e}");
                result = ConnectEmailSeverNote.ConnectEmailSeverError;
            }

            return result;
        }

        /// <summary>
        /// Cancels the source at most once and always reports a timeout, even if cancelling throws.
        /// </summary>
        private ConnectEmailSeverNote HandlerTaskTimedOut(System.Threading.CancellationTokenSource cts)
        {
            try
            {
                if (!cts.IsCancellationRequested)
                {
                    cts.Cancel();
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"PopClientReceiveEmail HandlerTaskTimedOut Error:{e}");
            }

            return ConnectEmailSeverNote.ConnectEmailServerTimeOut;
        }
    }
}
