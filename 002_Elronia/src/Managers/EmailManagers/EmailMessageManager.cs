using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Connectivity;
using Elronia.Data;
using Elronia.Helpers.EmailHelpers;
using Elronia.Interfaces;
using Elronia.Interfaces.EmailInterfaces;
using Elronia.Models.EmailModels;
using Elronia.Resx;
using Elronia.ViewModels.EmailViewModels;
using Elronia.Views.EmailViews;
using Xamarin.Forms;

namespace Elronia.Managers.EmailManagers
{
    using Utils = Elronia.Helpers.EmailHelpers.Utils;
    /// <summary>
    /// Singleton handling mail account sign-in, login failure guidance and background new-mail
    /// checks.
    /// </summary>
    public class EmailMessageManager
    {
        public static EmailMessageManager Instance { get; } = new EmailMessageManager();

        private EmailMessageManager()
        {
        }

        public event EventHandler<ConnectEmailSeverNote> FinishedLoadingEmails;
        public bool IsLoadingEmails { get; set; }
        public EmailFolder LoadingFolder { get; set; }

        /// <summary>
        /// Signs a mail account in by fetching INBOX. Returns true only for Success or NoEmail,
        /// after saving credentials and marking the address confirmed; every other outcome shows a
        /// toast or guidance and returns false.
        /// </summary>
        public bool ExecuteAuthoUser(string email, string password, INavigation navigation)
        {
            try
            {
                var mailUuserIndex = App.ElroniaDB.GetMailBoxUserExist(App.User.id, email);
                if (mailUuserIndex != -1)
                {
                    // Credential lookups are keyed by this static address, so it must be set
                    // before DoCredentialsExist is called.
                    CredentialViewModel.MailBoxUserAddress = email;
                    if (EmailCredentialsData.Instance.DoCredentialsExist())
                    {
                        LogManager.Instance.Log("EmailMessageManager - ExecuteAutoUser The EmailAddress is logged");
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DeviceControlManager.Instance.ShowToast(AppResources.EmailAccountIsLogin, 2.5);
                        });
                        return false;
                    }
                    else App.ElroniaDB.DeleteMailBoxUser(mailUuserIndex);
                }

                //Begin Authen mailbox user
                var mailBoxUser = new MailBoxUser
                {
                    UserId = App.User.id,
                    Username = email
                };
                var folder = new EmailFolder()
                {
                    FolderName = "INBOX"
                };

                LogManager.Instance.Log("EmailMessageManager - ExecuteAuthoUser go to authen mailbox user");
                ConnectEmailSeverNote returnCode = DependencyService.Get<IGetEmailMessage>().GetEmailsViaFolder(mailBoxUser, password, folder);
                LogManager.Instance.Log("EmailMessageManager - ExecuteAuthoUser authen mailbox user result:" + returnCode);
                if (returnCode == ConnectEmailSeverNote.AuthenFailed)
                {
                    //Username and password failed
                    LoginErrorNote(navigation, email);
                    return false;
                }

                if (returnCode == ConnectEmailSeverNote.Timeouts)
                {
                    //Get email server settings time out
                    var emailMark = Utils.Instance.GetEmailType(email);
                    // These providers are sent to login guidance even on timeout, as for a bad
                    // password, instead of a server-unreachable toast.
                    if (emailMark == "qq.com" || emailMark == "foxmail.com")
                    {
                        LoginErrorNote(navigation, email);
                        return false;
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DeviceControlManager.Instance.ShowToast(AppResources.ServerCanNotConnected, 2.5);
                        });
                        return false;
                    }
                }

                if (returnCode == ConnectEmailSeverNote.OpenFolderFailed)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DeviceControlManager.Instance.ShowToast("cannot open folder", 2.5);
                    });
                    return false;
                }

                if (returnCode == ConnectEmailSeverNote.CodeError)
                {
                    LoginErrorNote(navigation, email);
                    return false;
                }

                if (returnCode == ConnectEmailSeverNote.Success || returnCode == ConnectEmailSeverNote.NoEmail)
                {
                    // Credentials are saved only after the server accepted them.
                    EmailCredentialsData.Instance.SaveCredentials(email, password);
                    var pst = DependencyService.Get<IEncryptionService>().EncryptHashingPassword(password);

                    var listMailBoxUser = App.ElroniaDB.GetMailBoxUsers(App.User.id).ToList();
                    var contences = new string[listMailBoxUser.Count + 1];
                    contences[0] = App.User.Email;
                    for (var i = 1; i < listMailBoxUser.Count + 1; i++)
                    {
                        contences[i] = listMailBoxUser.ElementAt(i - 1).Username;
                    }

                    DependencyService.Get<IXMPPHelper>().SaveConfirmedEmailAddress(email, null);

                    return true;
                }
                if (returnCode == ConnectEmailSeverNote.ConnectedTimedOut)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DeviceControlManager.Instance.ShowToast("timedout", 2.5);
                    });
                    return false;
                }
                Device.BeginInvokeOnMainThread(() =>
                    {
                        DeviceControlManager.Instance.ShowToast(AppResources.Error, 2.5);
                    });
                return false;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"EmailMessageManager ExecuteAuthoUser Error:{ex.ToString()}");
                return false;
            }
        }

        /// <summary>
        /// Shows a login failure alert; for some providers it offers a help page to get an
        /// authorization code or configure access. All UI work is posted to the main thread.
        /// </summary>
        public void LoginErrorNote(INavigation navigation, string email)
        {
            string returnstring;
            string emailMark;
            try
            {
                emailMark = Utils.Instance.GetEmailType(email);
                // Default message for providers without a dedicated help flow.
                returnstring = AppResources.ErroUserOrPass;
                if (emailMark == "qq.com" || emailMark == "foxmail.com")
                {
                    returnstring = AppResources.QQLoginErrorNote;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                             AppResources.LoginFailed, returnstring,
                             AppResources.GetLoginCode, AppResources.Cancel))
                        {
                            CredentialViewModel.CurrentMailBoxUser = new MailBoxUser
                            {
                                Username = email.Trim()
                            };
                            await navigation.PushAsync(
                                new QQEmailLoginPage
                                {
                                    Title = AppResources.GetAuthorizationCode
                                });
                        }
                    });
                }
                else if (emailMark == "163.com" || emailMark == "126.com" || emailMark == "yeah.net")
                {
                    returnstring = AppResources.QQLoginErrorNote;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                             AppResources.LoginFailed, returnstring,
                             AppResources.GetLoginCode, AppResources.Cancel))
                        {
                            await navigation.PushAsync(new LoginHelpWangYiPage(emailMark)
                            {
                                Title = AppResources.LoginHelp
                            });
                        }

                        return;
                    });
                }
                else if (emailMark == "sina.com")
                {
                    returnstring = AppResources.SinaLoginNote;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                             AppResources.LoginFailed, returnstring,
                             AppResources.Configure, AppResources.Cancel))
                        {
                            await navigation.PushAsync(new LoginSinaImapOpenPage
                            {
                                Title = AppResources.LoginHelp
                            });
                        }
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                            AppResources.LoginFailed, returnstring, "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"EmailMessageManager LoginErrorNote Error:{ex.ToString()}");
            }
        }

        /// <summary>
        /// Checks every signed-in mailbox of the current user for new mail. ShouldGetNewEmail works
        /// as a busy flag so overlapping runs skip; it is restored at the end and in the catch.
        /// </summary>
        public void DownloadLoggedEmailUsersNewEmail()
        {
            try
            {
                if (App.User == null)
                    return;
                if (CredentialViewModel.ShouldGetNewEmail)
                {
                    CredentialViewModel.ShouldGetNewEmail = false;
                    var mailUsers = App.ElroniaDB.GetMailBoxUsers(App.User.id);
                    if (mailUsers.Count() > 0)
                    {
                        foreach (var mailUser in mailUsers)
                        {
                            // Selects the mailbox whose credentials DoCredentialsExist checks
                            // next.
                            CredentialViewModel.MailBoxUserAddress = mailUser.Username;
                            if (EmailCredentialsData.Instance.DoCredentialsExist())
                            {
                                var emailFolder = App.ElroniaDB.GetEmailFolder(mailUser.id, "INBOX");
                                if (emailFolder != null)
                                {
                                    // Mailboxes with no stored messages are skipped; only ones
                                    // already loaded once are refreshed.
                                    if (App.ElroniaDB.GetEmailMessages(mailUser.id).Count() == 0)
                                    {
                                        continue;
                                    }
                                    DownloadNewEmail(mailUser, emailFolder);
                                }
                            }
                        }
                    }
                    CredentialViewModel.ShouldGetNewEmail = true;
                }

            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"EmailMessageManager BackgroundDownloadNewEmail error:{ex.ToString()}");
                if (!CredentialViewModel.ShouldGetNewEmail)
                {
                    CredentialViewModel.ShouldGetNewEmail = true;
                }
            }
        }

        /// <summary>
        /// Refreshes one mailbox, sharing the busy flag with the background check so both never
        /// download at once; it is not reset if an exception is thrown.
        /// </summary>
        public void CheckCurrentEmailUserNewEmail(MailBoxUser mailUser, EmailFolder emailFolder)
        {
            try
            {
                if (CredentialViewModel.ShouldGetNewEmail)
                {
                    CredentialViewModel.ShouldGetNewEmail = false;

                    var returnValue = DownloadNewEmail(mailUser, emailFolder);
                    if (returnValue == ConnectEmailSeverNote.Timeouts)
                    {
                        //The server is not connected
                        DeviceControlManager.Instance.ShowToast(AppResources.ServerCanNotConnected, 2.5);
                    }
                    CredentialViewModel.ShouldGetNewEmail = true;
                } 
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"EmailMessageManager CheckCurrentEmailUserNewEmail Error:{ex.ToString()}");
            }
        }

        public ConnectEmailSeverNote DownloadNewEmail(MailBoxUser mailUser, EmailFolder emailFolder)
        {
            try
            {
                return DependencyService.Get<IGetEmailMessage>().GetNewEmailMessages(mailUser, emailFolder);
            }
            catch(Exception ex)
            {
                LogManager.Instance.Log($"EmailMessageManager DownloadNewEmail ERROR:{ex.ToString()}");
            }
            // Any exception from the platform service is reported as CodeError.
            return ConnectEmailSeverNote.CodeError;
        }

        /// <summary>
        /// Every 30 minutes, while a user is signed in and online, starts a background check off
        /// the main thread. Returning true keeps the timer repeating; each call registers another
        /// timer.
        /// </summary>
        public void RegisterTimerToUpdateNewEmail()
        {
            try
            {
                Device.StartTimer(TimeSpan.FromMinutes(30), () =>
               {
                   try
                   {
                       if (App.User != null && CrossConnectivity.Current.IsConnected)
                       {
                           Task.Run(() =>
                           {
                               DownloadLoggedEmailUsersNewEmail();
                           });
                       }
                   }
                   catch (Exception ex)
                   {
                       LogManager.Instance.Log($"EmailMessageManager RegisterTimerToUpdateNewEmail Timer Error:{ex.ToString()}");
                   }
                   return true;
               });
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"EmailMessageManager RegisterTimerToUpdateNewEmail Error:{ex.ToString()}");
            }
        }

        /// <summary>
        /// Raises one notification per new message and tells the open mailbox page to refresh, only
        /// when it shows this mailbox. Does nothing for an empty list.
        /// </summary>
        public void NewEmailsNotification(MailBoxUser mailBoxUser, List<EmailMessage> newEmails)
        {
            try
            {
                if (newEmails.Count > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            foreach (var mail in newEmails)
                            {
                                var sender = Utils.Instance.GetEmailName(mail.From);

                                // UniqueId must convert to int, or the remaining notifications are
                                // skipped by the catch.
                                DeviceControlManager.Instance.HandleEmailMessageNotification(Convert.ToInt32(mail.UniqueId), sender, mail);
                            }

                            if (CredentialViewModel.CurrentMailBoxUser != null
                                && mailBoxUser.id == CredentialViewModel.CurrentMailBoxUser.id)
                            {
                                MessagingCenter.Send(this as object, "UpdateNewEmails");
                                MessagingCenter.Send(this as object, "UpdateEmailFoldersUnReadCount");
                            }
                        }
                        catch (TargetInvocationException ex)
                        {
                            LogManager.Instance.Log($"EmailMessageManager NewEmailsNotification Error:{ex.ToString()}");
                        }
                        catch (Exception ex)
                        {
                            LogManager.Instance.Log($"EmailMessageManager NewEmailsNotification Error:{ex.ToString()}");
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"EmailMessageManager NewEmailsNotification Error:{ex.ToString()}");
            }
        }

        /// <summary>
        /// Clears stored attachments, messages and folders once, only when the user has mailboxes;
        /// IsUpdateEmailFinshed stops it running again.
        /// </summary>
        public void DeleteLocalEmailData()
        {
            try
            {
                if (!CredentialViewModel.IsUpdateEmailFinshed)
                {
                    if (App.ElroniaDB.GetMailBoxUsers(App.User.id).ToList().Count > 0)
                    {
                        if (App.ElroniaDB.GetAllEmailAttachments().Count() > 0)
                        {
                            App.ElroniaDB.DeleteEmailAttachments();
                        }
                        if (App.ElroniaDB.GetAllEmailMessage().Count() > 0)
                        {
                            App.ElroniaDB.DeleteEmailMessge();
                        }
                        if (App.ElroniaDB.GetAllFolders().Count() > 0)
                        {
                            App.ElroniaDB.DeleteEmailFolders();
                        }
                    }
                    CredentialViewModel.IsUpdateEmailFinshed = true;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"EmailMessageManager DeleteLocalEmailData Error:{ex.ToString()} ");
            }
        }

        /// <summary>
        /// Sets the loading flag at once, while the dialog is shown later on the main thread.
        /// </summary>
        public void BeginLoadingEmails(EmailFolder folder)
        {
            try
            {
                IsLoadingEmails = true;
                LoadingFolder = folder;

                Device.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.ShowLoading(AppResources.LoadingMoreEmail);
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clears the flag and hides the dialog; FinishedLoadingEmails is raised only on success.
        /// </summary>
        public void FinishLoadingEmails(bool success, ConnectEmailSeverNote result)
        {
            try
            {
                IsLoadingEmails = false;

                Device.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.HideLoading();
                });

                if (success)
                {
                    FinishedLoadingEmails?.Invoke(this, result);
                    // The folder list shows the unread counts that this load stored.
                    Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(this as object, "UpdateEmailFoldersUnReadCount"));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
