/*
 * Fetches mail over IMAP for one mailbox folder and stores it through App.ElroniaDB and
 * ParseEmail. Each public method runs connect, authenticate and a read-only folder open on a
 * background task, waits at most 50 s for it and otherwise returns TimeOut. The private helpers
 * log their errors and report the outcome as ConnectEmailSeverNote values instead of throwing.
 * GetFolderEmailsViaIMAP does a first load of the newest 15 messages, GetOldEmailMessagesViaIMAP
 * pages up to 15 messages below a stored one, and GetNewEmailMessageViaIMAP pulls what follows the
 * latest stored one. For inbox folders the same connection then opens the spam folder, keeps up to
 * its 10 newest messages that pass an IP check, and stores them under a local folder named
 * SpamSpreadFolder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MailKit.Search;
using MimeKit;
using Elronia.Droid.DependencyServices.EmailServices;
using Elronia.Helpers.EmailHelpers;
using Elronia.Interfaces.EmailInterfaces;
using Elronia.Managers;
using Elronia.Managers.EmailManagers;
using Elronia.Models.EmailModels;
using Xamarin.Forms;

namespace Elronia.Droid.DependencyServices.EmailServices
{
    /// <summary>
    /// Has no instance state besides the two time-out constants; all per-call state lives in locals
    /// captured by the task lambdas of each method.
    /// </summary>
    public class ImapClientReceiveEmail
    {
        #region premeters
        /// <summary>
        /// Grace period in ms (30 s) for the background load in GetFolderEmailsViaIMAP; after it a
        /// one-shot Device timer reports failure to EmailMessageManager unless the load has already
        /// flagged success.
        /// </summary>
        private const int InitialLoadEmailTimeoutMilliseconds = 30000;
        /// <summary>
        /// How long in ms (50 s) each public method blocks on its connect task before giving up
        /// with TimeOut through HandlerTaskTimedOut.
        /// </summary>
        private const int EmailConnectServerMilliSeconds = 50000;
        #endregion

        /* In inbox 2 tasks
      * * load and parse emails
      * * prepare for spam folder 
      * IMAP connection will be closed by SpamFolder task unless inbox folder is not there
      */

        public ConnectEmailSeverNote GetFolderEmailsViaIMAP(MailBoxUser mailBoxUser, string password,
          EmailServer emailServer, EmailFolder emailFolder)
        {
            // Blocking first load of a folder. The connect task authenticates and opens the
            // folder, then hands fetch, parse and save to a second Task.Run and returns Success as
            // soon as that work is scheduled, so the real outcome of the load reaches
            // EmailMessageManager through BeginLoadingEmails and FinishLoadingEmails. result is
            // one captured local written by this method, the connect task and the load task alike.
            ConnectEmailSeverNote result = ConnectEmailSeverNote.Fail;
            try
            {

                ImapClient imapClient = null;
                // Tells the code after each spam branch whether the connection still has to be
                // closed there; it is cleared once the spam path has taken over the disconnect.
                bool shouldDisconnectImapClientOutsideOfTask = true;
                IMailFolder spamFolderTemp = null;
                // The lists start empty so later Count checks work when a fetch is skipped;
                // GetSpamSpreadEmail and GetFolderEmails replace them with new instances.
                List<MimeEmails> junkSpreadEmails = new List<MimeEmails>();
                List<UniqueId> junkSpreadRead = new List<UniqueId>();
                List<MimeEmails> folderEmails = new List<MimeEmails>();
                List<UniqueId> folderReadEmails = new List<UniqueId>();
                // isInboxOrSpamFolder gates the Seen search and the badge update; isInboxFolder
                // gates the spam-spread pass.
                bool isInboxOrSpamFolder = IsInboxOrSpamFolder(emailFolder.FolderName);
                bool isInboxFolder = EmailFolderHelpers.Instance.IsInboxFolder(emailFolder.FolderName);
                // Set from folder.Count inside the load task and compared with the fetched count
                // to decide LoadAllEmails.
                int folderTotalCount = 0;

                // The token source is cancelled only by HandlerTaskTimedOut; its token is passed
                // to Wait but not into the task delegate, so a time-out leaves the task running.
                var cts = new CancellationTokenSource();
                var ct = cts.Token;
                // Runs the blocking MailKit calls off the caller's thread so the Wait below can
                // bound them.
                var imapTask = Task<ConnectEmailSeverNote>.Factory.StartNew(() =>
                {
                    try
                    {
                        /// IMAP
                        imapClient = AuthenMailBoxUser(mailBoxUser.Username.Trim(), password.Trim(), emailServer);
                        // AuthenMailBoxUser hands back a client even when connecting or
                        // authenticating failed, so this check turns that state into
                        // IsNotConnected or AuthenticationFailed.
                        result = ImapClientIsConnectAndAuthenticate(imapClient);
                        if (result != ConnectEmailSeverNote.Success)
                        {
                            return result;
                        }
                        ///AUTHENTICATION
                        var folder = OpenSpecialFolder(imapClient, emailFolder.FolderName);
                        // CheckFolder maps a null or unopened folder to NoFolderFound and a zero
                        // count to Empty; Empty is handled first because it still needs the
                        // database writes and the spam pass.
                        result = CheckFolder(imapClient, folder);
                        if (result == ConnectEmailSeverNote.Empty)
                        {
                            // An empty INBOX signs the mailbox in too (EmailMessageManager takes NoEmail so): it is stored as below.
                            if (emailFolder.FolderName == "INBOX")
                            {
                                // The id returned by AddMailBoxUser becomes the folder's
                                // MailBoxUserId before the folder row is added.
                                emailFolder.MailBoxUserId = App.ElroniaDB.AddMailBoxUser(mailBoxUser);
                                App.ElroniaDB.AddEmailFolder(emailFolder);
                            }
                            // Uses the helper's inbox test rather than the literal "INBOX"
                            // compared above; the spam save inside still requires the literal
                            // name.
                            if (isInboxFolder)
                            {
                                // OpenSpamFolder returns Success only for an opened spam folder
                                // holding messages, so an empty or missing spam folder skips the
                                // task and the connection is closed below.
                                if (OpenSpamFolder(imapClient, out spamFolderTemp) == ConnectEmailSeverNote.Success)
                                {
                                    if (spamFolderTemp != null)
                                    {
                                        // Hands the connection to the task below; with the flag
                                        // still set, the disconnect after this block would close
                                        // the client while the task is still reading the spam
                                        // folder.
                                        shouldDisconnectImapClientOutsideOfTask = false;
                                        // Not awaited: Empty is returned at once while this task
                                        // fetches spam, disconnects and, for "INBOX" with at least
                                        // one kept message, saves them under a fresh
                                        // AddMailBoxUser id, skipping the save when that id is -1.
                                        Task.Run(() =>
                                        {
                                            GetSpamSpreadEmail(spamFolderTemp, out junkSpreadEmails, out junkSpreadRead);
                                            imapClient.Disconnect(true);
                                            if (emailFolder.FolderName == "INBOX" && junkSpreadEmails.Count > 0)
                                            {
                                                int spamMailBoxUserId = App.ElroniaDB.AddMailBoxUser(mailBoxUser);
                                                if (spamMailBoxUserId != -1)
                                                {
                                                    SaveSpamSpreadEmail(junkSpreadEmails, junkSpreadRead, spamMailBoxUserId);
                                                }
                                            }
                                        });
                                    }
                                }
                            }
                            if (shouldDisconnectImapClientOutsideOfTask)
                            {
                                imapClient.Disconnect(true);
                            }

                            return result;
                        }
                        // Only Success goes on to the load; NoFolderFound returns here.
                        if (result != ConnectEmailSeverNote.Success)
                        {
                            return result;
                        }


                        // Stays -1 for any folder other than "INBOX", which later skips saving
                        // spam-spread mail.
                        int mailBoxUserId = -1;
                        if (emailFolder.FolderName == "INBOX")
                        {
                            mailBoxUserId = App.ElroniaDB.AddMailBoxUser(mailBoxUser);

                            // update folder mailbox savedUserId in advance to prevent FK failure later
                            emailFolder.MailBoxUserId = mailBoxUserId;
                        }

                        // Paired with FinishLoadingEmails, called by the load task on success or
                        // by the timer below when success has not been flagged in time.
                        EmailMessageManager.Instance.BeginLoadingEmails(emailFolder);
                        bool successfullyLoadedEmails = false;
                        // Cancelled by the load's own catch or by the timer; the load checks it at
                        // its end so a result that arrives after the timer has reported failure is
                        // not also reported as success.
                        var loadAndParseEmailsCTS = new CancellationTokenSource();

                        // Runs fetch, parse and save after the connect task has returned Success,
                        // so outcomes here reach the app only through EmailMessageManager and the
                        // database.
                        Task.Run(() =>
                        {
                            try
                            {
                                folderTotalCount = folder.Count;
                                // Index of the first of the newest 15 messages; -1 as the end
                                // index tells MailKit's Fetch to run to the last message. Example:
                                // 40 messages give 25 and fetch indexes 25 to 39; 10 messages give
                                // 0 and fetch all 10.
                                int num = Math.Max(folder.Count - 15, 0);
                                folderEmails = GetFolderEmails(folder, num, -1);
                                if (isInboxOrSpamFolder)
                                {
                                    // Seen UIDs are read while this folder is still selected,
                                    // since OpenSpamFolder below opens another folder on the same
                                    // connection.
                                    folderReadEmails = folder.Search(SearchQuery.Seen).ToList();
                                    if (isInboxFolder)
                                    {
                                        // Overwrites the shared result; a missing or empty spam
                                        // folder leaves a non-Success value that skips the spam
                                        // fetch, and the flag check below then closes the
                                        // connection.
                                        result = OpenSpamFolder(imapClient, out spamFolderTemp);
                                    }
                                }
                                else
                                {
                                    // Folders other than inbox and spam get no Seen search or spam
                                    // pass, so the folder is closed without expunge right after
                                    // the fetch.
                                    folder.Close(false);
                                }

                                if (result == ConnectEmailSeverNote.Success)
                                {
                                    if (spamFolderTemp != null)
                                    {
                                        // Marks the connection as handled here so the check below
                                        // does not disconnect it a second time.
                                        shouldDisconnectImapClientOutsideOfTask = false;

                                        GetSpamSpreadEmail(spamFolderTemp, out junkSpreadEmails, out junkSpreadRead);
                                        // Disconnects before the parse and database work, so the
                                        // session is not held open during it.
                                        imapClient.Disconnect(true);
                                    }
                                }

                                if (shouldDisconnectImapClientOutsideOfTask)
                                {
                                    imapClient.Disconnect(true);
                                }

                                // save spam spread emails
                                if (emailFolder.FolderName == "INBOX")
                                {
                                    // Needs the id from AddMailBoxUser above; for any other folder
                                    // name mailBoxUserId is still -1 and spam-spread mail is
                                    // fetched but not saved.
                                    if (mailBoxUserId != -1)
                                    {
                                        if (junkSpreadEmails.Count > 0)
                                        {
                                            SaveSpamSpreadEmail(junkSpreadEmails, junkSpreadRead, mailBoxUserId);
                                        }
                                    }
                                }
                                if (folderEmails.Count > 0)
                                {
                                    // HasReadEmail is given the fetched emails and the Seen UIDs;
                                    // for folders outside inbox and spam the UID list is still
                                    // empty.
                                    var newMimEmailList = ParseEmail.Instance.HasReadEmail(folderEmails, folderReadEmails); // 1

                                    // LoadAllEmails is false when the server holds more than was
                                    // fetched. Example: 40 messages with 15 fetched give false; 12
                                    // messages with 12 fetched give true.
                                    if (folderTotalCount > newMimEmailList.Count)
                                    {
                                        emailFolder.LoadAllEmails = false;
                                    } else {
                                        emailFolder.LoadAllEmails = true;
                                    }

                                    // Deferred query, enumerated by Count below.
                                    var unReadMimeEmails = newMimEmailList.Where(x => !x.HasRead);//2

                                    int unReadCount = unReadMimeEmails.Count();
                                    emailFolder.UnreadEmailCount = unReadCount;
                                    emailFolder.TotalEmailCount = folderTotalCount;

                                    // The id returned here links the parsed messages to the folder
                                    // row, so the folder is saved before
                                    // ParseEmailsListISumMessage.
                                    int folderId = App.ElroniaDB.AddEmailFolder(emailFolder);
                                    ParseEmail.Instance.ParseEmailsListISumMessage(newMimEmailList, emailFolder.MailBoxUserId, folderId); //4

                                    if (isInboxOrSpamFolder)
                                    {
                                        // The tuple's second item is the unread count just
                                        // computed; the first item is 1 in each badge call of this
                                        // class.
                                        App.TabbedPageHelper.UpdateBadgeCount(new Tuple<int, int>(1, unReadCount));
                                    }
                                }

                                // Reached when GetFolderEmails returned nothing, including when
                                // its fetch threw, since it answers any error with an empty list.
                                if (folderEmails.Count == 0)
                                {
                                    emailFolder.LoadAllEmails = true;
                                    emailFolder.UnreadEmailCount = 0;
                                    emailFolder.TotalEmailCount = 0;
                                    // The save is queued to the UI thread, so it can still be
                                    // pending when FinishLoadingEmails below reports success.
                                    Device.BeginInvokeOnMainThread(() => {
                                        App.ElroniaDB.AddEmailFolder(emailFolder);  //3
                                    });
                                }
                            }
                            catch (Exception e)
                            {
                                LogManager.Instance.Log(String.Format("ImapClientReceiveEmail GetFolderEmailsVisIMAP load emails Error:{0}", e.ToString()));
                                // Cancelling marks the load as failed: successfullyLoadedEmails
                                // stays false and the timer reports Fail when it fires.
                                loadAndParseEmailsCTS.Cancel();
                            }

                            if (!(loadAndParseEmailsCTS.IsCancellationRequested))
                                {
                                successfullyLoadedEmails = true;
                                EmailMessageManager.Instance.FinishLoadingEmails(true, ConnectEmailSeverNote.Success);
                            }
                        }, loadAndParseEmailsCTS.Token);

                        // One-shot: returning false stops the Xamarin.Forms timer after its first
                        // tick, 30 s after the load was scheduled.
                        Device.StartTimer(TimeSpan.FromMilliseconds(InitialLoadEmailTimeoutMilliseconds), () => {
                            if (!successfullyLoadedEmails)
                            {
                                loadAndParseEmailsCTS.Cancel();
                                EmailMessageManager.Instance.FinishLoadingEmails(false, ConnectEmailSeverNote.Fail);
                            }
                            return false;
                        });

                        // Success here only means the load was started; its own outcome goes
                        // through EmailMessageManager.
                        result = ConnectEmailSeverNote.Success;
                        return result;
                    }
                    catch (Exception e)
                    {

                        LogManager.Instance.Log(String.Format("ImapClientReceiveEmail GetFolderEmailsVisIMAP Error:{0}", e.ToString()));
                        // Any exception in the connect phase becomes Fail; a background load
                        // already started keeps running.
                        result = ConnectEmailSeverNote.Fail;
                        return result;
                    }
                });

                // Blocks the caller for up to 50 s; on time-out only TimeOut is returned and the
                // connect task is left to finish on its own.
                if (!imapTask.Wait(EmailConnectServerMilliSeconds, ct))
                {
                    return HandlerTaskTimedOut(cts);
                }
                LogManager.Instance.Log(String.Format("ImapClientReceiveEmail GetFolderEmailsVisIMAP imapTask finished before timedout"));

                // The connect task finished in time; its value may be Fail, IsNotConnected,
                // AuthenticationFailed, NoFolderFound, Empty or Success.
                result = imapTask.Result;
                return result;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log(String.Format("ImapClientReceiveEmail GetFolderEmailsVisIMAP Error:{0}", e.ToString()));
                result = ConnectEmailSeverNote.Fail;
            }
            return result;
        }


        /// <summary>
        /// Loads a page of up to 15 messages below the stored message returned by
        /// App.ElroniaDB.GetEarlyEmailMessage. The connect task only fetches and disconnects; Seen
        /// marking, parsing into the existing folder id, the unread-count update and the badge run
        /// on the caller's thread after the task completes within 50 s.
        /// </summary>
        public ConnectEmailSeverNote GetOldEmailMessagesViaIMAP(MailBoxUser mailBoxUser, string password,
  EmailServer emailServer, EmailFolder emailFolder)
        {
            LogManager.Instance.Log(String.Format("ImapClientReceiveEmail - GetOldEmailMessageViaIMAP Called"));
            ConnectEmailSeverNote result = ConnectEmailSeverNote.Fail;
            try
            {
                ImapClient imapClient = null;
                // Filled by the task and read only after Wait reports it complete.
                List<UniqueId> readEmails = new List<UniqueId>();
                List<MimeEmails> oldEmails = new List<MimeEmails>();
                bool isInboxOrSpamFolder = IsInboxOrSpamFolder(emailFolder.FolderName);

                var cts = new CancellationTokenSource();
                var ct = cts.Token;
                var loadEmailsTask = Task<ConnectEmailSeverNote>.Factory.StartNew(() =>
                {
                    try
                    {
                        ///IMAP
                        imapClient = AuthenMailBoxUser(mailBoxUser.Username.Trim(), password.Trim(), emailServer);
                        result = ImapClientIsConnectAndAuthenticate(imapClient);
                        if (result != ConnectEmailSeverNote.Success)
                        {
                            return result;
                        }
                        ///AUTHENTICATION
                        var folder = OpenSpecialFolder(imapClient, emailFolder.FolderName);
                        // Any non-Success, Empty included, ends the page load; an empty remote
                        // folder has no older page.
                        result = CheckFolder(imapClient, folder);
                        if (result != ConnectEmailSeverNote.Success)
                        {
                            return result;
                        };

                        // A null return makes the Index read below throw, and the catch turns that
                        // into Fail.
                        var newestEmailSaved = App.ElroniaDB.GetEarlyEmailMessage(mailBoxUser.id, emailFolder.id);
                        int low = 0;
                        // Pages of 15 apply only when the remote folder has over 30 messages.
                        // Example: 100 messages and stored Index 60 give low 45, a fetch of 45 to
                        // 59 and LoadAllEmails false; stored Index 10 gives low 0, a fetch of 0 to
                        // 9 and LoadAllEmails true.
                        if (folder.Count > 30)
                        {
                            if(newestEmailSaved.Index > 15)
                            {
                                low = newestEmailSaved.Index - 15;
                                emailFolder.LoadAllEmails = false;
                            }
                            else 
                            {
                                emailFolder.LoadAllEmails = true;
                                low = 0;
                            }
                        }
                        else
                        {
                            // With 30 or fewer messages everything below the stored index is
                            // fetched in one go.
                            emailFolder.LoadAllEmails = true;
                            low = 0;
                        }

                        if (isInboxOrSpamFolder)
                        {
                            // Taken before Close so the Seen UIDs come from the same selected
                            // folder.
                            readEmails = folder.Search(SearchQuery.Seen).ToList();
                        }

                        // The end index is the stored Index minus 1 so the stored message itself
                        // is not fetched again.
                        oldEmails = GetFolderEmails(folder, low, newestEmailSaved.Index-1);

                        // Closing without expunge and disconnecting end the IMAP session before
                        // the parsing outside the task.
                        folder.Close(false);
                        imapClient.Disconnect(true);

                        result = ConnectEmailSeverNote.Success;
                        return result;
                    }
                    catch (Exception e)
                    {
                        LogManager.Instance.Log(String.Format("ImapClientReceiveEmail - GetOldEmailMessagesViaIMAP Error:{0}",  e.ToString()));
                        result = ConnectEmailSeverNote.Fail;
                        return result;
                    }
                });
                // Same 50 s bound as the first load; oldEmails and readEmails are used only once
                // this returns true.
                if (!loadEmailsTask.Wait(EmailConnectServerMilliSeconds, ct))
                {
                    return HandlerTaskTimedOut(cts);
                }

                result = loadEmailsTask.Result;
                if (result == ConnectEmailSeverNote.Success)
                {
                    var unReadCount = 0;
                    // Read state is marked here, after the task; for folders outside inbox and
                    // spam readEmails is still the empty list.
                    List<MimeEmails> markReadMimeEmails = ParseEmail.Instance.HasReadEmail(oldEmails, readEmails);
                    // Uses the ids already on mailBoxUser and emailFolder, unlike the first load,
                    // which takes the folder id from AddEmailFolder.
                    ParseEmail.Instance.ParseEmailsListISumMessage(markReadMimeEmails, mailBoxUser.id, emailFolder.id);
                    unReadCount = markReadMimeEmails.Where(x => !x.HasRead).Count();


                    // Unread counts accumulate: the page's unread messages are added to the stored
                    // count. Example: 4 stored unread plus 3 in this page gives 7.
                    int unReadEmailCount = emailFolder.UnreadEmailCount + unReadCount;
                    emailFolder.UnreadEmailCount = unReadEmailCount;

                    // Saves the updated count together with the LoadAllEmails flag set inside the
                    // task.
                    App.ElroniaDB.AddEmailFolder(emailFolder);
                    if (isInboxOrSpamFolder)
                    {
                        App.TabbedPageHelper.UpdateBadgeCount(new Tuple<int, int>(1, unReadCount));
                    }
                }
            }

            catch (Exception e)
            {
                LogManager.Instance.Log(String.Format("ImapClientReceiveEmail - GetOldEmailMessageViaIMAP Error:{0}", e.ToString()));
                result = ConnectEmailSeverNote.Fail;
            }
            return result;
        }
   

        /// <summary>
        /// Pulls messages newer than the latest stored one and, for inbox folders, refreshes
        /// SpamSpreadFolder. The connect task only collects lists; storing, unread counts,
        /// notification and badge run on the caller's thread afterwards when the task returned
        /// Success or Empty.
        /// </summary>
        public ConnectEmailSeverNote GetNewEmailMessageViaIMAP(MailBoxUser mailBoxUser, string password,
    EmailServer emailServer, EmailFolder emailFolder)
        {
            LogManager.Instance.Log(String.Format("ImapClientReceiveEmail GetNewEmailMessageViaIMAP Called"));
            ConnectEmailSeverNote result = ConnectEmailSeverNote.Fail;
            try
            {
                ImapClient imapClient = null;
                IMailFolder spamFolderTemp = null;
                // listEmails holds the fetched MIME data, newEmails the short summaries passed to
                // NewEmailsNotification, and junkEmails with junkReadEmails the spam-spread fetch
                // and its Seen UIDs.
                List<MimeEmails> listEmails = new List<MimeEmails>();
                List<Models.EmailModels.EmailMessage> newEmails = new List<Models.EmailModels.EmailMessage>();
                List<MimeEmails> junkEmails = new List<MimeEmails>();
                List<UniqueId> junkReadEmails = new List<UniqueId>();
                bool isInboxFolder = EmailFolderHelpers.Instance.IsInboxFolder(emailFolder.FolderName);

                var cts = new CancellationTokenSource();
                var ct = cts.Token;
                var loadEmailsTask = Task<ConnectEmailSeverNote>.Factory.StartNew(() =>
                {
                    try
                    {
                        LogManager.Instance.Log(String.Format("ImapClientReceiveEmail GetNewEmailMessageViaIMAP imaptask is starting"));
                        ///IMAP
                        imapClient = AuthenMailBoxUser(mailBoxUser.Username, password, emailServer); // step one IMAP connection
                        result = ImapClientIsConnectAndAuthenticate(imapClient);
                        if (result != ConnectEmailSeverNote.Success)
                        {
                            return result;
                        }
                        ///AUTHENTICATION
                        var folder = OpenSpecialFolder(imapClient, emailFolder.FolderName);
                        result = CheckFolder(imapClient, folder);

                        // An empty folder still gets the spam pass for inboxes; result then takes
                        // OpenSpamFolder's value, so the caller's Success-or-Empty test fails when
                        // the spam folder is missing.
                        if (result == ConnectEmailSeverNote.Empty)
                        {
                            if (isInboxFolder)
                            {
                                result = OpenSpamFolder(imapClient, out spamFolderTemp);
                                if (result == ConnectEmailSeverNote.Success)
                                {
                                    if (spamFolderTemp != null)
                                    {
                                        GetSpamSpreadEmail(spamFolderTemp, out junkEmails, out junkReadEmails);
                                    }
                                }
                            }
                            imapClient.Disconnect(true);
                            return result;
                        }

                        if (result != ConnectEmailSeverNote.Success)
                        {
                            return result;
                        }

                        // Null means nothing is stored yet for this folder, which makes this a
                        // first sync of the newest 15.
                        var newestEmailSaved = App.ElroniaDB.GetLatestEmailMessage(mailBoxUser.id, emailFolder.id);
                        int remoteFolderLower = 0;
                        if (newestEmailSaved == null)
                        {
                            if (folder.Count > 15)
                            {
                                emailFolder.LoadAllEmails = false;
                            }
                            else {
                                emailFolder.LoadAllEmails = true;
                            }
                            // Example: 40 messages give a lower bound of 25 and LoadAllEmails
                            // false; 9 messages give 0 and true.
                            remoteFolderLower = Math.Max(folder.Count - 15, 0);
                        }
                        else
                        {
                            // Resumes one past the stored index. Example: stored Index 41 in a
                            // 45-message folder fetches 42 to 44.
                            remoteFolderLower = newestEmailSaved.Index + 1;
                        }

                        // No new messages: stored Index 44 in a 45-message folder gives a lower
                        // bound of 45. Inboxes still take the spam pass before disconnecting, and
                        // result carries that pass's value, or CheckFolder's Success for other
                        // folders.
                        if (folder.Count == remoteFolderLower)
                        {
                            if (isInboxFolder)
                            {

                                result = OpenSpamFolder(imapClient, out spamFolderTemp);
                                if (result == ConnectEmailSeverNote.Success)
                                {
                                    if (spamFolderTemp != null)
                                    {
                                        GetSpamSpreadEmail(spamFolderTemp, out junkEmails, out junkReadEmails);
                                    }
                                }
                            }

                            imapClient.Disconnect(true);
                            return result;
                        }
                        // Set on the in-memory folder only; it is saved by the AddEmailFolder call
                        // after the task, which runs only when listEmails is not empty.
                        emailFolder.TotalEmailCount = folder.Count;
                        listEmails = GetFolderEmails(folder, remoteFolderLower, -1);
                        foreach (var email in listEmails)
                        {
                            // Only index, UID, sender and subject are copied for the notification;
                            // From's ToString renders the whole sender address list.
                            newEmails.Add(new EmailMessage()
                            {
                                Index = email.Index,
                                UniqueId = email.UniqueId,
                                From = email.MessageSummary.Envelope.From.ToString(),
                                Subject = email.MessageSummary.Envelope.Subject
                            });
                        }
                        if (isInboxFolder)
                        {
                            // Whether a SpamSpreadFolder row is stored decides between a first
                            // spam fetch and the comparison below.
                            var junkSpreadFolder = App.ElroniaDB.GetEmailFolder(mailBoxUser.id, "SpamSpreadFolder");
                            if (junkSpreadFolder == null) {

                                result = OpenSpamFolder(imapClient, out spamFolderTemp);
                                if (result == ConnectEmailSeverNote.Success)
                                {
                                    if (spamFolderTemp != null)
                                    {
                                        GetSpamSpreadEmail(spamFolderTemp, out junkEmails, out junkReadEmails);
                                    }
                                }
                            } else {
                                var junkSpreadEmailMessages = App.ElroniaDB.GetAllEmailsViaFolder(mailBoxUser.id, junkSpreadFolder.id);
                                // On this path junkEmails is still the empty list from its
                                // declaration, so the comparison is against zero and any stored
                                // spam-spread message triggers a fetch.
                                if (junkSpreadEmailMessages.Count() != junkEmails.Count)
                                { 
                                result = OpenSpamFolder(imapClient, out spamFolderTemp);
                                if (result == ConnectEmailSeverNote.Success)
                                {
                                    if (spamFolderTemp != null)
                                    {
                                        GetSpamSpreadEmail(spamFolderTemp, out junkEmails, out junkReadEmails);
                                    }
                                }
                                }
                            }
                        }

                        // Disconnect and Success follow the spam pass whatever OpenSpamFolder
                        // returned, so a missing spam folder does not fail a run that found new
                        // mail.
                        imapClient.Disconnect(true);
                        result = ConnectEmailSeverNote.Success;
                        return result;
                    }
                    catch (ArgumentNullException e)
                    {
                        LogManager.Instance.Log(String.Format("ImapClientReceiveEmail GetNewEmailMessageViaIMAP ArgumentNullException Error:{0}", e.ToString()));
                        // Returns whatever result held when the exception was thrown, which may
                        // already be Success from CheckFolder.
                        return result;
                    }

                    catch (ArgumentOutOfRangeException e)
                    {
                        LogManager.Instance.Log(String.Format("ImapClientReceiveEmail GetNewEmailMessageViaIMAP ArgumentOutOfRangeException Error: {0}", e.ToString()));
                        return result;
                    }

                    catch (Exception e)
                    {
                        LogManager.Instance.Log(String.Format("ImapClientReceiveEmail GetNewEmailMessageViaIMAP imaptask Error:{0}", e.ToString()));
                        return result;
                    }
                });
                if (!loadEmailsTask.Wait(EmailConnectServerMilliSeconds, ct))
                {
                    return HandlerTaskTimedOut(cts);
                }

                LogManager.Instance.Log(String.Format("ImapClientReceiveEmail GetNewEmailMessageViaIMAP imapTask finished before timedout"));

                // Filled only by the update branch below where more spam-spread messages were
                // fetched than are stored; the notification code further down reads it.
                result = loadEmailsTask.Result; 
                List<MimeEmails> remainingJunkReceived = new List<MimeEmails>();
                if (result == ConnectEmailSeverNote.Success || result == ConnectEmailSeverNote.Empty)
                {
                    // Spam-spread storage runs for Empty too, so an empty inbox still refreshes
                    // it.
                    if (junkEmails.Count > 0)
                    {

                        var junkSpreadFolder = App.ElroniaDB.GetEmailFolder(mailBoxUser.id, "SpamSpreadFolder");
                        // first time
                        if (junkSpreadFolder == null)
                        {
                            // First time: SaveSpamSpreadEmail creates the SpamSpreadFolder row and
                            // its messages.
                            SaveSpamSpreadEmail(junkEmails, junkReadEmails, mailBoxUser.id);
                        }
                        else // update
                        {
                            var junkSpreadEmailMessages = App.ElroniaDB.GetAllEmailsViaFolder(mailBoxUser.id, junkSpreadFolder.id);
                            var junkSpreadEmailCount = junkSpreadEmailMessages.Count();

                            // Equal counts leave the stored spam-spread messages untouched.
                            if (junkEmails.Count != junkSpreadEmailCount)
                            {
                                // Fewer on the server than stored: every stored message is deleted
                                // and the fetched set is stored again with fresh counts. Example:
                                // 8 stored and 5 fetched deletes 8 and saves 5.
                                if (junkSpreadEmailCount > junkEmails.Count) {
                                    foreach (EmailMessage junkMsg in junkSpreadEmailMessages)
                                    {
                                        App.ElroniaDB.DeleteEmailMessage(junkMsg.id);
                                    }

                                    var newMimEmailList1 = ParseEmail.Instance.HasReadEmail(junkEmails, junkReadEmails); // 1
                                    var unReadMimeEmails1 = newMimEmailList1.Where(x => !x.HasRead);//2
                                    int unReadCount1 = unReadMimeEmails1.Count();

                                    junkSpreadFolder.UnreadEmailCount = unReadCount1;
                                    junkSpreadFolder.TotalEmailCount = junkEmails.Count;

                                    // The existing folder object goes back through AddEmailFolder,
                                    // and the id it returns receives the re-parsed messages.
                                    int folderId = App.ElroniaDB.AddEmailFolder(junkSpreadFolder);
                                    ParseEmail.Instance.ParseEmailsListISumMessage(newMimEmailList1, mailBoxUser.id, folderId); //4
                                }
                                else if (junkSpreadEmailCount < junkEmails.Count) {
                                    // More on the server than stored: only fetched messages with
                                    // an index above the latest stored one are kept. Example:
                                    // latest stored Index 7 and fetched indexes 5 to 9 keep 8 and
                                    // 9.
                                    var latestEmailMsg = App.ElroniaDB.GetLatestEmailMessage(mailBoxUser.id, junkSpreadFolder.id);
                                    foreach (MimeEmails receivedJunkEmail in junkEmails)
                                    {
                                        if (receivedJunkEmail.Index > latestEmailMsg.Index)
                                        {
                                            remainingJunkReceived.Add(receivedJunkEmail);
                                        }
                                    }
                                    var newMimEmailList = ParseEmail.Instance.HasReadEmail(remainingJunkReceived, junkReadEmails); // 1
                                    var unReadMimeEmails = newMimEmailList.Where(x => !x.HasRead);//2
                                    int unReadCount = unReadMimeEmails.Count();

                                    // The unread count grows by the kept messages while the total
                                    // is replaced by the fetched count.
                                    junkSpreadFolder.UnreadEmailCount += unReadCount;
                                    junkSpreadFolder.TotalEmailCount = junkEmails.Count;

                                    int folderId = App.ElroniaDB.AddEmailFolder(junkSpreadFolder);
                                    ParseEmail.Instance.ParseEmailsListISumMessage(newMimEmailList, mailBoxUser.id, folderId); //4
                                }
                            }
                        }
                    }

                    // Only the synced folder's mail is parsed here; the spam-spread remainder was
                    // parsed into SpamSpreadFolder above and is only joined to the notification
                    // list.
                    if (listEmails.Count > 0)
                    {
                        ParseEmail.Instance.ParseEmailsListISumMessage(listEmails, mailBoxUser.id, emailFolder.id);
                        // Every new message counts as unread, with no Seen check; newEmails is
                        // counted before the spam-spread remainder is appended below, so that
                        // remainder is not added here. Example: 5 stored unread and 3 new give 8.
                        int unreadEmailCount = emailFolder.UnreadEmailCount + newEmails.Count();
                        emailFolder.UnreadEmailCount = unreadEmailCount;
                        App.ElroniaDB.AddEmailFolder(emailFolder);

                        if (remainingJunkReceived.Count > 0)
                        {
                            foreach (var remainEmail in remainingJunkReceived)
                            {
                                newEmails.Add(new EmailMessage()
                                {
                                    Index = remainEmail.Index,
                                    UniqueId = remainEmail.UniqueId,
                                    From = remainEmail.MessageSummary.Envelope.From.ToString(),
                                    Subject = remainEmail.MessageSummary.Envelope.Subject
                                });
                            }
                        }

                        // Both the notification and the badge below include the spam-spread
                        // remainder.
                        EmailMessageManager.Instance.NewEmailsNotification(mailBoxUser, newEmails);
                        if (IsInboxOrSpamFolder(emailFolder.FolderName))
                        {
                            App.TabbedPageHelper.UpdateBadgeCount(new Tuple<int, int>(1, newEmails.Count));
                        }
                    } else {
                        // With no new folder mail the notification carries only the spam-spread
                        // remainder, which may be empty.
                        var remainingList = new List<EmailMessage>();
                        if (remainingJunkReceived.Count > 0)
                        {
                            foreach (var remainEmail in remainingJunkReceived)
                            {
                                remainingList.Add(new EmailMessage()
                                {
                                    Index = remainEmail.Index,
                                    UniqueId = remainEmail.UniqueId,
                                    From = remainEmail.MessageSummary.Envelope.From.ToString(),
                                    Subject = remainEmail.MessageSummary.Envelope.Subject
                                });
                            }
                        }

                        EmailMessageManager.Instance.NewEmailsNotification(mailBoxUser, remainingList);
                    }
                }
            }

            catch (Exception e)
            {
                // result keeps the task's value, so a failure in the storing steps is logged but
                // not reflected in the return code.
                LogManager.Instance.Log(String.Format("ImapClientReceiveEmail GetNewEmailMessageViaIMAP Error:{0}", e.ToString()));
            }
            return result;
        }

        /// <summary>
        /// Creates a new SpamSpreadFolder row for the given user with unread and total counts,
        /// parses the messages into the id AddEmailFolder returns, and passes the unread count to
        /// the badge.
        /// </summary>
        private void SaveSpamSpreadEmail(List<MimeEmails> junkSpreadEmails, List<UniqueId> junkSpreadRead, int mailBoxUserId)
        {
            List<MimeEmails> markReadMimeEmails = ParseEmail.Instance.HasReadEmail(junkSpreadEmails, junkSpreadRead);
            int junkSpreadUnRead = markReadMimeEmails.Where(x => !x.HasRead).Count();
            EmailFolder junkSpreadFolder = new EmailFolder
            {
                MailBoxUserId = mailBoxUserId,
                FolderName = "SpamSpreadFolder",
                UnreadEmailCount = junkSpreadUnRead,
                TotalEmailCount = junkSpreadEmails.Count,
            };
            int saveJunkFolderId = App.ElroniaDB.AddEmailFolder(junkSpreadFolder);
            ParseEmail.Instance.ParseEmailsListISumMessage(markReadMimeEmails, mailBoxUserId, saveJunkFolderId); //4
            App.TabbedPageHelper.UpdateBadgeCount(new Tuple<int, int>(1, junkSpreadUnRead));
        }

        /// <summary>
        /// Cancels the shared token source at most once and returns TimeOut even if cancelling
        /// throws; the task itself is not stopped by this.
        /// </summary>
        private ConnectEmailSeverNote HandlerTaskTimedOut(CancellationTokenSource cts)
        {
            try
            {
                if (!(cts.IsCancellationRequested))
                {
                    cts.Cancel();
                }
            }
            catch (Exception e)
            {

                LogManager.Instance.Log(String.Format("ImapClientReceiveEmail HandlerTaskTimedOut Error:{0}", e.ToString()));
            }
            return ConnectEmailSeverNote.TimeOut;
        }

        /// <summary>
        /// True for names EmailFolderHelpers treats as inbox or spam; an exception from either
        /// helper yields false.
        /// </summary>
        private bool IsInboxOrSpamFolder(string folderName)
        {
            bool isInboxOrSpamFolder = false;
            try
            {
                bool isInbox = EmailFolderHelpers.Instance.IsInboxFolder(folderName);
                bool isSpam = EmailFolderHelpers.Instance.IsSpamFolder(folderName);
                if (isInbox || isSpam)
                {
                    isInboxOrSpamFolder = true;
                }
                else
                {
                    isInboxOrSpamFolder = false;
                }
            }
            catch (Exception e)
            {

                LogManager.Instance.Log(String.Format("ImapClientReceiveEmail IsInboxOrSpamFolder Error:{0}", e.ToString()));
            }

            return isInboxOrSpamFolder;
        }

        // STEP 1
        private ImapClient AuthenMailBoxUser(string mailAccount, string mailPassword, EmailServer emailServer)
        {
            // Connects with SslOnConnect, so TLS starts at once on the given port rather than
            // through STARTTLS, then authenticates. On failure the error is logged and the client
            // is still returned, possibly connected but unauthenticated, for
            // ImapClientIsConnectAndAuthenticate to classify; null comes back only when the
            // constructor throws.
            ImapClient imapClient = null;
            try
            {
                imapClient = new ImapClient();

                LogManager.Instance.Log(string.Format("ImapClientReceiveEmail AuthenMailBoxUser  mailAccount:{0} ", mailAccount));
                LogManager.Instance.Log(string.Format("ImapClientReceiveEmail AuthenMailBoxUser  ImapServer: {0} , ImapPort:{1}",
                emailServer.Server, emailServer.Port));

                // Note: since we don't have an OAuth2 token, disable the XOAUTH2 authentication mechanism.
                imapClient.Connect(emailServer.Server, emailServer.Port,
                    SecureSocketOptions.SslOnConnect);
                // The removal follows Connect because the server's advertised mechanisms are
                // filled in while connecting.
                imapClient.AuthenticationMechanisms.Remove("XOAUTH2");

                imapClient.Authenticate(mailAccount, mailPassword);

                return imapClient;
            }
            catch (ServiceNotConnectedException e)
            {

                LogManager.Instance.Log(String.Format("ImapClientReceiveEmail AuthenMailBoxUser Error ServiceNotConnectedException:{0}", e.ToString()));
            }
            catch (AuthenticationException e)
            {

                LogManager.Instance.Log(String.Format("ImapClientReceiveEmail AuthenMailBoxUser Error AuthenticationException:{0}", e.ToString()));
            }
            catch (Exception e)
            {

                LogManager.Instance.Log(String.Format("ImapClientReceiveEmail AuthenMailBoxUser  Error: {0}", e.ToString()));
            }
            return imapClient;

        }

        /// <summary>
        /// Checks connection before authentication: null gives AuthenticationFailed, no connection
        /// IsNotConnected, and connected but unauthenticated gives AuthenticationFailed after
        /// disconnecting so no half-open session remains.
        /// </summary>
        private ConnectEmailSeverNote ImapClientIsConnectAndAuthenticate(ImapClient imapClient)
        {
            ConnectEmailSeverNote connect = ConnectEmailSeverNote.Success;
            try
            {
                if (imapClient != null)
                {
                    if (!imapClient.IsConnected)
                    {
                        connect = ConnectEmailSeverNote.IsNotConnected;
                    }
                    else if (!imapClient.IsAuthenticated)
                    {
                        connect = ConnectEmailSeverNote.AuthenticationFailed;
                        imapClient.Disconnect(true);
                    }
                }
                else
                {
                    connect = ConnectEmailSeverNote.AuthenticationFailed;
                }
            }
            catch (Exception e)
            {

                LogManager.Instance.Log(String.Format("ImapClientReceiveEmail ImapClientIsConnectAndAuthenticate Error:{0}", e.ToString()));
                connect = ConnectEmailSeverNote.AuthenticationFailed;
            }
            return connect;
        }

        /// <summary>
        /// Opens the named folder read-only, so fetching does not set Seen on the server. Returns
        /// null when GetFolder fails, or the folder unopened when Open fails; CheckFolder treats
        /// both as NoFolderFound.
        /// </summary>
        private IMailFolder OpenSpecialFolder(ImapClient imapClient, string folderName)
        {
            IMailFolder folder = null;
            try
            {
                LogManager.Instance.Log(String.Format("ImapClientReceiveEmail OpenSpecialFolder which folder:{0}", folderName));
                folder = imapClient.GetFolder(folderName);
                folder.Open(FolderAccess.ReadOnly);
            }
            catch (FolderNotFoundException e)
            {

                LogManager.Instance.Log(String.Format("ImapClientReceiveEmail OpenSpecialFolder FolderNotFoundException Error:{0}", e.ToString()));
            }
            catch (FolderNotOpenException e)
            {

                LogManager.Instance.Log(String.Format("ImapClientReceiveEmail OpenSpecialFolder FolderNotOpenException Error FolderNotOpenException:{0}", e.ToString()));
            }
            catch (Exception e)
            {

                LogManager.Instance.Log(String.Format("ImapClientReceiveEmail OpenSpecialFolder Error:{0}", e.ToString()));
            }

            return folder;
        }

        /// <summary>
        /// Returns NoFolderFound for a null or unopened folder or any error, Empty for zero
        /// messages, and Success otherwise.
        /// </summary>
        private ConnectEmailSeverNote CheckFolder(ImapClient imapClient, IMailFolder folder)
        {
            ConnectEmailSeverNote connect = ConnectEmailSeverNote.Success;
            try
            {
                if (folder == null || !folder.IsOpen)
                {
                    connect = ConnectEmailSeverNote.NoFolderFound;
                    return connect;
                }
                else
                {
                    if (folder.Count == 0)
                    {
                        connect = ConnectEmailSeverNote.Empty;
                        return connect;
                    }
                }
            }
            catch (Exception e)
            {

                LogManager.Instance.Log(String.Format("ImapClientReceiveEmail CheckFolder Error:{0}", e.ToString()));

                connect = ConnectEmailSeverNote.NoFolderFound;
            }
            return connect;
        }

        /// <summary>
        /// Finds and opens the spam folder read-only on the same connection; IMAP keeps one
        /// selected folder per connection, so the folder open before is no longer selected
        /// afterwards. Success means an open spam folder with messages; on Empty the out folder is
        /// set but callers skip it.
        /// </summary>
        private ConnectEmailSeverNote OpenSpamFolder(ImapClient imapClient, out IMailFolder spamFolderTemp)
        {
            ConnectEmailSeverNote result = ConnectEmailSeverNote.Fail;
            spamFolderTemp = null;
            try
            {
                spamFolderTemp = GetSpamFolder(imapClient);
                if (spamFolderTemp == null)
                {
                    // With no spam folder, reading FullName on null below throws and the empty
                    // catch returns this NoJunkOrSpamFolder value.
                    result = ConnectEmailSeverNote.NoJunkOrSpamFolder;
                }
                spamFolderTemp = OpenSpecialFolder(imapClient, spamFolderTemp.FullName);
                result = CheckFolder(imapClient, spamFolderTemp);
            }
            catch (Exception)
            {
            }
            return result;

        }

        /// <summary>
        /// Open the junk folder 
        /// it will return a list of spam emails and 
        /// a list of read spam emails
        /// </summary>
        private void GetSpamSpreadEmail(IMailFolder spamFolderTemp, out List<MimeEmails> junkEmails, out List<UniqueId> junkUnReadEmails)
        {
            // Both outs start as empty lists, so callers get non-null lists even on error. The
            // second out receives the UIDs the server flags Seen, searched after the fetch; if
            // that search throws, the fetched messages are kept with an empty list.
            junkEmails = new List<MimeEmails>();
            junkUnReadEmails = new List<UniqueId>();
            try
            {
                junkEmails = GetSpamSpreadEmails(spamFolderTemp);
                junkUnReadEmails = spamFolderTemp.Search(SearchQuery.Seen).ToList();
            }
            catch (Exception e)
            {

                LogManager.Instance.Log(String.Format("ImapClientReceiveEmail GetSpamSpreadEmail Error:{0}", e.ToString()));
            }
        }

        /// <summary>
        /// Lists all folders, subscribed or not, in the account's first personal namespace without
        /// status data and returns the first whose full name EmailFolderHelpers classes as spam;
        /// null when none matches or on any error, such as an account with no personal namespace.
        /// </summary>
        private IMailFolder GetSpamFolder(ImapClient imapClient)
        {
            try
            {

                List<IMailFolder> folders = imapClient.GetFolders(imapClient.PersonalNamespaces[0], StatusItems.None, false).ToList();

                foreach (var folderSel in folders)
                {
                    if (EmailFolderHelpers.Instance.IsSpamFolder(folderSel.FullName))
                    {
                        return folderSel;
                    }
                }
            }
            catch (Exception e)
            {

                LogManager.Instance.Log(String.Format("ImapClientReceiveEmail GetSpamFolder Error:{0}", e.ToString()));
            }

            return null;
        }

        /// <summary>
        /// Fetches the newest 10 messages of the spam folder and keeps those that
        /// ParseEmail.IsReasonableIPAddress accepts from their headers, parsing body and
        /// attachments for each; on error the messages kept so far are returned rather than an
        /// empty list.
        /// </summary>
        private List<MimeEmails> GetSpamSpreadEmails(IMailFolder spamFolder)
        {
            List<MimeEmails> emails = new List<MimeEmails>();
            try
            {
                HashSet<HeaderId> set = new HashSet<HeaderId>();
                set.Add(HeaderId.ContentType);
                // IsReasonableIPAddress below reads the Received headers, so they are fetched too.
                set.Add(HeaderId.Received);

                // Example: 25 messages give 15, fetching indexes 15 to 24; 6 messages give 0,
                // fetching all 6.
                int spam_downLimit = Math.Max(spamFolder.Count - 10, 0);
                // fetch the basic info of email as well as the ContentType - so that we know what attachments to load

                foreach (var summary in spamFolder.Fetch(spam_downLimit, -1, MessageSummaryItems.UniqueId | MessageSummaryItems.Full | MessageSummaryItems.BodyStructure
                       | MessageSummaryItems.GMailThreadId | MessageSummaryItems.GMailLabels
                       | MessageSummaryItems.References | MessageSummaryItems.Size, set))
                {
                    // Only messages for which the check returns true are kept; the rest are
                    // skipped without parsing.
                    bool isJunkEmail = ParseEmail.Instance.IsReasonableIPAddress(summary.Headers);
                    if (isJunkEmail)
                    {
                        // Parsing is given the spam folder, which is the folder selected on the
                        // connection at this point.
                        var mainBody = ParseEmail.Instance.ParseEmailBodyISumMessage(spamFolder, summary.UniqueId, summary.Body);
                        List<Attachment> attachs = new List<Attachment>();
                        if (summary.Attachments.Count() > 0)
                        {
                            attachs = ParseEmail.Instance.ParseEmailAttachmentISumMessage(summary.Attachments);
                        }
                        emails.Add(new MimeEmails()
                        {
                            Index = summary.Index,
                            UniqueId = summary.UniqueId.Id,
                            HasRead = false,
                            MessageSummary = summary,
                            MainBody = mainBody,
                            Attachments = attachs,
                        });

                    }
                }
                return emails;
            }
            catch (Exception e)
            {

                LogManager.Instance.Log(String.Format("ImapClientReceiveEmail GetSpamSpreadEmails Error: {0}", e.ToString()));
            }
            return emails;
        }

        /// <summary>
        /// Fetches indexes startIndex to endIndex, with -1 meaning the last message, and builds one
        /// MimeEmails per message with HasRead false; the first and older loads then set read state
        /// through HasReadEmail. Any error discards the partial list and returns an empty one,
        /// which callers read as no emails.
        /// </summary>
        private List<MimeEmails> GetFolderEmails(IMailFolder folder, int startIndex, int endIndex)
        {
                LogManager.Instance.Log(String.Format("ImapClientReceiveEmail GetFolderEmails Called"));


            try
            {
                List<MimeEmails> listMimEmails = new List<MimeEmails>();

                foreach (var summary in folder.Fetch(startIndex, endIndex, MessageSummaryItems.UniqueId | MessageSummaryItems.Full | MessageSummaryItems.BodyStructure
                    | MessageSummaryItems.GMailThreadId | MessageSummaryItems.GMailLabels
                    | MessageSummaryItems.References | MessageSummaryItems.Size))
                {

                    List<Attachment> atts = new List<Attachment>();
                    // Attachments are parsed only when the body structure lists some; otherwise an
                    // empty list is stored.
                    if (summary.Attachments.Count() > 0)
                    {
                        atts = ParseEmail.Instance.ParseEmailAttachmentISumMessage(summary.Attachments);
                    }
                    var mainBody = ParseEmail.Instance.ParseEmailBodyISumMessage(folder, summary.UniqueId, summary.Body);
                    listMimEmails.Add(new MimeEmails()
                    {
                        Index = summary.Index,
                        UniqueId = summary.UniqueId.Id,
                        HasRead = false,
                        MessageSummary = summary,
                        MainBody = mainBody,
                        Attachments = atts,
                    });

                }
                return listMimEmails;
            }
            catch (Exception e)
            {

                LogManager.Instance.Log(String.Format("ImapClientReceiveEmail GetFolderEmails Error:{0}", e.ToString()));
                return new List<MimeEmails>();
            }

        }
    }
}
