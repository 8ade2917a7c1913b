/*
 * Exposes Android telephony and connectivity facts, such as operator name, SIM country, MCC, MNC,
 * data state and network state, and starts dialing or SMS sending through platform services. Both
 * manager properties fetch the system service on every access, and the other members read through
 * them, so no state is kept between calls.
 */
using System;
using Android.Content;
using Android.Net;
using Android.Telephony;
using Elronia.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.PhoneService_Droid))]
namespace Elronia.Droid.DependencyServices
{
    public class PhoneService_Droid : IPhoneService
    {
        /// <summary>
        /// This is resolved anew on each read, and the as cast yields null instead of throwing if
        /// the service is not a TelephonyManager.
        /// </summary>
        public static TelephonyManager Manager =>
            Android.App.Application.Context.GetSystemService(Context.TelephonyService) as
                TelephonyManager;

        public static ConnectivityManager ConnectivityManager =>
            Android.App.Application.Context.GetSystemService(Context.ConnectivityService) as
                ConnectivityManager;

        public string CellularProvider => Manager.NetworkOperatorName;
        public string ICC => Manager.SimCountryIso;

        public string MCC
        {
            get
            {
                try
                {
                    // NetworkOperator holds the MCC followed by the MNC, so "310260" gives "310";
                    // a null value or one shorter than three characters throws and falls through
                    // to "000".
                    return Manager.NetworkOperator.Substring(0, 3);
                }
                catch (Exception)
                {
                    return "000";
                }
            }
        }

        public string MNC
        {
            get
            {
                try
                {
                    // This takes every digit after the MCC, so a three-digit MNC is kept whole,
                    // as in "310260" giving "260".
                    return Manager.NetworkOperator.Substring(3);
                }
                catch (Exception)
                {
                    // This is reached when NetworkOperator is null or shorter than three
                    // characters.
                    return "00";
                }
            }
        }

        public bool? IsCellularDataEnabled
        {
            get
            {
                var cellularInfo = ConnectivityManager.GetNetworkInfo(ConnectivityType.Mobile);
                // This is true only when mobile network info exists and reports connected, so the
                // getter never yields null.
                return cellularInfo != null && cellularInfo.IsConnected;
            }
        }

        public bool? IsCellularDataRoamingEnabled => null;

        public bool? IsNetworkAvailable
        {
            get
            {
                var networkInfo = ConnectivityManager.ActiveNetworkInfo;
                return networkInfo != null && networkInfo.IsConnected;
            }
        }

        public bool CanSendSMS => global::Android.Telephony.SmsManager.Default != null;

        public void DialNumber(string number)
        {
            // ActionDial opens the dialer with the number filled in, and the user still places the
            // call.
            var intent = new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + number));
            // The flag is required because the activity is started from the application context
            // rather than from an Activity.
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }

        public void SendSMS(string to, string body)
        {
            // The null pending intents mean no sent or delivered result comes back to the app.
            Android.Telephony.SmsManager.Default.SendTextMessage(to, null, body, null, null);
        }
    }
}
