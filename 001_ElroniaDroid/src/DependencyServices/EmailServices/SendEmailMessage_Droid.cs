using System;
using System.IO;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using Elronia.Droid.DependencyServices.EmailServices;
using Elronia.Helpers.EmailHelpers;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models.EmailModels;
using Elronia.Resx; 

[assembly: Xamarin.Forms.Dependency(typeof(SendEmailMessage_Droid))]
namespace Elronia.Droid.DependencyServices.EmailServices
{
    /// <summary>
    /// Builds and sends new, forwarded and reply mails over SMTP. Each public method returns false
    /// instead of throwing, after logging the exception.
    /// </summary>
    public class SendEmailMessage_Droid : ISendEmailMessage
    {
        public bool ForwardEmailMessage (EmailMessage message, string username, string password)
        {
            try
            {
                // Create new email message.
                MimeMessage emailMessage = new MimeMessage();

                var index = username.IndexOf('@');
                var nameUserSent = username.Substring(0, index);
                // Define From Address to send the email message.
                emailMessage.From.Add(new MailboxAddress(nameUserSent, username));

                // Define To Address to send the email message.
                emailMessage.To.Add(MailboxAddress.Parse(message.ResentTo));

                // Define Bcc and Cc Address to send the email message.
                if(!string.IsNullOrEmpty(message.Bcc)){
                    // Bcc and Cc each hold a single address, so only one recipient per field is
                    // added.
                    emailMessage.Bcc.Add(MailboxAddress.Parse(message.Bcc));
                }

                // Define Bcc and Cc Address to send the email message.
                if(!string.IsNullOrEmpty(message.Cc)){
                    emailMessage.Cc.Add(MailboxAddress.Parse(message.Cc));
                }

                // Add Subject that user want to send. You also can eddit this code if you want to do this more easy.

                if (!message.Subject.StartsWith(AppResources.ForwardEmailSubject, StringComparison.OrdinalIgnoreCase))
                {
                    emailMessage.Subject = AppResources.ForwardEmailSubject + message.Subject;
                }
                else
                {
                    emailMessage.Subject = message.Subject;
                }

                // The forward body is one html part. The plain text is wrapped in a paragraph and
                // placed above the original html, so both reach the recipient as a single html
                // view.
                var multipartAlternative = new Multipart("alternative");

                using (var writer = new StringWriter())
                {
                    writer.Write("<p>{0}</p>", message.TextBody);
                    writer.WriteLine();
                    writer.WriteLine(message.HtmlBody);

                    var bodyPart = new TextPart("html")
                    {
                        Text = writer.ToString()
                    };
                    multipartAlternative.Add(bodyPart);
                }

                // Add body part of email.
                var multiPart = new Multipart("mixed");
                // The alternative part is added first so it is the body, and attachments follow it
                // in the mixed container.
                multiPart.Add(multipartAlternative);

                //Add Attachments to the email message.
                if (message.AttachmentsCount > 0)
                {
                    foreach (var attachment in message.ListEmailAttachments)
                    {
                        // Create and Initialize Mime Part of email message and define the type of attachment.
                        MimePart mimePart = CreateAttachment(attachment); // Initialize attachment

                        // Add Internet message content that need to download by email client.
                        multiPart.Add(mimePart);
                    }
                }

                // Define the body of message.
                emailMessage.Body = multiPart;

                // Sending errors are logged and turned into false inside ExecuteSendEmail, so this
                // catch only sees errors from building the message.
                return ExecuteSendEmail(emailMessage, username, password);;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SendEmailMessage_Droid ForwardEmailMessage error ex" + ex.ToString());
                return false;
            }
        }
        
        public bool SendEmailMessage(EmailMessage message, string username, string password)
        {
            
            try
            {
                // Initialize a new instance of the MimeMessage class
                MimeMessage emailMessage = new MimeMessage();
                var index = username.IndexOf('@');
                var nameUserSent = username.Substring(0, index);

                // Set From
                emailMessage.From.Add(new MailboxAddress(nameUserSent, username));

                // Add To
                emailMessage.To.Add(MailboxAddress.Parse(message.To));

                // Bcc
                if( !string.IsNullOrEmpty(message.Bcc)){
                    emailMessage.Bcc.Add(MailboxAddress.Parse(message.Bcc));
                }

                // Cc
                if( !string.IsNullOrEmpty(message.Cc)){
                    emailMessage.Cc.Add(MailboxAddress.Parse(message.Cc));
                }

                emailMessage.Subject = message.Subject;

                // When there is no text, no html and no attachment, Body is never set.
                if( !string.IsNullOrEmpty(message.TextBody) || !string.IsNullOrEmpty(message.HtmlBody) || message.AttachmentsCount > 0)
                {
                    // Plain text
                    var textPart = new TextPart ("plain") { Text = message.TextBody ?? string.Empty };

                    // Plain text is added before html, because readers show the last alternative
                    // they support, so html is preferred where it can be shown.
                    var multipartAlternative = new Multipart ("alternative");
                    if( !string.IsNullOrEmpty(message.TextBody))
                        multipartAlternative.Add(textPart);

                    // Html
                    if( !string.IsNullOrEmpty(message.HtmlBody))
                    {
                        var htmlPart = new TextPart("html") { Text = message.HtmlBody };
                        multipartAlternative.Add(htmlPart);
                    }

                    var multiPart = new Multipart ("mixed");
                    if (multipartAlternative.Count > 0)
                        multiPart.Add(multipartAlternative);

                    //Add Attachments to the email message.
                    if (message.AttachmentsCount > 0)
                    {
                        foreach (var attachment in message.ListEmailAttachments)
                        {
                            // Create and Initialize Mime Part of email message and define the type of attachment.
                            MimePart mimePart = CreateAttachment(attachment); // Initialize attachment

                            // Add Internet message content that need to download by email client.
                            multiPart.Add(mimePart);
                        }
                    }

                    // Define the body of message.
                    emailMessage.Body = multiPart;
                }

                return ExecuteSendEmail(emailMessage, username, password);;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SendEmailMessage_Droid SendEmailMessage Error" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Connects to the server found for the sender's address, logs in with the trimmed
        /// credentials, sends, and disconnects cleanly. Any failure is logged and gives false.
        /// </summary>
        public bool ExecuteSendEmail(MimeMessage message, string username, string password)
        {
            try
            {
                // Connect
                var utils = Elronia.Helpers.EmailHelpers.Utils.Instance;

                var emailServer = utils.GetSendEmailServerAndPort(username);

                using (SmtpClient smtp = new SmtpClient ())
                {
                    // SecureSocketOptions.Auto lets MailKit pick SSL or STARTTLS from the port and
                    // the server's capabilities.
                    smtp.Connect(emailServer.Server.Trim(), emailServer.Port,SecureSocketOptions.Auto);
                    // XOAUTH2 is removed so authentication uses the password mechanisms and not an
                    // OAuth token.
                    smtp.AuthenticationMechanisms.Remove("XOAUTH2");
                    smtp.Authenticate(username.Trim(), password.Trim());

                    smtp.Send (message);
                    // Disconnect(true) sends QUIT before the socket closes. The using block
                    // disposes the client even when Send throws.
                    smtp.Disconnect (true);

                    return true;
                }
            }catch(Exception ex){
                LogManager.Instance.Log("SendEmailMessage_Droid ExecuteSendEmail" + ex.ToString());
                return false;
            }
        }
        public bool ReplyEmailMessage(EmailMessage message, string username, string password)
        {
            MimeMessage emailMessage = new MimeMessage();
            try
            {
                GetEmailMessage_Droid getEmailMessage_Droid = new GetEmailMessage_Droid();
                var currentUser = new MailBoxUser();
                currentUser.Username = username;
                var index = username.IndexOf('@');
                var nameUserSent = username.Substring(0, index);
                // Define From Address to send the email message.
                emailMessage.From.Add(new MailboxAddress(nameUserSent, username));

                // Define Bcc and Cc Address to send the email message.
                if(!string.IsNullOrEmpty(message.Bcc)){
                    emailMessage.Bcc.Add(MailboxAddress.Parse(message.Bcc));
                }

                // Define Bcc and Cc Address to send the email message.
                if(!string.IsNullOrEmpty(message.Cc)){
                    emailMessage.Cc.Add(MailboxAddress.Parse(message.Cc));
                }

                // The display name of the reply's To address is also the part before '@'. A
                // ResentTo with no '@' throws and the method returns false.
                index = message.ResentTo.IndexOf('@');
                var nameUserTo = message.ResentTo.Substring(0, index);
                // Define To Address to send the email message.
                emailMessage.To.Add(new MailboxAddress(nameUserTo, message.ResentTo));

                // Add Subject that user want to send. You also can eddit this code if you want to do this more easy.

                if (!message.Subject.StartsWith(AppResources.ReplyEmailSubject, StringComparison.OrdinalIgnoreCase))
                {
                    emailMessage.Subject = AppResources.ReplyEmailSubject + message.Subject;
                }
                else
                {
                    emailMessage.Subject = message.Subject;
                }

                var multipartAlternative = new Multipart("alternative");

                using (var writer = new StringWriter())
                {
                    writer.Write("<p>{0}</p>", message.TextBody);
                    writer.WriteLine();
                    writer.WriteLine(message.HtmlBody);

                    var bodyPart = new TextPart("html")
                    {
                        Text = writer.ToString()
                    };
                    multipartAlternative.Add(bodyPart);
                }

                // Add body part of email.
                var multiPart = new Multipart("mixed");
                multiPart.Add(multipartAlternative);

                //Add Attachments to the email message.
                if (message.AttachmentsCount > 0)
                {
                    foreach (var attachment in message.ListEmailAttachments)
                    {
                        // Create and Initialize Mime Part of email message and define the type of attachment.
                        MimePart mimePart = CreateAttachment(attachment); // Initialize attachment

                        // Add Internet message content that need to download by email client.
                        multiPart.Add(mimePart);
                    }
                }

                // Define the body of message.
                emailMessage.Body = multiPart;

                return ExecuteSendEmail(emailMessage, username, password);;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SendEmailMessage_Droid ReplyEmailMessage Error" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Builds a base64 attachment part from a local file. On any failure it logs and rethrows,
        /// so the calling method returns false.
        /// </summary>
        private MimePart CreateAttachment(EmailAttachments attachment)
        {
            MimePart mimePart = new MimePart();
            try
            {
                // Get the Mime Type of File Path
                var url = Android.Net.Uri.FromFile(new Java.IO.File(attachment.FilePath));
                // The MIME type is taken from the file extension in the path, not from the file's
                // contents.
                var extension = Android.Webkit.MimeTypeMap.GetFileExtensionFromUrl(url.ToString());
                var mimeType = Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);
                // GetMimeType is expected to split the type into two entries, media type and
                // subtype, which feed indexes 0 and 1.
                var mimeTypes = Elronia.Helpers.EmailHelpers.Utils.Instance.GetMimeType(mimeType);
                
                mimePart = new MimePart(mimeTypes[0],mimeTypes[1])
                {
                    // Get the File Content and Encoded it.
                    Content = new MimeContent(System.IO.File.OpenRead(attachment.FilePath), ContentEncoding.Default),
                    // Set Content Disposition
                    ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                    // Set Content Transfer Encoding
                    ContentTransferEncoding = ContentEncoding.Base64,
                };
                // An empty FileName falls back to the last part of the path.
                if(string.IsNullOrEmpty(attachment.FileName)){
                    // Set Content Filename
                    mimePart.FileName = Path.GetFileName(attachment.FilePath);
                }else{
                    // Set Content Filename
                     mimePart.FileName = attachment.FileName;
                }
                
                return mimePart;
            }catch(Exception ex){
                LogManager.Instance.Log("SendEmailMessage_Droid CreateAttachment Error" + ex.ToString());
                throw;
            }
            return mimePart;
        }
    }
}
