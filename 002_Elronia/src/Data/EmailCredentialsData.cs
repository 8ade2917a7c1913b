/*
 * Stores and reads one mailbox password through the Xamarin.Auth account store. Saved accounts are
 * keyed by the user name. BackgroundPassword and DoCredentialsExist look them up by
 * CredentialViewModel.MailBoxUserAddress, so they find a saved account only when the two values
 * are the same. Each operation opens a new store with AccountStore.Create().
 */
using System;
using System.Linq;
using Elronia.Interfaces.EmailInterfaces;
using Elronia.Managers;
using Elronia.ViewModels.EmailViewModels;
using Xamarin.Auth;

namespace Elronia.Data
{
    public class EmailCredentialsData : ICredentialsService
    {
        /// <summary>
        /// Shared single instance; the private constructor below stops any other instances from
        /// being created.
        /// </summary>
        public static EmailCredentialsData Instance { get; } = new EmailCredentialsData();

        private EmailCredentialsData() { }

        #region ICredentialsService Members
        public string BackgroundPassword
        {
            get
            {
                try
                {
                    Account account = AccountStore.Create().FindAccountsForService(CredentialViewModel.MailBoxUserAddress).FirstOrDefault();
                    // Reading the "Password" key throws if an account exists without it; that case
                    // is caught below and returns null, as does a missing account.
                    return account?.Properties["Password"];
                }
                catch (Exception e)
                {
                    LogManager.Instance.Log(string.Format("EmailCredentialsData BackgroundPassword Error:{0}", e.ToString()));
                    return null;
                }
            }
        }

        public void DeleteCredentials(string emailAddress)
        {
            try
            {
                Account a = AccountStore.Create().FindAccountsForService(emailAddress).FirstOrDefault();
                if (a != null)
                {
                    // The same address is used for the delete as for the lookup, so only the
                    // account saved under that address is removed.
                    AccountStore.Create().Delete(a, emailAddress);
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log(string.Format("EmailCredentialsData DeleteCredentials Error:{0}", e.ToString()));
            }
        }

        public bool DoCredentialsExist()
        {
            try
            {
                var accounts = AccountStore.Create().FindAccountsForService(CredentialViewModel.MailBoxUserAddress);
                return accounts.Any();
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("EmailCredentialsData DoCredentialsExist Error:" + e.ToString());
                
                return false;
            }
        }

        public void SaveCredentials(string userName, string password)
        {
            try
            {
                // A blank or null user name or password is ignored without saving anything. Any
                // store failure is also swallowed, and unlike the other members it is not logged.
                if (!string.IsNullOrWhiteSpace(userName) &&
                    !string.IsNullOrWhiteSpace(password))
                {
                    var account = new Account
                    {
                        Username = userName
                    };

                    account.Properties.Add("Password", password);
                    AccountStore.Create().Save(account, userName);
                }
            }
            catch (Exception)
            {

            }
        }

        #endregion
    }
}
