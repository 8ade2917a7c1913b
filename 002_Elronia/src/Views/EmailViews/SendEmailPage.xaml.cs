/*
 * Builds an email composer page entirely in code on top of a SendEmailViewModel, which is bound as
 * BindingContext, for writing, forwarding or replying. Each constructor prepares the view model
 * and the static EmailViewModel.Attachments list first, then calls CreateLayout and
 * CreateToolbarItem, because the layout reads both. Attachments come from an action sheet of
 * camera and photo sources or, on Android, from an "AddEmailAttachment" message. Each one is
 * appended to the static list, and CreateLayout then rebuilds the whole content tree. Text changes
 * in the header editors run CheckRecipient, which switches the bound send icon. A tag-entry layout
 * adds recipient chips with suggestions filtered from addresses stored in App.ElroniaDB.
 */
using Acr.UserDialogs;
using Elronia.Resx;
using Elronia.Models.EmailModels;
using Elronia.ViewModels.EmailViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Elronia.CustomRenderers;
using Elronia.Helpers.EmailHelpers;
using Elronia.Interfaces;
using Elronia.Interfaces.EmailInterfaces;
using Elronia.Managers;
using DLToolkit.Forms.Controls;
using zxing = ZXing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Views.EmailViews
{
    using Utils = Elronia.Helpers.EmailHelpers.Utils;
    public partial class SendEmailPage : ExtendedContentPage
    {
        /// <summary>
        /// Chosen by the constructor. CreateLayout and CreateOldLayout read it to decide whether
        /// the tap-to-load original message section is appended after the body editor.
        /// </summary>
        private CredentialViewModel.OperationSendEmail _operation;
        /// <summary>
        /// Set once per constructor. Every control built later binds to it through BindingContext
        /// or calls it directly.
        /// </summary>
        public SendEmailViewModel _sendEmailViewModel;
        /// <summary>
        /// Set only by CreateTagEntryLayout. AddEntryItemList uses them to clear the typed text
        /// after a suggestion is picked.
        /// </summary>
        private TagEntryView toTagEntryView, ccTagEntryView, bccTagEntryView;
        private ContentView toView;
        /// <summary>
        /// This is a field initializer, so it runs before either constructor body. All stored
        /// addresses are read from the database once per page instance and later filtered in memory
        /// as recipient text is typed.
        /// </summary>
        IEnumerable<EmailAddress> emailAddresses = App.ElroniaDB.GetAllEmailAddresses();
        /// <summary>
        /// Looked up in the application resource dictionary when the page instance is created.
        /// </summary>
        Color brandColor = (Color)Xamarin.Forms.Application.Current.Resources["BrandColor"];
		/// <summary>
		/// Creates a blank composer. The view model is created and bound before DefaultContentText
		/// fills its defaults. EmailViewModel.Attachments is replaced with a new empty list before
		/// CreateLayout reads it, so attachments left in the static list by an earlier composer do
		/// not appear here.
		/// </summary>
		public SendEmailPage()
        {
            InitializeComponent();
            _sendEmailViewModel = new SendEmailViewModel(Navigation);
            BindingContext = _sendEmailViewModel;
            _sendEmailViewModel.DefaultContentText();
            _operation = CredentialViewModel.OperationSendEmail.Write;
            EmailViewModel.Attachments = new List<EmailAttachments>();
            CreateLayout();
            CreateToolbarItem();
        }

        /// <summary>
        /// Opens the composer for an existing message, handing the message and operation to the
        /// view model. Forward prefixes the subject and carries over the stored attachments. Reply
        /// prefixes the subject and fills the To text with the sender's address. Any other
        /// operation value gets neither change.
        /// </summary>
        public SendEmailPage(CredentialViewModel.OperationSendEmail operation, EmailMessage email)
        {
            InitializeComponent();

            _operation = operation;
            // Reset before the Forward branch may replace it, so Reply and Write start this
            // constructor with an empty list.
            EmailViewModel.Attachments = new List<EmailAttachments>();

            _sendEmailViewModel = new SendEmailViewModel(Navigation,email,_operation);
            BindingContext = _sendEmailViewModel;
            _sendEmailViewModel.DefaultContentText();

            if (_operation == CredentialViewModel.OperationSendEmail.Forward)
            {
                // The subject becomes the forward prefix resource followed by the original
                // subject, with no check for a prefix that is already there.
                _sendEmailViewModel.SubjectBoxEditorText = AppResources.ForwardEmailSubject + email.Subject;
                // Attachments are looked up by message id only when the message reports a positive
                // count; with zero, the empty list set above stays.
                if (email.AttachmentsCount > 0)
                {
                    EmailViewModel.Attachments = App.ElroniaDB.GetEmailAttachments(email.id).ToList();
                }
            }
            else if (_operation == CredentialViewModel.OperationSendEmail.Reply)
            {
                // Reduces the From value to an address through Utils before it becomes the To
                // text. The editor bound to EmailToText shows it once CreateLayout runs.
                string from = Utils.Instance.GetEmailAddress(email.From);
                _sendEmailViewModel.EmailToText = from;
                _sendEmailViewModel.SubjectBoxEditorText = AppResources.ReplyEmailSubject + email.Subject;

            }
            
            // Built last, so the subject, To text, attachments and operation set above are all in
            // place when the rows and attachment cells are created.
            CreateLayout();
            CreateToolbarItem();
        }
        /// <summary>
        /// Android only. The file picker's result arrives as a string path under
        /// "AddEmailAttachment" and is passed to ChangeCreateLayout, which appends it and rebuilds
        /// the page. The subscriber is this page instance, which is what OnDisappearing removes.
        /// </summary>
        private void MessagingSubscribeEvent()
        {

            if (Device.RuntimePlatform.Equals(Device.Android))
            {
                MessagingCenter.Subscribe<object, string>(this, "AddEmailAttachment", (s, e) =>
                {
                    var o =  e;
                    ChangeCreateLayout(o);
                });
            }
        }

        /// <summary>
        /// Replaces the page content with a padded stack holding a single ExtendedEntry. The
        /// composer rows, attachments and body editor are dropped until one of the layout methods
        /// runs again.
        /// </summary>
        public void CreateTestLayout()
        {
            ScrollView scrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Padding = 0
            };

            StackLayout bodyLayout = new StackLayout()
            {
                Padding = 5,
                Orientation = StackOrientation.Vertical,
                Margin = 0,
                Spacing = 0,
            };

            ExtendedEntry extendedEntry = new ExtendedEntry();
            bodyLayout.Children.Add(extendedEntry);
            Content = bodyLayout;
        }
        /// <summary>
        /// On iOS the page is rebuilt whenever it reappears with attachments, so files added while
        /// another page was on top show up. With no attachments nothing is rebuilt. On Android the
        /// page hears the picked files ("AddEmailAttachment") while it is in front.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Device.RuntimePlatform.Equals(Device.iOS) && EmailViewModel.Attachments.Count > 0)
            {
                CreateLayout();
            }
            // Subscribes on each appearance because OnDisappearing removes the subscription; on
            // iOS MessagingSubscribeEvent does nothing.
            MessagingSubscribeEvent();
        }

        // Only the composer in front hears "AddEmailAttachment": one that was left adds no picked file.
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<object, string>(this, "AddEmailAttachment");
        }
        
        /// <summary>
        /// Builds the whole page content from scratch and replaces Content, so it can be called
        /// repeatedly. Each rebuild makes new controls that bind again to the same view model, and
        /// typed text survives because it lives in the bound properties rather than in the
        /// controls. Rows run To, divider, Cc/Bcc toggle, Cc, divider, Bcc, divider, Subject,
        /// divider, attachments and body, followed for Forward and Reply by the original message
        /// section.
        /// </summary>
        private void CreateLayout()
        {
            ScrollView scrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Padding = 0
            };

            StackLayout bodyLayout = new StackLayout()
            {
                Padding = 5,
                Orientation = StackOrientation.Vertical,
                Margin = 0,
                Spacing = 0,
            };
            // The same resource string is passed to CreateChatBoxEditor, which measures it to size
            // the editor beside this label.
            var toLabel = GetLabel(ItemValue.To,AppResources.To);
            var toEditor = CreateChatBoxEditor(ItemValue.To, "EmailToText", AppResources.To);
            var toItemLayout = GetEditorGridItem(toLabel, toEditor);
            bodyLayout.Children.Add(toItemLayout);
            // The divider under To has its visibility bound, unlike the Subject divider, which
            // GetBoxView makes visible with no binding.
            var toBoxView= GetBoxView("ToBoxViewIsVisible");
            bodyLayout.Children.Add(toBoxView);

            // Toggle row that reveals Cc and Bcc. ShowBccOrCcLayout and HideBccOrCcLayout in the
            // view model flip the flags that these rows bind to.
            var bcCcLayout = CcOrBccLayout();
            bodyLayout.Children.Add(bcCcLayout);

            var ccLabel = GetLabel(ItemValue.Cc,AppResources.Cc);
            var ccEditor = CreateChatBoxEditor(ItemValue.Cc, "CcBoxEditorText", AppResources.Cc);
            var ccItemLayout = GetEditorGridItem(ccLabel, ccEditor);
            // Whether the Cc row shows depends only on CcLayoutIsVisible in the view model.
            ccItemLayout.SetBinding(IsVisibleProperty, "CcLayoutIsVisible");
            bodyLayout.Children.Add(ccItemLayout);
            var ccBoxView = GetBoxView("CcboxViewIsVisible");
            bodyLayout.Children.Add(ccBoxView);

            var bccLabel = GetLabel(ItemValue.Bcc,AppResources.Bcc);
            var bccEditor = CreateChatBoxEditor(ItemValue.Bcc, "BccBoxEditorText", AppResources.Bcc);
            var bccItemLayout = GetEditorGridItem(bccLabel, bccEditor);
            bccItemLayout.SetBinding(IsVisibleProperty, "BccLayoutIsVisible");
            bodyLayout.Children.Add(bccItemLayout);
            // The divider under Bcc binds to CcOrBccBoxViewIsVisible, a different flag from the
            // one used by the divider under Cc.
            var bccBoxView = GetBoxView("CcOrBccBoxViewIsVisible");
            bodyLayout.Children.Add(bccBoxView);

             var subjectLabel = GetLabel(ItemValue.Subject, AppResources.Subject);
            var subjectEditor = CreateChatBoxEditor(ItemValue.Subject, "SubjectBoxEditorText", AppResources.Subject);
            var subjectItemLayout = GetEditorGridItem(subjectLabel,subjectEditor);
            subjectItemLayout.SetBinding(IsVisibleProperty, "SubjectIsVisible");
            bodyLayout.Children.Add(subjectItemLayout);
            var subjectBoxView = GetBoxView();
            bodyLayout.Children.Add(subjectBoxView);

            // Reads EmailViewModel.Attachments at build time, which is why every attachment change
            // ends with a call to CreateLayout.
            var attachmentsLayout = GetAttachmentsContainer();

            bodyLayout.Children.Add(attachmentsLayout);

            // The body editor has no width request and no CheckRecipient handler, unlike the
            // header editors, so typing here does not touch the send icon.
            var contentEditor = new ChatboxEditor()
            {
                MaxLines = 1000,
                Keyboard = Keyboard.Default,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HasBorder = false,
                HasUnderLine = false, NoChange = false

            };

            contentEditor.SetBinding(IsVisibleProperty,"ContentIsVisible");
            contentEditor.SetBinding(Editor.TextProperty, "ContentEditorText");
            // Focusing the body collapses the Cc/Bcc rows through the view model, as the To and
            // Subject editors also do.
            contentEditor.Focused += (s, e) => { _sendEmailViewModel.HideBccOrCcLayout(); };
            bodyLayout.Children.Add(contentEditor);


            // The original message section is built only for Forward and Reply; Write pages get
            // none.
            if (_operation == CredentialViewModel.OperationSendEmail.Forward ||
                _operation == CredentialViewModel.OperationSendEmail.Reply)
            {
               var originalContentBoxView = GetBoxView();
               bodyLayout.Children.Add(originalContentBoxView);

                // Tapping this label swaps it for the full original text. CreateLayout makes fresh
                // controls, so a rebuild after the tap (for example after adding an attachment)
                // shows the label again and hides the full text, while OriginalFullContent keeps
                // what was loaded.
                Label originalContentMark = new Label()
                {
                    Text = AppResources.DowloadAllEmail,
                    TextColor = Color.FromHex(Elronia.Strings.Instance.ConfirmationColor),
                    IsVisible = true,
                    Margin = new Thickness(5, 10, 0, 0)
                };

                bodyLayout.Children.Add(originalContentMark);
                // Starts hidden. Its text binds to OriginalFullContent, which LoadAllFullEmail
                // fills.
                ChatboxEditor originalFullContent = new ChatboxEditor()
                {
                    IsVisible = false,
                    MaxLines = 10000,
                    HasBorder = false,
                    NoChange = false
                };

                originalFullContent.SetBinding(Editor.TextProperty, "OriginalFullContent");
                bodyLayout.Children.Add(originalFullContent);

                TapGestureRecognizer businessHourTap = new TapGestureRecognizer();
                // The divider, label and editor captured here belong to this build only; the
                // handler has no effect on controls made by a later rebuild.
                businessHourTap.Tapped += (s, e) =>
                {
                    originalContentBoxView.IsVisible = false;
                    originalContentMark.IsVisible = false;
                    originalFullContent.IsVisible = true;
                    _sendEmailViewModel.LoadAllFullEmail();

                };
                originalContentMark.GestureRecognizers.Add(businessHourTap);
            }

            // The body stack goes into a ScrollView, which is itself wrapped in a second
            // ScrollView inside the ContentView.
            scrollView.Content = bodyLayout;
            ContentView contentView = new ContentView();
            contentView.Margin = 0;
            contentView.Content = new ScrollView
            {
                Content = scrollView
            };
            // On iOS the content gets a top padding of 64 and a bottom padding of
            // App.iOSBottomHeight; other platforms get none.
            contentView.Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 64, 0, App.iOSBottomHeight) : new Thickness(0);
            Content = contentView;
        }
        /// <summary>
        /// Builds the same row sequence and original message section as CreateLayout and replaces
        /// Content in the same way. Each header row is a horizontal StackLayout from
        /// GetItemInitialLayout, with a computed editor width, instead of a two-column grid. The To
        /// row gets no visibility binding, so it is shown unconditionally.
        /// </summary>
        private void CreateOldLayout()
        {
            ScrollView scrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Padding = 0
            };

            StackLayout bodyLayout = new StackLayout()
            {
                Padding = 5,
                Orientation = StackOrientation.Vertical,
                Margin = 0,
                Spacing = 0,
            };

            GetItemInitialLayout(ItemValue.To, AppResources.To, "EmailToText", out StackLayout toItemLayout, out ExtendedLabel toLabel,null, "ToEditorWidthRequest");
            bodyLayout.Children.Add(toItemLayout);

            var toBoxView= GetBoxView("ToBoxViewIsVisible");
            bodyLayout.Children.Add(toBoxView);

            var bcCcLayout = CcOrBccLayout();
            bodyLayout.Children.Add(bcCcLayout);

            GetItemInitialLayout(ItemValue.Cc,AppResources.Cc, "CcBoxEditorText", out StackLayout ccItemLayout,out ExtendedLabel ccLabel,"CcLayoutIsVisible", "CcEditorWidthRequest");
            bodyLayout.Children.Add(ccItemLayout);
            var ccBoxView = GetBoxView("CcboxViewIsVisible");
            bodyLayout.Children.Add(ccBoxView);

            GetItemInitialLayout(ItemValue.Bcc, AppResources.Bcc, "BccBoxEditorText", out StackLayout bccItemLayout, out ExtendedLabel bccLabel, "BccLayoutIsVisible", "BccEditorWidthRequest");
            bodyLayout.Children.Add(bccItemLayout);
            var bccBoxView = GetBoxView("CcOrBccBoxViewIsVisible");
            bodyLayout.Children.Add(bccBoxView);

            GetItemInitialLayout(ItemValue.Subject, AppResources.Subject, "SubjectBoxEditorText", out StackLayout subjectItemLayout, out ExtendedLabel subjectLabel,"SubjectIsVisible", "SubjectEditorWidthRequest");
            bodyLayout.Children.Add(subjectItemLayout);
            var subjectBoxView = GetBoxView();
            bodyLayout.Children.Add(subjectBoxView);

            var attachmentsLayout = GetAttachmentsContainer();
            
            bodyLayout.Children.Add(attachmentsLayout);

            var contentEditor = new ChatboxEditor()
            {
                MaxLines = 1000,
                Keyboard = Keyboard.Default,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HasBorder = false,
                HasUnderLine = false, NoChange = false

            };

            contentEditor.SetBinding(IsVisibleProperty, "ContentIsVisible");
            contentEditor.SetBinding(Editor.TextProperty, "ContentEditorText");
            contentEditor.Focused += (s, e) => { _sendEmailViewModel.HideBccOrCcLayout(); };
            bodyLayout.Children.Add(contentEditor);


            if (_operation == CredentialViewModel.OperationSendEmail.Forward ||
                _operation == CredentialViewModel.OperationSendEmail.Reply)
            {
                var originalContentBoxView = GetBoxView();
                bodyLayout.Children.Add(originalContentBoxView);

                Label originalContentMark = new Label()
                {
                    Text = AppResources.DowloadAllEmail,
                    TextColor = Color.FromHex(Strings.Instance.ConfirmationColor),
                    IsVisible = true,
                    Margin = new Thickness(5, 10, 0, 0)
                };
                
                bodyLayout.Children.Add(originalContentMark);
                ChatboxEditor originalFullContent = new ChatboxEditor()
                {
                    IsVisible = false,
                    MaxLines = 10000,
                    HasBorder = false,
                    NoChange = false
                };

                originalFullContent.SetBinding(Editor.TextProperty, "OriginalFullContent");
                bodyLayout.Children.Add(originalFullContent);

                TapGestureRecognizer businessHourTap = new TapGestureRecognizer();
                businessHourTap.Tapped += (s, e) =>
                {
                    originalContentBoxView.IsVisible = false;
                    originalContentMark.IsVisible = false;
                    originalFullContent.IsVisible = true;
                    _sendEmailViewModel.LoadAllFullEmail();

                };
                originalContentMark.GestureRecognizers.Add(businessHourTap);
            }

            scrollView.Content = bodyLayout;
            ContentView contentView = new ContentView();
            contentView.Margin = 0;
            contentView.Content = new ScrollView
            {
                Content = scrollView
            };
            contentView.Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 64, 0, App.iOSBottomHeight) : new Thickness(0);
            Content = contentView;
        }
        /// <summary>
        /// One auto-height row with two columns: the label column is sized to its text and a star
        /// column takes the rest. There is no spacing, so the editor starts where the label ends
        /// and stretches to the right edge.
        /// </summary>
        private Grid GetEditorGridItem(Label label, ChatboxEditor boxEditor)
        {
            Grid itemLayout = new Grid()
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                ColumnSpacing = 0,
                RowSpacing = 0,
            };

            itemLayout.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });
            
            itemLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            itemLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)});
            itemLayout.Children.Add(label, 0, 0);
            itemLayout.Children.Add(boxEditor, 1, 0);
            return itemLayout;
        }
        /// <summary>
        /// Creates a header editor bound to the named view model property. Its width is the screen
        /// width minus the measured label width minus 30 on Android or minus 20 on iOS. For
        /// example, ScreenWidth 360 and a label 40 wide give 290 on Android and 300 on iOS. Other
        /// platforms set no width request.
        /// </summary>
        private ChatboxEditor CreateChatBoxEditor(ItemValue itemValue, string editorTextBinding, string labelText)
        {
            // The text width comes from a platform service registered with DependencyService;
            // GlobalInstance returns one shared instance.
            var calculateWidthService = DependencyService.Get<ICalculateTextWidth>(DependencyFetchTarget.GlobalInstance);
            var fullLabelWidth = calculateWidthService.CalculateWidth(labelText);

            ChatboxEditor contentEditor = new ChatboxEditor()
            {
                MaxLines = 100,
                Keyboard = Keyboard.Email,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                HasBorder = false,
                HasUnderLine = false,
                NoChange = false,
                Margin=0
            };
            if (Device.RuntimePlatform.Equals(Device.Android))
            {
                contentEditor.WidthRequest = App.ScreenWidth - fullLabelWidth - 10 - 10 - 10;

            }
            else if (Device.RuntimePlatform.Equals(Device.iOS))
            {

                contentEditor.WidthRequest = App.ScreenWidth - fullLabelWidth - 10 - 10;
            }
            contentEditor.SetBinding(Editor.TextProperty, editorTextBinding);
            // Only To and Subject collapse Cc/Bcc on focus, so tapping into Cc or Bcc keeps those
            // rows open.
            if(itemValue==ItemValue.To ||
                itemValue==ItemValue.Subject)
            {
                contentEditor.Focused += (s, e) => { _sendEmailViewModel.HideBccOrCcLayout(); };
            }

            if (itemValue == ItemValue.To)
            {
                // Focus is requested on the To editor each time it is built, including on every
                // rebuild.
                contentEditor.Focus();

            }

            
            // Every header editor, including Cc, Bcc and Subject, runs CheckRecipient, which still
            // checks only the To text.
            contentEditor.TextChanged += CheckRecipient;
            
            return contentEditor;
        }
        /// <summary>
        /// Layout in which To, Cc and Bcc are chip editors backed by view model collections, each
        /// followed by a divider and its own suggestion list. Scrolling of the outer scroll view is
        /// bound to ScrollViewEnabled, which ShowAddressList turns off and AddEntryItemList turns
        /// back on. The subject uses a StackLayout row and the body editor follows; no original
        /// message section is built here. The three tag views are kept in fields for
        /// AddEntryItemList.
        /// </summary>
        private void CreateTagEntryLayout()
        {
            ScrollView scrollView = new ExtendedScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Padding = 0
            };
            scrollView.SetBinding(ExtendedScrollView.ScrollingEnabledProperty, "ScrollViewEnabled");
            StackLayout bodyLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Margin=5
            };

            var toLabel = GetLabel(ItemValue.To,AppResources.To);
            toTagEntryView = GetTagEntryView(ItemValue.To, AppResources.To, "MailAddressName", "MailAddress", "ToEmailAddresses", "EmailToRemoveTagCommand");
            // Only the To chip entry collapses Cc/Bcc on focus.
            toTagEntryView.TagEntry.Focused += (sender, e) => { _sendEmailViewModel.HideBccOrCcLayout(); };
            var toItemLayout = GetGridItem(toLabel, toTagEntryView);
            bodyLayout.Children.Add(toItemLayout);

            var toBoxView = GetBoxView("ToBoxViewIsVisible");
            bodyLayout.Children.Add(toBoxView);

            // All three suggestion lists bind to the same EmailAddressList; each field's
            // visibility flag decides which one is seen.
            var toEmailAdressList = GetEmailAddressList(ItemValue.To);
            toEmailAdressList.SetBinding(IsVisibleProperty, "ToAddressListIsVisible");
            bodyLayout.Children.Add(toEmailAdressList);

            var bcCcLayout = CcOrBccLayout();
            bodyLayout.Children.Add(bcCcLayout);

            var ccLabel = GetLabel(ItemValue.Cc, AppResources.Cc);
            // Cc and Bcc pass their row flag as the last argument, so the inner text entry hides
            // together with the row.
            ccTagEntryView = GetTagEntryView(ItemValue.Cc,AppResources.Cc, "MailAddressName", "MailAddress", "CcEmailAddresses", "EmailCcRemoveTagCommand", "CcLayoutIsVisible");
            var ccItemLayout = GetGridItem(ccLabel, ccTagEntryView);
            ccItemLayout.SetBinding(IsVisibleProperty, "CcLayoutIsVisible");
            bodyLayout.Children.Add(ccItemLayout);
            var ccBoxView = GetBoxView("CcboxViewIsVisible");
            bodyLayout.Children.Add(ccBoxView);
            var cctEmailAdressList = GetEmailAddressList(ItemValue.Cc);
            cctEmailAdressList.SetBinding(IsVisibleProperty, "CcAddressListIsVisible");
            bodyLayout.Children.Add(cctEmailAdressList);

            var bccLabel = GetLabel(ItemValue.Bcc,AppResources.Bcc);
            bccTagEntryView = GetTagEntryView(ItemValue.Bcc,AppResources.Bcc, "MailAddressName", "MailAddress", "BccEmailAddress", "EmailBccRemoveTagCommand", "BccLayoutIsVisible");
            var bccItemLayout = GetGridItem(bccLabel, bccTagEntryView);
            bccItemLayout.SetBinding(IsVisibleProperty, "BccLayoutIsVisible");
            bodyLayout.Children.Add(bccItemLayout);
            var bccBoxView = GetBoxView("CcOrBccBoxViewIsVisible");
            bodyLayout.Children.Add(bccBoxView);
            var bccEmailAdressList = GetEmailAddressList(ItemValue.Bcc);
            bccEmailAdressList.SetBinding(IsVisibleProperty, "BccAddressListIsVisible");
            bodyLayout.Children.Add(bccEmailAdressList);


            // Subject uses the StackLayout row from GetItemInitialLayout. Its divider is bound to
            // SubjectBoxViewIsVisible, which ShowAddressList clears.
            GetItemInitialLayout(ItemValue.Subject, AppResources.Subject, "SubjectBoxEditorText",
                out StackLayout subjectItemLayout,out ExtendedLabel subjectLabel,
                "SubjectIsVisible");
            bodyLayout.Children.Add(subjectItemLayout);
            var subjectBoxView = GetBoxView("SubjectBoxViewIsVisible");
            bodyLayout.Children.Add(subjectBoxView);

            var attachmentsLayout = GetAttachmentsContainer();

            bodyLayout.Children.Add(attachmentsLayout);

            var contentEditor = new ChatboxEditor()
            {
                MaxLines = 1000,
                Keyboard = Keyboard.Default,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HasBorder = false,
                HasUnderLine = false, NoChange = false

            };

            contentEditor.SetBinding(IsVisibleProperty, "ContentIsVisible");
            contentEditor.SetBinding(Editor.TextProperty, "ContentEditorText");
            contentEditor.Focused += (s, e) => { _sendEmailViewModel.HideBccOrCcLayout(); };
            bodyLayout.Children.Add(contentEditor);



            scrollView.Content = bodyLayout;
            ContentView contentView = new ContentView();
            contentView.Margin = 0;
            contentView.Content = new ScrollView
            {
                Content = scrollView
            };
            contentView.Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 64, 0, App.iOSBottomHeight) : new Thickness(0);
            Content = contentView;
        }
        /// <summary>
        /// Same two-column shape as GetEditorGridItem but for any view. It has a 5-unit margin on
        /// the top, right and bottom and keeps the grid's default spacing.
        /// </summary>
        private Grid GetGridItem<T>(Label label, T view) where T : View
        {
            Grid itemLayout = new Grid()
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin=new Thickness(0,5,5,5)
            };

            itemLayout.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });
            itemLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            itemLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            itemLayout.Children.Add(label, 0, 0);
            itemLayout.Children.Add(view, 1, 0);
            return itemLayout;
        }
        /// <summary>
        /// Suggestion list for one recipient field. The itemValue captured in the tap handler
        /// decides whether a picked address goes to the To, Cc or Bcc collection. Each row shows a
        /// name and an address, so rows can differ in height.
        /// </summary>
        private ExtendedListView GetEmailAddressList(ItemValue itemValue)
        {
            ExtendedListView listView = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
            {
                PlaceholderBackground = Color.FromHex("#00FFFFFF"),
                SeparatorColor=(Color)Xamarin.Forms.Application.Current.Resources["SeparatorColor"],
                ItemTemplate = new DataTemplate(() =>
                {
                    StackLayout cell = new StackLayout()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Orientation = StackOrientation.Vertical
                    };
                    Label nameLabel = new Label()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Start,
                        FontSize = (double)Xamarin.Forms.Application.Current.Resources["ListItemTextSize"],
                        FontAttributes = FontAttributes.Bold,
                        Margin =new Thickness(10,5,0,5)
                    };
                    nameLabel.SetBinding(Label.TextProperty, "MailAddressName");


                    Label addressLabel = new Label()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(5, 0, 0, 5)
                    };
                    addressLabel.SetBinding(Label.TextProperty, "MailAddress");


                    cell.Children.Add(nameLabel);
                    cell.Children.Add(addressLabel);
                    return new ViewCell { View = cell };
                })
            };

            // Items come from the shared EmailAddressList, which ShowAddressList replaces on each
            // filter.
            listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "EmailAddressList");
            // Clearing the selection stops the row staying highlighted and lets the same address
            // be tapped again later.
            listView.ItemTapped += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;
                var emailAddress = e.Item as EmailAddress;
                AddEntryItemList(itemValue, emailAddress);
            };
            listView.HasUnevenRows = true;
            listView.Margin = new Thickness(0, 0, 0, 10);
            return listView;
        }
        /// <summary>
        /// Header label in light gray at font size 20, showing the given text.
        /// </summary>
        private Label GetLabel(ItemValue itemValue, string lableText)
        {
            Label label = new ExtendedLabel()
            {
                Text = lableText,
                TextColor = Color.LightGray,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin=0
            };
            return label;
        }
        /// <summary>
        /// Builds one chip recipient field. Chips come from the bound collection and are drawn as a
        /// frame with the name and a remove icon; a converter derives the frame's background from
        /// the address, and tapping a chip runs the bound remove command. Typed text is filtered
        /// against emailAddresses for suggestions, and pressing return turns the text into a new
        /// chip.
        /// </summary>
        private TagEntryView GetTagEntryView(ItemValue itemValue,string lableTextBinding, string emailNameBinding, string emailAddressBinding, string TagItemsBinding, string TagTappedCommandBinding, string layoutVisibleBinding = null)
        {
            TagEntryView tagEntryView = new DLToolkit.Forms.Controls.TagEntryView();
            tagEntryView.HorizontalOptions = LayoutOptions.FillAndExpand;
            tagEntryView.Margin = 0;
            tagEntryView.Spacing = 5;
            tagEntryView.Padding =new Thickness(0,3,0,5);
            tagEntryView.BackgroundColor = Color.Red;

            tagEntryView.TagItemTemplate = new DataTemplate(() =>
            {
                Frame emailFrame = new Frame
                {
                    OutlineColor = Color.Transparent,
                    Margin = 0,
                    HasShadow = false,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Padding = 3,
                    CornerRadius = 10
                };

                // The converter receives the address value, with the background property's name as
                // its parameter, and returns the chip colour.
                emailFrame.SetBinding(BackgroundColorProperty, new Binding(emailAddressBinding, mode: BindingMode.Default, converter: new ValueConverters.EmailValueConverters.EntryBackgroundColorConverter(),
                                  converterParameter: BackgroundColorProperty.PropertyName));

                StackLayout nameAndRemoveIconLayout = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal
                };
                nameAndRemoveIconLayout.VerticalOptions = LayoutOptions.CenterAndExpand;
                Label nameLabel = new Label()
                {

                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                };
                nameLabel.SetBinding(Label.TextProperty, emailNameBinding);


                Image removeIcon = new Image()
                {
                     WidthRequest=10 ,
                     HeightRequest=10
                };
                if (Device.RuntimePlatform.Equals(Device.Android))
                {
                    removeIcon.Source = (FileImageSource)ImageSource.FromFile("cancel_entry.png");
                }
                else if (Device.RuntimePlatform.Equals(Device.iOS))
                {
                    removeIcon.Source = (FileImageSource)ImageSource.FromFile("images/cancel_emailuser.png");
                }

                nameAndRemoveIconLayout.Children.Add(nameLabel);
                nameAndRemoveIconLayout.Children.Add(removeIcon);

                emailFrame.Content = nameAndRemoveIconLayout;
                return emailFrame;

            });

            var calculateWidthService = DependencyService.Get<ICalculateTextWidth>(DependencyFetchTarget.GlobalInstance);
            var fullLabelWidth = calculateWidthService.CalculateWidth(lableTextBinding);
            tagEntryView.WidthRequest = 0;
            tagEntryView.TagEntry.Keyboard = Keyboard.Email;
            tagEntryView.SetBinding(TagEntryView.TagItemsProperty, TagItemsBinding);
            tagEntryView.SetBinding(TagEntryView.TagTappedCommandProperty, TagTappedCommandBinding);
            // Cc and Bcc bind the text entry's visibility to their row flag; To leaves it visible.
            if (layoutVisibleBinding == null)
            {
                tagEntryView.TagEntry.IsVisible = true;
            }
            else
            {
                tagEntryView.TagEntry.SetBinding(IsVisibleProperty, layoutVisibleBinding);
            }

            // The validator asks the view model to check the typed text for this field. If
            // BindingContext is not a SendEmailViewModel, the factory returns null.
            tagEntryView.TagValidatorFactory = (context => (BindingContext as SendEmailViewModel)?.ValidateAndReturn(context,itemValue));
            // Runs on every keystroke. Non-blank text is matched, ignoring case, as a substring of
            // either the address or the display name. For example, typing "ann" matches an address
            // starting "anna" or a name containing "Joanne". Addresses already in this field's
            // collection are dropped from the matches, and an empty result hides the list.
            tagEntryView.TagEntry.TextChanged += (s, e) =>
            {
                // Any exception, for instance from a null MailAddress or MailAddressName during
                // the match, is caught and ignored, and the list stays as it was.
                try
                {
                    var entry = (TagEntry)s;
                    if (!string.IsNullOrWhiteSpace(entry.Text))
                    {
                        ObservableCollection<EmailAddress> result = new ObservableCollection<EmailAddress>();
                        var matchValue = entry.Text;
                        // Each keystroke builds a fresh collection, so the list shown never mixes
                        // results from earlier text.
                        result = new ObservableCollection<EmailAddress>(emailAddresses.Where(item => item.MailAddress.IndexOf(matchValue, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                                                                (item.MailAddressName.IndexOf(matchValue, StringComparison.OrdinalIgnoreCase) < 0 ? false : true))
                                                                  );

                        if (result.Count == 0)
                        {
                            _sendEmailViewModel.HideAddressList();
                        }
                        else if (itemValue == ItemValue.To)
                        {
                            var itemCollection = _sendEmailViewModel.ToEmailAddresses;
                            if (itemCollection.Count > 0)
                            {
                                // Chips are matched with Contains, so removal depends on how
                                // EmailAddress compares. Removing from result while looping over
                                // the field's collection leaves that loop unaffected.
                                foreach (var r in itemCollection)
                                {
                                    if (result.Contains(r))
                                    {
                                        result.Remove(r);
                                    }
                                }
                            }
                            if (result.Count == 0)
                            {
                                _sendEmailViewModel.HideAddressList();
                            }
                            else
                            {
                                ShowAddressList(itemValue, result);
                            }
                        }
                        else if (itemValue == ItemValue.Cc)
                        {
                            var itemCollection = _sendEmailViewModel.CcEmailAddresses;
                            if (itemCollection.Count > 0)
                            {
                                foreach (var r in itemCollection)
                                {
                                    if (result.Contains(r))
                                    {
                                        result.Remove(r);
                                    }
                                }
                            }
                            if (result.Count == 0)
                            {
                                _sendEmailViewModel.HideAddressList();
                            }
                            else
                            {
                                ShowAddressList(itemValue, result);
                            }
                        }

                        else if (itemValue == ItemValue.Bcc)
                        {
                            var itemCollection = _sendEmailViewModel.BccEmailAddress;
                            if (itemCollection.Count > 0)
                            {
                                foreach (var r in itemCollection)
                                {
                                    if (result.Contains(r))
                                    {
                                        result.Remove(r);
                                    }
                                }
                            }
                            if (result.Count == 0)
                            {
                                _sendEmailViewModel.HideAddressList();
                            }
                            else
                            {
                                ShowAddressList(itemValue, result);
                            }
                        }
                    }
                    else
                    {
                        _sendEmailViewModel.HideAddressList();
                    }
                }

                catch (Exception ex)
                {

                }
            };
            // On return, non-blank text becomes a chip whose name and address are both the raw
            // text; this handler does no validation. The entry is cleared afterwards, and the list
            // is hidden whether or not a chip was added.
            tagEntryView.TagEntry.Completed += (sender, e) => {
                var entry = (TagEntry)sender;
                if (entry.Text != null && !string.IsNullOrWhiteSpace(entry.Text))
                {
                    var emailAddress = new EmailAddress { MailAddress = entry.Text, MailAddressName = entry.Text };
                    if (itemValue == ItemValue.To)
                    {
                        _sendEmailViewModel.ToEmailAddresses.Add(emailAddress);
                    }
                    else if (itemValue == ItemValue.Cc)
                    {
                        _sendEmailViewModel.CcEmailAddresses.Add(emailAddress);
                    }
                    else if (itemValue == ItemValue.Bcc)
                    {
                        _sendEmailViewModel.BccEmailAddress.Add(emailAddress);
                    }
                    tagEntryView.TagEntry.Text = string.Empty;
                }
                _sendEmailViewModel.HideAddressList();
            };
            return tagEntryView;
        }
        /// <summary>
        /// Puts the page into suggestion mode for one field: scrolling stops, only that field's
        /// list is shown and the Cc/Bcc toggle row hides. The subject, its divider and the body are
        /// hidden too, so the list sits directly under the active entry.
        /// </summary>
        private void ShowAddressList(ItemValue itemValue, ObservableCollection<EmailAddress> emailAddresses)
        {
            _sendEmailViewModel.ScrollViewEnabled = false;
            if (itemValue == ItemValue.To)
            {
                _sendEmailViewModel.ToAddressListIsVisible = true;
                _sendEmailViewModel.CcAddressListIsVisible = false;
                _sendEmailViewModel.BccAddressListIsVisible = false;
                _sendEmailViewModel.CcOrBcIsVisible = false;
                // For To, both the Cc and Bcc rows are hidden.
                _sendEmailViewModel.CcLayoutIsVisible = false;
                _sendEmailViewModel.BccLayoutIsVisible = false;
                _sendEmailViewModel.EmailAddressList = emailAddresses;
            }
            else if (itemValue == ItemValue.Cc)
            {
                _sendEmailViewModel.ToAddressListIsVisible = false;
                _sendEmailViewModel.CcAddressListIsVisible = true;
                _sendEmailViewModel.BccAddressListIsVisible = false;
                _sendEmailViewModel.CcOrBcIsVisible = false;
                _sendEmailViewModel.BccLayoutIsVisible = false;
                // For Cc, its own row stays visible while Bcc hides.
                _sendEmailViewModel.CcLayoutIsVisible = true;
                _sendEmailViewModel.EmailAddressList = emailAddresses;
            }
            else if (itemValue == ItemValue.Bcc)
            {
                _sendEmailViewModel.ToAddressListIsVisible = false;
                _sendEmailViewModel.CcAddressListIsVisible = false;
                _sendEmailViewModel.BccAddressListIsVisible = true;
                _sendEmailViewModel.CcOrBcIsVisible = false;
                _sendEmailViewModel.BccLayoutIsVisible = true;
                // For Bcc, both the Cc and Bcc rows are kept visible.
                _sendEmailViewModel.CcLayoutIsVisible = true;
                _sendEmailViewModel.EmailAddressList = emailAddresses;
            }
            _sendEmailViewModel.SubjectBoxViewIsVisible = false;
            _sendEmailViewModel.SubjectIsVisible = false;
            _sendEmailViewModel.ContentIsVisible = false;
        }
        /// <summary>
        /// Leaves suggestion mode after a list tap. Scrolling resumes, the lists close, the subject
        /// and body reappear, the address joins the field's collection and the typed text is
        /// cleared. Cc/Bcc then follow their contents: with both collections empty, the toggle row
        /// returns and both rows hide; if either holds an address, both rows stay open and the
        /// toggle hides.
        /// </summary>
        private void AddEntryItemList(ItemValue itemValue, EmailAddress emailAddress)
        {
            try
            {
                _sendEmailViewModel.ScrollViewEnabled = true;
                _sendEmailViewModel.ToAddressListIsVisible = false;
                _sendEmailViewModel.CcAddressListIsVisible = false;
                _sendEmailViewModel.BccAddressListIsVisible = false;
                _sendEmailViewModel.SubjectIsVisible = true;
                _sendEmailViewModel.ContentIsVisible = true;
                if (itemValue == ItemValue.To)
                {
                    _sendEmailViewModel.ToEmailAddresses.Add(emailAddress);
                    toTagEntryView.TagEntry.Text = string.Empty;
                }
                else if (itemValue == ItemValue.Cc)
                {
                    _sendEmailViewModel.CcEmailAddresses.Add(emailAddress);
                    ccTagEntryView.TagEntry.Text = string.Empty;
                }
                else if (itemValue == ItemValue.Bcc)
                {
                    _sendEmailViewModel.BccEmailAddress.Add(emailAddress);
                    bccTagEntryView.TagEntry.Text = string.Empty;
                }
                if (_sendEmailViewModel.CcEmailAddresses.Count == 0 && _sendEmailViewModel.BccEmailAddress.Count == 0)
                {
                    _sendEmailViewModel.CcOrBcIsVisible = true;
                    _sendEmailViewModel.BccLayoutIsVisible = false;
                    _sendEmailViewModel.CcLayoutIsVisible = false;
                }
                else
                {
                    _sendEmailViewModel.CcOrBcIsVisible = false;
                    _sendEmailViewModel.BccLayoutIsVisible = true;
                    _sendEmailViewModel.CcLayoutIsVisible = true;
                }
            }
            catch (Exception ex)
            {
                // Failures are written to LogManager with the page and method names and are not
                // rethrown.
                LogManager.Instance.Log($"{nameof(SendEmailPage)} {nameof(AddEntryItemList)} Error:{ex.ToString()}");
            }
        }
        /// <summary>
        /// Builds a horizontal header row of label and editor and returns both through out
        /// parameters. The labelTextBinding string is shown as plain label text and measured.
        /// Editor width is the screen width minus the label width minus 25, or minus 40 on Android,
        /// truncated to int. ScreenWidth 375.5 with a label 40 wide gives 310 off Android; 360 with
        /// 40 on Android gives 280.
        /// </summary>
        private void GetItemInitialLayout(ItemValue itemValue, string labelTextBinding, string editorTextBinding, out StackLayout layout, out ExtendedLabel label, string layoutVisibleBinding = null,string editorWidthRequest=null)
        {
            layout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Margin =new Thickness(0,5,5,5),
                Spacing = 0,
                Padding = 0
            };

            // Without a visibility binding name, the row is visible unconditionally.
            if (layoutVisibleBinding == null)
            {
                layout.IsVisible = true;
            }
            else
            {
                layout.SetBinding(IsVisibleProperty, layoutVisibleBinding);
            }

            label = new ExtendedLabel()
            {
                Text = labelTextBinding,
                TextColor = Color.LightGray,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = 0
            };
            layout.Children.Add(label);
            var calculateWidthService = DependencyService.Get<ICalculateTextWidth>(DependencyFetchTarget.GlobalInstance);
            var fullLabelWidth = calculateWidthService.CalculateWidth(labelTextBinding);

            var editorWidth = (int)(App.ScreenWidth - fullLabelWidth - 20 - 5);

            if (Device.RuntimePlatform.Equals(Device.Android))
            {
                editorWidth = (int)(App.ScreenWidth - fullLabelWidth - 20 - 20);

            }
            var editor = new ChatboxEditor()
            {
                MaxLines = 100,
                Keyboard = Keyboard.Email,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HasBorder = false,
                HasUnderLine = false,
                NoChange = false,
                WidthRequest=editorWidth,
                Margin=0
            };
            editor.SetBinding(Editor.TextProperty, editorTextBinding);
            // The focus request, the Cc/Bcc collapse and the CheckRecipient wiring match
            // CreateChatBoxEditor.
            if (itemValue == ItemValue.To ||
                itemValue == ItemValue.Subject)
            {
                editor.Focused += (s, e) => { _sendEmailViewModel.HideBccOrCcLayout(); };
            }
            if (itemValue == ItemValue.To)
            {
                editor.Focus();

            }
            editor.TextChanged += CheckRecipient;
            layout.Children.Add(editor);
        }
        /// <summary>
        /// Toggle row with a label and a button made invisible by Opacity 0 that fills the rest of
        /// the row. On iOS a tap recognizer on the whole row calls ShowBccOrCcLayout; on other
        /// platforms the button's Clicked does, so there the transparent button is what catches the
        /// tap. Visibility binds to CcOrBcIsVisible, which ShowAddressList and AddEntryItemList
        /// also set.
        /// </summary>
        private StackLayout CcOrBccLayout()
        {
            StackLayout cCOrBbcLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                IsVisible = true,
                Margin=0,
                Padding=0,
                Spacing=0
            };

            Label addCcOrBbcLabel = new ExtendedLabel()
            {
                Margin=0,
                Padding = 0,
                Text = AppResources.CarbonCopyBoth,
                TextColor = Color.LightGray,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            cCOrBbcLayout.Children.Add(addCcOrBbcLabel);

            Button button = new Button()
            {
                Opacity = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin =0
            };
            cCOrBbcLayout.Children.Add(button);
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();
                gestureRecognizer.Tapped += (sender, e) =>
                {
                    _sendEmailViewModel.ShowBccOrCcLayout();

                };
                cCOrBbcLayout.GestureRecognizers.Add(gestureRecognizer);

            }
            else
            {
                button.Clicked += (s, e) =>
                {
                    _sendEmailViewModel.ShowBccOrCcLayout();
                };
            }


            cCOrBbcLayout.SetBinding(IsVisibleProperty, "CcOrBcIsVisible");
            return cCOrBbcLayout;
        }
        /// <summary>
        /// Light gray divider 1 unit high. With no flag name it is visible with no binding;
        /// otherwise its visibility follows the named view model property.
        /// </summary>
        private BoxView GetBoxView(string boxViewIsVisible =null)
        {
            BoxView boxView = new BoxView
            {
                HeightRequest = 1,
                Color = Color.LightGray
            };
            if (boxViewIsVisible == null)
            {
                boxView.IsVisible = true;
            }
            else
            {
                boxView.SetBinding(IsVisibleProperty, boxViewIsVisible);
            }

            return boxView;
        }
        /// <summary>
        /// Builds one row per entry of the static EmailViewModel.Attachments list, in list order,
        /// with the size formatted by Utils.GetFileSize. An empty list or any exception yields an
        /// empty StackLayout, so the caller can add the result without checks and the page still
        /// builds without attachment rows.
        /// </summary>
        private StackLayout GetAttachmentsContainer()
        {
            try
            {

            
                var attachments = EmailViewModel.Attachments;
                if (attachments.Count > 0)
                {
                    StackLayout stackLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Padding = new Thickness(10, 10, 10, 10)
                    };

                    foreach (var attachment in attachments)
                    {
                        var fileSize = Utils.Instance.GetFileSize(attachment.Size);
                        var attachmentCell = GetPictureOrTextContainer(attachment.Type, attachment.FileName, fileSize,attachment);


                        stackLayout.Children.Add(attachmentCell);
                    }

                    return stackLayout;
                }
                else
                {
                    return new StackLayout();
                }
            }
            catch(Exception ex)
            {
                return new StackLayout();
            }
        }
        /// <summary>
        /// Builds one attachment row: a 40 by 40 thumbnail, the name above a small gray size, and a
        /// remove icon pushed to the end. Tapping the row opens a viewer; tapping the icon removes
        /// the attachment and rebuilds the page. A failure while building returns an empty
        /// StackLayout instead.
        /// </summary>
        private StackLayout GetPictureOrTextContainer(string type,string fileName,string size,EmailAttachments emailattach)
        {
            try
            {
                StackLayout attachmentCell = new StackLayout()
                {

                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Padding = new Thickness(5, 5, 5, 5),
                    Margin = new Thickness(0, 5, 0, 5)
                };
                TapGestureRecognizer cellTaped = new TapGestureRecognizer();

                // The viewer gets a new object with id -1 rather than the list entry; its
                // FilePath, Base64String and Type are copied from the attachment.
                cellTaped.Tapped += (s, e) =>
                {
                    EmailAttachments file = new EmailAttachments();
                    file.id = -1;
                    file.FileName = fileName;
                    file.FilePath = emailattach.FilePath;
                    file.Base64String = emailattach.Base64String;
                    file.Type = emailattach.Type;

                    // Routing uses the lowercased type by exact match. jpg and png open the image
                    // page, txt opens the text page, and everything else, including jpeg, opens
                    // the generic attachment page.
                    if (file.Type.ToLower() == "jpg" || file.Type.ToLower() == "png")
                    {

                        ImageDisplay(file);
                    }
                    else if (file.Type.ToLower() == "txt")
                    {
                        TxtDisplay(file);

                    }
                    else
                    {
                        FileDisplay(file);

                    }
                };
                attachmentCell.GestureRecognizers.Add(cellTaped);

                Image typeImage = new Image()
                {
                    Margin = new Thickness(0, 0, 5, 0),
                    Aspect = Aspect.AspectFill,
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Start,
                    WidthRequest=40,
                    HeightRequest=40
                };
                attachmentCell.Children.Add(typeImage);
                StackLayout stackLayout = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.Start };
                Label picName = new Label { Text = fileName, TextColor = Color.Black };
                Label picSize = new Label { Text = size, FontSize = 10, TextColor = Color.Gray };
                stackLayout.Children.Add(picName);
                stackLayout.Children.Add(picSize);
                attachmentCell.Children.Add(stackLayout);
                // The Android icon is the default; iOS replaces it with its own file.
                Image removeIcon = new Image() { Source = (FileImageSource)ImageSource.FromFile("cancel_entry.png"), HorizontalOptions = LayoutOptions.EndAndExpand };

                if (Device.RuntimePlatform.Equals(Device.iOS))
                {
                    removeIcon.Source = (FileImageSource)ImageSource.FromFile("images/cancelphoto.png");

                }


                TapGestureRecognizer removeTap = new TapGestureRecognizer();
                removeTap.Tapped += (s, e) =>
                {
                    // attachedFiles is the same list object as EmailViewModel.Attachments, so the
                    // removal takes effect directly. Matching is by file name, so if two
                    // attachments share a name, the first one in the list is removed, which may
                    // not be the one tapped.
                    List<EmailAttachments> attachedFiles = EmailViewModel.Attachments;
                    foreach (EmailAttachments emailFile in EmailViewModel.Attachments)
                    {
                        if (emailFile.FileName == picName.Text)
                        {
                            attachedFiles.Remove(emailFile);
                            break;
                        }
                    }
                    EmailViewModel.Attachments = attachedFiles;
                    // A rebuild is needed because the attachment rows are fixed controls made from
                    // the list at build time.
                    CreateLayout();


                };
                removeIcon.GestureRecognizers.Add(removeTap);
                attachmentCell.Children.Add(removeIcon);

                // On Android, when Utils maps the type to the picture icon and the attachment has
                // a path, the file itself is the thumbnail. With no path, or for any other icon,
                // the type icon is shown.
                if (Device.RuntimePlatform.Equals(Device.Android))
                {
                    var androidImageItem = Utils.Instance.GetAndroidAttachmentFileImage(type);
                    if (androidImageItem == "attachpicture.png")
                    {
                        if (string.IsNullOrWhiteSpace(emailattach.FilePath))
                        {
                            typeImage.Source = (FileImageSource)ImageSource.FromFile(androidImageItem);
                        }
                        else
                        {
                            ImageSource imageSource = ImageSource.FromFile(emailattach.FilePath);
                            typeImage.Source = imageSource;
                        }
                    }
                    else
                    {
                        typeImage.Source = (FileImageSource)ImageSource.FromFile(androidImageItem);
                    }
                }
                else if (Device.RuntimePlatform.Equals(Device.iOS))
                {
                    // On iOS, for the picture icon, the first assignment is replaced at once by
                    // the file at FilePath, so the image itself becomes the thumbnail; other types
                    // show their icon.
                    var iOSImageItem = Utils.Instance.GetiOSAttachmentFileImage(type);
                    if(iOSImageItem == "images/attachpicture.png")
                    {
                        typeImage.Source = (FileImageSource)ImageSource.FromFile(iOSImageItem);
                        ImageSource imageSource = ImageSource.FromFile(emailattach.FilePath);
                        typeImage.Source = imageSource;
                    }
                    else
                    {
                        typeImage.Source = (FileImageSource)ImageSource.FromFile(iOSImageItem);
                    }

                   
                }
           
                    return attachmentCell;
            }
            catch(Exception ex)
            {
                return new StackLayout();
            }

        }
        /// <summary>
        /// Adds two toolbar items: attach at priority 0 and send at priority 1. The send item's
        /// icon and command bind to the view model, so ChangeSenderIcon calls from CheckRecipient
        /// show up here. It runs once per constructor, and CreateLayout only replaces Content, so
        /// rebuilds do not add more items.
        /// </summary>
        protected void CreateToolbarItem()
        {
            ToolbarItem toolbarItemImage = new ToolbarItem()
            {
                Text = "link",
                Priority = 0,
                Order = ToolbarItemOrder.Primary,
            };
            toolbarItemImage.Clicked += (s, e) => {  GetMediaAndFile(); };

            ToolbarItem toolbarItemSend = new ToolbarItem()
            {
                Priority = 1,
                Order = ToolbarItemOrder.Primary,
                Text = "send"

            };
            toolbarItemSend.SetBinding(MenuItem.IconProperty, "SendEmailIcon");
            toolbarItemSend.SetBinding(MenuItem.CommandProperty, "SendEmailCommand");


            // The attach icon differs by platform: iOS loads it from images/, and every other
            // platform uses line.png.
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                toolbarItemImage.Icon = (FileImageSource)ImageSource.FromFile("images/ic_emaillink.png");
            }
            else
            {
                toolbarItemImage.Icon = (FileImageSource)ImageSource.FromFile("line.png");
            }
            ToolbarItems.Add(toolbarItemImage);
            ToolbarItems.Add(toolbarItemSend);
        }
        /// <summary>
        /// TextChanged handler for the header editors that sets the send icon from the To text
        /// alone, whichever editor changed. Blank To text and text that EmailManager rejects both
        /// pass false with the gray icons; only text accepted by IsEmailValid passes true with the
        /// white ones. The whole To text is checked as one value.
        /// </summary>
        private void CheckRecipient(object sender,System.EventArgs e)
        {
            var toAddress = _sendEmailViewModel.EmailToText;
            if(string.IsNullOrWhiteSpace(toAddress))
            {
                _sendEmailViewModel.ChangeSenderIcon(false, "send_gray", "images/ic_emailsendgray.png");

                return;
            }

            if (EmailManager.Instance.IsEmailValid(toAddress))
            {
                _sendEmailViewModel.ChangeSenderIcon(true, "send_white.png", "images/ic_emailsendwhite.png");

            }
            else
            {
                _sendEmailViewModel.ChangeSenderIcon(false, "send_gray.png", "images/ic_emailsendgray.png");

            }
        }
        /// <summary>
        /// Toolbar entry point that only forwards to GetEmailAttachments.
        /// </summary>
        private void GetMediaAndFile()
        {
            GetEmailAttachments();
        }
        /// <summary>
        /// Shows a bottom-sheet action sheet with three sources and a cancel option. The photo
        /// options await a path and pass it to ChangeCreateLayout. Choosing files only starts the
        /// picker; on Android its result comes back through the AddEmailAttachment message while
        /// the page is in front.
        /// </summary>
        public void GetEmailAttachments()
        {
            var config = new ActionSheetConfig();
            config.Title = AppResources.AttachFile;
            config.UseBottomSheet = true;
            config.Cancel = new ActionSheetOption(AppResources.Cancel);

            // Icon paths are set only for Android and iOS; on other platforms the options get null
            // icons.
            string pickItem = null, takePhoto = null, pickPhoto = null;
            if (Device.RuntimePlatform.Equals(Device.Android))
            {
                pickItem = "devicefile.png";
                takePhoto = "devicetakephoto.png";
                pickPhoto = "devicephoto.png";

            }
            else if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                pickItem = "images/devicefile.png";
                takePhoto = "images/devicetakephoto.png";
                pickPhoto = "images/devicephoto.png";
            }

            config.Add(AppResources.ChooseFiles, () => {

                DeviceControlManager.Instance.PickFile();

            },pickItem );
            config.Add(AppResources.TakePhoto, async () =>
            {
               
                // The argument 90 is passed unchanged to DeviceControlManager. ChangeCreateLayout
                // ignores a null or empty path.
                string filePath = await DeviceControlManager.Instance.TakePhoto(90);
                ChangeCreateLayout( filePath);

            },takePhoto );
            config.Add(AppResources.ChoosePhotos, async () => {

                string filePath = await DeviceControlManager.Instance.PickPhoto(90);
                ChangeCreateLayout(filePath);
            },pickPhoto );
            UserDialogs.Instance.ActionSheet(config);

        }
        /// <summary>
        /// Appends a file to the static attachment list and rebuilds the page. The name and type
        /// come from Utils, and the size comes from IFileIO.GetDatabaseSize cast to int. For a path
        /// ending in photo.png the row shows photo.png, and if GetFileType returns "png", a tap
        /// opens the image viewer. Null or empty paths add nothing; errors are logged with the page
        /// and method names.
        /// </summary>
        public void ChangeCreateLayout(string filePath)
        {
            try
            {
                if (!string.IsNullOrEmpty(filePath))
                {
                    var fileName = Utils.Instance.GetFileName(filePath);
                    var fileType = Utils.Instance.GetFileType(fileName);
                    var fileSize = DependencyService.Get<IFileIO>().GetDatabaseSize(filePath);

                    EmailViewModel.Attachments.Add(new EmailAttachments
                    {
                        FileName = fileName,
                        FilePath = filePath,
                        Size = (int)fileSize,
                        Type = fileType
                    });
                    CreateLayout();


                }



            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"{nameof(SendEmailPage)} {nameof(ChangeCreateLayout)} Error:{ex.ToString()}");
            }

        }
        /// <summary>
        /// Viewer pages are pushed on the application's main page navigation, not on this page's
        /// Navigation, with the file name as the title. Because the method is async void, callers
        /// cannot catch its exceptions.
        /// </summary>
        private async void ImageDisplay(EmailAttachments attachment)
        {
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new EmailImageViewPage(attachment) { Title = attachment.FileName });

        }
        /// <summary>
        /// Works like ImageDisplay for text files, except that any exception from the push is
        /// caught and ignored.
        /// </summary>
        private async void TxtDisplay(EmailAttachments attachment)
        {
            try
            {
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new EmailTextFileDisplayPage(attachment) { Title = attachment.FileName });
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Viewer for every type that is not routed to the image or text page.
        /// </summary>
        private async void FileDisplay(EmailAttachments attachment)
        {
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new AttachmentViewPage(attachment) { Title = attachment.FileName });

        }

        /// <summary>
        /// Tells the shared helpers which header field they are building, so they pick the matching
        /// collection, suggestion list and focus behaviour. Subject is used only for editor rows.
        /// </summary>
        public enum ItemValue
        {
            To,
            Cc,
            Bcc,
            Subject
        }
    }
}
