using System;
using System.Globalization;
using System.Threading;
using Elronia.Interfaces;
using Elronia.Resx;
using Java.Util;

[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.Localize_Droid))]
namespace Elronia.Droid.DependencyServices
{
	public class Localize_Droid : ILocalize
	{
		public void SetLocale(CultureInfo ci)
		{
			System.Threading.Thread.CurrentThread.CurrentCulture = ci;
			System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
		}

		public CultureInfo GetCurrentCultureInfo()
		{
			var netLanguage = "en";
			var androidLocale = Java.Util.Locale.Default; 
			// Java's locale string uses an underscore, as in "en_US", while .NET expects "en-US",
			// so it is rewritten before the lookup.
			netLanguage = AndroidToDotnetLanguage(androidLocale.ToString().Replace("_", "-"));

			CultureInfo ci = null;
			try
			{
				ci = new CultureInfo(netLanguage);
			}
			catch (CultureNotFoundException)
			{
				// The full tag is unknown to .NET, so only the language part is tried, and "en" is
				// the last resort; this method never returns null.
				try
				{
					var platCulture = new PlatformCulture(netLanguage);
					ci = new CultureInfo(ToDotnetFallbackLanguage(platCulture));
				}
				catch (CultureNotFoundException)
				{
					ci = new CultureInfo("en");
				}
			}

			return ci;
		}

		//
		// Android uses non-standard language codes for three languages.
		// See: https://developer.android.com/reference/java/util/Locale.html
		//           
		private string AndroidToDotnetLanguage(string androidLanguage)
		{
			// Anything not listed below passes through unchanged.
			var netLanguage = androidLanguage;
			//ms-BN or ms-MY or ms-SG -> ms
			//in-ID -> id
			//gsw-CH -> de-CH
			switch (androidLanguage)
			{
				case "ms-BN":
				case "ms-MY":
				case "ms-SG":
					netLanguage = "ms";
					break;
				case "in-ID":
					netLanguage = "id-ID";
					break;
				case "gsw-CH":
					netLanguage = "de-CH";
					break;
			}
			return netLanguage;
		}

		private string ToDotnetFallbackLanguage(PlatformCulture platCulture)
		{
			var netLanguage = platCulture.LanguageCode;
			//gsw -> de-CH
			if (platCulture.LanguageCode == "gsw")
			{
				netLanguage = "de-CH";
			}

			return netLanguage;
		}

		#region Country Code

		/// <summary>
		/// Reads the CDMA home operator through reflection on android.os.SystemProperties and maps
		/// the first three digits, the mobile country code, to a two-letter country. It returns
		/// null for an unlisted code or when the reflected call fails.
		/// </summary>
		private string getCDMACountryIso()
		{
			try
			{
				Java.Lang.String homeOperator = new Java.Lang.String();

				Java.Lang.Class SystemProperties = Java.Lang.Class.ForName("android.os.SystemProperties");
				Java.Lang.Reflect.Method method = SystemProperties.GetMethod("get", new Java.Lang.Class[] { homeOperator.Class });
				var invoke = method.Invoke(SystemProperties, "ro.cdma.home.operator.numeric");

				// A value shorter than three characters makes Substring throw; that exception is
				// caught below.
				var ROOperatorMCCMNC = Java.Lang.Integer.ParseInt(((Java.Lang.String)invoke).Substring(0, 3));
				switch (ROOperatorMCCMNC)
				{
					case 204: // Netherlands (Kingdom of the)
						return "NL";
					case 232: // Austria
						return "AT";
					case 247: // Latvia (Republic of)
						return "LV";
					case 255: // Ukraine
						return "UA";
					case 283: // Armenia (Republic of)
						return "AM";
					case 262: // Germany (Federal Republic of)
						return "DE";
					case 310: // United States of America (USA)
						return "US";
					case 311: // United States of America (USA)
						return "US";
					case 312: // United States of America (USA)
						return "US";
					case 316: // United States of America (USA)
						return "US";
					case 330: // Puerto Rico (Commonwealth of)
						return "PR";
					case 414: // Myanmar (Union of)
						return "MM";
					case 434: // Uzbekistan (Republic of)
						return "UZ";
					case 450: // Korea (Republic of)
						return "KR";
					case 454: // Hong Kong, China
						return "HK";
					case 455: // Macao, China
						return "MO";
					case 460: // China (People's Republic of)
						return "CN";
					case 619: // Sierra Leone
						return "SL";
					case 634: // Sudan (Republic of the)
						return "SD";
				}
			}
			catch (Java.Lang.ClassNotFoundException)
			{
			}
			catch (Java.Lang.NoSuchMethodException)
			{
			}
			catch (Java.Lang.IllegalAccessException)
			{
			}
			catch (Java.Lang.Reflect.InvocationTargetException)
			{
			}
			catch (Java.Lang.NullPointerException)
			{
			}
			catch (Java.Lang.IndexOutOfBoundsException)
			{
			}
			catch (Java.Lang.NumberFormatException)
			{
			}
			return null;
		}

		/// <summary>
		/// Tries the SIM country, then the CDMA operator or the network country, then the device
		/// locale. Every result is upper case and two letters long, or null when no source gives
		/// one.
		/// </summary>
		public string GetCountryCode()
		{
			string res;
			var telephonyManager = (Android.Telephony.TelephonyManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.TelephonyService);

			if (telephonyManager != null)
			{
				// ToUpper runs before the null check, so a null SimCountryIso throws here rather
				// than falling through.
				res = telephonyManager.SimCountryIso.ToUpper();
				if (res != null && res.Length == 2)
				{
					return res;
				}

				if (telephonyManager.PhoneType == Android.Telephony.PhoneType.Cdma)
				{
					res = getCDMACountryIso();
				}
				else
				{
					res = telephonyManager.NetworkCountryIso.ToUpper();
				}

				if (res != null && res.Length == 2)
				{
					return res;
				}
			}

			// On API 24 and later the locale list replaces the single Locale property, and its
			// first entry is the preferred one.
			if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N)
			{
				res = Android.App.Application.Context.Resources.Configuration.Locales.Get(0).Country;
			}
			else
			{
				res = Android.App.Application.Context.Resources.Configuration.Locale.Country;
			}

			if (res != null && res.Length == 2)
			{
				return res.ToUpper();
			}

			return null;
		}

		#endregion
	}

}
