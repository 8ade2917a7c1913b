using System;
using Xamarin.Forms;
using Elronia.CustomRenderers;
using Acr.UserDialogs;
using Elronia.Resx;
using Elronia.Managers;
using Elronia.Models.EmailModels;
using Elronia.Views;
using Elronia.ViewModels.EmailViewModels;
using Elronia.Helpers.EmailHelpers;
using Elronia.Views.EmailViews;

namespace Elronia.Templates.EmailMessPageTemplates
{
    using Utils = Elronia.Helpers.EmailHelpers.Utils;
    /// <summary>
    /// Builds the email list screen and handles taps on its rows.
    /// </summary>
    public static class EmailDisplayTemplates
    {
        /// <summary>
        /// Every argument is a binding path on the page's view model; the layout only wires them
        /// up.
        /// </summary>
        public static StackLayout CreateEmailsListViewLayout(string ReLoadVisibleBinding, string ReloadClickBinding, string IndicatorVisibleBinding, string NoteVisibleBinding, string NoteTextBinding,
                                                              string EmailSourcesBinding, string EmailListVisibleBinding,
                                                              string FooterIndicatorVisibleBinding, string FooterIndicatorRunningBinding, string FooterNoteTextBinding)
        {
            // Any failure while building is logged and an empty StackLayout is returned, so the
            // page shows nothing instead of crashing.
            try
            {
                var result = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Orientation = StackOrientation.Vertical
                };

                //重整btn
                var loadOrReloadBtn = NoteCommonTemplates.ReLoadOrReOpenButton(new Thickness(0), LayoutOptions.CenterAndExpand, null, ReLoadVisibleBinding);
                loadOrReloadBtn.SetBinding(Button.CommandProperty, ReloadClickBinding);

                //讀取動畫及文字
                var descriptionLabel = NoteCommonTemplates.LoadLabelAndIndicator(new Thickness(0), new Thickness(0), IndicatorVisibleBinding);

                //訊息處理文字
                var note = new Label
                {
                    TextColor = (Color)Application.Current.Resources["LightTextColor"],
                    Text = "",
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                // The note is shown and hidden by the loading-indicator flag, so it appears only
                // while loading.
                note.SetBinding(Label.IsVisibleProperty, IndicatorVisibleBinding);
                note.SetBinding(Label.TextProperty, NoteTextBinding);

                // 」》wrapper
                var wrapper = new AbsoluteLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                // 〉》 layer
                var layeredWrapper = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Proportional flags with bounds (1,1,1,1) make the grid fill the whole
                // AbsoluteLayout.
                AbsoluteLayout.SetLayoutFlags(layeredWrapper, AbsoluteLayoutFlags.All);//設置寬度、高度幾何區域
                AbsoluteLayout.SetLayoutBounds(layeredWrapper, new Rectangle(1, 1, 1, 1));//漂移設置為1

                // RecycleElement reuses cells, so all row content must come from bindings; the
                // cells shown here do this.
                var emailList = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
                {
                    PlaceholderBackground = Color.FromHex("00FFFFFF"),
                    HasUnevenRows = true,
                    SeparatorColor = (Color)Application.Current.Resources["SeparatorColor"],
                    IsPullToRefreshEnabled = false
                };

                if (Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                {
                    result.VerticalOptions = LayoutOptions.FillAndExpand;
                    emailList.SeparatorVisibility = Xamarin.Forms.SeparatorVisibility.None;
                }
                // Taps are handled by the static handler below, which expects each item to be an
                // EmailMessage.
                emailList.SetBinding(ListView.ItemsSourceProperty, EmailSourcesBinding);
                emailList.ItemTapped += EmailListViewItem_Tapped;
                emailList.SetBinding(Label.IsVisibleProperty, EmailListVisibleBinding);
                emailList.ItemTemplate = GetExtendedData();
                emailList.Footer = AddExtendedListViewFooter(FooterIndicatorVisibleBinding, FooterIndicatorRunningBinding, FooterNoteTextBinding);//寄件備份列表底部文字
                layeredWrapper.Children.Add(emailList, 0, 0);

                wrapper.Children.Add(layeredWrapper);

                // Children stack in this order: loading indicator, reload button, note, then the
                // list.
                result.Children.Add(descriptionLabel);
                result.Children.Add(loadOrReloadBtn);
                result.Children.Add(note);
                result.Children.Add(wrapper);

                return result;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log(string.Format("EmailDisplayTemplates CreateEmailsListViewLayout Error:{0}", e.ToString()));

                return new StackLayout();
            }
        }

        /// <summary>
        /// async void because it is an event handler; exceptions are caught here and reported in an
        /// alert.
        /// </summary>
        private static async void EmailListViewItem_Tapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)//有使用 CreateEmailsListViewLayout
        {
            try
            {
                ((ListView)sender).SelectedItem = null;

                // The direct cast throws for any item that is not an EmailMessage, and that throw
                // ends in the error alert.
                var emailMessage = (EmailMessage)e.Item;

                // Counts change only on the first open of an unread mail, so opening it again does
                // not lower them twice.
                if (!emailMessage.HasRead)//尚未閱讀
                {
                    emailMessage.HasRead = true;//已讀

                    //設置成已讀
                    App.ElroniaDB.AddEmailMessage(emailMessage);//更新設備資料
                    // Lowers the email tab badge by one.
                    App.TabbedPageHelper.UpdateBadgeCount(new System.Tuple<int, int>((int)TabbedPageIndex.EmailPage, -1));//email未讀數量減少

                    // The in-memory count is lowered only when the current folder holds the mail
                    // (a spread mail shown in the inbox is held by the "SpamSpreadFolder" record).
                    if (CredentialViewModel.CurrentFolder.id == emailMessage.FolderId)
                    {
                        CredentialViewModel.CurrentFolder.UnreadEmailCount--;
                    }

                    // The stored count lowered is that of the folder that holds the mail, never
                    // below zero.
                    var updateFolder = App.ElroniaDB.GetEmailFolder(emailMessage.FolderId);
                    updateFolder.UnreadEmailCount = Math.Max(updateFolder.UnreadEmailCount - 1, 0);
                    App.ElroniaDB.AddEmailFolder(updateFolder);//更新設備資料
                    MessagingCenter.Send<object>(emailMessage, "UpdateEmailFoldersUnReadCount");
                }

                var titleName = Utils.Instance.GetEmailName(emailMessage.From);

                // The page title is the sender's name taken from the From field.
                await Application.Current.MainPage.Navigation.PushAsync(new WebEmailDetailPage(emailMessage) { Title = titleName });
            }
            catch (Exception error)
            {
                LogManager.Instance.Log(string.Format("EmailListShowPage EmailListViewItem_Tapped Error:{0}", error.ToString()));
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.LoadEmailError, "OK");
            }
        }

        private static DataTemplate GetExtendedData()//有使用層 CreateEmailsListViewLayout
        {
            // The cell binds to these exact EmailMessage property names.
            return new DataTemplate(() => new EmailListViewCell("From", "Subject", "MainBody", "ReceiveDate", "FolderName", "AttachmentsCount", "FromFirst", "HasRead", "SpinnerSearchString"));
        }

        private static StackLayout AddExtendedListViewFooter(string FooterIndicatorVisibleBinding, string FooterIndicatorRunningBinding, string FooterNoteTextBinding)//有使用層 CreateEmailsListViewLayout
        {
            var footerMargin = NoteCommonTemplates.ListFooterMargin();
            var footerPadding = NoteCommonTemplates.ListFooterPadding();

            // The footer's visibility and running state both use the same binding path.
            return NoteCommonTemplates.LoadLabelAndIndicator(footerMargin, footerPadding, null, FooterIndicatorVisibleBinding, FooterIndicatorVisibleBinding, null, FooterNoteTextBinding);
        }
    }
}
