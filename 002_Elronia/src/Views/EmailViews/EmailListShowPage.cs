/*
 * Builds the mailbox list page around one EmailListShowViewModel, which is both the binding
 * context of a templated list layout and the source of the Refresh command. The view model loads
 * mail once at construction and again on each UpdateCurrentEmails call. The toolbar pushes the
 * write and search pages, which needs this page to sit inside a NavigationPage.
 */
using System;
using Elronia.Managers;
using Elronia.Resx;
using Elronia.Templates.EmailMessPageTemplates;
using Elronia.ViewModels.EmailViewModels;
using Xamarin.Forms;

namespace Elronia.Views.EmailViews
{
    /// <summary>
    /// Detail page of the mailbox screen: the mail of the current folder, with tool bar items to
    /// write a mail, search the stored mail and fetch new mail. Tapping a mail opens it
    /// (EmailDisplayTemplates).
    /// </summary>
    public class EmailListShowPage : ContentPage
    {
        public EmailListShowViewModel EmailListShowViewModelRef { get; }

        public EmailListShowPage()
        {
            EmailListShowViewModelRef = new EmailListShowViewModel();
            BindingContext = EmailListShowViewModelRef;

            // The template receives binding names as plain strings, so renaming a view-model
            // property means changing its string here too.
            Content = EmailDisplayTemplates.CreateEmailsListViewLayout("ReLoadVisibleBinding",
                "ReloadClickBinding", "IndicatorVisibleBinding", "NoteVisibleBinding", "NoteTextBinding",
                "EmailSourcesBinding",
                "EmailListVisibleBinding", "FooterIndicatorVisibleBinding", "FooterIndicatorRunningBinding",
                "FooterNoteTextBinding");

            ToolbarItems.Add(new ToolbarItem { Text = AppResources.Create, Order = ToolbarItemOrder.Primary, Command = new Command(OnWriteEmail) });
            ToolbarItems.Add(new ToolbarItem { Text = AppResources.Search, Order = ToolbarItemOrder.Primary, Command = new Command(OnSearch) });
            // Refresh reuses the view model's own reload command instead of a page handler.
            ToolbarItems.Add(new ToolbarItem { Text = AppResources.Refresh, Order = ToolbarItemOrder.Secondary, Command = EmailListShowViewModelRef.ReloadClickBinding });

            EmailListShowViewModelRef.LoadEmails(false);
        }

        /// <summary>
        /// Shows the mail of CredentialViewModel.CurrentFolder after the folder changed.
        /// </summary>
        public void UpdateCurrentEmails()
        {
            EmailListShowViewModelRef.LoadEmails(false);
        }

        private async void OnWriteEmail()
        {
            // These handlers are async void, so this catch is where a failed push ends. The error
            // is logged, and the page stays as it was.
            try
            {
                await Navigation.PushAsync(new SendEmailPage());
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailListShowPage OnWriteEmail Error:" + ex.ToString());
            }
        }

        private async void OnSearch()
        {
            try
            {
                // Only the search page gets its title here. The write page's title is not set
                // here.
                await Navigation.PushAsync(new SearchEmailPage { Title = AppResources.Search });
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailListShowPage OnSearch Error:" + ex.ToString());
            }
        }
    }
}
