/*
 * Treats the current user as verified when a non-blank password is stored. On request it asks on
 * the UI thread whether to verify, and pushes the PIN-code page for the user's country code and
 * JID when Verify is picked; every failure is swallowed.
 */
using System;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.Helpers
{
    public class VerificationHelper
    {
        /// <summary>
        /// Any exception while reading App.User, such as there being no user yet, gives false.
        /// </summary>
        public bool IsVerified
        {
            get
            {
                try
                {
                    return !string.IsNullOrWhiteSpace(App.User.Password);
                }
                catch (Exception)
                {
                }

                return false;
            }
        }

        public void DisplayVerificationAlert()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // The sheet has an empty title, Cancel as the cancel button, no destructive
                    // button and Verify as its only option.
                    var action = await Application.Current.MainPage.DisplayActionSheet("", AppResources.Cancel, null, AppResources.Verify);
                    if (action.Equals(AppResources.Verify))
                    {
                        GoToVerificationPage();
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        async void GoToVerificationPage()
        {
            try
            {
                await Application.Current.MainPage.Navigation.PushAsync(new Views.VerifyPinCodePage(App.User.CountryCode, App.User.JidUser));
            }
            catch (Exception)
            {
            }
        }
    }
}
