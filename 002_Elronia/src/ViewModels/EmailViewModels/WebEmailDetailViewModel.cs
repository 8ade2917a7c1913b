/*
 * Prepares a web email's detail page from an EmailMessage, all in the constructor. Besides copying
 * subject, sender, date and HTML body, it loads the message's attachments from the local database,
 * gives each a platform icon, a readable size, an open-or-download label and a copy of its id, and
 * totals their sizes. Every property raises OnPropertyChanged on each assignment, even of an equal
 * value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Elronia.Helpers.EmailHelpers;
using Elronia.Models.EmailModels;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.ViewModels.EmailViewModels
{
    using Utils = Elronia.Helpers.EmailHelpers.Utils;
    public class WebEmailDetailViewModel : BaseViewModel
    {
        private int attachmentListHeightRequest;
        private bool attachmentsIsVisible;
        private string spreadEmailNoteIsVisible = string.Empty;

        public WebEmailDetailViewModel(EmailMessage email)
        {
            Subject = email.Subject;
            From = email.From;
            ReceiveDate = email.ReceiveDate;
            HtmlBody = email.HtmlBody;
            // SpreadEmailNoteIsVisible receives the folder name text, not a flag.
            SpreadEmailNoteIsVisible = email.FolderName;

            // The database result is copied into a list so it can be counted and walked; an email
            // with no attachments hides the whole attachment container.
            var list =
                new List<EmailAttachments>(App.ElroniaDB.GetEmailAttachments(email.id));
            if (list.Count > 0)
            {
                AttachmentContainerIsVisible = true;
                AttachmentCountLabel = string.Format("{0} {1}", list.Count, AppResources.AttachmentCounts);
                // Only iOS and Android get a drop-down arrow image; other platforms keep an empty
                // source.
                if (Device.RuntimePlatform.Equals("iOS"))
                    DropImageSource = "images/dropdown.png";
                else if (Device.RuntimePlatform.Equals("Android"))
                    DropImageSource = "arrow_down.png";
                // Running total of the attachments' Size values, formatted once after the loop.
                var totalSize = 0;
                var newList = new List<EmailAttachments>();
                foreach (var attach in list)
                {
                    totalSize += attach.Size;
                    var imageName = string.Empty;
                    // Icons are chosen per platform from the attachment type; on other platforms
                    // the icon stays empty.
                    if (Device.RuntimePlatform.Equals("Android"))
                        imageName = Utils.Instance.GetAndroidAttachmentFileImage(attach.Type);
                    else if (Device.RuntimePlatform.Equals("iOS"))
                        imageName = Utils.Instance.GetiOSAttachmentFileImage(attach.Type);
                    // The attachment objects are changed in place and added to the new list, so
                    // these same instances end up in the bound collection.
                    attach.AttachmentIcon = imageName;

                    var fileSize = Utils.Instance.GetFileSize(attach.Size);
                    attach.FileSize = fileSize;

                    // An attachment with a FilePath offers the open-file text; one without offers
                    // download.
                    if (!string.IsNullOrEmpty(attach.FilePath))
                        attach.ViewAndDownload = AppResources.OpenFile;
                    else
                        attach.ViewAndDownload = AppResources.Download;
                    attach.AidedId = attach.id;
                    newList.Add(attach);
                }

                var totalFileSize = Utils.Instance.GetFileSize(totalSize);
                AttachmentSizeLabel = string.Format("{0} {1}", AppResources.Total, totalFileSize);
                AttachmentsIsVisible = true;
                // The list is sized to its rows: 70 units per attachment on Android and 60 on iOS,
                // so three Android attachments request 210; other platforms leave the height at 0.
                if (Device.RuntimePlatform.Equals("Android"))
                    AttachmentListHeightRequest = newList.Count * 60 + 10 * newList.Count;
                else if (Device.RuntimePlatform.Equals("iOS"))
                    AttachmentListHeightRequest = newList.Count * 50 + 10 * newList.Count;
                // The collection is replaced rather than filled, and the setter's change
                // notification makes the list rebind.
                AttachmentsSource = new ObservableCollection<EmailAttachments>(newList);
            }
            else
            {
                // Without attachments, AttachmentsSource stays the empty collection from its
                // initializer and AttachmentsIsVisible stays false.
                AttachmentContainerIsVisible = false;
            }
        }

        public int AttachmentListHeightRequest
        {
            get { return attachmentListHeightRequest; }
            set
            {
                attachmentListHeightRequest = value;
                OnPropertyChanged();
            }
        }

        public string SpreadEmailNoteIsVisible
        {
            get { return spreadEmailNoteIsVisible; }
            set
            {
                spreadEmailNoteIsVisible = value;
                OnPropertyChanged();
            }
        }

        private string subject = string.Empty;

        public string Subject
        {
            get { return subject; }
            set
            {
                subject = value;
                OnPropertyChanged();
            }
        }

        private string from = string.Empty;

        public string From
        {
            get { return from; }
            set
            {
                from = value;
                OnPropertyChanged();
            }
        }

        private string receiveDate = string.Empty;

        public string ReceiveDate
        {
            get { return receiveDate; }
            set
            {
                receiveDate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Assigning this public field directly skips OnPropertyChanged, so bound views only see
        /// writes made through IsLoad.
        /// </summary>
        public bool isLoad;

        public bool IsLoad
        {
            get { return isLoad; }
            set
            {
                isLoad = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The same rule applies here: set HtmlBody, not this field, for bound views to update.
        /// </summary>
        public string htmlBody = string.Empty;

        public string HtmlBody
        {
            get { return htmlBody; }
            set
            {
                htmlBody = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as true, and the constructor always assigns it from the attachment count.
        /// </summary>
        private bool attachmentContainerIsVisible = true;

        public bool AttachmentContainerIsVisible
        {
            get { return attachmentContainerIsVisible; }
            set
            {
                attachmentContainerIsVisible = value;
                OnPropertyChanged();
            }
        }

        private string attachmentCountLabel = string.Empty;

        public string AttachmentCountLabel
        {
            get { return attachmentCountLabel; }
            set
            {
                attachmentCountLabel = value;
                OnPropertyChanged();
            }
        }

        private string attachmentSizeLabel = string.Empty;

        public string AttachmentSizeLabel
        {
            get { return attachmentSizeLabel; }
            set
            {
                attachmentSizeLabel = value;
                OnPropertyChanged();
            }
        }

        private string dropImageSource = string.Empty;

        public string DropImageSource
        {
            get { return dropImageSource; }
            set
            {
                dropImageSource = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<EmailAttachments> attachmentsSource = new ObservableCollection<EmailAttachments>();

        public ObservableCollection<EmailAttachments> AttachmentsSource
        {
            get { return attachmentsSource; }
            set
            {
                attachmentsSource = value;
                OnPropertyChanged();
            }
        }

        public bool AttachmentsIsVisible
        {
            get { return attachmentsIsVisible; }
            set
            {
                attachmentsIsVisible = value;
                OnPropertyChanged();
            }
        }
    }
}
