/*
 * Calls a JSON-over-HTTP service whose base address is the configured Elronia API URL plus
 * "/EvriRia.svc/", and turns its answers into app model objects. Most methods build a payload
 * object, serialize it with Newtonsoft.Json, send it through CallFunction, and deserialize a
 * result wrapper from the returned text. CallFunction returns the ERROR sentinel instead of
 * throwing, and callers compare against it before parsing. The retrying uploads register a
 * CancellationTokenSource per attempt in ChatManager.Instance.SendFileTasks under the caller's
 * timestamp, so other code can cancel a running upload through that entry. Failures are logged
 * through LogManager and come back as null, an empty string, an empty list or false rather than as
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using EvriRiaAppServer;
using Elronia.Models;
using Elronia.Models.Json;
using Elronia.Models.Json.BingMaps;
using BingMaps = Elronia.Models.Json.BingMaps;
using Elronia.Managers;
using System.Linq;

namespace Elronia
{
	public class ElroniaAPI
	{
		/// <summary>
		/// Sentinel that CallFunction returns in place of a response body when the request throws;
		/// a server body that is exactly this text is treated the same as a failure by every caller
		/// that compares against it.
		/// </summary>
		private const string ERROR = "ERROR";
		public string Error { get { return ERROR; } }
		/// <summary>
		/// Only UploadFileStream uses this field; it assigns a new client inside a using block, so
		/// the instance is disposed when that call ends.
		/// </summary>
		HttpClient _httpClient;
		string _baseAddress;

		public ElroniaAPI()
		{
            // The base address ends with a slash, so a function name is appended directly; for
            // example "Upload" becomes ".../EvriRia.svc/Upload".
            _baseAddress = Strings.Instance.ElroniaApiUrl + "/EvriRia.svc/";
		}

		/// <summary>
		/// Sends a HEAD request and reports false when any exception occurs, which includes the
		/// WebException that HttpWebRequest raises for error status codes. The response is closed
		/// in finally so the connection is released on both paths.
		/// </summary>
		public static async Task<bool> URLExistsAsync (string url)
		{
			bool urlExists = true;

			var request = WebRequest.Create (url);
			request.Timeout = 15000; // 15 second timeout
			request.Method = "HEAD";

			HttpWebResponse response = null;

			try
			{
				var webResponse = await request.GetResponseAsync();
				response = (HttpWebResponse)webResponse;
			}
			catch
			{
				urlExists = false;
			}
			finally
			{
				if (response != null)
					response.Close ();
			}

			return urlExists;
		}

        /// <summary>
        /// Blocking twin of URLExistsAsync: the calling thread waits for the HEAD response, for at
        /// most the 15 second timeout.
        /// </summary>
        public static bool UrlExists(string url)
        {
			bool urlExists = true;

			var request = WebRequest.Create(url);
			request.Timeout = 15000; // 15 second timeout
			request.Method = "HEAD";

			HttpWebResponse response = null;

			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch
			{
				urlExists = false;
			}
			finally
			{
				if (response != null)
					response.Close();
			}

			return urlExists;
		}

    	/// <summary>
    	/// POSTs the JSON text to base address plus function name and returns the body text
    	/// whatever the HTTP status is, because no status check is made. Only an exception produces
    	/// ERROR: a network failure, or a timeout, which HttpClient raises as TaskCanceledException
    	/// once timeoutPerAttemptSeconds passes.
    	/// </summary>
    	public async Task<string> CallFunction(string functionName, string parameters, int timeoutPerAttemptSeconds = 15)
		{
			HttpClient httpClient = null;
			try
			{
				HttpResponseMessage httpResponse;
				// The client is disposed before the body is read below. PostAsync buffers the
				// content by default, so reading it after disposal still works.
				using (httpClient = new HttpClient())
				{
					string url = _baseAddress + functionName;
					httpClient.Timeout = TimeSpan.FromSeconds(timeoutPerAttemptSeconds);
					httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
               		httpResponse = await httpClient.PostAsync(url, new StringContent(parameters, Encoding.UTF8, "application/json"));
				}
				return await httpResponse.Content.ReadAsStringAsync();
			}
			catch (Exception e)
			{
				LogManager.Instance.Log ("ElroniaAPI - CallFunction ERROR: " + e.ToString ());
				if (httpClient != null)
					httpClient.Dispose ();
				return Error;
			}
		}

		/// <summary>
		/// Makes up to maxAttempts tries, each waited on for timeoutPerAttempt seconds, and returns
		/// two URLs (small image first, large image second) on success or an empty list on failure
		/// or cancellation.
		/// </summary>
		public async Task<List<string>> UploadImage(int maxAttempts, int timeoutPerAttempt, string timeStamp, string fileName, string base64String, bool waitAgainOnHttpError = false)
		{
			LogManager.Instance.Log("ELRONIA API - UploadImage called");

			var imageUrls = new List<string>();
			try {
				Task<string> fileMangeResponse = null;
				UploadFile_Result uploadResult = null;
				int numberOfAttempts = 1;
				bool isUploadSuccessful = false;
				bool httpError = false;

				while (numberOfAttempts <= maxAttempts && !isUploadSuccessful) {
					httpError = false;
					var cts = new CancellationTokenSource ();
					// Every path that continues the loop removes this entry before the next
					// attempt adds the same key again. The break paths leave it registered.
					ChatManager.Instance.SendFileTasks.Add(timeStamp, cts);
					var task = Task.Factory.StartNew (() => {
						// The avatar keeps its own name. Any other file is named after the
						// timestamp with its last character replaced by the attempt number, so
						// timestamp "abc123" on attempt 2 gives "abc122". An empty timestamp makes
						// Substring throw.
						string fName = fileName.Equals (Strings.Instance.XmppUserAvatarFileName) ? fileName : timeStamp.Substring(0, timeStamp.Length-1) + numberOfAttempts;
						string fileInfo = JsonConvert.SerializeObject(new FileMange { username = App.User.JidUser, type = (int)AppFileTypes.Image, base64Content = base64String, filename = fName });
						// The worker thread blocks on .Result until the HTTP call ends.
						// fileMangeResponse, httpError, uploadResult and isUploadSuccessful are
						// captured locals shared between this worker and the waiting loop.
						fileMangeResponse = CallFunction ("Upload", "{\"file\":" + fileInfo + "}", timeoutPerAttempt);

						if (fileMangeResponse.Result.Equals (Error)) {
							LogManager.Instance.Log ("ELRONIA API UploadImage - RESULT = 'ERROR'! Setting httpError = true");
							httpError = true;
						} else if (cts.IsCancellationRequested) {
							LogManager.Instance.Log ("ELRONIA API UploadImage - RESULT WAS SUCCESSFUL, BUT THE TOKEN WAS ALREADY CANCELLED!");
							return;
						} else {
							LogManager.Instance.Log ("ELRONIA API UploadImage - RESULT WAS SUCCESSFUL!");
							uploadResult = JsonConvert.DeserializeObject<UploadFile_Result>(fileMangeResponse.Result);
							// Success needs a non-empty path from the server; an empty string
							// leaves the loop retrying.
							isUploadSuccessful = !uploadResult.UploadFileResult.Equals ("");
						}
					}, cts.Token);

			        // Converts seconds to milliseconds (20 gives 20000). The same value is the
			        // pause after an HTTP error.
			        int timeoutMs = timeoutPerAttempt * 1000;
			        if (!Helpers.ShareAPIHelper.WaitForAttempt(task, timeoutMs, cts.Token) ) { // Time out occurred, or process was cancelled by user.
				        LogManager.Instance.Log ("ELRONIA API UploadImage - THE UPLOAD IMAGE TASK TIMED OUT, OR WAS CANCELLED BY THE USER!");
			            // A token that is already cancelled here was cancelled from outside
			            // through SendFileTasks, because this method only cancels it itself on the
			            // next line.
			            if (cts.IsCancellationRequested) {
				            numberOfAttempts = maxAttempts; // Cancelling from within the app itself.  We don't try any more uploads.
				            break;
			            } 
						cts.Cancel (); // Cancelling from within the code due to a time out being exceeded.  We do try again, if attempts aren't exhausted.
						ChatManager.Instance.SendFileTasks.Remove(timeStamp);
			        } else {
				        LogManager.Instance.Log ("ELRONIA API UploadImage - THE UPLOAD IMAGE TASK IS FINISHED. NOW CHECKING TO SEE IF THERE WAS AN HTTP ERROR...");
						if (httpError) {
							LogManager.Instance.Log ("ELRONIA API UploadImage - THERE WAS AN HTTP ERROR!");
							// Pauses only when another attempt remains. With maxAttempts 3,
							// attempt 3 checks 4 <= 3, which is false, so there is no pause after
							// the last failure.
							if (waitAgainOnHttpError && (numberOfAttempts+1 <= maxAttempts)) {
								await Task.Delay (timeoutMs);
							}
							// Checked after the pause so that a cancellation made during the wait
							// stops further attempts.
							if (cts.IsCancellationRequested) {
								numberOfAttempts = maxAttempts; // Cancelling from within the app itself.  We don't try any more uploads.
								break;
							}
						}
						ChatManager.Instance.SendFileTasks.Remove(timeStamp);
			        }
					numberOfAttempts++;
				}
				// Both URLs are prefixed with ElroniaApiUrl. A result of "f/SmallImage1.jpg"
				// yields ".../f/SmallImage1.jpg" and ".../f/Image1.jpg"; Replace changes every
				// occurrence of the text.
				if (isUploadSuccessful) {
					imageUrls.Add (Strings.Instance.ElroniaApiUrl + "/" + uploadResult.UploadFileResult); // Add the small version of the resulting image (always index 0)
					imageUrls.Add (Strings.Instance.ElroniaApiUrl + "/" + uploadResult.UploadFileResult.Replace ("SmallImage", "Image")); // Add the bigger version of the image (always index 1)
				}
			} catch(Exception e) {
                LogManager.Instance.Log("ElroniaAPI - UploadImage (overload 1) ERROR: " + e.Message);
			}

			return imageUrls;
		}

		/// <summary>
		/// Makes one attempt with no retry and no cancellation registration, and returns only the
		/// large-image URL, or an empty string on any failure.
		/// </summary>
		public async Task<string> UploadSingleImage(int timeout, string fileName, string base64Content)
		{
			string imageUrl = string.Empty;
			try {
				EvriRiaAppServer.FileMange fileInfo = new EvriRiaAppServer.FileMange {
					username = App.User.JidUser,
					type = (int)AppFileTypes.Image,
					base64Content = base64Content,
					filename = fileName
				};
				string payload = JsonConvert.SerializeObject(fileInfo);
				string response = await CallFunction("Upload", "{\"file\":" + payload + "}", timeout);

				if (response == Error) {
					Managers.LogManager.Instance.Log("ElroniaAPI - UploadSingleImage ERROR [1]: Upload call failed");
					return imageUrl;
				}

                UploadFile_Result result = JsonConvert.DeserializeObject<UploadFile_Result>(response);

				// Guards against a body that deserializes to null and against an empty path,
				// either of which would otherwise produce a URL with nothing after the slash.
				if (result == null || string.IsNullOrWhiteSpace(result.UploadFileResult)) {
					Managers.LogManager.Instance.Log("ElroniaAPI - UploadSingleImage ERROR [2]: Upload failed");
					return imageUrl;
				}

				imageUrl = Strings.Instance.ElroniaApiUrl + "/" + result.UploadFileResult.Replace("SmallImage", "Image");
			} catch (Exception e) {
				Managers.LogManager.Instance.Log("ElroniaAPI - UploadSingleImage ERROR [3]: " + e.ToString());
			}

			return imageUrl;
		}

		/// <summary>
		/// Retries like UploadImage but for non-image files. Each attempt waits 60, 90 or 120
		/// seconds from waitPeriods, while timeoutPerAttempt still sets the HTTP client timeout
		/// inside CallFunction. Returns the file URL, or an empty string.
		/// </summary>
		public async Task<string> UploadFile2(int maxAttempts, int timeoutPerAttempt, string timeStamp, string fileName, ChatFileType fileType, string base64FileString = null, bool waitAgainOnHttpError = false)
		{
            // Keeps the text before the first dot and adds a placeholder underscore, so
            // "report.v2.pdf" becomes "report_". Each attempt later replaces the underscore with
            // its attempt number.
            fileName = fileName.Split('.')[0] + "_";
			// Empty or whitespace content returns before any network call or SendFileTasks
			// registration.
			if (string.IsNullOrWhiteSpace(base64FileString))
				return string.Empty;
			string fileUrl = string.Empty;
			int[] waitPeriods = new int[]{ 60, 90, 120 };
			// Caps attempts at the number of wait periods, so 5 becomes 3. This keeps the
			// waitPeriods index valid; a value of 0 or less skips the loop and returns an empty
			// string.
			if (maxAttempts > waitPeriods.Length)
				maxAttempts = waitPeriods.Length;

			try {
				int type = -1;
				// Only these document, archive and video types are accepted; Image, Audio and any
				// other value fall to the default and return an empty URL.
				switch (fileType) {
					case ChatFileType.Txt: type = (int)AppFileTypes.Txt; break;
					case ChatFileType.Doc: type = (int)AppFileTypes.Doc; break;
					case ChatFileType.Docx: type = (int)AppFileTypes.Docx; break;
					case ChatFileType.PDF: type = (int)AppFileTypes.PDF; break;
					case ChatFileType.Xls: type = (int)AppFileTypes.Xls; break;
					case ChatFileType.Xlsx: type = (int)AppFileTypes.Xlsx; break;
					case ChatFileType.PPT: type = (int)AppFileTypes.PPT; break;
					case ChatFileType.Rar: type = (int)AppFileTypes.Rar; break;
					case ChatFileType.Zip: type = (int)AppFileTypes.Zip; break;
					case ChatFileType.Video: type = (int)AppFileTypes.Video; break;

					default: {
						LogManager.Instance.Log("ElroniaAPI - UploadFile2 WARNING: Attempted to upload an unsupported file type: " + fileType.ToString());
						return fileUrl;
					}
				}
				Task<string> fileMangeResponse = null;
				UploadFile_Result uploadResult = null;
				int numberOfAttempts = 1;
				bool isUploadSuccessful = false;
				bool httpError = false;

				while (numberOfAttempts <= maxAttempts && !isUploadSuccessful) {
					httpError = false;
					var cts = new CancellationTokenSource ();
					ChatManager.Instance.SendFileTasks.Add(timeStamp, cts);
					var task = Task.Factory.StartNew (() => {
						// fileName is the outer variable and changes cumulatively. Its last
						// character is replaced each time, so "report_" becomes "report1" on
						// attempt 1 and then "report2".
						fileName = fileName.Substring (0, fileName.Length - 1) + numberOfAttempts;
						string fileInfo = JsonConvert.SerializeObject(new FileMange { username = App.User.JidUser, type = type, base64Content = base64FileString, filename = fileName });
						fileMangeResponse = CallFunction ("Upload", "{\"file\":" + fileInfo + "}", timeoutPerAttempt);

						if (fileMangeResponse.Result.Equals (Error)) {
							httpError = true;
						} else if (!cts.IsCancellationRequested) {
							uploadResult = JsonConvert.DeserializeObject<UploadFile_Result>(fileMangeResponse.Result);
							isUploadSuccessful = !uploadResult.UploadFileResult.Equals ("");
						}
					}, cts.Token);

					// The wait depends on the attempt number: attempt 2 reads waitPeriods[1],
					// which is 90 and gives 90000 ms.
					int timeoutMs = waitPeriods[numberOfAttempts-1] * 1000;
			        if (!Helpers.ShareAPIHelper.WaitForAttempt(task, timeoutMs, cts.Token) ) { // Time out occurred, or process was cancelled by user.
			            if (cts.IsCancellationRequested) {
				            numberOfAttempts = maxAttempts; // Cancelling from within the app itself.  We don't try any more uploads.
				            break;
			            } 
						cts.Cancel (); // Cancelling from within the code due to a time out being exceeded.  We do try again, if attempts aren't exhausted.
						ChatManager.Instance.SendFileTasks.Remove(timeStamp);
			        } else {
						if (httpError) {
							// Applies the same rule as UploadImage: no pause after the final
							// attempt, and the pause length is this attempt's wait period.
							if (waitAgainOnHttpError && (numberOfAttempts+1 <= maxAttempts)) {
								await Task.Delay (timeoutMs);
							}
							if (cts.IsCancellationRequested) {
								numberOfAttempts = maxAttempts; // Cancelling from within the app itself.  We don't try any more uploads.
								break;
							}
						}
						ChatManager.Instance.SendFileTasks.Remove(timeStamp);
			        }
					numberOfAttempts++;
				}
				if (isUploadSuccessful) {
					// Unlike UploadImage, the returned path is used as is, with no
					// SmallImage/Image rewriting.
					fileUrl = String.Format ("{0}/{1}", Strings.Instance.ElroniaApiUrl, uploadResult.UploadFileResult);
				}
			} catch(Exception e) {
                LogManager.Instance.Log("ElroniaAPI - UploadFile2 (overload 1) ERROR: " + e.Message);
			}
			return fileUrl;
		}

        /// <summary>
        /// Streams the file from disk as the request body with a Basic authorization header,
        /// instead of sending Base64 inside JSON. Returns the parsed result, or null for an
        /// unsupported type, a non-success status or an exception.
        /// </summary>
        public async Task<UploadFileStreamResult> UploadFileStream(string filePath, ChatFileType type, int timeoutSeconds)
        {
            UploadFileStreamResult result = null;
			try {
	            int fileType = -1;
	            string contentType = string.Empty;
	            switch (type) {
				    case ChatFileType.Image: {
						fileType = (int)AppFileTypes.Image;
						// Only png, gif, jpg and jpeg images get a specific content type. Any other
						// image extension gets the generic "image/*".
						switch (Path.GetExtension(filePath).ToLower()) {
					        case ".png": contentType = "image/png"; break;
		                    case ".gif": contentType = "image/gif"; break;
		                    case ".jpg":
		                    case ".jpeg": contentType = "image/jpeg"; break;
		                    default: contentType = "image/*"; break;
						}
						break;
				    }
				    case ChatFileType.Audio: fileType = (int)AppFileTypes.Audio; contentType = "audio/mpeg"; break;
				    case ChatFileType.Txt: fileType = (int)AppFileTypes.Txt; contentType = "text/plain"; break;
				    case ChatFileType.Rar: fileType = (int)AppFileTypes.Rar; contentType = "application/x-rar-compressed"; break;
				    case ChatFileType.Doc: fileType = (int)AppFileTypes.Doc; contentType = "application/msword"; break;
				    case ChatFileType.Xls: fileType = (int)AppFileTypes.Xls; contentType = "application/vnd.ms-excel"; break;
				    case ChatFileType.PPT: fileType = (int)AppFileTypes.PPT; contentType = "application/vnd.ms-powerpoint"; break;
				    case ChatFileType.Docx: fileType = (int)AppFileTypes.Docx; contentType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document"; break;
				    case ChatFileType.Zip: fileType = (int)AppFileTypes.Zip; contentType = "application/zip"; break;
				    case ChatFileType.Xlsx: fileType = (int)AppFileTypes.Xlsx; contentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"; break;
				    case ChatFileType.PDF: fileType = (int)AppFileTypes.PDF; contentType = "application/pdf"; break;
	                case ChatFileType.Video: fileType = (int)AppFileTypes.Video; contentType = "video/mp4"; break;
	                default: {
	                    LogManager.Instance.Log("ElroniaAPI - UploadFileStream WARNING: Attempted to upload an unsupported file type: " + fileType.ToString());
	                    return null;
	                }
	            }

				// Filename with extension (no path):
				string fileName = Path.GetFileName(filePath);

				// Create authentication header:
				string password = App.User.GetDecryptedPassword(Strings.Instance.ElroNiaPasswordDesKey);
				// Joins four parts with colons: user, domain, decrypted password and API key. The
				// result is UTF-8 encoded to Base64 for the Basic scheme, so a colon inside any
				// part changes how the parts split.
				string authenticationString = string.Format("{0}:{1}:{2}:{3}", App.User.JidUser, Strings.Instance.ElroniaDomainName, password, Strings.Instance.ElroNiaApiKey);
				string authenticationHeader = Convert.ToBase64String(Encoding.UTF8.GetBytes(authenticationString));
				string url = string.Format("{0}{1}?filename={2}", _baseAddress, "UploadFileStream", System.Web.HttpUtility.UrlEncode(fileName));

				HttpResponseMessage httpResponse = null;

				using (_httpClient = new HttpClient()) {
					_httpClient.Timeout = TimeSpan.FromSeconds (timeoutSeconds);
					// The Accept header carries the file's content type rather than JSON; the
					// StreamContent itself gets no Content-Type header here.
					_httpClient.DefaultRequestHeaders.Accept.Add (new MediaTypeWithQualityHeaderValue (contentType));
					_httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Basic", authenticationHeader);

					// FileMode.Open throws when the file is missing; the catch logs it and the
					// method returns null. The stream is read in buffers of 100000 bytes.
					using (var stream = new FileStream(filePath, FileMode.Open)) {
						httpResponse = await _httpClient.PostAsync(url, new StreamContent(stream, 100000));
					}
				}

				// A non-success status returns null without a log entry. A parsed result whose
				// code is not 1 is only logged and is still returned, so callers must check code
				// themselves.
				if (httpResponse != null && httpResponse.IsSuccessStatusCode) {
					result = JsonConvert.DeserializeObject<UploadFileStreamResult>(await httpResponse.Content.ReadAsStringAsync());
					if (result.code != 1)
						LogManager.Instance.Log("ElroniaAPI - UploadFileStream ERROR: code: " + result.code.ToString() + ", msg: " + result.msg);
				}
			} catch(Exception e) {
                LogManager.Instance.Log("ElroniaAPI - UploadFileStream ERROR: " + e.ToString());
			}
            return result;
        }

		/// <summary>
		/// Asks the server for a static road map image URL centred on the given coordinates;
		/// returns an empty string on failure.
		/// </summary>
		public async Task<string> GetBingMapsImage(int width, int height, double latitude, double longitude, int zoomLevel, bool showCenterPin)
		{
			string mapImageUrl = string.Empty;
			try {
				var jsonContent = new { data = new BingMapsInfo {
					apikey = Strings.Instance.ElroNiaApiKey,
					phone = App.User.JidUser,
					width = width,
					height = height,
					lat = latitude,
					lon = longitude,
					zoom = zoomLevel,
					format = "jpeg",
					metadata = (int)AppBingMapsMetaDataResponseTypes.Standard,
					maplayer = "Basemap,Buildings",
					maptype = "Road"
				} };
				// The optional pushpin uses the same coordinates as the map centre, so it marks
				// the middle of the image.
				if (showCenterPin) {
					jsonContent.data.pushpin = new List<BingMapsPushPin>(new BingMapsPushPin[] { 
						new BingMapsPushPin { lat = latitude, lon = longitude, style = (int)AppBingMapsPushPins.ActivistsRedFlag } 
					});
				}

				string response = await CallFunction (
					"GetBingMapsImage", 
					JsonConvert.SerializeObject (jsonContent), 
					timeoutPerAttemptSeconds: 15);
				if (response == Error) {
					LogManager.Instance.Log ("ElroniaAPI - GetBingMapsImage - Error occurred: " + response);
					return mapImageUrl;
				}
				var parsedResult = JsonConvert.DeserializeObject<BingMaps.Result>(response);
				// A response without GetBingMapsImageResult throws NullReferenceException here;
				// the catch logs it and returns the empty URL.
				mapImageUrl = parsedResult.GetBingMapsImageResult.mapurl;
			} catch(Exception e) {
				LogManager.Instance.Log ("ElroniaAPI - GetBingMapsImage ERROR: " + e.ToString());
			}
			return mapImageUrl;
		}

		/// <summary>
		/// Returns true only when the server's result code equals the Success response type; any
		/// other code, the ERROR sentinel or an exception gives false.
		/// </summary>
		public async Task<bool> SendFeedback(string message, string data)
		{
			bool success = false;
			try {
				var jsonContent = new { feedback = new Feedback {
					apikey = Strings.Instance.ElroNiaApiKey,
					phone = App.User.JidUser,
					message = message,
					data = data
				} };

				string response = await CallFunction (
					"SendFeedback", 
					JsonConvert.SerializeObject (jsonContent), 
					timeoutPerAttemptSeconds: 15);
				if (response == Error) {
					LogManager.Instance.Log ("ElroniaAPI - SendFeedback - Error occurred: " + response);
					return success;
				}
				var result = JsonConvert.DeserializeObject<FeedbackResponse>(response).SendFeedbackResult;

				success = (result.code == (int)AppSendFeedbackResponseTypes.Success);
			} catch (Exception e) {
                LogManager.Instance.Log("ElroniaAPI - SendFeedback ERROR: " + e.ToString());
			}

			return success;
		}

		public async Task<bool> AddContacts(List<string> contactPhoneNumbers)
		{
			bool success = false;

			try {
				StringBuilder phoneList = new StringBuilder ();
				// Joins numbers with "|", so ["111","222","333"] becomes "111|222|333". An empty
				// list sends an empty phonelist and still calls the server.
				foreach (string phoneNum in contactPhoneNumbers) {
					if (phoneList.Length == 0)
						phoneList.Append (phoneNum);
					else
						phoneList.Append ("|").Append (phoneNum);
				}
				UserList list = new UserList { myphone = App.User.JidUser, phonelist = phoneList.ToString() };
				string jsonPayload = "{\"user\":" + JsonConvert.SerializeObject(list) + "}";
				string result = await CallFunction ("AddContact", jsonPayload, 15);
				// Success means only that CallFunction did not fail; any other body, including an
				// error reported by the server, counts as true.
				success = (result != ElroniaAPI.ERROR);
			} catch (Exception e) {
				LogManager.Instance.Log ("ElroniaAPI - AddContacts ERROR: " + e.Message);
			}
			return success;
		}

		#region User Methods

		public async Task<Vellaren.Models.Json.GetUserCountryResult> GetUserLocationInfo()
		{
			Vellaren.Models.Json.GetUserCountryResult countryInfo = null;

			try {
                // Parses the response into GetUserCountry_Result, then parses the text produced by
                // that object's ToString into GetUserCountryResult. An ERROR body is not valid
                // JSON, so the first parse throws and the method returns null.
                countryInfo = JsonConvert.DeserializeObject<Vellaren.Models.Json.GetUserCountryResult>(JsonConvert.DeserializeObject<Vellaren.Models.Json.GetUserCountry_Result>(await CallFunction("GetUserCountry", "{\"countryInfo\":{\"apikey\":\"" + Strings.Instance.ElroNiaApiKey + "\"}}", 15)).ToString());
			} catch (Exception e) {
				LogManager.Instance.Log ("ElroniaAPI - GetUserCountry ERROR: " + e.Message);
			}

			return countryInfo;
		}

		#endregion

		#region Friends Methods

		public async Task<FriendsResult> GetMyFriends()
		{
			FriendsResult result = null;

			try {
				// The decrypted account password travels in the JSON body together with phone, API
				// key and domain.
				var parameters = new { data = new PhoneAndApiKey { 
					phone = App.User.JidUser, 
					password = App.User.GetDecryptedPassword (Strings.Instance.ElroNiaPasswordDesKey), 
					apikey = Strings.Instance.ElroNiaApiKey,
					domain = Strings.Instance.ElroniaDomainName
				} };
				string jsonParameters = JsonConvert.SerializeObject (parameters);

				string jsonResult = await CallFunction("GetMyFriends", jsonParameters, 15);

				var parsedResult = new { GetMyFriendsResult = new FriendsResult() };
				// DeserializeAnonymousType uses the template only for its shape. A body without
				// GetMyFriendsResult gives null, and an ERROR body throws, so the method returns
				// null.
				result = JsonConvert.DeserializeAnonymousType (jsonResult, parsedResult).GetMyFriendsResult;
			} catch (Exception e) {
				LogManager.Instance.Log ("ElroniaAPI - GetMyFriends ERROR: " + e.ToString ());
			}

			return result;
		}

		public async Task<AddDeleteFriendResult> AddFriends (string[] phones)
		{
			AddDeleteFriendResult result = null;

			try {
				// AddFriends, DeleteFriends and CheckForElroNiaUsers send this same UserCheck
				// payload and differ only in function name and result property.
				var parameters = new { data = new UserCheck { 
					apikey = Strings.Instance.ElroNiaApiKey,
					domain = Strings.Instance.ElroniaDomainName,
					phone = App.User.JidUser, 
					phones = phones, 
					password = App.User.GetDecryptedPassword (Strings.Instance.ElroNiaPasswordDesKey)
				} };
				string jsonParameters = JsonConvert.SerializeObject (parameters);
				
				string jsonResult = await CallFunction("AddFriends", jsonParameters, 15);

				var parsedResult = new { AddFriendsResult = new AddDeleteFriendResult() };
				result = JsonConvert.DeserializeAnonymousType (jsonResult, parsedResult).AddFriendsResult;
			} catch (Exception e) {
				LogManager.Instance.Log ("ElroniaAPI - AddFriends ERROR: " + e.ToString ());
			}

			return result;
		}

		public async Task<AddDeleteFriendResult> DeleteFriends (string[] phones)
		{
			AddDeleteFriendResult result = null;

			try {
				var parameters = new { data = new UserCheck { 
					apikey = Strings.Instance.ElroNiaApiKey,
					domain = Strings.Instance.ElroniaDomainName,
					phone = App.User.JidUser, 
					phones = phones, 
					password = App.User.GetDecryptedPassword (Strings.Instance.ElroNiaPasswordDesKey)
				} };
				string jsonParameters = JsonConvert.SerializeObject (parameters);
				
				string jsonResult = await CallFunction("DeleteFriends", jsonParameters, 15);

				var parsedResult = new { DeleteFriendsResult = new AddDeleteFriendResult() };
				// The wrapper property name must match the function name plus "Result", or the
				// parsed value is null.
				result = JsonConvert.DeserializeAnonymousType (jsonResult, parsedResult).DeleteFriendsResult;
			} catch (Exception e) {
				LogManager.Instance.Log ("ElroniaAPI - DeleteFriends ERROR: " + e.ToString ());
			}

			return result;
		}

		public async Task<FriendsResult> CheckForElroNiaUsers (string[] phones)
		{
			FriendsResult result = null;

			try {
				var parameters = new { data = new UserCheck { 
					apikey = Strings.Instance.ElroNiaApiKey,
					domain = Strings.Instance.ElroniaDomainName,
					phone = App.User.JidUser, 
					phones = phones,
					password = App.User.GetDecryptedPassword (Strings.Instance.ElroNiaPasswordDesKey)
				} };
				string jsonParameters = JsonConvert.SerializeObject (parameters);
				
				string jsonResult = await CallFunction("CheckForElroNiaUsers", jsonParameters, 15);

				var parsedResult = new { CheckForElroNiaUsersResult = new FriendsResult() };
				// Returns the FriendsResult under CheckForElroNiaUsersResult, or null when the
				// call or the parse fails.
				result = JsonConvert.DeserializeAnonymousType (jsonResult, parsedResult).CheckForElroNiaUsersResult;
			} catch (Exception e) {
                LogManager.Instance.Log("ElroniaAPI - CheckForElroNiaUsers ERROR: " + e.ToString());
			}

			return result;
		}

		#endregion

		#region Chat Methods

		public async Task<DeleteChatMessageResult> DeleteChatMessage (ChatMessage chatMessage)
		{
			DeleteChatMessageResult result = null;

			try {
				var chatImage = string.Empty;
				// A negative ChatImageId means no attachment, and chatfileurl stays empty. Image
				// messages look the id up among images and every other subject among files, so one
				// id field serves both tables.
				if (chatMessage.ChatImageId >= 0) {
					if (chatMessage.Subject == Strings.Instance.XmppSubjectImage) {
						ChatImage imageModel = App.ElroniaDB.GetChatImageById (chatMessage.ChatImageId);
						if (imageModel != null)
							chatImage = imageModel.ImageUrl;
					} else {
						ChatFile fileModel = App.ElroniaDB.GetChatFileById (chatMessage.ChatImageId);
						if (fileModel != null)
							chatImage = fileModel.FileUrl;
					}
				}
				string messageBody = chatMessage.Message;
				// Image message bodies hold a full URL, so the ElroniaApiUrl2 prefix is removed
				// to send the relative path.
				if (chatMessage.MessageType == ChatFileType.Image)
					messageBody = chatMessage.Message.Replace (Strings.Instance.ElroniaApiUrl2, string.Empty);

				var parameters = new { data = new DeleteChatMessageInfo {
					apikey = Strings.Instance.ElroNiaApiKey,
					phone = App.User.JidUser, 
					domain = Strings.Instance.ElroniaDomainName,
					recipientjid = chatMessage.ToJidBare,
					chatmessagetype = chatMessage.Subject,
					chatmessageid = chatMessage.XmppMessageId,
					chatfileurl = chatImage,
					messagebody = messageBody,
					password = App.User.GetDecryptedPassword (Strings.Instance.ElroNiaPasswordDesKey)
				} };
				string jsonParameters = JsonConvert.SerializeObject (parameters);
				
				string jsonResult = await CallFunction("DeleteChatMessage", jsonParameters, 15);

				var parsedResult = new { DeleteChatMessageResult = new DeleteChatMessageResult() };
				// An ERROR body or a body without DeleteChatMessageResult leaves result null,
				// which the caller receives.
				result = JsonConvert.DeserializeAnonymousType (jsonResult, parsedResult).DeleteChatMessageResult;
			} catch (Exception e) {
				LogManager.Instance.Log ("ElroniaAPI - DeleteChatMessage ERROR: " + e.ToString ());
			}

			return result;
		}

		#endregion
	}
}
