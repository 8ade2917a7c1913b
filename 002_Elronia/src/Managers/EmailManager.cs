/*
 * Keeps the signed-in user's email state on one shared instance: it validates addresses, saves
 * changes to App.User, and optionally saves them to the local database and the published vCard. It
 * also tracks verification and sync with the Spread subscription. Setting the verification status
 * clears the send timestamp. SendVerificationEmail stamps it, and CanSendVerificationEmail then
 * holds further sends for ten minutes. Server requests go through App.XmppHelper. IsEmailValid,
 * SaveEmail and CheckIfNeedToSaveEmailOnServer log exceptions instead of throwing.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Elronia.Resx;
using Elronia.ViewModels;
using Xamarin.Forms;

namespace Elronia.Managers
{
    public class EmailManager : BaseViewModel
    {
		static EmailManager _instance = new EmailManager();

		public static EmailManager Instance { get { return _instance; } }

		SpreadEmailStatus _spreadEmailVerificationStatus;
		/// <summary>
		/// MinValue means nothing was sent yet, so sending is allowed until the first send.
		/// </summary>
		DateTime _lastVerificationEmailSendTimeUtc = DateTime.MinValue;


        private EmailManager()
        {
        }

		public SpreadEmailStatus SpreadEmailVerificationStatus
		{
			get { return _spreadEmailVerificationStatus; }
			set
			{
				_spreadEmailVerificationStatus = value;
				// A status change lifts the ten-minute hold, so a new verification email can go
				// out at once.
				_lastVerificationEmailSendTimeUtc = DateTime.MinValue;
				OnPropertyChanged(nameof(SpreadEmailVerificationStatus));
			}
		}

		public bool CanSendVerificationEmail
		{
			get
			{
				// Example: sent at 12:00, at 12:09 TotalMinutes is 9 and this is false; from 12:10
				// it is true.
				return DateTime.UtcNow.Subtract(_lastVerificationEmailSendTimeUtc).TotalMinutes >= 10;
			}
		}

		public bool IsEmailValid(string email)
		{
			try
			{
				bool isEmailValid = Regex.IsMatch(email, @"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");
				return isEmailValid;
			}
			catch (Exception err)
			{
				LogManager.Instance.Log("EmailManager - IsEmailValid ERROR: " + err.Message);
			}

			return false;
		}

		public void SaveEmail(string email, bool shouldAddToLocalDB = true, bool shouldUpdateVCard = true, bool shouldShowSuccessMessage = false)
        {
            try
            {
				var previousEmail = App.User.Email;
				App.User.Email = email;

				// Saving the same address keeps the verified and synced flags; only a real change
				// resets them.
				if (previousEmail != email)
				{
					App.User.IsEmailVerified = false;
					App.User.IsEmailSyncedWithSpread = false;

					if (string.IsNullOrWhiteSpace(email))
					{
						SpreadEmailVerificationStatus = SpreadEmailStatus.NoEmailSet;
					}
					else
					{
						SpreadEmailVerificationStatus = SpreadEmailStatus.NotVerified;
					}
				}

                if (shouldAddToLocalDB)
                {
                    App.ElroniaDB.AddUser(App.User);
                }

                // The vCard is published only once chat verification is done.
                if (ChatManager.Instance.Verification.IsVerified && shouldUpdateVCard)
                {
                    App.XmppHelper.PublishVCard(App.User.AvatarUrl, App.User.DisplayName, App.User.Email, App.User.Bio);
                }

                if (shouldShowSuccessMessage)
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.SaveEmailSuccess, 2);
                }
            }
            catch (Exception err)
            {
                LogManager.Instance.Log("EmailManager - SaveEmail ERROR: " + err.Message);
            }
        }

		public void SendVerificationEmail(string email)
		{
			_lastVerificationEmailSendTimeUtc = DateTime.UtcNow;
			App.XmppHelper.RequestSpreadVerificationEmail(email);
		}

		public void CheckIfNeedToSaveEmailOnServer()
		{
			try
			{
				var allUsers = App.ElroniaDB.GetAllMailBoxUsers();
				if (allUsers.Count() > 0)
				{
					foreach (var mailBoxUser in allUsers.Where(x=>!x.IsSavedOnServer))
					{
						// The user's own email is lowercased, with null read as empty, so it is
						// never sent again as a confirmed address.
						if (mailBoxUser.Username != (App.User.Email ?? string.Empty).ToLower())
						{
							App.XmppHelper.SaveConfirmedEmailAddress(mailBoxUser.Username, null);
						}
					}
				}
			}
			catch (Exception err)
			{
				LogManager.Instance.Log("EmailManager - CheckIfNeedToSaveEmailOnServer ERROR: " + err.Message);
			}
		}

		public void SyncEmailWithSpread(string email)
		{
			App.XmppHelper.AddEmailToElroNiaSpreadSubscription(email, (s, e) => 
			{
				// e is the success flag. On failure nothing is stored, so a later
				// CheckSpreadEmailSyncStatus call tries the sync again.
				if (e)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						App.User.IsEmailSyncedWithSpread = true;
						App.ElroniaDB.AddUser(App.User);
					});
				}
			});
		}

		public void RemoveEmailFromSpread(string email)
		{
			App.XmppHelper.RemoveEmailFromElroNiaSpreadSubscription(email, (s, e) => 
			{
			});
		}

		public void CheckSpreadEmailSyncStatus()
		{
			if (App.User.IsEmailVerified && !App.User.IsEmailSyncedWithSpread)
			{
				SyncEmailWithSpread(App.User.Email);
			}
		}
    }
}
