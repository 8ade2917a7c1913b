/*
 * Represents one email as a SQLite row for a mailbox user, holding identifiers, dates and
 * addresses as strings, plain-text, HTML and other bodies, read state, folder id and an attachment
 * count. Most properties share one pattern: the setter stores the value and then calls
 * OnPropertyChanged with the property's name. id, MailBoxUserId, UniqueId, MessageId, Index, Error
 * and IsRemove are plain auto-properties that raise no notification. Members marked [Ignore],
 * including the attachment list, are not stored, so a message read back from the table has
 * defaults for them and an empty ListEmailAttachments.
 */
using System;
using SQLite;
using System.Collections.Generic;

namespace Elronia.Models.EmailModels
{
    public class EmailMessage : BaseModel
    {
        [AutoIncrement, PrimaryKey]
        public int id { get; set; }

        public int MailBoxUserId { get; set; }

        /// <summary>
        /// Unsigned, so it can hold values above int.MaxValue up to uint.MaxValue; it is stored as
        /// given and not checked.
        /// </summary>
        public uint UniqueId { get; set; }

        public string MessageId { get; set; }

        /// <summary>
        /// Unlike Date below, ReceiveDate starts as an empty string rather than null.
        /// </summary>
        private string receiveDate = string.Empty;
        public string ReceiveDate
        {
            get
            {
                return receiveDate;
            }

            set
            {
                receiveDate = value;
                OnPropertyChanged(nameof(ReceiveDate));
            }
        }

        private string date;
        public string Date
        {
            get
            {
                return date;
            }

            set
            {
                date = value;
                OnPropertyChanged(nameof(Date));
            }
        }

        private string subject;
        public string Subject
        {
            get
            {
                return subject;
            }
            set
            {
                subject = value;
                OnPropertyChanged(nameof(Subject));
            }
        }

        /// <summary>
        /// FromFirst and From are separate values; nothing in this class derives one from the
        /// other.
        /// </summary>
        private string fromFirst;
        public string FromFirst
        {
            get
            {
                return fromFirst;
            }
            set
            {
                fromFirst = value;
                OnPropertyChanged(nameof(FromFirst));
            }
        }
        private string from;
        public string From
        {
            get
            {
                return from;
            }

            set
            {
                from = value;
                OnPropertyChanged(nameof(From));
            }
        }

        private string textBody;
        public string TextBody
        {
            get
            {
                return textBody;
            }
            set
            {
                textBody = value;
                OnPropertyChanged(nameof(TextBody));
            }
        }

        private bool hasRead = false;
        public bool HasRead
        {
            get
            {
                return hasRead;
            }
            set
            {
                hasRead = value;
                OnPropertyChanged(nameof(HasRead));
            }
        }

        private string htmlBody;
        public string HtmlBody
        {
            get
            {
                return htmlBody;
            }
            set
            {
                htmlBody = value;
                OnPropertyChanged(nameof(HtmlBody));
            }
        }

        private string resentFrom;
        public string ResentFrom
        {
            get
            {
                return resentFrom;
            }

            set
            {
                resentFrom = value;
                OnPropertyChanged(nameof(ResentFrom));
            }
        }

        private string resentTo;
        public string ResentTo
        {
            get
            {
                return resentTo;
            }
            set
            {
                resentTo = value;
                OnPropertyChanged(nameof(ResentTo));
            }
        }

        private string resentMessageId;
        public string ResentMessageId
        {
            get
            {
                return resentMessageId;
            }
            set
            {
                resentMessageId = value;
                OnPropertyChanged(nameof(ResentMessageId));
            }
        }

        /// <summary>
        /// MainBody and BriefBody are set independently of TextBody and HtmlBody; no setter here
        /// fills them from the other bodies.
        /// </summary>
        private string mainBody;
        public string MainBody
        {
            get
            {
                return mainBody;
            }

            set
            {
                mainBody = value;
                OnPropertyChanged(nameof(MainBody));
            }
        }

        private string briefBody;
        public string BriefBody
        {
            get
            {
                return briefBody;
            }

            set
            {
                briefBody = value;
                OnPropertyChanged(nameof(BriefBody));
            }
        }

        /// <summary>
        /// Setting Index makes no OnPropertyChanged call, so bound views are not told when it
        /// changes.
        /// </summary>
        public int Index { get; set; }

		/// <summary>
		/// Defaults to true, so a new message counts as in error until code sets it to false; it is
		/// stored, so a read gives back whatever was saved.
		/// </summary>
		public bool Error { get; set; } = true;

        public bool IsRemove { get; set; }

        /// <summary>
        /// Starts at -1, which differs from a real count of zero, so an uncounted message can be
        /// told apart from one without attachments.
        /// </summary>
        private int attachmentsCount = -1;
        public int AttachmentsCount
        {
            get
            {
                return attachmentsCount;
            }
            set
            {
                attachmentsCount = value;
                OnPropertyChanged(nameof(AttachmentsCount));
            }
        }

		/// <summary>
		/// To, Bcc and Cc each hold a single string; how several recipients are joined in it is
		/// left to the code that sets it.
		/// </summary>
		private string to;
		public string To
		{
			get
			{
				return to;
			}
			set
			{
				to = value;
				OnPropertyChanged(nameof(To));
			}
		}

        private string bcc;
		public string Bcc
		{
			get
			{
				return bcc;
			}
			set
			{
				bcc = value;
				OnPropertyChanged(nameof(Bcc));
			}
		}

        private string cc;
		public string Cc
		{
			get
			{
				return cc;
			}
			set
			{
				cc = value;
				OnPropertyChanged(nameof(Cc));
			}
		}

        /// <summary>
        /// FolderId is stored while FolderName below is [Ignore], so after a read only the id
        /// remains and the name is empty until it is set again.
        /// </summary>
        private int folderId;
        public int FolderId
        {
            get
            {
                return folderId;
            }
            set
            {
                folderId = value;
                OnPropertyChanged(nameof(FolderId));
            }
        }

		private bool isSpreadEmail;
        public bool IsSpreadEmail
        {
            get
            {
                return isSpreadEmail;
            }
            set
            {
                isSpreadEmail = value;
                OnPropertyChanged(nameof(IsSpreadEmail));
            }
        } 

        /// <summary>
        /// IsLoad and the other [Ignore] members go back to their defaults (false, null or empty)
        /// on every object read from the table.
        /// </summary>
        private bool isLoad;
		[Ignore]
		public bool IsLoad
		{
			get
			{
				return isLoad;
			}
			set
			{
				isLoad = value;
				OnPropertyChanged(nameof(IsLoad));
			}
        }

        private string _showSenderOrReceiver;
		[Ignore]
		public string ShowSenderOrReceiver
		{
			get
			{
				return _showSenderOrReceiver;
			}
			set
			{
				_showSenderOrReceiver = value;
				OnPropertyChanged(nameof(ShowSenderOrReceiver));
			}
		}

		private string _spinnerSearchString = string.Empty;
		[Ignore]
		public string SpinnerSearchString
		{
			get
			{
				return _spinnerSearchString;
			}
			set
			{
				_spinnerSearchString = value;
				OnPropertyChanged(nameof(SpinnerSearchString));
			}
		}

        private string folderName = string.Empty;
		[Ignore]
		public string FolderName
		{
			get
			{
                return folderName;
			}
			set
			{
                folderName = value;
				OnPropertyChanged(nameof(FolderName));
			}
        }

		/// <summary>
		/// Each instance gets its own empty list, so adding needs no null check, but the list is
		/// not stored with the row and comes back empty after a read.
		/// </summary>
		[Ignore]
		public List<EmailAttachments> ListEmailAttachments { get; set; } = new List<EmailAttachments>();
    }
}
