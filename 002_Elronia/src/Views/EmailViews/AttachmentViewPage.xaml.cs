/*
 * Shows one email attachment. Each constructor builds an AttachmentViewModel for the attachment,
 * makes it the binding context and presets its loading and visibility flags, then calls
 * CreateLayout to build the page in code. The message constructor calls LoadAttachmentContent and
 * leaves the document path and name empty. The attachment-only constructor points the preview
 * straight at the attachment's FilePath and FileName, with no loading indicator and no reload
 * button. The layout stacks an iOS-only QuickLook preview above a reload/open button, and both
 * bind to the same view model that the button's click handler calls back into.
 */
namespace Elronia.Views.EmailViews
{
    using System;
    using Elronia.CustomRenderers;
    using Elronia.Managers;
    using Elronia.Models.EmailModels;
    using Elronia.Templates.EmailMessPageTemplates;
    using Elronia.ViewModels.EmailViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Resx;

    public partial class AttachmentViewPage : ContentPage
    {
        /// <summary>
        /// Kept so the reload handler can pass the same attachment back to the view model.
        /// </summary>
        private EmailAttachments _attachment;
        /// <summary>
        /// Shared by the constructors, the reload handler and every binding on the page.
        /// </summary>
        private AttachmentViewModel _attachmentViewModel;

        /// <summary>
        /// Used when opening from a message, with the indicator and reload button shown. Any
        /// exception is logged and swallowed, so a failure can leave the page partly built or
        /// without content.
        /// </summary>
        public AttachmentViewPage(EmailMessage email, EmailAttachments attachment)
        {
            try
            {
                InitializeComponent();

                _attachment = attachment;

                _attachmentViewModel = new AttachmentViewModel(_attachment);
                // Set before CreateLayout, so the bindings it creates resolve against this view
                // model.
                BindingContext = _attachmentViewModel;

                _attachmentViewModel.LoadAttachmentContent(_attachment);
                _attachmentViewModel.LoadVisibleIndicator = true;
                _attachmentViewModel.ReloadIsVisible = true;
                _attachmentViewModel.DocumentFilePath = "";
                _attachmentViewModel.DocumentFileName = "";
                _attachmentViewModel.DocumentFileIsVisible = true;

                CreateLayout();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("AttachmentViewPage constructor Error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Used for an attachment that already has a local file. LoadAttachmentContent is not
        /// called, the indicator and reload button start hidden, and the preview reads the
        /// attachment's own path and name.
        /// </summary>
        public AttachmentViewPage(EmailAttachments attachment)
        {
            try
            {
                InitializeComponent();

                _attachment = attachment;

                _attachmentViewModel = new AttachmentViewModel(_attachment);
                BindingContext = _attachmentViewModel;

                _attachmentViewModel.LoadVisibleIndicator = false;
                _attachmentViewModel.ReloadIsVisible = false;
                _attachmentViewModel.DocumentFilePath = attachment.FilePath;
                _attachmentViewModel.DocumentFileName = attachment.FileName;
                _attachmentViewModel.DocumentFileIsVisible = true;

                CreateLayout();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("AttachmentViewPage constructor attachment Error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Builds the page content: a centred vertical stack holding the optional iOS preview and
        /// the reload/open button, wrapped in a ContentView for padding. Errors are logged and
        /// leave Content unchanged.
        /// </summary>
        void CreateLayout()
        {
            try
            {
                var containerLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Orientation = StackOrientation.Vertical
                };

                containerLayout.BackgroundColor = Color.Green;

                // The button's text and visibility come from the view model's ReloadText and
                // ReloadIsVisible, so the view model decides which action the button offers.
                ExtendedButton reload = NoteCommonTemplates.ReLoadOrReOpenButton(0, LayoutOptions.CenterAndExpand, "ReloadText", "ReloadIsVisible");

                reload.BackgroundColor = Color.Red;

                reload.Clicked += (s, e) =>
                {
                    // The current text selects the action. Reload runs LoadAttachmentContent and
                    // LoadAttachment again, with the indicator on and the button hidden. OpenFile
                    // hands off to OpenFileAttachment. Any other text does nothing.
                    if (reload.Text == AppResources.Reload)
                    {
                        _attachmentViewModel.LoadAttachmentContent(_attachment);
                        _attachmentViewModel.LoadVisibleIndicator = true;
                        _attachmentViewModel.ReloadIsVisible = false;
                        _attachmentViewModel.LoadAttachment(_attachment);
                    }
                    else if (reload.Text == AppResources.OpenFile)
                    {
                        _attachmentViewModel.OpenFileAttachment();
                    }
                };

                // QuickLook preview
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    // QLDocumentView
                    var documentPreview = new QLDocumentView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };

                    documentPreview.SetBinding(QLDocumentView.FileNameProperty, new Binding("DocumentFileName"));
                    documentPreview.SetBinding(QLDocumentView.FilePathProperty, new Binding("DocumentFilePath"));

                    // TwoWay, so a visibility change made on the view is written back to
                    // DocumentFileIsVisible.
                    documentPreview.SetBinding(View.IsVisibleProperty, new Binding
                    {
                        Path = "DocumentFileIsVisible",
                        Mode = BindingMode.TwoWay
                    });

                    documentPreview.BackgroundColor = Color.Yellow;

                    containerLayout.Children.Add(documentPreview);

                }

                // Added after the preview so it sits below it on iOS; on other platforms it is the
                // only child.
                containerLayout.Children.Add(reload);


                var layout = new ContentView();

                // Navigation padding only on iOS, zero on every other platform.
                layout.Padding = Device.RuntimePlatform == Device.iOS ? App.iOSNavPagePadding : 0;
                
                layout.Content = containerLayout;

                Content = layout;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("AttachmentViewPage CreateLayout Error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Adds a Save toolbar item whose command comes from the binding context.
        /// </summary>
        void CreateToolbarItems()
        {
            try
            {
                // Save
                var saveToolBarItem = new ToolbarItem
                {
                    Text = AppResources.Save,
                    Priority = 0,
                    Order = ToolbarItemOrder.Primary
                };

                // Resolves against BindingContext, here the AttachmentViewModel, so saving is
                // handled there.
                saveToolBarItem.SetBinding(MenuItem.CommandProperty, "SaveDeviceCommand");

                // Only these three platforms get an icon; any other platform keeps the item with
                // its text alone.
                switch(Device.RuntimePlatform)
                {
                    case "Android":
                        saveToolBarItem.Icon = "ic_file_download.png";
                        break;
                    case "iOS":
                        saveToolBarItem.Icon = "images/download.png";
                        break;
                    case "UWP":
                        saveToolBarItem.Icon = "images/save.png";
                        break;
                }
                ToolbarItems.Add(saveToolBarItem);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("AttachmentViewPage CreateToolbarItems Error:" + ex.ToString());
            }
        }
    }
}
