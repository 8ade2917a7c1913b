/*
 * Wraps one fetched mail for ParseEmail: summary entries use MessageSummary, MainBody and
 * Attachments, full downloads use Email, and Attachment carries one summary attachment's size,
 * name and Content-Id.
 */
using System;
using System.Collections.Generic;
using MailKit;
using MimeKit;
using MimeKit.Utils;

namespace Elronia.Droid.DependencyServices.EmailServices
{
    public class MimeEmails
    {
        public int Index { get; set; }
        public bool HasRead { get; set; }
        public uint UniqueId { get; set; }
        public string MainBody { get; set; }
        public IMessageSummary MessageSummary { get; set; }
        public MimeMessage Email { get; set; }
        public List<Attachment> Attachments { get; set; }
    }
    public class Attachment
    {
        public int Size { get; set; }
        public string FileName { get; set; }
        public string ContentId { get; set; }
    }
}
