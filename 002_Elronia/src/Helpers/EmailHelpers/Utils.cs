using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Elronia.Managers;
using Elronia.Models.EmailModels;

namespace Elronia.Helpers.EmailHelpers
{
    /// <summary>
    /// Singleton of the e-mail helpers: the mail domains the app knows with their IMAP, POP3 and
    /// SMTP servers, and the address, file, MIME type and text helpers of the e-mail pages.
    /// </summary>
    public class Utils
    {
        const int IMAP_SSL_PORT = 993;
        const int POP3_SSL_PORT = 995;
        const int SMTP_SSL_PORT = 465;
        const int SMTP_STARTTLS_PORT = 587;

        /// <summary>
        /// Servers of one mail domain: IMAP, POP3 and SMTP, in that order.
        /// </summary>
        class MailDomainServers
        {
            public EmailServer Imap;
            public EmailServer Pop3;
            public EmailServer Smtp;

            public MailDomainServers(string imapHost, string pop3Host, string smtpHost, int smtpPort = SMTP_SSL_PORT)
            {
                Imap = new EmailServer { Server = imapHost, Port = IMAP_SSL_PORT };
                Pop3 = new EmailServer { Server = pop3Host, Port = POP3_SSL_PORT };
                Smtp = new EmailServer { Server = smtpHost, Port = smtpPort };
            }

            public static MailDomainServers ForDomain(string domain)
            {
                return new MailDomainServers("imap." + domain, "pop." + domain, "smtp." + domain);
            }
        }

        /// <summary>
        /// The NetEase domains are read over POP3; every other domain over IMAP.
        /// </summary>
        static readonly string[] NetEaseDomains = { "163.com", "126.com", "yeah.net" };

        static readonly string[] QQDomains = { "qq.com", "foxmail.com" };

        static readonly MailDomainServers QQServers = MailDomainServers.ForDomain("qq.com");

        static readonly MailDomainServers MicrosoftServers
            = new MailDomainServers("outlook.office365.com", "outlook.office365.com", "smtp-mail.outlook.com", SMTP_STARTTLS_PORT);

        static readonly MailDomainServers YahooServers
            = new MailDomainServers("imap.mail.yahoo.com", "pop.mail.yahoo.com", "smtp.mail.yahoo.com");

        /// <summary>
        /// Known mail domains, in the order they are offered while the user types an address.
        /// </summary>
        static readonly Dictionary<string, MailDomainServers> MailDomains = new Dictionary<string, MailDomainServers>
        {
            { "qq.com", QQServers },
            { "foxmail.com", QQServers },
            { "163.com", MailDomainServers.ForDomain("163.com") },
            { "126.com", MailDomainServers.ForDomain("126.com") },
            { "yeah.net", MailDomainServers.ForDomain("yeah.net") },
            { "sina.com", MailDomainServers.ForDomain("sina.com") },
            { "139.com", MailDomainServers.ForDomain("139.com") },
            { "gmail.com", MailDomainServers.ForDomain("gmail.com") },
            { "outlook.com", MicrosoftServers },
            { "hotmail.com", MicrosoftServers },
            { "yahoo.com", YahooServers },
            { "aol.com", MailDomainServers.ForDomain("aol.com") },
            { "corp-mail.example", MailDomainServers.ForDomain("corp-mail.example") },
            { "corp-mail-hk.example", MailDomainServers.ForDomain("corp-mail-hk.example") },
            { "corpmail.example", MailDomainServers.ForDomain("corpmail.example") },
            { "corpmail-hk.example", MailDomainServers.ForDomain("corpmail-hk.example") },
        };

        static Utils _instance = new Utils();

        public static Utils Instance { get { return _instance; } }

        private Utils()
        {
        }


        #region Mail domains and servers

        public List<string> EmailDomainList()
        {
            return MailDomains.Keys.ToList();
        }

        /// <summary>
        /// The domain of an address, in lower case: "Tom@QQ.com" gives "qq.com". An address
        /// without '@' gives an empty string.
        /// </summary>
        public string GetEmailType(string emailAddress)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(emailAddress))
                {
                    return string.Empty;
                }

                string address = GetEmailAddress(emailAddress);
                int index = address.LastIndexOf('@');
                return index < 0 ? string.Empty : address.Substring(index + 1).Trim().ToLowerInvariant();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailHelpers.Utils GetEmailType Error:" + ex.ToString());
            }
            return string.Empty;
        }

        public bool IsQQEmail(string emailDomain)
        {
            return QQDomains.Contains((emailDomain ?? string.Empty).Trim().ToLowerInvariant());
        }

        public bool IsNesteaseEmail(string emailDomain)
        {
            return NetEaseDomains.Contains((emailDomain ?? string.Empty).Trim().ToLowerInvariant());
        }

        /// <summary>
        /// The server that mail of this address is read from: POP3 for the NetEase domains, IMAP
        /// for every other. A domain the app does not know is tried at imap. (or pop.) before it.
        /// </summary>
        public EmailServer GetEmailServerAndPort(string emailAddress)
        {
            string domain = GetEmailType(emailAddress);
            var servers = GetMailDomainServers(domain);
            var server = IsNesteaseEmail(domain) ? servers.Pop3 : servers.Imap;
            return new EmailServer { Server = server.Server, Port = server.Port };
        }

        /// <summary>
        /// The SMTP server that mail from this address is sent through.
        /// </summary>
        public EmailServer GetSendEmailServerAndPort(string emailAddress)
        {
            var server = GetMailDomainServers(GetEmailType(emailAddress)).Smtp;
            return new EmailServer { Server = server.Server, Port = server.Port };
        }

        MailDomainServers GetMailDomainServers(string domain)
        {
            MailDomainServers servers;
            if (!MailDomains.TryGetValue(domain, out servers))
            {
                servers = MailDomainServers.ForDomain(domain);
            }
            return servers;
        }

        #endregion


        #region Addresses

        /// <summary>
        /// The bare address of a header value: "\"Tom\" &lt;tom@qq.com&gt;" gives "tom@qq.com".
        /// A value without angle brackets is returned trimmed.
        /// </summary>
        public string GetEmailAddress(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return string.Empty;
            }

            int left = address.LastIndexOf('<');
            int right = address.LastIndexOf('>');
            if (left >= 0 && right > left)
            {
                return address.Substring(left + 1, right - left - 1).Trim();
            }
            return address.Trim().Trim('"');
        }

        /// <summary>
        /// The part of an address before '@': "tom@qq.com" gives "tom".
        /// </summary>
        public string GetEmailAddressName(string emailAddress)
        {
            string address = GetEmailAddress(emailAddress);
            int index = address.IndexOf('@');
            return index < 0 ? address : address.Substring(0, index);
        }

        /// <summary>
        /// The name to show for a header value: its display name, or the part of the address
        /// before '@' when it has none. "\"Tom Lee\" &lt;tom@qq.com&gt;" gives "Tom Lee".
        /// </summary>
        public string GetEmailName(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return string.Empty;
            }

            int left = address.LastIndexOf('<');
            if (left > 0)
            {
                string name = address.Substring(0, left).Trim().Trim('"').Trim();
                if (!string.IsNullOrWhiteSpace(name))
                {
                    return name;
                }
            }
            return GetEmailAddressName(address);
        }

        #endregion


        #region Files and MIME types

        public string GetFileName(string filePath)
        {
            return string.IsNullOrWhiteSpace(filePath) ? string.Empty : Path.GetFileName(filePath);
        }

        /// <summary>
        /// The extension of a file name in lower case and without the dot: "a.PDF" gives "pdf".
        /// A name without an extension gives "unknow", as the attachment parser writes it.
        /// </summary>
        public string GetFileType(string fileName)
        {
            string extension = string.IsNullOrWhiteSpace(fileName) ? string.Empty : Path.GetExtension(fileName.Trim());
            return string.IsNullOrEmpty(extension) || extension == "." ? "unknow" : extension.Substring(1).ToLowerInvariant();
        }

        /// <summary>
        /// A size in bytes as text: whole KB up to 1 MB, MB with two decimals above it.
        /// </summary>
        public string GetFileSize(int size)
        {
            return size > 1048576 ? string.Format("{0} MB", Math.Round(size / 1048576.0, 2))
                                  : string.Format("{0} KB", Math.Round(size / 1024.0));
        }

        /// <summary>
        /// Splits a MIME type into its media type and subtype: "image/png" gives
        /// { "image", "png" }. An unknown type is sent as application/octet-stream.
        /// </summary>
        public string[] GetMimeType(string mimeType)
        {
            if (!string.IsNullOrWhiteSpace(mimeType))
            {
                string[] parts = mimeType.Trim().Split('/');
                if (parts.Length == 2 && parts[0].Length > 0 && parts[1].Length > 0)
                {
                    return parts;
                }
            }
            return new[] { "application", "octet-stream" };
        }

        public string GetAndroidAttachmentFileImage(string fileType)
        {
            return GetAttachmentFileImage(fileType);
        }

        public string GetiOSAttachmentFileImage(string fileType)
        {
            return "images/" + GetAttachmentFileImage(fileType);
        }

        /// <summary>
        /// The icon of an attachment by its file type; pictures share one icon.
        /// </summary>
        string GetAttachmentFileImage(string fileType)
        {
            switch ((fileType ?? string.Empty).Trim().TrimStart('.').ToLowerInvariant())
            {
                case "jpg":
                case "jpeg":
                case "png":
                case "gif":
                case "bmp":
                case "webp":
                    return "attachpicture.png";
                case "doc":
                case "docx":
                    return "docfile.png";
                case "pdf":
                    return "pdffile.png";
                case "ppt":
                case "pptx":
                    return "pptfile.png";
                case "txt":
                    return "txtfile.png";
                case "xls":
                case "xlsx":
                    return "xlsfile.png";
                case "rar":
                    return "rarfile.png";
                case "zip":
                    return "zipfile.png";
                default:
                    return "filefile.png";
            }
        }

        #endregion


        #region Text and time

        /// <summary>
        /// Turns the line breaks of a plain text into HTML breaks, for the body of a mail that is
        /// sent as HTML.
        /// </summary>
        public string AddLineBreak(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            return text.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "<br/>");
        }

        /// <summary>
        /// Turns each mail's MainBody, which the list rows show, into a one-line plain-text preview of its HTML body.
        /// </summary>
        public List<EmailMessage> ConvertHtmlToText(List<EmailMessage> emails)
        {
            foreach (var email in emails)
            {
                string html = !string.IsNullOrWhiteSpace(email.HtmlBody) ? email.HtmlBody : email.MainBody;
                if (!string.IsNullOrWhiteSpace(html))
                {
                    email.MainBody = HtmlToText.Instance.ConvertHtml(html).Trim()
                        .Replace("\n", "")
                        .Replace("\t", "")
                        .Replace("\r", "");
                }
            }
            return emails;
        }

        public DateTime UtcTimeConvertToLocalTime(DateTimeOffset time)
        {
            return time.UtcDateTime.ToLocalTime();
        }

        #endregion
    }
}
