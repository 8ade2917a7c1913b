using System;
using System.Net;
using Elronia.Managers;
using Elronia.Models.EmailModels;
using Elronia.Resx;
using Elronia.ViewModels.EmailViewModels;
using Xamarin.Forms;

namespace Elronia.Views.EmailViews
{
    /// <summary>
    /// One mail: subject, sender and date, its attachments (tap to open one) and its body. The tool
    /// bar replies to or forwards the mail.
    /// </summary>
    public class WebEmailDetailPage : ContentPage
    {
        readonly EmailMessage _email;

        public WebEmailDetailPage(EmailMessage email)
        {
            _email = email;
            var viewModel = new WebEmailDetailViewModel(email);
            BindingContext = viewModel;

            // These resource lookups throw when a key is missing or holds another type, and then
            // the page cannot be built.
            var subjectLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = (double)Application.Current.Resources["ListItemTextSize"] };
            subjectLabel.SetBinding(Label.TextProperty, nameof(WebEmailDetailViewModel.Subject));
            var fromLabel = new Label();
            fromLabel.SetBinding(Label.TextProperty, nameof(WebEmailDetailViewModel.From));
            var dateLabel = new Label { TextColor = (Color)Application.Current.Resources["LightTextColor"] };
            dateLabel.SetBinding(Label.TextProperty, nameof(WebEmailDetailViewModel.ReceiveDate), BindingMode.OneWay, new Elronia.Managers.EmailManagers.EmailMessageTimeConverter());

            var attachmentCountLabel = new Label();
            attachmentCountLabel.SetBinding(Label.TextProperty, nameof(WebEmailDetailViewModel.AttachmentCountLabel));
            var attachmentSizeLabel = new Label { TextColor = (Color)Application.Current.Resources["LightTextColor"] };
            attachmentSizeLabel.SetBinding(Label.TextProperty, nameof(WebEmailDetailViewModel.AttachmentSizeLabel));

            var attachmentList = new ListView
            {
                ItemTemplate = new DataTemplate(() =>
                {
                    var cell = new TextCell();
                    cell.SetBinding(TextCell.TextProperty, nameof(EmailAttachments.FileName));
                    cell.SetBinding(TextCell.DetailProperty, nameof(EmailAttachments.ViewAndDownload));
                    return cell;
                })
            };
            attachmentList.SetBinding(ListView.ItemsSourceProperty, nameof(WebEmailDetailViewModel.AttachmentsSource));
            attachmentList.SetBinding(VisualElement.HeightRequestProperty, nameof(WebEmailDetailViewModel.AttachmentListHeightRequest));
            attachmentList.SetBinding(VisualElement.IsVisibleProperty, nameof(WebEmailDetailViewModel.AttachmentsIsVisible));
            attachmentList.ItemTapped += OnAttachmentTapped;

            var attachmentContainer = new StackLayout { Children = { attachmentCountLabel, attachmentSizeLabel, attachmentList } };
            attachmentContainer.SetBinding(VisualElement.IsVisibleProperty, nameof(WebEmailDetailViewModel.AttachmentContainerIsVisible));

            var body = new WebView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Source = new HtmlWebViewSource
                {
                    Html = string.IsNullOrEmpty(viewModel.HtmlBody) ? "<pre>" + WebUtility.HtmlEncode(email.TextBody ?? string.Empty) + "</pre>" : viewModel.HtmlBody
                }
            };

            Content = new StackLayout
            {
                Padding = new Thickness(16, 8),
                Children = { subjectLabel, fromLabel, dateLabel, attachmentContainer, body }
            };

            // Trimmed so spaces around the resource text do not show on the tool bar.
            ToolbarItems.Add(new ToolbarItem { Text = AppResources.ReplyEmailSubject.Trim(), Command = new Command(() => OpenSendEmailPage(CredentialViewModel.OperationSendEmail.Reply)) });
            ToolbarItems.Add(new ToolbarItem { Text = AppResources.ForwardEmailSubject.Trim(), Command = new Command(() => OpenSendEmailPage(CredentialViewModel.OperationSendEmail.Forward)) });
        }

        /// <summary>
        /// This is async void and nothing awaits it, so every failure has to be caught here.
        /// </summary>
        private async void OpenSendEmailPage(CredentialViewModel.OperationSendEmail operation)
        {
            try
            {
                await Navigation.PushAsync(new SendEmailPage(operation, _email));
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("WebEmailDetailPage OpenSendEmailPage Error:" + ex.ToString());
            }
        }

        /// <summary>
        /// An attachment already saved opens from its file; one not yet downloaded is fetched from
        /// the mail server by the attachment page.
        /// </summary>
        private async void OnAttachmentTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                ((ListView)sender).SelectedItem = null;
                // An item of another type throws here and is only logged.
                var attachment = (EmailAttachments)e.Item;
                var page = string.IsNullOrEmpty(attachment.FilePath) ? new AttachmentViewPage(_email, attachment) : new AttachmentViewPage(attachment);
                page.Title = attachment.FileName;
                await Navigation.PushAsync(page);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("WebEmailDetailPage OnAttachmentTapped Error:" + ex.ToString());
            }
        }
    }
}
