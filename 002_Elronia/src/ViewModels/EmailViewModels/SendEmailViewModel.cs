/*
 * Backs an email compose page: it holds the To, Cc and Bcc tag collections, the editor texts and
 * the visibility flags the page binds to, and it sends the message. Sending runs from
 * SendEmailCommand through ExecuteSendEmailCommand, which validates the input, pops the page and
 * awaits SendEmail. SendEmail then runs WriteEmailSend or ReplyOrForwardEmailSend on a background
 * thread, chosen by the operation given to the second constructor. Both send paths read the shared
 * EmailViewModel.Attachments list, replace it after a successful send and push UI changes back
 * through Device.BeginInvokeOnMainThread. For a reply or forward, LoadAllFullEmail must run before
 * sending if the quoted header block should be used, because the reply or forward path only uses
 * it when fullContent is non-empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Connectivity;
using Plugin.Settings;
using Elronia.Data;
using Elronia.Helpers;
using Elronia.Helpers.EmailHelpers;
using Elronia.Managers;
using Elronia.Models.EmailModels;
using Elronia.Views.EmailViews;
using Elronia.Interfaces.EmailInterfaces;
using Elronia.Interfaces;
using Elronia.Resx;

namespace Elronia.ViewModels.EmailViewModels
{
    using Utils = Elronia.Helpers.EmailHelpers.Utils;
    public class SendEmailViewModel : BaseViewModel
    {
        /// <summary>
        /// Used only by ExecuteSendEmailCommand, which pops the compose page off this stack before
        /// sending.
        /// </summary>
        private INavigation _navigation;
        private string recipient = string.Empty;
        private bool progressIsVisible;

        private bool ccOrBccIsVisible = true;
        private string ccBoxEditorText;
        private string bccBoxEditorText;
        private bool ccLayoutIsVisible;
        private bool bccLayoutIsVisible;
        private string subjectBoxEditorText;
        private string contentBoxEditorText;
        /// <summary>
        /// Starts with the gray (disabled) icon, matching canSendEmail starting false. iOS uses the
        /// path under images/ and every other platform uses the bare file name, the same pair
        /// ChangeSenderIcon is given when sending is disabled.
        /// </summary>
        private ImageSource sendEmailIcon = Device.RuntimePlatform.Equals("iOS") ? (FileImageSource)ImageSource.FromFile("images/ic_emailsendgray.png") : (FileImageSource)ImageSource.FromFile("send_gray.png");
        /// <summary>
        /// Quoted original message built by LoadAllFullEmail. While it stays empty,
        /// ReplyOrForwardEmailSend builds the body from oldEmail.HtmlBody instead.
        /// </summary>
        private string fullContent = string.Empty;
        private string originalFullContent;
        /// <summary>
        /// Message being replied to or forwarded. Only the second constructor sets it, and
        /// LoadAllFullEmail and ReplyOrForwardEmailSend dereference it, so with the first
        /// constructor both of them fail into their catch blocks.
        /// </summary>
        private EmailMessage oldEmail;
        /// <summary>
        /// Selects the send path in SendEmail. The first constructor leaves it at the enum's
        /// default value.
        /// </summary>
        private CredentialViewModel.OperationSendEmail _operation;
        private ObservableCollection<EmailAddress> _emailAddressList = new ObservableCollection<EmailAddress>();
        private bool _subjectIsVisible = true;
        private bool _contentIsVisible = true;
        private string _toTagEntryTextBinding = string.Empty;
        private string _ccTagEntryTextBinding = string.Empty;
        private string _bccTagEntryTextBinding = string.Empty;
        private bool _toAddressListIsVisible = false;
        private bool _ccAddressListIsVisible = false;
        private bool _bccAddressListIsVisible = false;
        private bool _scrollViewEnabled = true;

        private bool _subjectBoxViewIsVisible = true;
        /// <summary>
        /// Re-entrancy guard for ExecuteSendEmailCommand. It stays true across the whole awaited
        /// sequence, including the background send, so repeated taps during that time are ignored.
        /// </summary>
        private bool isSendingEmail;

        public bool ToAddressListIsVisible
        {
            get
            {
                return _toAddressListIsVisible;
            }
            set
            {
                _toAddressListIsVisible = value;
                OnPropertyChanged(nameof(ToAddressListIsVisible));
            }
        }

        public bool CcAddressListIsVisible
        {
            get
            {
                return _ccAddressListIsVisible;
            }
            set
            {
                _ccAddressListIsVisible = value;
                OnPropertyChanged(nameof(CcAddressListIsVisible));
            }
        }

        public bool BccAddressListIsVisible
        {
            get
            {
                return _bccAddressListIsVisible;
            }
            set
            {
                _bccAddressListIsVisible = value;
                OnPropertyChanged(nameof(BccAddressListIsVisible));
            }
        }

        public bool SubjectIsVisible
        {
            get
            {
                return _subjectIsVisible;
            }
            set
            {
                _subjectIsVisible = value;
                OnPropertyChanged(nameof(SubjectIsVisible));
            }
        }

        public bool ContentIsVisible
        {
            get
            {
                return _contentIsVisible;
            }
            set
            {
                _contentIsVisible = value;
                OnPropertyChanged(nameof(ContentIsVisible));
            }
        }

        public string ToTagEntryTextBinding
        {
            get
            {
                return _toTagEntryTextBinding;
            }
            set
            {
                _toTagEntryTextBinding = value;
                OnPropertyChanged(nameof(ToTagEntryTextBinding));
            }
        }

        public string CcTagEntryTextBinding
        {
            get
            {
                return _ccTagEntryTextBinding;
            }
            set
            {
                _ccTagEntryTextBinding = value;
                OnPropertyChanged(nameof(CcTagEntryTextBinding));
            }
        }

        public string BccTagEntryTextBinding
        {
            get
            {
                return _bccTagEntryTextBinding;
            }
            set
            {
                _bccTagEntryTextBinding = value;
                OnPropertyChanged(nameof(BccTagEntryTextBinding));
            }
        }

        public bool ScrollViewEnabled
        {
            get => _scrollViewEnabled;
            set
            {
                _scrollViewEnabled = value;
                OnPropertyChanged(nameof(ScrollViewEnabled));
            }
        }

        public ObservableCollection<EmailAddress> EmailAddressList
        {
            get => _emailAddressList;
            set
            {
                _emailAddressList = value;
                OnPropertyChanged(nameof(EmailAddressList));
            }
        }

        /// <summary>
        /// progressIsVisible is also written directly by the send methods, which then assign it
        /// back through this setter so the change notification is raised.
        /// </summary>
        public bool ProgressBarIsVisible
        {
            get
            {
                return progressIsVisible;
            }
            set
            {
                progressIsVisible = value;
                OnPropertyChanged(nameof(ProgressBarIsVisible));
            }
        }

        /// <summary>
        /// Raw To text; the send methods read this string (trimmed when not blank), not the
        /// ToEmailAddresses tag collection.
        /// </summary>
        public string EmailToText
        {
            get { return recipient; }
            set
            {
                recipient = value;
                OnPropertyChanged(nameof(EmailToText));
            }
        }

        /// <summary>
        /// Combined Cc/Bcc toggle, shown while the separate Cc and Bcc layouts are collapsed;
        /// HideAddressList, ShowBccOrCcLayout and HideBccOrCcLayout always set it opposite to
        /// CcLayoutIsVisible.
        /// </summary>
        public bool CcOrBcIsVisible
        {
            get
            {
                return ccOrBccIsVisible;
            }
            set
            {
                ccOrBccIsVisible = value;
                OnPropertyChanged(nameof(CcOrBcIsVisible));
            }
        }

        public string CcBoxEditorText
        {
            get
            {
                return ccBoxEditorText;
            }
            set
            {
                ccBoxEditorText = value;
                OnPropertyChanged(nameof(CcBoxEditorText));
            }
        }


        public bool CcLayoutIsVisible
        {
            get
            {
                return ccLayoutIsVisible;
            }
            set
            {
                ccLayoutIsVisible = value;
                OnPropertyChanged(nameof(CcLayoutIsVisible));
            }
        }

        public string BccBoxEditorText
        {
            get
            {
                return bccBoxEditorText;
            }
            set
            {
                bccBoxEditorText = value;
                OnPropertyChanged(nameof(BccBoxEditorText));
            }
        }

        public bool BccLayoutIsVisible
        {
            get
            {
                return bccLayoutIsVisible;
            }
            set
            {
                bccLayoutIsVisible = value;
                OnPropertyChanged(nameof(BccLayoutIsVisible));
            }
        }

        public string SubjectBoxEditorText
        {
            get
            {
                return subjectBoxEditorText;
            }
            set
            {
                subjectBoxEditorText = value;
                OnPropertyChanged(nameof(SubjectBoxEditorText));
            }
        }

        public string ContentEditorText
        {
            get
            {
                return contentBoxEditorText;
            }
            set
            {
                contentBoxEditorText = value;
                OnPropertyChanged(nameof(ContentEditorText));
            }
        }

        public bool SubjectBoxViewIsVisible
        {
            get
            {
                return _subjectBoxViewIsVisible;
            }
            set
            {
                _subjectBoxViewIsVisible = value;
                OnPropertyChanged(nameof(SubjectBoxViewIsVisible));
            }
        }

        /// <summary>
        /// Bindable copy of fullContent, set together with it in LoadAllFullEmail.
        /// </summary>
        public string OriginalFullContent
        {
            get
            {
                return originalFullContent;
            }
            set
            {
                originalFullContent = value;
                OnPropertyChanged(nameof(OriginalFullContent));
            }
        }

        public ImageSource SendEmailIcon
        {
            get => sendEmailIcon;
            set
            {
                sendEmailIcon = value;
                OnPropertyChanged(nameof(SendEmailIcon));
            }
        }

        public Command SendEmailCommand { get; private set; }

        private bool canSendEmail = false;
        /// <summary>
        /// The setter only acts on a real change and calls ChangeCanExecute so a bound button
        /// re-queries the command predicate, which reads canSendEmail. SendEmailCommand must
        /// already exist when this setter runs; both constructors create it.
        /// </summary>
        public bool CanSendEmail
        {
            get => canSendEmail;

            set
            {
                if (canSendEmail != value)
                {
                    canSendEmail = value;
                    SendEmailCommand.ChangeCanExecute();
                    OnPropertyChanged(nameof(CanSendEmail));
                }
            }
        }

        /// <summary>
        /// Tags picked for the To field; ValidateAndReturn rejects duplicates against it and
        /// RemoveTag removes from it, but callers must add accepted tags themselves.
        /// </summary>
        private ObservableCollection<EmailAddress> toEmailAddresses = new ObservableCollection<EmailAddress>();
        public ObservableCollection<EmailAddress> ToEmailAddresses
        {
            get
            {
                return toEmailAddresses;
            }
            set
            {
                toEmailAddresses = value;
                OnPropertyChanged(nameof(ToEmailAddresses));
            }
        }

        public Command EmailToRemoveTagCommand { get; set; }

        private ObservableCollection<EmailAddress> ccEmailAddresses = new ObservableCollection<EmailAddress>();
        public ObservableCollection<EmailAddress> CcEmailAddresses
        {
            get
            {
                return ccEmailAddresses;
            }
            set
            {
                ccEmailAddresses = value;
                OnPropertyChanged(nameof(CcEmailAddresses));
            }
        }
        public Command EmailCcRemoveTagCommand { get; set; }

        /// <summary>
        /// Bcc counterpart of ToEmailAddresses. HideAddressList also reads its Count to decide
        /// whether the Cc/Bcc layouts stay open.
        /// </summary>
        private ObservableCollection<EmailAddress> bccEmailAddress = new ObservableCollection<EmailAddress>();
        public ObservableCollection<EmailAddress> BccEmailAddress
        {
            get
            {
                return bccEmailAddress;
            }
            set
            {
                bccEmailAddress = value;
                OnPropertyChanged(nameof(BccEmailAddress));
            }
        }

        public Command EmailBccRemoveTagCommand { get; set; }

        private bool tagEntryIsVisible;
        public bool TagEntryIsVisible
        {
            get => tagEntryIsVisible;

            set
            {
                tagEntryIsVisible = value;
                OnPropertyChanged(nameof(TagEntryIsVisible));
            }
        }

        private bool _ccOrBccBoxViewIsVisible = true;
        public bool CcOrBccBoxViewIsVisible
        {
            get
            {
                return _ccOrBccBoxViewIsVisible;
            }
            set
            {
                _ccOrBccBoxViewIsVisible = value;
                OnPropertyChanged(nameof(CcOrBccBoxViewIsVisible));
            }
        }

        private bool _toBoxViewIsVisible = true;
        public bool ToBoxViewIsVisible
        {
            get
            {
                return _toBoxViewIsVisible;
            }
            set
            {
                _toBoxViewIsVisible = value;
                OnPropertyChanged(nameof(ToBoxViewIsVisible));
            }
        }

        private bool ccBoxViewIsVisible;
        public bool CcboxViewIsVisible
        {
            get
            {
                return ccBoxViewIsVisible;
            }
            set
            {
                ccBoxViewIsVisible = value;
                OnPropertyChanged(nameof(CcboxViewIsVisible));
            }
        }


        /// <summary>
        /// Compose constructor: it wires the three remove-tag commands, each fixing the field it
        /// removes from. It sets no source email or operation.
        /// </summary>
        public SendEmailViewModel(INavigation navigation)
        {
            _navigation = navigation;

            SendEmailCommand = new Command(ExecuteSendEmailCommand, () => canSendEmail);

            EmailToRemoveTagCommand = new Command<EmailAddress>((emailAddress) =>
                RemoveTag(emailAddress, SendEmailPage.ItemValue.To));
            EmailBccRemoveTagCommand = new Command<EmailAddress>((emailAddress) =>
                RemoveTag(emailAddress, SendEmailPage.ItemValue.Bcc));
            EmailCcRemoveTagCommand = new Command<EmailAddress>((emailAddress) =>
                RemoveTag(emailAddress, SendEmailPage.ItemValue.Cc));
        }

        /// <summary>
        /// Constructor for an operation on an existing message. It creates only SendEmailCommand,
        /// so the three remove-tag commands stay null here. Any exception is logged and the
        /// instance is left partly set up.
        /// </summary>
        public SendEmailViewModel(INavigation navigation, EmailMessage email, CredentialViewModel.OperationSendEmail operation)
        {
            try
            {
                _navigation = navigation;
                oldEmail = email;
                _operation = operation;
                SendEmailCommand = new Command(ExecuteSendEmailCommand, () => canSendEmail);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("OperationEmailViewModel constructor Error:" + ex.ToString());
            }
        }

        public EmailAddress ValidateAndReturn(string tag, SendEmailPage.ItemValue itemvalue)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(tag))
                {
                    return null;
                }

                if (itemvalue == SendEmailPage.ItemValue.To)
                {
                    bool isDuplicate = ToEmailAddresses.Any(v => v.MailAddress.Equals(tag, StringComparison.OrdinalIgnoreCase));

                    if (isDuplicate)
                    {
                        return null;
                    }
                }
                else if (itemvalue == SendEmailPage.ItemValue.Cc)
                {
                    bool isDuplicate = CcEmailAddresses.Any(v => v.MailAddress.Equals(tag, StringComparison.OrdinalIgnoreCase));

                    if (isDuplicate)
                    {
                        return null;
                    }
                }
                else if (itemvalue == SendEmailPage.ItemValue.Bcc)
                {
                    bool isDuplicate = BccEmailAddress.Any(v => v.MailAddress.Equals(tag, StringComparison.OrdinalIgnoreCase));

                    if (isDuplicate)
                    {
                        return null;
                    }
                }

                // The layout is restored only when a tag is accepted; rejected tags leave the
                // suggestion lists as they were.
                HideAddressList();

                return new EmailAddress { MailAddress = tag.ToLower(), MailAddressName = tag.ToLower() };
            }
            catch (Exception)
            {
                // Also covers entries whose MailAddress is null, whose Equals call throws; the tag
                // is then rejected as if invalid.
                return null;
            }
        }

        /// <summary>
        /// Closes all three suggestion lists and re-enables scrolling. The Cc/Bcc layouts stay
        /// expanded while either collection holds a tag; otherwise they collapse back to the
        /// combined toggle. Subject and content are shown again in both cases.
        /// </summary>
        public void HideAddressList()
        {
            ToAddressListIsVisible = false;
            CcAddressListIsVisible = false;
            BccAddressListIsVisible = false;
            ScrollViewEnabled = true;

            if (BccEmailAddress.Count > 0 || CcEmailAddresses.Count > 0)
            {
                CcOrBcIsVisible = false;
                CcLayoutIsVisible = true;
                BccLayoutIsVisible = true;
            }
            else
            {
                CcOrBcIsVisible = true;
                CcLayoutIsVisible = false;
                BccLayoutIsVisible = false;
            }

            SubjectBoxViewIsVisible = true;
            SubjectIsVisible = true;
            ContentIsVisible = true;
        }

        /// <summary>
        /// A null argument is ignored. Removing an address that is not in the chosen collection
        /// does nothing, because ObservableCollection.Remove just returns false.
        /// </summary>
        public void RemoveTag(EmailAddress emailAddress, SendEmailPage.ItemValue itemValue)
        {
            if (emailAddress == null)
            {
                return;
            }

            if (itemValue == SendEmailPage.ItemValue.To)
            {
                ToEmailAddresses.Remove(emailAddress);
            }
            else if (itemValue == SendEmailPage.ItemValue.Bcc)
            {
                BccEmailAddress.Remove(emailAddress);
            }
            else if (itemValue == SendEmailPage.ItemValue.Cc)
            {
                CcEmailAddresses.Remove(emailAddress);
            }
        }

        /// <summary>
        /// Expands the separate Cc and Bcc rows and hides the combined toggle, the reverse of
        /// HideBccOrCcLayout.
        /// </summary>
        public void ShowBccOrCcLayout()
        {
            CcOrBcIsVisible = false;
            CcLayoutIsVisible = true;
            BccLayoutIsVisible = true;
            CcboxViewIsVisible = true;
        }

        /// <summary>
        /// Collapses only when both Cc and Bcc editor texts are null or empty. Unlike
        /// HideAddressList, it checks these texts rather than the tag collections, so one typed
        /// character in either box keeps the layout open.
        /// </summary>
        public void HideBccOrCcLayout()
        {
            if (string.IsNullOrEmpty(bccBoxEditorText) && string.IsNullOrEmpty(ccBoxEditorText))
            {
                CcOrBcIsVisible = true;
                CcLayoutIsVisible = false;
                CcboxViewIsVisible = false;
                BccLayoutIsVisible = false;
            }
        }

        /// <summary>
        /// CanSendEmail is set first so the command state changes even on platforms other than
        /// Android and iOS, where the icon is left as it was.
        /// </summary>
        public void ChangeSenderIcon(bool canSend, string androidIcon, string iosIcon)
        {
            CanSendEmail = canSend;
            if (Device.RuntimePlatform.Equals("Android"))
            {
                SendEmailIcon = (FileImageSource)ImageSource.FromFile(androidIcon);
            }
            else if (Device.RuntimePlatform.Equals("iOS"))
            {
                SendEmailIcon = (FileImageSource)ImageSource.FromFile(iosIcon);
            }
        }

        /// <summary>
        /// Fills the body with a signature block: two empty lines, a "--" separator, the localized
        /// "sent via" line and a final newline, each ended by StringWriter's NewLine. The field is
        /// written first and then the property, and only the property assignment raises the change
        /// notification.
        /// </summary>
        public void DefaultContentText()
        {
            try
            {
                using (var sWriter = new StringWriter())
                {
                    sWriter.WriteLine();
                    sWriter.WriteLine();
                    sWriter.WriteLine("--");
                    sWriter.WriteLine(AppResources.SentViaElronia);
                    sWriter.WriteLine();

                    contentBoxEditorText = sWriter.ToString();
                    ContentEditorText = contentBoxEditorText;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("WriteEmailViewModel DefaultContentText Error" + ex.ToString());
            }
        }

        /// <summary>
        /// Builds the quoted block for a reply or forward from oldEmail and stores it in
        /// fullContent and OriginalFullContent. If this fails, for example because oldEmail is
        /// null, the error is logged and fullContent keeps its previous value.
        /// </summary>
        public void LoadAllFullEmail()
        {
            try
            {
                // HTML is converted to plain text first so the quoted block can be shown in a
                // plain editor.
                string oldBodyText = HtmlToText.Instance.ConvertHtml(oldEmail.HtmlBody);
                using (var sWriter = new StringWriter())
                {
                    sWriter.WriteLine();
                    sWriter.WriteLine(AppResources.OriginalEmail + "\r\n");
                    // Each header value gets an extra "\r\n" before WriteLine adds its own
                    // newline, so every header line is followed by a blank line. Only the From
                    // label is written with a colon; the other labels are used as they stand.
                    sWriter.WriteLine(AppResources.From + ":{0}", oldEmail.From + "\r\n");
                    sWriter.WriteLine(AppResources.Date + "{0}", TimeStampManager.Instance.GetFormattedTime(oldEmail.Date, false, true) + "\r\n");
                    sWriter.WriteLine(AppResources.Subject + "{0}", oldEmail.Subject + "\r\n");
                    sWriter.WriteLine(AppResources.To + "{0}", oldEmail.To + "\r\n");
                    sWriter.WriteLine();
                    sWriter.WriteLine(oldBodyText);
                    fullContent = sWriter.ToString();

                    OriginalFullContent = fullContent;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("OperationEmailViewModel LoadAllFullEmail Error:" + ex.ToString());
            }
        }

        /// <summary>
        /// async void because it is the command's execute delegate; exceptions are caught here
        /// since nothing awaits it. The checks run in this order: Cc format, Bcc format,
        /// empty-subject confirmation, then connectivity. Any failing check returns and leaves the
        /// page open with its text kept.
        /// </summary>
        protected async void ExecuteSendEmailCommand()
        {
            if (isSendingEmail)
            {
                return;
            }
            isSendingEmail = true;
            try
            {
                // The whole Cc text goes through one IsEmailValid check; an empty box skips it.
                if (!string.IsNullOrEmpty(CcBoxEditorText))
                {
                    if (!EmailManager.Instance.IsEmailValid(CcBoxEditorText))
                    {
                        await Application.Current.MainPage.DisplayAlert("", AppResources.InvalidEmailAddress, "OK");
                        return;
                    }
                }

                if (!string.IsNullOrEmpty(BccBoxEditorText))
                {
                    if (!EmailManager.Instance.IsEmailValid(BccBoxEditorText))
                    {
                        await Application.Current.MainPage.DisplayAlert("", AppResources.InvalidEmailAddress, "OK");
                        return;
                    }
                }

                // A blank subject asks for confirmation: the Yes button returns true and the send
                // continues with that subject, while No stops here.
                if (string.IsNullOrWhiteSpace(subjectBoxEditorText))
                {
                    bool changeReply = await Application.Current.MainPage.DisplayAlert("", AppResources.NullSubject, AppResources.Yes, AppResources.No);
                    if (!changeReply)
                    {
                        return;
                    }
                }

                // The page is popped before the send starts, so the user leaves the compose screen
                // while the message goes out. Results appear later through toasts and alerts on
                // whatever page is then current.
                if (CrossConnectivity.Current.IsConnected)
                {
                    await _navigation.PopAsync();
                    await SendEmail();
                }
                else
                {
                    // When offline, two toasts are queued one after the other, and the page stays
                    // open with its content.
                    DeviceControlManager.Instance.ShowToast(AppResources.UnableToSendSMS, 2.5);
                    DeviceControlManager.Instance.ShowToast(AppResources.NoInternetConnection, 2.5);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("WriteEmailViewModel ExecuteSendEmailCommand Error:" + ex.ToString());
            }
            finally
            {
                // Runs on every exit path, including the early returns after an alert, so the
                // guard never stays stuck at true.
                isSendingEmail = false;
            }
        }

        /// <summary>
        /// Shows the progress bar and disables the send icon, then runs the chosen send path with
        /// Task.Run so its synchronous network calls stay off the UI thread. The finally block
        /// marshals back to the main thread to hide progress and re-enable sending, whether or not
        /// the send succeeded.
        /// </summary>
        private async Task SendEmail()
        {
            try
            {
                progressIsVisible = true;
                ProgressBarIsVisible = progressIsVisible;
                ChangeSenderIcon(false, "send_gray.png", "images/ic_emailsendgray.png");
                // An operation other than Write, Forward or Reply runs neither path; the finally
                // block still restores the UI.
                await Task.Run(() =>
                {
                    if (_operation == CredentialViewModel.OperationSendEmail.Write)
                    {
                        WriteEmailSend();
                    }
                    else if (_operation == CredentialViewModel.OperationSendEmail.Forward || _operation == CredentialViewModel.OperationSendEmail.Reply)
                    {
                        ReplyOrForwardEmailSend();
                    }
                });
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SendEmailViewModel SendEmail" + ex.ToString());
            }
            finally
            {
                Device.BeginInvokeOnMainThread(() =>
                    {
                        progressIsVisible = false;
                        ProgressBarIsVisible = progressIsVisible;
                        ChangeSenderIcon(true, "send_white.png", "images/ic_emailsendwhite.png");
                    });
            }
        }

        private void GetSendEmail()
        {
            int attachmentCount = EmailViewModel.Attachments.Count;
        }

        /// <summary>
        /// Runs on the Task.Run thread. It builds a new message from the editor texts, trimming the
        /// addresses only when they are not blank, and sends it synchronously through the platform
        /// ISendEmailMessage service with the current mailbox user and the stored background
        /// password. Failures come back either as false, shown as a toast, or as an exception,
        /// which is logged.
        /// </summary>
        private void WriteEmailSend()
        {
            try
            {
                int attachmentCount = EmailViewModel.Attachments.Count;
                // ListEmailAttachments holds the same list object as EmailViewModel.Attachments,
                // and AttachmentsCount is the count captured just before.
                EmailMessage writeEmailMessage = new EmailMessage
                {
                    To = !string.IsNullOrWhiteSpace(recipient) ? recipient.Trim() : recipient,
                    Bcc = !string.IsNullOrWhiteSpace(bccBoxEditorText) ? bccBoxEditorText.Trim() : bccBoxEditorText,
                    Cc = !string.IsNullOrWhiteSpace(ccBoxEditorText) ? ccBoxEditorText.Trim() : ccBoxEditorText,
                    Subject = !string.IsNullOrWhiteSpace(subjectBoxEditorText) ? subjectBoxEditorText : subjectBoxEditorText,
                    TextBody = contentBoxEditorText,
                    AttachmentsCount = attachmentCount,
                    ListEmailAttachments = EmailViewModel.Attachments
                };

                // The sending user name is also stored in CredentialViewModel.MailBoxUserAddress
                // before the send.
                var currentManiBoxUser = CredentialViewModel.CurrentMailBoxUser.Username;
                CredentialViewModel.MailBoxUserAddress = currentManiBoxUser;
                var currentManiBoxPassword = EmailCredentialsData.Instance.BackgroundPassword;
                bool isSent = DependencyService.Get<ISendEmailMessage>().SendEmailMessage(writeEmailMessage, currentManiBoxUser, currentManiBoxPassword);
                if (isSent)
                {
                    // A new list is assigned instead of clearing the old one, so the sent message
                    // keeps its attachment list while the next compose starts empty.
                    EmailViewModel.Attachments = new List<EmailAttachments>();
                    // UI-bound properties and toasts are updated on the main thread because this
                    // code runs on a worker thread. All editor texts are cleared after a
                    // successful write.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        progressIsVisible = false;
                        ProgressBarIsVisible = progressIsVisible;
                        DeviceControlManager.Instance.ShowToast(AppResources.SendSuccessful, 2.5);
                        EmailToText = string.Empty;
                        CcBoxEditorText = string.Empty;
                        BccBoxEditorText = string.Empty;
                        SubjectBoxEditorText = string.Empty;
                        ContentEditorText = string.Empty;
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DeviceControlManager.Instance.ShowToast(AppResources.UnableToSendMessage, 2.5);
                    });
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SendEmailViewModel WriteEmailSend Error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Runs on the Task.Run thread and sends a reply or forward. The HTML body comes from
        /// fullContent when LoadAllFullEmail filled it. Otherwise, on Wi-Fi the original HTML is
        /// used unchanged, and on other connections it is converted to text with line breaks added.
        /// Every attachment without a local file is then materialized, and the user's text plus the
        /// original's identifiers go to the platform service's Forward or Reply method.
        /// </summary>
        private void ReplyOrForwardEmailSend()
        {
            try
            {
                var messageId = oldEmail.ResentMessageId;
                var index = oldEmail.Index;
                string bodyText = string.Empty;
                string writeContentText = contentBoxEditorText;
                if (string.IsNullOrEmpty(fullContent))
                {
                    // Contains checks the list of active connection types, so Wi-Fi counts even
                    // when another connection type is also active.
                    if (CrossConnectivity.Current.ConnectionTypes.Contains(Plugin.Connectivity.Abstractions.ConnectionType.WiFi))
                    {
                        bodyText = oldEmail.HtmlBody;
                    }
                    else
                    {
                        string oldBodyText = HtmlToText.Instance.ConvertHtml(oldEmail.HtmlBody);
                        bodyText = Utils.Instance.AddLineBreak(oldBodyText);
                    }
                }
                else
                {
                    bodyText = Utils.Instance.AddLineBreak(fullContent);
                }

                List<EmailAttachments> attachments = EmailViewModel.Attachments;
                // Each attachment without FilePath gets one. A stored Base64 string is written to
                // local storage, and otherwise the attachment is downloaded from the original
                // message's current folder. After a successful download, a file is saved from
                // Base64 only if FilePath is still blank.
                if (attachments.Count > 0)
                {
                    foreach (EmailAttachments attach in attachments)
                    {
                        if (string.IsNullOrEmpty(attach.FilePath))
                        {
                            if (!string.IsNullOrWhiteSpace(attach.Base64String))
                            {
                                attach.FilePath = DependencyService.Get<IEmailFileManager>().SaveBase64FileToLocalStorage(attach.Base64String, attach.Type);
                            }
                            else
                            {
                                var isSuccessDownloadAttachFile = DependencyService.Get<IGetEmailMessage>().DownloadEmailAttachment(oldEmail, CredentialViewModel.CurrentMailBoxUser, CredentialViewModel.CurrentFolder, attach);
                                if (isSuccessDownloadAttachFile == ConnectEmailSeverNote.Success)
                                {
                                    if (string.IsNullOrWhiteSpace(attach.FilePath))
                                    {
                                        attach.FilePath = DependencyService.Get<IEmailFileManager>().SaveBase64FileToLocalStorage(attach.Base64String, attach.Type);
                                    }
                                }
                                else
                                {
                                    // One failed download stops the whole send with a generic
                                    // error toast; nothing is sent, and SendEmail's finally block
                                    // still restores the UI.
                                    DeviceControlManager.Instance.ShowToast(AppResources.Error, 2.5);
                                    return;
                                }
                            }
                        }
                    }
                }

                // The user's text gets the same line-break treatment as the quoted body before it
                // goes into TextBody.
                writeContentText = Utils.Instance.AddLineBreak(contentBoxEditorText);
                var currentManiBoxUser = CredentialViewModel.CurrentMailBoxUser.Username;
                CredentialViewModel.MailBoxUserAddress = currentManiBoxUser;
                var currentManiBoxPassword = EmailCredentialsData.Instance.BackgroundPassword;

                // Combines the new recipients, subject and body with the original's
                // ResentMessageId, Index, Date and From; attachments are the shared list,
                // including any paths filled in above.
                EmailMessage replyForwardEmailMessage = new EmailMessage
                {
                    ResentTo = !string.IsNullOrWhiteSpace(recipient) ? recipient.Trim() : recipient,
                    ResentFrom = !string.IsNullOrWhiteSpace(recipient) ? currentManiBoxUser.Trim() : currentManiBoxUser,
                    Subject = !string.IsNullOrWhiteSpace(recipient) ? subjectBoxEditorText : subjectBoxEditorText,
                    TextBody = writeContentText,
                    HtmlBody = bodyText,
                    ResentMessageId = oldEmail.ResentMessageId,
                    Index = oldEmail.Index,
                    Bcc = !string.IsNullOrWhiteSpace(bccBoxEditorText) ? bccBoxEditorText.Trim() : bccBoxEditorText,
                    Cc = !string.IsNullOrWhiteSpace(ccBoxEditorText) ? ccBoxEditorText.Trim() : ccBoxEditorText,
                    Date = oldEmail.Date,
                    From = oldEmail.From,
                    ListEmailAttachments = attachments,
                    AttachmentsCount = attachments.Count
                };
                bool isSent = false;
                // isSent stays false for any operation other than Forward or Reply, which leads
                // into the failure branch below.
                if (_operation == CredentialViewModel.OperationSendEmail.Forward)
                {
                    isSent = DependencyService.Get<ISendEmailMessage>().ForwardEmailMessage(replyForwardEmailMessage, currentManiBoxUser.Trim(), currentManiBoxPassword);
                }
                else if (_operation == CredentialViewModel.OperationSendEmail.Reply)
                {
                    isSent = DependencyService.Get<ISendEmailMessage>().ReplyEmailMessage(replyForwardEmailMessage, currentManiBoxUser.Trim(), currentManiBoxPassword);
                }

                if (isSent)
                {
                    // On success the shared attachment list is replaced with a new one. A forward
                    // clears only the To text and a reply clears only the body text; the other
                    // fields keep their values.
                    EmailViewModel.Attachments = new List<EmailAttachments>();
                    if (_operation == CredentialViewModel.OperationSendEmail.Forward)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            progressIsVisible = false;
                            ProgressBarIsVisible = progressIsVisible;
                            DeviceControlManager.Instance.ShowToast(AppResources.ForwardSuccessful, 2.5);
                            EmailToText = string.Empty;
                        });
                    }
                    else if (_operation == CredentialViewModel.OperationSendEmail.Reply)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            progressIsVisible = false;
                            ProgressBarIsVisible = progressIsVisible;
                            DeviceControlManager.Instance.ShowToast(AppResources.ReplySuccessful, 2.5);
                            ContentEditorText = string.Empty;
                        });
                    }
                }
                else
                {
                    // The async lambda awaits the alert on the main thread. Because the compose
                    // page was already popped, the alert appears on whatever MainPage shows at
                    // that point.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        string alertMessage = string.Empty;
                        if (_operation == CredentialViewModel.OperationSendEmail.Forward)
                        {
                            progressIsVisible = false;
                            ProgressBarIsVisible = progressIsVisible;
                            alertMessage = AppResources.ForwardFailed;
                        }
                        else if (_operation == CredentialViewModel.OperationSendEmail.Reply)
                        {
                            progressIsVisible = false;
                            ProgressBarIsVisible = progressIsVisible;
                            alertMessage = AppResources.ReplyFaild;
                        }
                        await Application.Current.MainPage.DisplayAlert("", alertMessage, "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SendEmailViewModel ReplyOrForwardEmailSend Error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Starts the device file picker and only logs failures; the picked result is not handled
        /// in this method.
        /// </summary>
        private async Task ChooseFiles()
        {
            try
            {
                await DeviceControlManager.Instance.PickFile();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("WriteEmailViewModel ChooseFiles Error" + ex.ToString());
            }
        }

        /// <summary>
        /// async void, so errors are only logged here. The returned path is broadcast as an
        /// "AddEmailAttachment" message with this view model as the sender, for any subscriber to
        /// add it as an attachment.
        /// </summary>
        private async void TakePhoto()
        {
            try
            {
                string filePath = await DeviceControlManager.Instance.TakePhoto(90);
                MessagingCenter.Send<object, string>(this, "AddEmailAttachment", filePath);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("WriteEmailViewModel TakePhoto Error" + ex.ToString());
            }
        }

        /// <summary>
        /// Unlike TakePhoto, this sends no message itself; it only awaits the picker and logs
        /// failures.
        /// </summary>
        private async void ChoosePhotos()
        {
            try
            {
                await DeviceControlManager.Instance.PickPhoto(90);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("WriteEmailViewModel ChoosePhotos Error" + ex.ToString());
            }
        }
    }
}
