/*
 * Shows an OAuth 2.0 authorization page in a web view. When the web view lands on the redirect
 * address carrying a code, it exchanges that code at the token endpoint for an access token.
 * CreateLayout builds the web view and hooks its navigation events. WebViewNavigated performs the
 * exchange and passes the token, together with a new empty mailbox user and folder, to the
 * platform email service's TestEmailsViaFolder.
 */
using System;
using Elronia.Interfaces.EmailInterfaces;
using Elronia.Models.EmailModels;
using Xamarin.Forms;

namespace Elronia.Views.EmailViews
{
	public partial class OAthEmailPage : ContentPage
	{
		Elronia.CustomRenderers.ExtendedWebView extendedWebView;
		public OAthEmailPage()
		{
			try
			{
				InitializeComponent();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine(ex.Message);
			}
		}

		void CreateLayout()
		{
			extendedWebView = new Elronia.CustomRenderers.ExtendedWebView()
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				WidthRequest = 500,
				HeightRequest = 500,
				ZoomToFit = true
			};

			var languageHTML = Elronia.Helpers.Settings.LanguageSetting;
			extendedWebView.Source = new UrlWebViewSource { Url = "https://login.microsoftonline.com/common/oauth2/v2.0/authorize?client_id=YOUR_CLIENT_ID&redirect_uri=https://www.baidu.com/&response_type=code&scope=openid+Mail.Read" };
			extendedWebView.Navigating += WebViewNavigating;
			extendedWebView.Navigated += WebViewNavigated;

			ContentView contentView = new ContentView
			{
				Content = extendedWebView
			};
			// On iOS the navigation bar padding from App is applied; other platforms get none.
			contentView.Padding = Device.RuntimePlatform == Device.iOS ? Elronia.App.iOSNavPagePadding : 0;
			this.Content = contentView;
		}

		public void WebViewNavigating(object sender, WebNavigatingEventArgs e)
		{
		}

		public async void WebViewNavigated(object sender, WebNavigatedEventArgs e)
		{
			// Only a navigation to the redirect address with a code parameter starts the exchange;
			// every other page is ignored.
			if (e.Url.IndexOf("https://www.baidu.com/?code=") >= 0)
			{
				// 28 is the length of the redirect prefix checked above, so the cut starts right
				// after "code="; everything from the first '&' on is then dropped, so
				// "?code=abc&state=x" yields "abc".
				string code = e.Url.Substring(28, e.Url.Length - 28);
				int ampIndex = code.IndexOf('&');
				if (ampIndex >= 0)
					code = code.Substring(0, ampIndex);
				var http = new System.Net.Http.HttpClient();
				var url = "https://login.microsoftonline.com/common/oauth2/v2.0/token";
				// Standard authorization-code grant form; its redirect_uri has to match the one
				// sent in the authorization request.
				var formContent = new System.Net.Http.FormUrlEncodedContent(new[]
   				{
                    new System.Collections.Generic.KeyValuePair<string, string>("grant_type", "authorization_code"),
                    new System.Collections.Generic.KeyValuePair<string, string>("code", code),
                    new System.Collections.Generic.KeyValuePair<string, string>("redirect_uri", "https://www.baidu.com/"),
                    new System.Collections.Generic.KeyValuePair<string, string>("client_id", "YOUR_CLIENT_ID"),
                    new System.Collections.Generic.KeyValuePair<string, string>("client_secret", "YOUR_CLIENT_SECRET")
   				});
				try
				{
				var response = await http.PostAsync(url, formContent);
				var result = await response.Content.ReadAsStringAsync();
				// The body is parsed before the status is checked, so a non-JSON body throws and
				// ends in the catch below; a failed status or a missing access_token is written to
				// debug output and stops here.
				Newtonsoft.Json.Linq.JObject outer = Newtonsoft.Json.Linq.JObject.Parse(result);
				var accessToken = (string)outer["access_token"];
				if (!response.IsSuccessStatusCode || string.IsNullOrEmpty(accessToken))
				{
					System.Diagnostics.Debug.WriteLine(result);
					return;
				}
				var tokenType = (string)outer["token_type"];
				var expiresIn = (string)outer["expires_in"];
				var scope = (string)outer["scope"];
				var idToken = (string)outer["id_token"];

				var mailBoxUser = new MailBoxUser();
				var folder = new EmailFolder();
				// The token goes to the platform implementation of IGetEmailMessage, resolved
				// through DependencyService.
				DependencyService.Get<IGetEmailMessage>().TestEmailsViaFolder(mailBoxUser, accessToken, folder);
				}
				catch (Exception ex)
				{
					System.Diagnostics.Debug.WriteLine(ex.Message);
				}
			}
		}

		public bool IsBase64Formatted(string input)
		{
			try
			{
				Convert.FromBase64String(input); // If fails it is not a Base64 formatted string.
				return true; // If worked, it's a Base64 string
			}
			catch (Exception) { return false; }
		}
	}
}
