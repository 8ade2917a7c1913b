/*
 * Hosts the email area as a master-detail page: the master is a folder list, and the detail is
 * either the email list of the current folder or a sign-in page. CreateMasterDetailPage picks the
 * detail from the shared CredentialViewModel state and the stored mailbox users. It then always
 * rebuilds the master and re-evaluates the swipe gesture. Master, detail and sign-in pages sit in
 * static fields, so every instance replaces the same pages. Events from the folder page, the
 * sign-in page and MessagingCenter all route back into these builders, and each step logs and
 * swallows its own errors.
 */
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Elronia.Resx;
using Acr.UserDialogs;

using HtmlAgilityPack;
using Elronia.Models.EmailModels;
using Elronia.Managers;
using Elronia.Managers.EmailManagers;
using Elronia.Models;
using Elronia.ViewModels.EmailViewModels;
using Elronia.Helpers.EmailHelpers;
using Elronia.Interfaces.EmailInterfaces;
using Elronia.Data;
using Elronia.ViewModels;

namespace Elronia.Views.EmailViews
{
	public partial class MainEmailMasterDetailPage : MasterDetailPage
	{
		/// <summary>
		/// Set once the PropertyChanging listener is attached, so repeated rebuilds on this
		/// instance do not stack more listeners.
		/// </summary>
		private bool didAddPropertyChangedListener;
		/// <summary>
		/// Static, so the pages are shared by all instances and every handler works on whichever
		/// page was built last.
		/// </summary>
		private static EmailFolderPage masterpage = null;
		private static EmailListShowPage detailpage = null;
		private static LoginPage loginpage = null;

		/// <summary>
		/// OneWayToSource means values flow from this page out to whatever binds to it, never back
		/// in.
		/// </summary>
		public static readonly BindableProperty SubtitleProperty =
		BindableProperty.Create("Subtitle", typeof(string), typeof(MainEmailMasterDetailPage), "", BindingMode.OneWayToSource);

		public string Subtitle
		{
			get { return (string)GetValue(SubtitleProperty); }
			set
			{
				SetValue(SubtitleProperty, value);
				// SetValue raises change notification only when the value differs; this call
				// raises it again even for an unchanged value.
				OnPropertyChanged("Subtitle");
			}
		}

		public static readonly BindableProperty UWPFontFamilyProperty =
			BindableProperty.Create("UWPFontFamily", typeof(string), typeof(MainEmailMasterDetailPage), "", BindingMode.OneWayToSource);

		public string UWPFontFamily
		{
			get { return (string)GetValue(UWPFontFamilyProperty); }
			set { SetValue(UWPFontFamilyProperty, value); }
		}

		public static readonly BindableProperty UWPFontIconProperty =
			BindableProperty.Create("UWPFontIcon", typeof(string), typeof(MainEmailMasterDetailPage), "", BindingMode.OneWayToSource);

		public string UWPFontIcon
		{
			get { return (string)GetValue(UWPFontIconProperty); }
			set { SetValue(UWPFontIconProperty, value); }
		}


		public static readonly BindableProperty UWPBadgeCountProperty =
		BindableProperty.Create("UWPBadgeCount", typeof(int), typeof(MainEmailMasterDetailPage), 0, BindingMode.OneWayToSource);

		public int UWPBadgeCount
		{
			get { return (int)GetValue(UWPBadgeCountProperty); }
			set
			{
				SetValue(UWPBadgeCountProperty, value);
				OnPropertyChanged("UWPBadgeCount");
			}
		}

        public MainEmailMasterDetailPage()
		{
			try
			{
				InitializeComponent();
                CreateMasterDetailPage();
                // When emails finish loading, the swipe gesture that
                // DisableMasterPageWhenUserHasNoEmails may have turned off is switched back on.
                EmailMessageManager.Instance.FinishedLoadingEmails += OnFinishedLoadingEmails;
			}
			catch (Exception ex)
			{
				LogManager.Instance.Log(string.Format("MainEmailMasterDetailPage constructor Error:{0}",ex.ToString()));
			}

		}

        void OnFinishedLoadingEmails(object sender, ConnectEmailSeverNote e)
        {
            // The gesture is UI state, so it is set through the main thread; the check skips the
            // dispatch when it is already on.
            if (!IsGestureEnabled)
            {
                Device.BeginInvokeOnMainThread(() => IsGestureEnabled = true);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so the subscriptions below are made each time the page
            // shows; the manager is then asked to delete local email data.
            MessagingSubscribeEvent();
            EmailMessageManager.Instance.DeleteLocalEmailData();
        }

        private void MessagingSubscribeEvent()
        {
            // Any sender can request a full rebuild of master and detail with this message.
            MessagingCenter.Subscribe<object>(this, "UpdateMasterDetail", (s) =>
            {
                CreateMasterDetailPage();
            });
            // The counts were stored anew (the sign-in's load after the page was made, Refresh, a mail
            // read): the current folder takes its stored count (Refresh adds to it) and the list's title follows.
            MessagingCenter.Subscribe<object>(this, "UpdateEmailFoldersUnReadCount", (s) =>
            {
                // Re-reads the current folder from the database by id; if no folder is current or
                // no row comes back, nothing is updated.
                var folder = CredentialViewModel.CurrentFolder == null ? null : App.ElroniaDB.GetEmailFolder(CredentialViewModel.CurrentFolder.id);
                if (detailpage != null && folder != null)
                {
                    CredentialViewModel.CurrentFolder.UnreadEmailCount = folder.UnreadEmailCount;
                    detailpage.Title = EmailFolderHelpers.Instance.EmailListPageTitle(CredentialViewModel.CurrentFolder);
                }
            });
        }

        /// <summary>
        /// Handler for the sign-in page's event: rebuilds master and detail from the current state,
        /// and on Android also hides the loading dialog.
        /// </summary>
        public void ChangeToEmailListShowPage(object sender, EventArgs e)
        {
            try
            {
                CreateMasterDetailPage();
				if (Device.RuntimePlatform.Equals(Device.Android))
				{
					UserDialogs.Instance.HideLoading();
				}
            }
			catch (Exception ex)
			{
				LogManager.Instance.Log(string.Format("MainEmailMasterDetailPage ChangeToEmailListShowPage Error:{0}", ex.ToString()));
			}
        }

		//currentFolder Changed
        public void ChangeOrUpdateDetailPage()
        {
			try
			{
				// Without a current mailbox user, nothing changes and the existing detail stays.
				if (CredentialViewModel.CurrentMailBoxUser != null)
				{
					IsPresented = false;
					EmailFolder folder = CredentialViewModel.CurrentFolder;
					var title = EmailFolderHelpers.Instance.EmailListPageTitle(folder);
					// The old list page's view model clears its handlers before the static field
					// is pointed at a new page.
					if (detailpage != null)
					{
						detailpage.EmailListShowViewModelRef.ClearEventHandlers();
					}
					detailpage = new EmailListShowPage()
					{
						Title = title
					};
					Detail = new NavigationPage(detailpage);
				}
			}
			catch (Exception ex)
			{
				LogManager.Instance.Log(string.Format("MainEmailMasterDetailPage ChangeOrUpdateDetailPage Error:{0}", ex.ToString()));
			}
        }

        /// <summary>
        /// Create the 'Master' and 'Detail' Pages for the app.
        /// </summary>
        private void CreateMasterDetailPage()
        {
            try
            {
                // When a user and a folder are already current, only the list for that folder is
                // rebuilt.
                if (CredentialViewModel.CurrentMailBoxUser != null && CredentialViewModel.CurrentFolder != null)
                {
					SetEmailListShowDetailPage(CredentialViewModel.CurrentFolder);
                }
                else
                {
                    var mailBoxUsers = App.ElroniaDB.GetMailBoxUsers(App.User.id).ToList();
                    if (mailBoxUsers.Count > 0)
                    {
						// Each stored user is made current by address in turn, and any whose
						// credentials check then fails is deleted, so only users with saved
						// credentials remain before the current user is read back.
						foreach(var item in mailBoxUsers)
						{
							CredentialViewModel.MailBoxUserAddress = item.Username;
							if (!EmailCredentialsData.Instance.DoCredentialsExist())
							{
								App.ElroniaDB.DeleteMailBoxUser(item.id);
							}
						}
                        // Read after the cleanup; if no user comes back, the sign-in page is shown
                        // instead.
                        var currentUser = App.ElroniaDB.GetMailBoxUser(App.User.id);
                        if (currentUser != null)
                        {
							CredentialViewModel.NeedToCheckCurrent = true;
                            CredentialViewModel.CurrentMailBoxUser = currentUser;
                            var inbox = App.ElroniaDB.GetEmailFolder(currentUser.id, "INBOX");
                            // A user without a stored INBOX gets an empty one (zero unread, zero
                            // total), which is then read back so the list page works with the
                            // stored row.
                            if (inbox == null)
                            {
                                var folder = new EmailFolder()
                                {
                                    FolderName = "INBOX",
                                    MailBoxUserId = currentUser.id,
                                    UnreadEmailCount = 0,
                                    TotalEmailCount = 0,
                                    LoadAllEmails = false

                                };
                                App.ElroniaDB.AddEmailFolder(folder);
                                inbox = App.ElroniaDB.GetEmailFolder(currentUser.id, "INBOX");
                            }
                            SetEmailListShowDetailPage(inbox);
                        }
                        else
                        {
                            SetLoginDetailPage();
                        } 
                    }
                    else
                    {
                        //Current User Doesn't Have Any Saved Credentials.
                        SetLoginDetailPage();
                    }
                }
                // Runs on every path, including the sign-in one, so the master is rebuilt and
                // re-wired on each call.
                SetFolderMasterPage();
                UpdateToolbarTitleToIcon();
                // Must follow SetFolderMasterPage because it reads the new master's folder list.
                DisableMasterPageWhenUserHasNoEmails();
            }
			catch (Exception ex)
			{
				LogManager.Instance.Log(string.Format("MainEmailMasterDetailPage CreateMasterDetailPage Error:{0}", ex.ToString()));
			}
            
        }

        private void SetEmailListShowDetailPage(EmailFolder folder)
        {
			try
			{
				// Set first so the title and the list page are built for the same current folder.
				CredentialViewModel.CurrentFolder = folder;
                var title = EmailFolderHelpers.Instance.EmailListPageTitle(folder);
                if (detailpage != null)
                {
                    detailpage.EmailListShowViewModelRef.ClearEventHandlers();
                }
                detailpage = new EmailListShowPage()
                {
                    Title = title
                };
                Detail = new NavigationPage(detailpage);
            }
			catch (Exception ex)
			{
				LogManager.Instance.Log(string.Format("MainEmailMasterDetailPage SetEmailListShowDetailPage Error:{0}", ex.ToString()));
			}
        }

        private void SetFolderMasterPage()
        {
			try
			{
				// A fresh folder page is built on each call, and all of its events are wired to
				// this page.
				masterpage = new EmailFolderPage()
				{
					Title = AppResources.LoggedAccount
				};

				// Leaving an account closes the drawer and rebuilds everything from the current
				// state.
				masterpage.ExitAccountChangeMasterDetailPage += (sender, e) =>
				{
					IsPresented = false;
					CreateMasterDetailPage();
				};

				masterpage.GoToLoginPage += (sender, e) =>
				{
					IsPresented = false;
					SetLoginDetailPage();
				};

				// Switching to the email list goes through ChangeOrUpdateDetailPage, which builds
				// a new list page for CredentialViewModel.CurrentFolder.
				masterpage.GoToEmailsShowPage += (sender, e) =>
				{
					CredentialViewModel.NeedToCheckCurrent = true;
					ChangeOrUpdateDetailPage();
				};

				Master = masterpage;

				// Unlike the handler above, this keeps the existing list page: it is retitled for
				// the current folder and told to reload its emails, so a list page must already
				// exist.
				masterpage.ChangeEmailListData += (sender, e) =>
				{
					IsPresented = false;

					var folderType = CredentialViewModel.CurrentFolder;
					var title = EmailFolderHelpers.Instance.EmailListPageTitle(folderType);
					((Page)detailpage).Title = title;
					detailpage.UpdateCurrentEmails();
				};

				masterpage.HideFolderPage += (sender, e) =>
				{
					IsPresented = false;
				};
			}
			catch (Exception ex)
			{
				LogManager.Instance.Log(string.Format("MainEmailMasterDetailPage SetFolderMasterPage Error:{0}", ex.ToString()));
			}

            

        }
       
        /// <summary>
        /// masterpage.LoadData() is async,
        /// we disable the IsGestureEnabled when the user has no emails, until then activate the IsGestureEnabled
        /// </summary>
        private void DisableMasterPageWhenUserHasNoEmails()
        {
			try
			{
				// An empty folder list leaves nothing to show in the drawer, so the drawer is
				// closed and swipe-open is turned off.
				if (masterpage.EmailFolderViewModel.EmailFoldersList.Count == 0)
				{
					IsPresented = false;
					IsGestureEnabled = false;
				}

				// The listener turns the swipe back on once folders arrive. It fires when any
				// other property starts to change. It skips IsGestureEnabled itself, because
				// setting that property inside the handler raises PropertyChanging again.
				if (!didAddPropertyChangedListener)
				{
					didAddPropertyChangedListener = true;
					PropertyChanging += (s, e) =>
					{
						try
						{
							if (!IsGestureEnabled && e.PropertyName != IsGestureEnabledProperty.PropertyName)
							{
								// Reads the static masterpage, so the check follows whichever
								// folder page was built last.
								if (masterpage.EmailFolderViewModel.EmailFoldersList.Count > 0)
								{
									IsGestureEnabled = true;
								}
							}
						}
						catch (Exception ex) { System.Diagnostics.Debug.WriteLine(ex.Message); }

					};
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine(ex.Message);
			}
        }

        private void SetLoginDetailPage()
        {

			try
			{
				// A new sign-in page is built each time and wired so that a successful sign-in
				// rebuilds this page through ChangeToEmailListShowPage.
				loginpage = new LoginPage()
				{
					Title = AppResources.SignIn
				};
				loginpage.ChangeToEmailListShowPage += ChangeToEmailListShowPage;
				Detail = new NavigationPage(loginpage);
			}
			catch (Exception ex)
			{
				LogManager.Instance.Log(string.Format("MainEmailMasterDetailPage SetLoginDetailPage Error:{0}", ex.ToString()));
			}

		}

        private void UpdateToolbarTitleToIcon()
        {
			try
			{
				// Only iOS gets the image icon on the drawer button; other platforms keep the
				// default.
				if (Device.RuntimePlatform.Equals(Device.iOS))
				{
					Master.Icon = (FileImageSource) ImageSource.FromFile("images/ic_more.png");
				}
			}
			catch (Exception ex)
			{
				LogManager.Instance.Log(string.Format("MainEmailMasterDetailPage UpdateToolbarTitleToIcon Error:{0}", ex.ToString()));
			}
		}
	}
}
