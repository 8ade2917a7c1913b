/*
 * Defines the result codes for email retrieval and the contract for fetching folders, messages and
 * attachments from a mailbox. Each IGetEmailMessage operation reports its outcome only as a
 * ConnectEmailSeverNote, so callers branch on the code. None of these methods returns the fetched
 * mail itself.
 */
using Elronia.Models.EmailModels;

namespace Elronia.Interfaces.EmailInterfaces
{
    public enum ConnectEmailSeverNote
    {
        /// <summary>
        /// 链接失败
        /// </summary>
        ConnectFailed,

        /// <summary>
        /// 身份验证失败（账号密码错误）
        /// </summary>
        AuthenFailed,

        /// <summary>
        /// 打开文件目录失败，一般是收件箱文件夹
        /// </summary>
        OpenFolderFailed,

        /// <summary>
        /// 返回值错误   
        /// </summary>
        CodeError,

        /// <summary>
        /// 成功返回
        /// </summary>
        Success,

        /// <summary>
        /// The numbering continues without gaps, so NoEmail is 5 and NoSpamFolder is 9.
        /// </summary>
        NoEmail,

        NoNewEmails,

        ConnectedTimedOut,

        NoFolders,

        NoSpamFolder,

        // The same codes under the names that the mail services use.
        Successful = Success,
        ConnectEmailServerSuccessfully = Success,
        /// <summary>
        /// Each alias has the same value as its target, so Failed and Fail both equal CodeError
        /// (3). A switch can hold only one case label per value, and ToString on such a value may
        /// return any name that shares it.
        /// </summary>
        Failed = CodeError,
        Fail = CodeError,
        ConnectEmailSeverError = ConnectFailed,
        ConnectEmailServerError = ConnectFailed,
        FailedToConnectServer = ConnectFailed,
        IsNotConnected = ConnectFailed,
        AuthenticationFailed = AuthenFailed,
        FailedToAuthenticateServer = AuthenFailed,
        ConnectEmailServerAuthenticationFailed = AuthenFailed,
        FailedToOpenBoxFolder = OpenFolderFailed,
        Empty = NoEmail,
        FolderIsEmpty = NoEmail,
        EmailFolderEmpty = NoEmail,
        NoNewEmailMessage = NoNewEmails,
        TimeOut = ConnectedTimedOut,
        Timeouts = ConnectedTimedOut,
        TaskTimeOutCanceled = ConnectedTimedOut,
        ConnectEmailServerTimeOut = ConnectedTimedOut,
        NoFolderFound = NoFolders,
        NoBoxFolderFound = NoFolders,
        NoJunkOrSpamFolder = NoSpamFolder,
    }

    /// <summary>
    /// Most operations need a MailBoxUser and an EmailFolder. Only GetEmailsViaFolder takes a
    /// password, and only TestEmailsViaFolder takes an access token.
    /// </summary>
    public interface IGetEmailMessage
    {
        /// <summary>
        /// 获取邮箱中的某个文件夹中的邮件
        /// </summary>
        /// <param name="emailFolder">文件名</param>
        /// <returns></returns>
        ConnectEmailSeverNote GetEmailsViaFolder(MailBoxUser user, string password, EmailFolder emailFolder);

        ConnectEmailSeverNote GetFoldersViaIMAP(MailBoxUser mailBoxUser);

        /// <summary>
        /// Takes no password, unlike GetEmailsViaFolder.
        /// </summary>
        ConnectEmailSeverNote GetOldEmailMessages(MailBoxUser mailBoxUser, EmailFolder emailFolder);

        ConnectEmailSeverNote GetNewEmailMessages(MailBoxUser mailBoxUser, EmailFolder emailFolder); //This is for those who refreshes their email container

        /// <summary>
        /// Needs the message, the account, the folder and the attachment together to find one
        /// attachment.
        /// </summary>
        ConnectEmailSeverNote DownloadEmailAttachment( EmailMessage email, MailBoxUser mailBoxUser, EmailFolder emailFolder, EmailAttachments emailAttachment);

        ConnectEmailSeverNote TestEmailsViaFolder(MailBoxUser user, string accesstoken, EmailFolder emailFolder);
    }
}
