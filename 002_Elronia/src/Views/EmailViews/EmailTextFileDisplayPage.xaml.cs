/*
 * Shows the text of an email attachment in a scrolling label, fetching the file from the mail
 * server first when needed. The constructor builds the controls, and OnAppearing calls
 * LoadAttachment while needLoad is true. LoadAttachment sends local attachments, and attachments
 * that already carry Base64 data, to LoadTextContent. Otherwise, when a connection exists, it
 * downloads the attachment on a background task, saves it to a local file, records the path in the
 * database and shows the text on the main thread. A failed download or no connection shows the
 * reload button, which runs LoadAttachment again; exceptions are logged rather than rethrown.
 */
using Elronia.Interfaces.EmailInterfaces;
using Elronia.Managers;
using Elronia.Models.EmailModels;
using Elronia.Resx;
using Elronia.Templates.EmailMessPageTemplates;
using Elronia.ViewModels.EmailViewModels;
using Plugin.Connectivity;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Elronia.Interfaces;
using EmailMessage = Elronia.Models.EmailModels.EmailMessage;

namespace Elronia.Views.EmailViews
{
    public partial class EmailTextFileDisplayPage : ContentPage
    {
        /// <summary>
        /// The attachment being displayed; after a successful download it is replaced by a fresh
        /// copy read from the database by id.
        /// </summary>
        private EmailAttachments _attachment;                        //附件

        /// <summary>
        /// Email the attachment belongs to, looked up on the background task so it can be passed to
        /// the download call.
        /// </summary>
        private EmailMessage _email;

        private ScrollView scroll;                                        //垂直滑动条

        private StackLayout container;                                  //容纳垂直滑动条

        /// <summary>
        /// Loading label and indicator from NoteCommonTemplates, visible while a load is in
        /// progress.
        /// </summary>
        private StackLayout load;                                           //下载附件时显示的标签

        private Label TxtFileContent;                                  //文件内容标签

        /// <summary>
        /// Retry button, shown only after a failed download or when there is no connection.
        /// </summary>
        private CustomRenderers.ExtendedButton reload;                //重新加载按钮

        private string _text;                                      //文件的所有内容文本

        private Color brandColor = (Color)Application.Current.Resources["BrandColor"];
        /// <summary>
        /// Checked in OnAppearing; while it is true, each appearance of the page starts a load.
        /// </summary>
        private bool needLoad = true;                                             //是否需要加载文本文件

        public EmailTextFileDisplayPage(EmailAttachments attachment)
        {
            try
            {
                // Any exception here is logged and the page is still constructed, possibly without
                // its layout.
                InitializeComponent();
                _attachment = attachment;
                needLoad = true;
                CreateLayout();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailTextFileDisplayPage constructor Error:" + ex.ToString());
            }

        }

        private void CreateLayout()
        {
            scroll = new ScrollView { Orientation = ScrollOrientation.Vertical, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            container = new StackLayout { Padding = new Thickness(10, 10, 10, 10), VerticalOptions = LayoutOptions.StartAndExpand, Orientation = StackOrientation.Vertical };

            // The indicator, the reload button and the content label share one vertical stack;
            // each load step shows one and hides the other two.
            load = NoteCommonTemplates.LoadLabelAndIndicator();

            reload = NoteCommonTemplates.ReLoadOrReOpenButton();
            reload.IsVisible = false;
            // A retry runs the whole of LoadAttachment again, including the local-file and Base64
            // checks.
            reload.Clicked += (s, e) => LoadAttachment();
            //显示内容
            TxtFileContent = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, IsVisible = false, FontSize = 11, FontAttributes = FontAttributes.Bold, Margin = 16 };


            container.Children.Add(load);
            container.Children.Add(reload);
            container.Children.Add(TxtFileContent);


            scroll.Content = container;
            // On iOS the content is padded with App.iOSNavPagePadding; other platforms get no
            // padding.
            var contentView = new ContentView
            {
                Content = scroll,
                Padding = Device.RuntimePlatform.Equals("iOS") ? App.iOSNavPagePadding : new Thickness(0, 0, 0, 0)
            };
            Content = contentView;
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                if (needLoad)
                {
                    LoadAttachment();
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailTextFileDisplayPage OnAppearing Error:" + ex.ToString());
            }
        }

        /// <summary>
        /// 加载当前点击附件
        /// </summary>
        private void LoadAttachment()
        {
            try
            {
                // Every load starts from the loading state, so a retry hides the reload button and
                // any old text first.
                load.IsVisible = true;
                TxtFileContent.IsVisible = false;
                reload.IsVisible = false;

                //本地文件类型的时候，直接读取文件内容转换到TxtFileContent显示
                if (_attachment.id == -1)
                {
                    // An id of -1 marks a local attachment; return skips the download path
                    // entirely.
                    LoadTextContent();
                    return;
                }


                //服务器接收的附件，需要先传输下来，保存到本地，在加载本地文件，然后保存到TxtFileContent显示
                if (string.IsNullOrEmpty(_attachment.Base64String))
                {

                    // Connectivity is checked before any work is started; offline goes straight to
                    // the toast and reload button.
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        // The database access, download and file read run off the UI thread; the
                        // controls are only changed inside BeginInvokeOnMainThread.
                        Task.Run(() =>
                        {
                            try
                            {
                                //获取附件所属Email对象，
                                int id = _attachment.BelongToEmail;

                                _email = App.ElroniaDB.GetEmailMessage(id);

                                //确定数据模型条件
                                var result = DependencyService.Get<IGetEmailMessage>().DownloadEmailAttachment(_email, CredentialViewModel.CurrentMailBoxUser, CredentialViewModel.CurrentFolder, _attachment);
                                // Any result other than Success takes the failure branch that
                                // offers a retry.
                                if (result == ConnectEmailSeverNote.Success)
                                {
                                    // The attachment is re-read from the database by id before its
                                    // Base64String is written to a local file.
                                    _attachment = App.ElroniaDB.GetEmailAttachment(_attachment.id);
                                    _attachment.FilePath = DependencyService.Get<IEmailFileManager>().SaveBase64FileToLocalStorage(_attachment.Base64String, _attachment.Type);
                                    // The new local path is written back so later loads can read
                                    // the file without downloading again.
                                    App.ElroniaDB.AddEmailAttachments(_attachment);//附件有新的文件路径，需要存储改变

                                    string text = DependencyService.Get<IFileIO>().Read(_attachment.FilePath);


                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        //允许执行交互UI的操作
                                        load.IsVisible = false;
                                        TxtFileContent.IsVisible = true;
                                        TxtFileContent.Text = text;//文件内容text
                                        reload.IsVisible = false;
                                    });
                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        // The toast shows the result's enum name, for example
                                        // "result:" followed by the failing value.
                                        DeviceControlManager.Instance.ShowToast("result:" + result.ToString(), 2.5);
                                        load.IsVisible = false;
                                        TxtFileContent.IsVisible = false;
                                        reload.IsVisible = true;
                                    });

                                }
                            }
                            catch (Exception ex)
                            {
                                // Exceptions on the task are caught and logged here; no control is
                                // changed on this path.
                                LogManager.Instance.Log("EmailTextFileDisplayPage LoadAttachment task Error:" + ex.ToString());
                            }
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DeviceControlManager.Instance.ShowToast(AppResources.NoInternetConnection, 2.5);
                            load.IsVisible = false;
                            TxtFileContent.IsVisible = false;
                            reload.IsVisible = true;
                        });

                    }
                }
                else
                {
                    // The attachment already holds Base64 data, so it is shown without any network
                    // access.
                    LoadTextContent();
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailTextFileDisplayPage LoadAttachment Error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Ensures the attachment has a local file, reads it and shows its text; it runs on the
        /// caller's thread and sets controls directly.
        /// </summary>
        private void LoadTextContent()
        {
            try
            {
                // A file is written from the Base64 data only when no path exists yet, and the new
                // path is saved to the database.
                if (string.IsNullOrWhiteSpace(_attachment.FilePath))
                {
                    _attachment.FilePath = DependencyService.Get<IEmailFileManager>().SaveBase64FileToLocalStorage(_attachment.Base64String, _attachment.Type);
                    App.ElroniaDB.AddEmailAttachments(_attachment);//附件有新的文件路径，需要存储改变
                }
                string text = DependencyService.Get<IFileIO>().Read(_attachment.FilePath);

                load.IsVisible = false;
                TxtFileContent.IsVisible = true;
                TxtFileContent.Text = text;//文件内容text
                reload.IsVisible = false;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailTextFileDisplayPage LoadTextContent Error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Builds a Save toolbar item whose command is bound to SaveImageCommand on the page's
        /// binding context.
        /// </summary>
        private void CreateToolbarItems()
        {
            ToolbarItem downLoad = new ToolbarItem
            {
                Text = AppResources.Save,
                Priority = 0,
                Order = ToolbarItemOrder.Primary
            };
            downLoad.SetBinding(MenuItem.CommandProperty, "SaveImageCommand");
            // Android, iOS and UWP each get their own icon; any other platform gets the item with
            // text only.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    downLoad.Icon = "ic_file_download.png";
                    break;
                case Device.iOS:
                    downLoad.Icon = "images/download.png";
                    break;
                case Device.UWP:
                    downLoad.Icon = "images/save.png";
                    break;
            }

            ToolbarItems.Add(downLoad);
        }
    }
}
