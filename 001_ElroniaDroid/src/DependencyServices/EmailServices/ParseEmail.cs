/*
 * Turns fetched mail into stored records and display HTML. The two list entry points take wrapped
 * messages, either MailKit summaries or full MimeKit messages, build one EmailMessage per mail and
 * add it through App.ElroniaDB. Each returned id then tags that mail's attachment rows, after
 * which the sender addresses are saved. For summaries, ParseEmailBodyISumMessage walks the body
 * structure, fetching parts from an IMailFolder by UID, and passes text to ParseText or
 * multipart/related to ParseMultipartRelated, which inlines cid images as data URIs through
 * MultipartRelatedImageContext. Most methods catch and log their own exceptions and return a
 * default value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MailKit;
using MimeKit;
using MimeKit.Utils;
using MimeKit.Text;
using Elronia.Managers;
using Elronia.Helpers.EmailHelpers;
using Elronia.Models.EmailModels;
using Elronia.Resx;
using System.IO;
using Android.OS;
using Elronia.Interfaces.EmailInterfaces;

namespace Elronia.Droid.DependencyServices.EmailServices
{
    using Utils = Elronia.Helpers.EmailHelpers.Utils;
    /// <summary>
    /// Used through the shared Instance; it keeps no per-call state, so each method works only from
    /// its arguments and the database.
    /// </summary>
    public class ParseEmail
    {
        /// <summary>
        /// Helper handed to HtmlToHtml for one message: it keeps the downloaded multipart/related
        /// entity so image src values can be looked up among its parts.
        /// </summary>
        private class MultipartRelatedImageContext
        {
            /// <summary>
            /// Set once in the constructor and only read afterwards by the tag callback.
            /// </summary>
            readonly MultipartRelated related;

            public MultipartRelatedImageContext(MultipartRelated related)
            {
                this.related = related;
            }

            /// <summary>
            /// Decodes the part's transfer encoding into memory and wraps the raw bytes as a data
            /// URI, so a decoded image/png part gives data:image/png;base64, followed by its bytes
            /// in base64. On any error a fixed fallback URI is returned, so the img tag still
            /// receives a src value.
            /// </summary>
            private string GetDataUri(MimePart attachment)
            {
                try
                {
                    using (var memory = new MemoryStream())
                    {
                        attachment.Content.DecodeTo(memory);

                        // GetBuffer can be longer than the data written, so only the first Length
                        // bytes are encoded.
                        var buf = memory.GetBuffer();
                        var length = (int)memory.Length;
                        var base64 = Convert.ToBase64String(buf, 0, length);

                        return string.Format("data:{0};base64,{1}", attachment.ContentType.MimeType, base64);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("ParseEmail GetDataUri Error:" + ex.ToString());
                    return string.Format("data:{0};base64,{1}", "png", "  ");
                }
            }

            /// <summary>
            /// Called by HtmlToHtml for every tag. Everything except an img start tag is copied
            /// unchanged. For an img start tag, the tag name is written alone and each attribute is
            /// written back in order, with a src that names a part of the related entity swapped
            /// for that part's data URI.
            /// </summary>
            public void HtmlTagCallback(HtmlTagContext ctx, HtmlWriter htmlWrite)
            {
                try
                {
                    // End tags and non-img tags need no rewriting, so they are written together
                    // with their attributes.
                    if (ctx.TagId != HtmlTagId.Image || ctx.IsEndTag)
                    {
                        ctx.WriteTag(htmlWrite, true);
                        return;
                    }

                    // Written without attributes so the loop below can emit them one at a time and
                    // replace src.
                    ctx.WriteTag(htmlWrite, false);

                    // replace the src="cid:{content-id}" with "data:{content-type};base64,{base64-encoded-image-data}"
                    foreach (var attr in ctx.Attributes)
                    {
                        if (attr.Id != HtmlAttributeId.Src)
                        {
                            // pass through attributes we aren't interested in
                            htmlWrite.WriteAttribute(attr);
                            continue;
                        }

                        Uri url;
                        // the attribute value will be in the form of: "cid:{content-id}"
                        if (Uri.IsWellFormedUriString(attr.Value, UriKind.Absolute))
                            url = new Uri(attr.Value, UriKind.Absolute);
                        else if (Uri.IsWellFormedUriString(attr.Value, UriKind.Relative))
                            url = new Uri(attr.Value, UriKind.Relative);
                        else
                        {
                            // A value that forms neither an absolute nor a relative URI cannot be
                            // looked up, so it is copied unchanged.
                            htmlWrite.WriteAttribute(attr);
                            continue;
                        }

                        int index;
                        // The URI is looked up among the related parts. A hit that is a nested
                        // multipart or message is not a MimePart and keeps its original src.
                        if ((index = this.related.IndexOf(url)) != -1 && this.related[index] is MimePart)
                        {
                            var attachment = (MimePart)this.related[index];
                            var uri = GetDataUri(attachment);

                            htmlWrite.WriteAttributeName(attr.Name);
                            htmlWrite.WriteAttributeValue(uri);
                        }
                        else
                        {
                            htmlWrite.WriteAttribute(attr);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged and the rest of this tag's output is skipped.
                    LogManager.Instance.Log("ParseEmail HtmlTagCallback Error:" + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Created once, when the class is first used.
        /// </summary>
        private static ParseEmail _instance = new ParseEmail();
        public static ParseEmail Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Both outputs start empty and stay empty if anything throws, for example when the summary
        /// has no envelope. The sent date is the first non-null of the envelope Date, the summary
        /// Date and the server InternalDate, or DateTimeOffset.MinValue if all are null. The
        /// receive date is the first Received header's date, or that same date, converted by
        /// UtcTimeConvertToLocalTime. TimeStampManager formats both.
        /// </summary>
        public void ParseReceiveAndSentDate(MimeEmails email, out string receiveDate, out string sentDate)
        {
            receiveDate = string.Empty;
            sentDate = string.Empty;
            try
            {
                DateTimeOffset? copyEmailTime = email.MessageSummary.Envelope.Date;
                if (copyEmailTime == null)
                {
                    copyEmailTime = email.MessageSummary.Date;
                    if (copyEmailTime == null)
                    {
                        copyEmailTime = email.MessageSummary.InternalDate;
                        if (copyEmailTime == null)
                        {
                            copyEmailTime = DateTimeOffset.MinValue;
                        }
                    }
                }

                var date = GetEmailReceiveDate(email.MessageSummary.Headers, (DateTimeOffset)copyEmailTime);

                var time = (copyEmailTime.Value).DateTime;
                time = Utils.Instance.UtcTimeConvertToLocalTime(date);

                // DateTimeOffset.DateTime keeps the clock time of the stored offset without
                // converting it to local time.
                sentDate = TimeStampManager.Instance.GetMucMessageTimeStamp(copyEmailTime.Value.DateTime);
                receiveDate = TimeStampManager.Instance.GetMucMessageTimeStamp(time);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stores summary-based mails, so each entry needs MessageSummary, MainBody and an
        /// Attachments list already filled. For each mail the message row is added first, because
        /// its returned id becomes BelongToEmail on the attachment rows. The try wraps the whole
        /// loop, so an exception on one mail stops the remaining ones while earlier mails stay
        /// stored.
        /// </summary>
        public void ParseEmailsListISumMessage(List<MimeEmails> mimeEmails, int mailBoxUserId, int folderId)
        {
            try
            {
                foreach (var email in mimeEmails)
                {
                    //email subject
                    var emailSubject = ParseEmailSubject(email.MessageSummary.Envelope.Subject);

                    var receiveDateStr = string.Empty;
                    var sentDateStr = string.Empty;
                    ParseReceiveAndSentDate(email, out receiveDateStr, out sentDateStr);

                    var mainBodyString = "";
                    // The preview is the wrapper's MainBody converted from HTML to text, trimmed,
                    // and stripped of line breaks and tabs.
                    mainBodyString =  HtmlToText.Instance.ConvertHtml(email.MainBody).Trim()
                        .Replace("\n", "")
                        .Replace("\t", "")
                        .Replace("\r", "")
                        .Replace("\r\n", "")
                        .ToString(); 


                    // Fields taken from the envelope fall back to AppResources.Unknown, or to the
                    // literal unknown for FromFirst, when the summary has no envelope. FromFirst
                    // is the single character at index 1 of the formatted From list. MainBody and
                    // HtmlBody both receive the same wrapper text.
                    var emailMessage = new EmailMessage
                    {
                        MailBoxUserId = mailBoxUserId,
                        ResentMessageId = email.MessageSummary.Envelope != null ? email.MessageSummary.Envelope.MessageId : AppResources.Unknown,
                        UniqueId = email.UniqueId,
                        HasRead = email.HasRead,
                        FromFirst = email.MessageSummary.Envelope != null ? (email.MessageSummary.Envelope.From.Count > 0 ? email.MessageSummary.Envelope.From.ToString().Substring(1, 1) : "unknown") : "unknown",
                        Subject = emailSubject,
                        MainBody = email.MainBody,
                        HtmlBody = email.MainBody,
                        BriefBody = mainBodyString,
                        To = email.MessageSummary.Envelope != null ? email.MessageSummary.Envelope.To.ToString() : AppResources.Unknown,
                        From = email.MessageSummary.Envelope != null? email.MessageSummary.Envelope.From.ToString():AppResources.Unknown,
                        AttachmentsCount = email.MessageSummary.Attachments.Count(),
                        MessageId = email.MessageSummary.Envelope != null? email.MessageSummary.Envelope.MessageId : AppResources.Unknown,
                        FolderId = folderId,
                        Date = sentDateStr,
                        ReceiveDate = receiveDateStr,
                        Index = email.Index
                    };

                    // The returned id links the attachment rows below to this message.
                    int id = App.ElroniaDB.AddEmailMessage(emailMessage);

                    //handle attachments
                    var attachments = email.Attachments;
                    if (attachments.Count > 0)
                    {
                        List<EmailAttachments> emailAttachments = new List<EmailAttachments>();
                        foreach (var item in attachments)
                        {
                            var type = "unknow";
                            // Type is everything after the first dot. For example, "a.tar.gz"
                            // gives "tar.gz", and a name without a dot, or no name, gives "unknow".
                            if (item.FileName != null && item.FileName.Contains("."))
                            {
                                var locationStr = item.FileName.IndexOf(".");
                                var count = item.FileName.Length - locationStr - 1;
                                type = item.FileName.Substring(locationStr + 1, count);
                            }

                            // Size and ContentId are copied from the summary values as they are,
                            // without the rescaling that ParseEmailsList applies.
                            var emailAttachment = new EmailAttachments
                            {
                                BelongToEmail = id,
                                Size = item.Size,
                                FileName = item.FileName,
                                Type = type,
                                ContentId = item.ContentId
                            };

                            emailAttachments.Add(emailAttachment);
                        }
                        // All attachments of one mail are added in a single call.
                        App.ElroniaDB.AddEmailAttachments(emailAttachments);
                    }

                    //seve email address
                    if ((email.MessageSummary.Envelope != null && email.MessageSummary.Envelope.From.Count > 0))
                    {
                        InternetAddressList internetAddressList = email.MessageSummary.Envelope.From;
                        AddEmailAddressList(mailBoxUserId, internetAddressList);
                    }

                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ParseEmail ParseEmailsListISumMessage Error:" + ex.ToString());
                return;
            }
        }

        /// <summary>
        /// Builds one EmailAddress per list entry, using the entry's Name and the value
        /// Utils.GetEmailAddress returns for its formatted text, then saves them all in one call.
        /// An empty list is still passed to AddEmailAddresses.
        /// </summary>
        public void AddEmailAddressList(int mailBoxUserId, InternetAddressList internetAddressList)
        {
            var emailAddressList = new List<EmailAddress>();
            using (var internetAddressEnumorator = internetAddressList.GetEnumerator())
            {
                while (internetAddressEnumorator.MoveNext())
                {
                    var address = internetAddressEnumorator.Current;
                    var emailAddress = new EmailAddress()
                    {
                        MailBoxUserId = mailBoxUserId,
                        MailAddressName = address.Name,
                        MailAddress = Utils.Instance.GetEmailAddress(address.ToString())
                    };

                    emailAddressList.Add(emailAddress);
                }
            }

            App.ElroniaDB.AddEmailAddresses(emailAddressList);
        }

        /// <summary>
        /// Stores mails whose full MimeMessage has been downloaded. MainBody comes from
        /// ParseEmailMainBody and HtmlBody from the HtmlPreviewVisitor, while BriefBody still comes
        /// from the wrapper's MainBody property. Attachment sizes are read from Content-Disposition
        /// or measured by writing the content to disk. As in the summary path, an exception stops
        /// the rest of the list.
        /// </summary>
        public void ParseEmailsList(List<MimeEmails> mimeEmails, int mailBoxUserId, int folderId)
        {
            try
            {
                foreach (var email in mimeEmails)
                {
                    //email subject
                    var emailSubject = ParseEmailSubject(email.Email.Subject);
                    var emailMainBody = ParseEmailMainBody(email.Email);
                    var htmlBody = ParseHtmlBody(email.Email);


                    var mainBodyString = "";
                    mainBodyString = HtmlToText.Instance.ConvertHtml(email.MainBody).Trim()
                      .Replace("\n", "")
                      .Replace("\t", "")
                      .Replace("\r", "")
                      .Replace("\r\n", "")
                      .ToString();

                    // The receive date comes from the first Received header and falls back to the
                    // Date header when none parses.
                    var date = GetEmailReceiveDate(email.Email.Headers, email.Email.Date);



                    var time = (email.Email.Date).DateTime;
                    time = Utils.Instance.UtcTimeConvertToLocalTime(date);

                    // The sent stamp uses the Date header's clock time as it appears, without
                    // conversion.
                    var sendDateTimeStamp = TimeStampManager.Instance.GetMucMessageTimeStamp(email.Email.Date.DateTime);
                    var receiveDateTimeStamp = TimeStampManager.Instance.GetMucMessageTimeStamp(time);

                    var emailMessage = new EmailMessage
                    {
                        MailBoxUserId = mailBoxUserId,
                        ResentMessageId = email.Email.MessageId,
                        UniqueId = email.UniqueId,
                        HasRead = email.HasRead,
                        FromFirst = email.Email.From.Count > 0 ? email.Email.From.ToString().Substring(1, 1) : "unknown",
                        Subject = emailSubject,
                        MainBody = emailMainBody,
                        HtmlBody = htmlBody,
                        BriefBody = mainBodyString,
                        To = email.Email.To.ToString(),
                        From = email.Email.From.ToString(),
                        AttachmentsCount = email.Email.Attachments.Count(),
                        MessageId = email.Email.MessageId,
                        FolderId = folderId,
                        Date = sendDateTimeStamp,
                        ReceiveDate = receiveDateTimeStamp,
                        Index = email.Index
                    };

                    int id = App.ElroniaDB.AddEmailMessage(emailMessage);

                    //parse attachments
                    if (email.Email.Attachments.Count() > 0)
                    {
                        var emailAttachmentsList = new List<EmailAttachments>();
                        foreach (MimeEntity attachment in email.Email.Attachments)
                        {
                            // The Content-Disposition filename is preferred, with the Content-Type
                            // name parameter as the fallback. This can be null, and the type then
                            // stays "unknow".
                            var attachmentName = attachment.ContentDisposition?.FileName ?? attachment.ContentType.Name;


                            // size stays 0 when Content-Disposition carries no size parameter.
                            var size = 0;
                            var type = "unknow";
                            var contentId = "";
                            if (attachment is MessagePart)
                            {
                                var rfc822 = (MessagePart)attachment;
                                contentId = rfc822.ContentId;
                                if (rfc822.ContentDisposition.Size != null)
                                {
                                    size = (int)rfc822.ContentDisposition.Size;
                                }
                                else
                                {
                                    size = 0;
                                }
                                if (!string.IsNullOrEmpty(size.ToString()))
                                {
                                    // The declared size is scaled to three quarters with integer
                                    // division, so 4000 gives 3000. A declared size of 1 gives 0,
                                    // which sends the attachment to the measuring path below.
                                    size = size * 3 / 4;
                                }
                                else
                                {
                                    size = 0;
                                }

                            }
                            else
                            {
                                var part = (MimePart)attachment;
                                if (part.ContentDisposition.Size != null)
                                {
                                    size = (int)part.ContentDisposition.Size;
                                }
                                else
                                {
                                    size = 0;
                                }
                                if (!string.IsNullOrEmpty(size.ToString()))
                                {
                                    // Same three-quarter scaling as for attached messages.
                                    size = size * 3 / 4;
                                }
                                else
                                {
                                    size = 0;
                                }

                                contentId = part.ContentId;
                            }

                            // When no size was declared, the attachment is written to the
                            // Documents folder, the file's length is measured, and the file is
                            // deleted.
                            if (size == 0)
                            {
                                // The millisecond timestamp prefix keeps the name apart from other
                                // saves, and Path.GetFileName drops any directory parts the
                                // attachment name carries. A null name makes GetFileName return
                                // null, and the concatenation then gives the bare timestamp.
                                var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), DateTime.Now.ToString("yyyyMMddHHmmssfff") + Path.GetFileName(attachmentName));

                                // Any leftover file at that path is removed before File.Create
                                // writes a fresh one.
                                if (System.IO.File.Exists(path))
                                {
                                    System.IO.File.Delete(path);
                                }
                                using (var stream = System.IO.File.Create(path))
                                {
                                    // Attached messages are written as full MIME text, and other
                                    // parts as their decoded content.
                                    if (attachment is MessagePart)
                                    {
                                        var rfc822 = (MessagePart)attachment;

                                        rfc822.Message.WriteTo(stream);
                                    }
                                    else
                                    {
                                        var part = (MimePart)attachment;

                                        part.Content.DecodeTo(stream);
                                    }

                                    stream.Close();
                                }
                                // Size becomes whatever FileIO_Droid.GetDatabaseSize reports for
                                // the temporary file, which is deleted right after.
                                size = (int)new FileIO_Droid().GetDatabaseSize(path);
                                System.IO.File.Delete(path);
                            }

                            if (attachmentName != null && attachmentName.Contains("."))
                            {
                                var locationStr = attachmentName.IndexOf(".");
                                var count = attachmentName.Length - locationStr - 1;
                                type = attachmentName.Substring(locationStr + 1, count);
                            }

                            var emailAttachment = new EmailAttachments
                            {
                                BelongToEmail = id,                                  
                                Size = size,
                                FileName = attachmentName,
                                Type = type,
                                ContentId = contentId
                            };

                            emailAttachmentsList.Add(emailAttachment);
                        }
                        // All rows for this mail go in one call, after the loop has built them
                        // all.
                        App.ElroniaDB.AddEmailAttachments(emailAttachmentsList);
                    }

                    //seve email address
                    if (( (email.Email != null) && email.Email.From.Count > 0))
                    {
                        InternetAddressList internetAddressList = email.Email.From;
                        AddEmailAddressList(mailBoxUserId, internetAddressList);
                    }

                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ParseEmail ParseEmailsList Error" + ex.ToString());
                return;
            }
        }


        //handle has read email
        public List<MimeEmails> HasReadEmail(List<MimeEmails> listEmails, List<UniqueId> ReadEmails)
        {
            // Sets HasRead on each mail in place: true when its UniqueId equals the Id of any
            // entry in ReadEmails, false otherwise. The same list is returned. If either list is
            // empty, it returns at once and leaves existing flags untouched. For example,
            // ReadEmails holding 5 and 9 marks UniqueId 9 read and UniqueId 7 unread.
            try
            {
                if (listEmails.Count == 0 || ReadEmails.Count == 0)
                {
                    return listEmails;
                }
                foreach (var e in listEmails)
                {
                    e.HasRead = false;
                    // Each mail scans ReadEmails linearly and stops at the first match.
                    foreach (var id in ReadEmails)
                    {
                        if (e.UniqueId == id.Id)
                        {
                            e.HasRead = true;
                            break;
                        }
                    }
                }

                return listEmails;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ParseEmail HasReadEmail Error" + ex.ToString());
                return listEmails;
            }
        }

        /// <summary>
        /// Completes an already built EmailMessage from its full MimeMessage. HtmlBody is replaced
        /// with the visitor output, the record is added to get an id, and when AttachmentsCount is
        /// positive the message's attachments are stored with their content. The same object is
        /// returned whether or not an exception occurred.
        /// </summary>
        public EmailMessage ParseSpecialEmail(MimeMessage updateEmail, EmailMessage email)
        {
            try
            {

                var htmlBody = ParseHtmlBody(updateEmail);
                email.HtmlBody = htmlBody;
                // This must run before the attachments, whose rows need the id.
                int id = App.ElroniaDB.AddEmailMessage(email);

                //parse attachments
                if (email.AttachmentsCount > 0)
                {
                    ParseEmailAttachments(updateEmail.Attachments, id);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ParseEmail ParseSpecialEmail Error:" + ex.ToString());
            }
            return email;
        }


        //parse attachments
        public void ParseEmailAttachments(IEnumerable<MimeEntity> attachments, int emailId)
        {
            // Stores each MimePart attachment as its own row with base64 content, a type from
            // Utils.GetFileType, a size and a modification stamp. Attached messages (MessagePart)
            // produce no row. An exception ends the loop, and attachments handled before it stay
            // stored.
            try
            {
                foreach (MimeEntity attachment in attachments)
                {
                    var attachmentName = attachment.ContentDisposition?.FileName ?? attachment.ContentType.Name;

                    if (attachment is MessagePart)
                    {
                        var rfc822 = (MessagePart)attachment;
                    }
                    else
                    {
                        var part = (MimePart)attachment;
                        var utils = Utils.Instance;

                        // The part is decoded, whatever its transfer encoding, and its bytes are
                        // stored as base64 text.
                        var decoded = new MemoryStream();
                        part.Content.DecodeTo(decoded);
                        var fileData = Convert.ToBase64String(decoded.ToArray());
                        var fileType = utils.GetFileType(attachmentName);

                        long size = 0;
                        // Size.ToString() is empty exactly when the disposition has no size, since
                        // it is a null long?, and that case goes to the else branch. A declared
                        // 4000 is stored as 3000.
                        if (!string.IsNullOrEmpty(part.ContentDisposition.Size.ToString()))
                        {
                            size = (int)(part.ContentDisposition.Size*3/4);
                            
                        }
                        else
                        {
                            // Without a declared size, the base64 data is written back to a file
                            // and measured through GetDatabaseSize. The file is then removed if a
                            // path came back.
                            var filePath = new EmailFileManager_Droid().SaveBase64FileToLocalStorage(fileData, fileType);
                            size = new FileIO_Droid().GetDatabaseSize(filePath);
                            if (!string.IsNullOrEmpty(filePath))
                            {
                                System.IO.File.Delete(filePath);
                            }
                            
                        }

                        // The stamp uses the disposition's creation-date parameter when present,
                        // otherwise the current time, and either is converted to local time before
                        // formatting.
                        var modificationDate = DateTimeOffset.Now;
                        if (part.ContentDisposition.CreationDate != null)
                        {
                            modificationDate = (DateTimeOffset) part.ContentDisposition.CreationDate;
                        }
                        var emailAttachment = new EmailAttachments
                        {
                            BelongToEmail = emailId,
                            Base64String = fileData,
                            ContentId = attachment.ContentId,
                            Type = fileType,
                            Size = (int)size,
                            FileName = attachmentName,
                            ModificationDate = TimeStampManager.Instance.GetMucMessageTimeStamp(modificationDate.LocalDateTime)
                        };
                        // Attachments are added one at a time here, unlike the list-based calls in
                        // the parsing loops.
                        App.ElroniaDB.AddEmailAttachments(emailAttachment);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ParseEmail ParseEmailAttachments Error:" + ex.ToString());
            }
        }


        /// <summary>
        /// A null or empty subject becomes AppResources.NoSubject, and anything else is returned
        /// unchanged.
        /// </summary>
        private string ParseEmailSubject(string subject)
        {
            try
            {
                string emailSubject = string.Empty;

                if (string.IsNullOrEmpty(subject))
                {
                    emailSubject = AppResources.NoSubject;
                }
                else
                {
                    emailSubject = (string)subject;
                }

                return emailSubject;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ParseEmail ParseEmailSubject Error:" + ex.ToString());
                return "";
            }
        }

        /// <summary>
        /// Picks the plain-text body to store. When an HTML body exists, the text part is used if
        /// it has non-whitespace content, otherwise the HTML converted to text with line breaks and
        /// tabs removed. When there is no HTML, the text part is returned even if it is only
        /// whitespace, and AppResources.NoContent is used when both are empty.
        /// </summary>
        private string ParseEmailMainBody(MimeMessage email)
        {
            try
            {
                string body = "";

                if (string.IsNullOrEmpty(email.HtmlBody))
                {
                    if (string.IsNullOrEmpty(email.TextBody))
                    {
                        body = AppResources.NoContent;
                    }
                    else
                    {
                        body = email.TextBody;
                    }
                }
                else
                {
                    if(!string.IsNullOrWhiteSpace(email.TextBody) && email.TextBody.Length > 0)
                    {
                        body = email.TextBody;
                    }
                    else
                    {
                        body = HtmlToText.Instance.ConvertHtml(email.HtmlBody).Trim()
                           .Replace("\n", "")
                           .Replace("\t", "")
                           .Replace("\r", "")
                           .Replace("\r\n", "")
                           .ToString();
                    }

                }
                return body;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ParseEmail ParseEmailMainBody Error:" + ex.ToString());
                return "";
            }
        }

        //html
        private string ParseHtmlBody(MimeMessage email)
        {
            // HtmlPreviewVisitor walks the whole message and its resulting HtmlBody is returned.
            // Errors give an empty string.
            try
            {
                string htmlBody = string.Empty;

                var visitor = new HtmlPreviewVisitor();
                email.Accept(visitor);
                return visitor.HtmlBody;

            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ParseEmail ParseHtmlBody Error:" + ex.ToString());
                return "";
            }
        }

        //IP address
        public bool IsReasonableIPAddress(HeaderList emailHeaders)
        {
            // Collects all Received header values in header order and passes the last one to
            // EmailIPAddress.IsSameIPAddress. Returns false when the headers are null or empty,
            // when there is no Received header, or on any error.
            try
            {
                List<string> receivedDateList = new List<string>();
                bool flag = false;
                if (emailHeaders != null && emailHeaders.Count > 0)
                {
                    foreach (var e in emailHeaders)
                    {
                        if (e.Id == HeaderId.Received)
                        {
                            receivedDateList.Add(e.Value);
                        }
                    }
                    if (receivedDateList.Count > 0)
                    {
                        var lastDate = receivedDateList[receivedDateList.Count - 1];
                        flag = Elronia.Helpers.EmailHelpers.EmailIPAddress.Instance.IsSameIPAddress(lastDate);
                    }
                }

                return flag;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ParseEmail IsReasonableIPAddress Error:" + ex.ToString());
                return false;
            }

        }


        //get email date
        private DateTimeOffset GetEmailReceiveDate(HeaderList emailHeaders, DateTimeOffset dateTimeOffset)
        {
            // Returns the date parsed from the first Received header in the list. It falls back to
            // the given date when the headers are null, none is a Received header, the value does
            // not parse, or an error occurs.
            DateTimeOffset date = dateTimeOffset;
            try
            {
                List<string> receivedDateList = new List<string>();
                if (emailHeaders == null)
                {
                    date = dateTimeOffset;
                    return date;
                }
                if (emailHeaders.Count > 0)
                {
                    foreach (var e in emailHeaders)
                    {
                        if (e.Id == HeaderId.Received)
                        {
                            receivedDateList.Add(e.Value);
                        }
                    }
                    if (receivedDateList.Count > 0)
                    {
                        var emailDate = receivedDateList[0];
                        
                        
                       // DateUtils.TryParse receives the whole Received value, not only the part
                       // after its semicolon.
                       if (DateUtils.TryParse(emailDate, out DateTimeOffset d))
                       {
                            date = d;
                       }
                       else
                       {
                            date = dateTimeOffset;
                       }

                    }

                    if (date.CompareTo(dateTimeOffset) == 0)
                    {
                        date = dateTimeOffset;
                    }
                }
               
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ParseEmail GetEmailReceiveDate error:" + ex.ToString());
                date = dateTimeOffset;
            }
            return date;
        }


        //parse attachments
        public List<Attachment> ParseEmailAttachmentISumMessage(IEnumerable<BodyPartBasic> attachments)
        {
            // Maps summary attachment parts to Attachment objects, with Octets as Size plus
            // FileName and ContentId. Null entries are skipped. An Octets value above int.MaxValue
            // makes Convert.ToInt32 throw, and the caller then gets an empty list.
            try
            {
                List<Attachment> attachmentList = new List<Attachment>();
                foreach (BodyPartBasic attachment in attachments)
                {
                    if (attachment != null)
                    {
                        var contentId = attachment.ContentId;
                        var contentName = attachment.ContentType.Name;
                        var name = attachment.FileName;

                        var size = attachment.Octets;

                        attachmentList.Add(new Attachment()
                        {
                            Size = Convert.ToInt32(size),
                            FileName = name,
                            ContentId = contentId
                        });

                    }

                }
                return attachmentList;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ParseEmail ParseEmailAttachmentISumMessage Error:" + ex.ToString());
                return new List<Attachment>();
            }

        }

        /// <summary>
        /// Returns display HTML for a summary's body structure, fetching only the parts it needs
        /// from the folder by UID. multipart/related goes to ParseMultipartRelated.
        /// multipart/alternative is searched from its last part backwards for a related part with
        /// an HTML root or a text part. Any other multipart recurses into its first part, and a
        /// single text part goes to ParseText. Other part types give an empty string, and an error
        /// gives a fixed error message.
        /// </summary>
        public string ParseEmailBodyISumMessage(IMailFolder folder, UniqueId uid, BodyPart body)
        {
            string contentBody = "";
            try
            {
                var multipart = body as BodyPartMultipart;
                if (multipart != null && body.ContentType.IsMimeType("multipart", "related"))
                {
                    contentBody = ParseMultipartRelated(folder, uid, multipart);
                    return contentBody;
                }


                var text = body as BodyPartText;
                if (multipart != null)
                {
                    if (multipart.ContentType.IsMimeType("multipart", "alternative"))
                    {
                        // Counting down from Count means [text/plain, text/html] tries index 1,
                        // the HTML part, first and returns it through ParseText.
                        for (int i = multipart.BodyParts.Count; i > 0; i--)
                        {
                             var related = multipart.BodyParts[i - 1] as BodyPartMultipart;
                            if (related != null && related.ContentType.IsMimeType("multipart", "related"))
                            {
                                if (related.BodyParts.Count == 0)
                                {
                                    continue;
                                }
                                // The root is the part named by the start parameter when there is
                                // one, else the first part. A start value that matches no text
                                // part leaves root null, and that alternative is skipped.
                                string start = related.ContentType.Parameters["start"];
                                BodyPart root = related.BodyParts[0];
                                

                                if (!string.IsNullOrEmpty(start))
                                {
                                    root = (BodyPartText)related.BodyParts.OfType<BodyPartText>().FirstOrDefault(x => x.ContentId == start);
                                }

                                if (root == null || !root.ContentType.IsMimeType("text", "html"))
                                {
                                    continue;
                                }
                                contentBody = ParseEmailBodyISumMessage(folder, uid, related);
                                return contentBody;
                            }

                            text = multipart.BodyParts[i - 1] as BodyPartText;
                            if (text != null)
                            {
                                contentBody = ParseText(folder, uid, text);
                                return contentBody;
                            }

                        }

                    }
                    else
                    {
                        if (multipart.BodyParts.Count > 0)
                        {
                            // Other multipart types, such as mixed, render only their first part,
                            // and the result falls through to the final return.
                            contentBody = ParseEmailBodyISumMessage(folder, uid, multipart.BodyParts[0]);
                        }
                    }
                }
                else if (text != null)
                {
                    contentBody = ParseText(folder, uid, text);
                    return contentBody;

                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ParseEmail ParseEmailBodyISumMessage Error:" + ex.ToString());
                contentBody = "parse summary error";
            }

            return contentBody;
        }

        /// <summary>
        /// Downloads the text part and returns HTML. HTML text is used as is, format=flowed text
        /// goes through FlowedToHtml, and other text goes through TextToHtml. A failed fetch or
        /// cast returns the default error text.
        /// </summary>
        private string ParseText(IMailFolder folder, UniqueId uid, BodyPartText bodyPart)
        {
            string contentBody = "parse text error";
            try
            {
                var entity = folder.GetBodyPart(uid, bodyPart);
                TextPart body = (TextPart)entity;

                if (body.IsHtml)
                {
                    contentBody = body.Text;
                }
                else if (body.IsFlowed)
                {
                    var converter = new FlowedToHtml();
                    string delsp;

                    // A missing delsp parameter counts as no, and only yes, in any letter case,
                    // sets DeleteSpace.
                    if (!body.ContentType.Parameters.TryGetValue("delsp", out delsp))
                        delsp = "no";

                    if (string.Compare(delsp, "yes", StringComparison.OrdinalIgnoreCase) == 0)
                        converter.DeleteSpace = true;

                    contentBody = converter.Convert(body.Text);
                }
                else
                {
                    var text = new TextToHtml();

                    contentBody = text.Convert(body.Text);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ParseEmail ParseText Error" + ex.ToString());
            }
            return contentBody;
        }

        /// <summary>
        /// Downloads the whole related entity and renders its HTML root with cid images inlined.
        /// When the root is itself a multipart, its parts are scanned from the end, so the last
        /// text/html part wins, or else the last text part. A chosen root that is plain text leaves
        /// the default error text, and no text root at all gives a fixed placeholder message.
        /// </summary>
        private string ParseMultipartRelated(IMailFolder folder, UniqueId uid, BodyPartMultipart bodyPart)
        {
            string contentBody = "parse multi/related error";
            try
            {
                var entity = folder.GetBodyPart(uid, bodyPart) as MultipartRelated;
                var multipart = entity.Root;
                var related = multipart as Multipart;
                var root = multipart as TextPart;


                if (related != null)
                {
                    // choose the text/html part if there is one, otherwise choose the last text part
                    for (int i = related.Count; i > 0; i--)
                    {
                        var text = related[i - 1] as TextPart;

                        if (text != null)
                        {
                            if (text.ContentType.IsMimeType("text", "html"))
                            {
                                // prefer text/html
                                root = text;
                                break;
                            }

                            if (root == null)
                            {
                                // use the last text value we find
                                root = text;
                            }
                        }
                    }
                }

                if (root != null)
                {
                    if (root.ContentType.IsMimeType("text", "html"))
                    {
                        // The context keeps the downloaded entity so the callback can resolve each
                        // src against its parts.
                        var context = new MultipartRelatedImageContext(entity);
                        var converter = new HtmlToHtml {  HtmlTagCallback = context.HtmlTagCallback };

                        contentBody = converter.Convert(root.Text);
                    }
                }
                else
                {
                    contentBody = "this type of content";
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ParseEmail ParseMultipartRelated Error:" + ex.ToString());
            }

            return contentBody;
        }
    }
}
