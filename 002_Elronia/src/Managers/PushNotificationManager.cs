using System;

namespace Elronia.Managers
{
    /// <summary>
    /// The push state of this device: the provider and its registration id, whether the XMPP
    /// server's push component has taken the registration, and the unread count that the app
    /// icon badge shows.
    /// </summary>
    public class PushNotificationManager
    {
        static PushNotificationManager _instance = new PushNotificationManager();

        public static PushNotificationManager Instance { get { return _instance; } }

        string _registrationId = string.Empty;
        string _providerName = string.Empty;
        int _unreadMessageCount;

        private PushNotificationManager()
        {
        }

        /// <summary>
        /// The push component of the XMPP server that device registrations are sent to.
        /// </summary>
        public string TigasePushComponentJid { get { return "push." + Strings.Instance.ElroniaDomainName; } }

        /// <summary>
        /// The token the provider gave this device. A new token has to be registered again.
        /// </summary>
        public string RegistrationId
        {
            get { return _registrationId; }
            set
            {
                if (_registrationId != value)
                {
                    _registrationId = value ?? string.Empty;
                    DidSuccessfullyRegister = false;
                }
            }
        }

        public string ProviderName { get { return _providerName; } }

        public bool DidSetPushCredentials
        {
            get { return !string.IsNullOrWhiteSpace(_registrationId) && !string.IsNullOrWhiteSpace(_providerName); }
        }

        public bool DidSuccessfullyRegister { get; set; }

        /// <summary>
        /// Unread messages shown on the app icon; never below zero.
        /// </summary>
        public int UnreadMessageCount
        {
            get { return _unreadMessageCount; }
            set { _unreadMessageCount = Math.Max(0, value); }
        }

        public void SetPushProviderName(PushProvider provider)
        {
            string providerName = provider.ToString();
            if (_providerName != providerName)
            {
                _providerName = providerName;
                DidSuccessfullyRegister = false;
            }
        }
    }
}
