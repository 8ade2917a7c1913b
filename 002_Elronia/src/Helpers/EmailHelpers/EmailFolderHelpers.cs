/*
 * Turns the folder names an account reports into the app's folder kinds: inbox, sent, drafts,
 * trash and spam. The five name tests decide the kind for every other method. ReSortEmailFolder
 * uses them to set per-platform icons, localized names and unread flags, then returns the four
 * main folders in a fixed order. FolderNameToShowName and EmailListPageTitle use them for display
 * names and page titles. The inbox's unread figure also counts a stored folder named
 * "SpamSpreadFolder", looked up for the current mailbox user. Every method except
 * GetSpamFolderUnReadCount catches exceptions, logs them and returns a fallback value.
 */
using System;
using System.Collections.Generic;
using Elronia.Managers;
using Elronia.Models.EmailModels;
using Elronia.Resx;
using Elronia.ViewModels.EmailViewModels;
using Xamarin.Forms;

namespace Elronia.Helpers.EmailHelpers
{
    /// <summary>
    /// A singleton with no instance fields. The private constructor makes Instance the only way in,
    /// and every input comes from parameters or from static view-model state.
    /// </summary>
    public class EmailFolderHelpers
    {
        private EmailFolderHelpers()
        {
        }

        public static EmailFolderHelpers Instance { get; }
            = new EmailFolderHelpers();

        /// <summary>
        /// 设置Email文件夹图标
        /// </summary>
        /// <param name="tempFolder">目标文件夹</param>
        /// <param name="selectedIcon">选中时的图标</param>
        /// <param name="noSelectedIcon">未选中时的图标</param>
        /// <returns></returns>
        private EmailFolder SetEmailFolderIcon(EmailFolder tempFolder, string selectedIcon, string noSelectedIcon)
        {
            try
            {
                // The folder counts as selected when its raw name equals the current folder's
                // name, and case matters here. If CredentialViewModel.CurrentFolder is null, this
                // access throws and the catch returns the folder with its icon unchanged.
                if (CredentialViewModel.CurrentFolder.FolderName == tempFolder.FolderName)
                {
                    tempFolder.FolderIcon = (FileImageSource)ImageSource.FromFile(selectedIcon);
                }
                else
                {
                    tempFolder.FolderIcon = (FileImageSource)ImageSource.FromFile(noSelectedIcon);
                }

                // The folder passed in is changed in place and handed back. The caller's own
                // reference therefore already shows the new icon.
                return tempFolder;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailFolderHelpers SetEmailFolderIcon Error:" + ex.ToString());
                return tempFolder;
            }
        }

        /// <summary>
        /// 重新排序Email文件夹，顺序是收件箱、发件箱、草稿箱、垃圾箱
        /// </summary>
        /// <param name="id">Email账号id</param>
        /// <param name="type">Email账号类型</param>
        /// <returns>重新排序后的Email文件夹列表</returns>
        public List<EmailFolder> ReSortEmailFolder(int id, string type, List<EmailFolder> emailFolders)
        {
            try
            {
                // allFolders gets every input folder in the same order, so an index recorded below
                // points at the same folder in both lists. tempFolders collects the ordered
                // result.
                List<EmailFolder> allFolders = new List<EmailFolder>();
                List<EmailFolder> tempFolders = new List<EmailFolder>();
                // Each index stays -1 until a folder of that kind turns up. If two folders match
                // the same kind, the later index replaces the earlier one, so the later folder is
                // the one returned.
                int inboxIndex = -1;
                int sendIndex = -1;
                int draftsIndex = -1;
                int deletedIndex = -1;
                // A null list throws here, and the catch returns an empty list.
                for (int i = 0; i < emailFolders.Count; i++)
                {
                    EmailFolder tempFolder = emailFolders[i];
                    string folderName = emailFolders[i].FolderName;
                    // The five tests are separate ifs, not an else-if chain, so each folder is
                    // checked against every kind. Their name sets don't overlap, so at most one
                    // branch changes a given folder.
                    if (IsInboxFolder(folderName))
                    {
                        inboxIndex = i;
                        // Icons are set only on Android and iOS. On any other platform FolderIcon
                        // keeps its earlier value, but names and flags are still set.
                        if (Device.RuntimePlatform.Equals("Android"))
                        {
                            tempFolder = SetEmailFolderIcon(tempFolder, "inbox.png", "inbox_gray.png");
                        }
                        else if (Device.RuntimePlatform.Equals("iOS"))
                        {
                            tempFolder = SetEmailFolderIcon(tempFolder, "images/inbox_blue.png", "images/inbox_black.png");
                        }
                        tempFolder.FolderShowName = AppResources.EmailFolderInbox;
                        // As in the list's title (EmailListPageTitle), the Inbox counts the unread spread mail too.
                        tempFolder.UnreadEmailCount += GetSpamFolderUnReadCount();
                        // The addition above writes into the folder object itself, so calling this
                        // method again on the same instances adds the spread count a second time.
                        // For example, 4 unread plus 3 in the spread folder makes UnreadEmailCount
                        // 7 and HasUnreadEmails true.
                        if (tempFolder.UnreadEmailCount > 0)
                        {
                            tempFolder.HasUnreadEmails = true;
                        }
                        else
                        {
                            tempFolder.HasUnreadEmails = false;
                        }
                    }

                    if (IsSentFolder(folderName))
                    {
                        sendIndex = i;
                        if (Device.RuntimePlatform.Equals("Android"))
                        {
                            tempFolder = SetEmailFolderIcon(tempFolder, "sent.png", "sen_gray.png");
                        }
                        else if (Device.RuntimePlatform.Equals("iOS"))
                        {
                            tempFolder = SetEmailFolderIcon(tempFolder, "images/send_blue.png", "images/send_black.png");
                        }
                        tempFolder.FolderShowName = AppResources.EmailFolderSent;
                        // Sent, drafts and trash never show an unread marker, whatever their
                        // UnreadEmailCount is.
                        tempFolder.HasUnreadEmails = false;
                    }

                    if (IsDraftsFolder(folderName))
                    {
                        draftsIndex = i;
                        if (Device.RuntimePlatform.Equals("Android"))
                        {
                            tempFolder = SetEmailFolderIcon(tempFolder, "draft.png", "draft_gray.png");
                        }
                        else if (Device.RuntimePlatform.Equals("iOS"))
                        {
                            tempFolder = SetEmailFolderIcon(tempFolder, "images/drafts_blue.png", "images/drafts_black.png");
                        }
                        tempFolder.FolderShowName = AppResources.EmailFolderDraft;
                        tempFolder.HasUnreadEmails = false;
                    }

                    if (IsDeletedFolder(folderName))
                    {
                        deletedIndex = i;
                        if (Device.RuntimePlatform.Equals("Android"))
                        {
                            tempFolder = SetEmailFolderIcon(tempFolder, "trash.png", "trash_gray.png");
                        }
                        else if (Device.RuntimePlatform.Equals("iOS"))
                        {
                            tempFolder = SetEmailFolderIcon(tempFolder, "images/trash_blue.png", "images/trash_black.png");
                        }
                        tempFolder.FolderShowName = AppResources.EmailFolderTrash;
                        tempFolder.HasUnreadEmails = false;
                    }

                    // The spam folder gets an icon, a name and an unread flag, but no index is
                    // kept for it. It is therefore left out of the returned list.
                    if (IsSpamFolder(folderName))
                    {
                        if (Device.RuntimePlatform.Equals("Android"))
                        {
                            tempFolder = SetEmailFolderIcon(tempFolder, "spam.png", "spam_gray.png");
                        }
                        else if (Device.RuntimePlatform.Equals("iOS"))
                        {
                            tempFolder = SetEmailFolderIcon(tempFolder, "images/spam_blue.png", "images/spam_black.png");
                        }
                        tempFolder.FolderShowName = AppResources.EmailFolderSpam;
                        if (tempFolder.UnreadEmailCount > 0)
                        {
                            tempFolder.HasUnreadEmails = true;
                        }
                        else
                        {
                            tempFolder.HasUnreadEmails = false;
                        }
                    }

                    // Every folder is added, recognized or not, so the recorded indexes stay
                    // valid. Unrecognized folders are dropped only at the selection step below.
                    allFolders.Add(tempFolder);
                }

                // Kinds that were not found are skipped. For server folders "Trash", "INBOX",
                // "Sent" and "Archive", the result is INBOX, Sent, Trash, and "Archive" is gone.
                if (inboxIndex != -1)
                {
                    tempFolders.Add(allFolders[inboxIndex]);
                }

                if (sendIndex != -1)
                {
                    tempFolders.Add(allFolders[sendIndex]);
                }

                if (draftsIndex != -1)
                {
                    tempFolders.Add(allFolders[draftsIndex]);
                }

                if (deletedIndex != -1)
                {
                    tempFolders.Add(allFolders[deletedIndex]);
                }

                return tempFolders;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log(string.Format("EmailFolderHelp ReSortQQEmail Error:{0}", ex.ToString()));
                // A failure throws away any partial work. The caller then cannot tell it apart
                // from an account that has none of the four folders.
                return new List<EmailFolder>();
            }
        }

        /// <summary>
        /// 转换文件夹名称
        /// </summary>
        /// <param name="emailFolder"></param>
        /// <returns></returns>
        public EmailFolder FolderNameToShowName(EmailFolder emailFolder)
        {
            try
            {
                // A null emailFolder throws here, and the method returns null. A null name does
                // not throw: each Is test returns false for it, so the folder ends up named
                // Unknown.
                string folderName = emailFolder.FolderName;
                // Unlike ReSortEmailFolder, this chain sets only FolderShowName and leaves icons
                // and unread flags alone. It also covers spam and falls back to Unknown.
                if (IsInboxFolder(folderName))
                {
                    emailFolder.FolderShowName = AppResources.EmailFolderInbox;
                }
                else if (IsSentFolder(folderName))
                {
                    emailFolder.FolderShowName = AppResources.EmailFolderSent;
                }
                else if (IsDraftsFolder(folderName))
                {
                    emailFolder.FolderShowName = AppResources.EmailFolderDraft;
                }
                else if (IsDeletedFolder(folderName))
                {
                    emailFolder.FolderShowName = AppResources.EmailFolderTrash;
                }
                else if (IsSpamFolder(folderName))
                {
                    emailFolder.FolderShowName = AppResources.EmailFolderSpam;
                }
                else
                {
                    emailFolder.FolderShowName = AppResources.Unknown;
                }

                // Returns the same instance it was given, now carrying its display name.
                return emailFolder;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailFolderHelps FolderNameToShowName Error:" + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// 收件箱
        /// </summary>
        /// <param name="folderName">文件夹名称</param>
        /// <returns></returns>
        public bool IsInboxFolder(string folderName)
        {
            try
            {
                bool isInboxFolder = false;
                // Case is ignored, so "INBOX", "Inbox" and "inbox" all match. A null name throws
                // on ToLower and the catch returns false.
                if (folderName.ToLower() == "inbox")
                {
                    isInboxFolder = true;
                }

                return isInboxFolder;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailFolderHelps IsInboxFolder Error：" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 发件箱
        /// </summary>
        /// <param name="folderName">文件夹名称</param>
        /// <returns></returns>
        public bool IsSentFolder(string folderName)
        {
            try
            {
                bool isSentFolder = false;
                // Only "sent" and "sent messages" ignore case; the other names must match exactly.
                // So "SENT ITEMS" is not recognized. A null name fails the first comparison and
                // then throws on ToLower, which ends in false.
                if (folderName == "Sent Messages" || folderName.ToLower() == "sent"
                    || folderName.ToLower() == "sent messages" || folderName == "已发送"
                    || folderName == "Sent Items" || folderName == "已发送邮件")
                {
                    isSentFolder = true;
                }

                return isSentFolder;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailFolderHelps IsSentFolder Error:" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 草稿箱
        /// </summary>
        /// <param name="folderName">文件夹名称</param>
        /// <returns></returns>
        public bool IsDraftsFolder(string folderName)
        {
            try
            {
                bool isSentFolder = false;
                // Every name must match exactly, case included: "Drafts" matches, "drafts" does
                // not. A null name just compares unequal, so false comes back without reaching the
                // catch.
                if (folderName == "Drafts" || folderName == "Draft"
                    || folderName == "草稿夹" || folderName == "草稿箱" || folderName == "草稿")
                {
                    isSentFolder = true;
                }

                return isSentFolder;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailFolderHelps IsDraftsFolder Error:" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 废件箱
        /// </summary>
        /// <param name="folderName">文件夹名称</param>
        /// <returns></returns>
        public bool IsDeletedFolder(string folderName)
        {
            try
            {
                bool isDeletedFolder = false;
                // Only exact, case-sensitive matches count, so "trash" in lower case is not
                // recognized. A null name returns false without throwing.
                if (folderName == "Deleted Messages" || folderName == "Deleted"
                    || folderName == "已删除邮件" || folderName == "已删除"
                    || folderName == "Trash" || folderName == "Deleted Items")
                {
                    isDeletedFolder = true;
                }

                return isDeletedFolder;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailFolderHelps IsDeletedFolder Error:" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 垃圾箱
        /// </summary>
        /// <param name="folderName">文件夹名称</param>
        /// <returns></returns>
        public bool IsSpamFolder(string folderName)
        {
            try
            {
                bool isDeletedFolder = false;
                // Only "spam" ignores case; "junk" in lower case, for example, is not recognized.
                if (folderName == "Junk" || folderName == "Junk Email"
                    || folderName == "垃圾邮件" || folderName.ToLower() == "spam")
                {
                    isDeletedFolder = true;
                }

                return isDeletedFolder;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailFolderHelps IsSpamFolder Error:" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Email列表页标题
        /// </summary>
        /// <returns></returns>
        public string EmailListPageTitle(EmailFolder emailFolder)
        {
            try
            {
                string title = "";
                // A null folder gives an empty title before any database lookup.
                if (emailFolder == null)
                {
                    return "";
                }

                // FolderNameToShowName renames emailFolder itself and returns it. tempFolder and
                // emailFolder are therefore the same object, and the FolderShowName tests below
                // see the fresh name.
                EmailFolder tempFolder = FolderNameToShowName(emailFolder);
                if (tempFolder == null)
                {
                    return "";
                }

                // Only the inbox adds the spread folder's count. That lookup hits the database and
                // may throw, which ends in the catch and an empty title.
                int spreadCount = emailFolder.FolderShowName == AppResources.EmailFolderInbox ? GetSpamFolderUnReadCount() : 0;

                // A zero unread count (the Inbox's with its spread mail) shows the bare name; it is
                // compared before the folder type, so no folder shows "(0)".
                if (tempFolder.UnreadEmailCount + spreadCount == 0)
                {
                    title = emailFolder.FolderShowName;
                }
                else if (emailFolder.FolderShowName == AppResources.EmailFolderDraft
                    || emailFolder.FolderShowName == AppResources.EmailFolderSent
                    || emailFolder.FolderShowName == AppResources.EmailFolderTrash)
                {
                    // Drafts, sent and trash show just their name, even when they hold unread
                    // mail.
                    title = emailFolder.FolderShowName;
                }
                else if (emailFolder.FolderShowName == AppResources.EmailFolderInbox)
                {
                    // With 2 unread and 3 in the spread folder, the title is the inbox name
                    // followed by "(5)".
                    int inboxCount = emailFolder.UnreadEmailCount;
                    inboxCount = inboxCount + spreadCount;
                    title = string.Format("{0}({1})", emailFolder.FolderShowName, inboxCount);
                }
                else
                {
                    // Spam and unknown folders show their own unread count, for example the spam
                    // name followed by "(4)".
                    title = string.Format("{0}({1})", emailFolder.FolderShowName, emailFolder.UnreadEmailCount);
                }

                return title;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log(string.Format("EmailFolderHelps EmailListPageTitle Error:{0}", ex.ToString()));
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the unread count of the stored folder named "SpamSpreadFolder" for the current
        /// mailbox user, or 0 when the database has none. It has no try block, so an error here
        /// reaches the caller. Both callers in this class catch it.
        /// </summary>
        public int GetSpamFolderUnReadCount()
        {
            EmailFolder tempFolder = App.ElroniaDB.GetEmailFolder(CredentialViewModel.CurrentMailBoxUser.id, "SpamSpreadFolder");
            if (tempFolder != null)
            {
                return tempFolder.UnreadEmailCount;
            }

            return 0;
        }
    }
}
