/*
 * Bundles a mailbox user, a password string and an email message into one object.
 */
using Newtonsoft.Json;
using System;

namespace Elronia.Models.EmailModels
{
    public class NotificationEmail : BaseModel
    {
        public MailBoxUser mailUser { get; set; }
        public String mailPass { get; set; }
        public EmailMessage notificationEmail { get; set; }
    }
}
