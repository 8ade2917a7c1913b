/*
 * Lists the push notification providers and the verification state of a spread email address.
 */
namespace Elronia.Managers
{
    public enum PushProvider
    {
        APNS,
        BAIDU,
        FCM,
        GCM,
        JPUSH,
        WNS
    }

    public enum SpreadEmailStatus
    {
        /// <summary>
        /// -1 means no address is set; 0 and 1 give its verification state.
        /// </summary>
        NoEmailSet = -1,
        NotVerified = 0,
        Verified = 1
    }
}
