/*
 * Uploads a base64 image to the service's Upload endpoint with a bounded number of retries, and
 * posts share messages to a second service. UploadImage starts each attempt as its own task, then
 * blocks in WaitForAttempt for that attempt's wait period. The attempt writes its outcome into
 * locals captured by the lambda (httpError, uploadResult, isUploadSuccessful), and the loop reads
 * them after the wait. A timed-out attempt has its token cancelled so that a late reply is not
 * parsed. Both public methods swallow all exceptions and return an empty list or an empty string
 * instead.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elronia.Models.Json;

namespace Elronia.Helpers
{
    public class ShareAPIHelper
    {
        public static readonly string SHARE_API_KEY = "YOUR_SHARE_API_KEY";
        /// <summary>
        /// The base addresses are static and writable, so each call builds its endpoints from
        /// whatever values they hold at that moment.
        /// </summary>
        public static string BASE_ELRONIA_API_URL = "http://service.example";
        public static string BASE_SHARE_API_URL = "http://shareapi.example";
        /// <summary>
        /// On success it returns two URLs: the returned path, and the same path with "SmallImage"
        /// replaced by "Image". It returns an empty list if every attempt fails, if maxAttempts is
        /// zero or less, or if an exception escapes.
        /// </summary>
        public static async Task<List<string>> UploadImage(int maxAttempts, int timeoutPerAttempt, string fileName, string base64String, bool waitAgainOnHttpError = false)
        {
            int numberOfAttempts;

            string uploadEndpoint;
            string fileMangeResponse;
            bool httpError;

            UploadFile_Result uploadResult;
            bool isUploadSuccessful;

            List<string> imageUrls = new List<string>();
            // The seconds to wait for attempt n are waitPeriods[n - 1], so attempt 1 waits 45 s
            // and attempt 5 waits 60 s. The array length also caps the attempt count below.
            int[] waitPeriods = { 45, 45, 50, 55, 60 };

            // The cap keeps waitPeriods[numberOfAttempts - 1] in range; a request for 8 attempts
            // gives 5.
            if (maxAttempts > waitPeriods.Length)
            {
                maxAttempts = waitPeriods.Length;
            }

            try
            {
                uploadEndpoint = $"{BASE_ELRONIA_API_URL}/EvriRia.svc/Upload";
                numberOfAttempts = 1;
                isUploadSuccessful = false;
                httpError = false;
                fileMangeResponse = null;
                uploadResult = null;

                while (numberOfAttempts <= maxAttempts && !isUploadSuccessful)
                {
                    // This is reset on each attempt so that an earlier ERROR reply does not mark
                    // this one as failed.
                    httpError = false;

                    // Each attempt gets a fresh token source, and cancelling it only tells that
                    // attempt's task to ignore a late reply.
                    CancellationTokenSource cts = new CancellationTokenSource();
                    // StartNew with an async lambda returns a Task<Task>. Unwrap gives a task that
                    // ends only when the HTTP work ends, which is what WaitForAttempt must wait
                    // on.
                    Task client = Task.Factory.StartNew(async () =>
                    {
                        // The last character of fileName is replaced by the attempt number, so
                        // "photo0" is sent as "photo1" on the first attempt and as "photo3" on the
                        // third.
                        string newFilename = string.Concat(fileName.Substring(0, fileName.Length - 1), numberOfAttempts.ToString());

                        string fileStr = JsonConvert.SerializeObject(new EvriRiaAppServer.FileMange { base64Content = base64String, filename = newFilename, type = 0, username = App.User.JidUser });

                        using (var httpClient = new HttpClient())
                        {
                            // The client timeout bounds the request itself, while the loop's wait
                            // period is a separate limit; whichever runs out first ends the
                            // attempt.
                            httpClient.Timeout = TimeSpan.FromSeconds(timeoutPerAttempt);
                            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                            // The body wraps the serialized FileMange as {"file": ...}, and the
                            // reply body is read whatever the HTTP status code is.
                            var response = await httpClient.PostAsync(uploadEndpoint, new StringContent("{\"file\":" + fileStr + "}", Encoding.UTF8, "application/json"));
                            fileMangeResponse = await response.Content.ReadAsStringAsync();
                        }

                        // A literal ERROR reply marks an HTTP error and skips parsing.
                        if (fileMangeResponse.Equals("ERROR"))
                        {
                            httpError = true;
                            return;
                        }

                        // If the loop has already given up on this attempt and cancelled its
                        // token, the late reply is dropped so it cannot overwrite the result.
                        if (!cts.IsCancellationRequested)
                        {
                            uploadResult = JsonConvert.DeserializeObject<UploadFile_Result>(fileMangeResponse);
                            // Success means the parsed UploadFileResult path is not blank; a blank
                            // path makes the loop try again straight away.
                            isUploadSuccessful = !string.IsNullOrWhiteSpace(uploadResult.UploadFileResult);
                        }
                    }, cts.Token).Unwrap();

                    int millisecondsToWait = waitPeriods[numberOfAttempts - 1] * 1000;
                    // This is true when the attempt finished, normally or with an exception,
                    // within millisecondsToWait, and false when the wait ran out.
                    if (WaitForAttempt(client, millisecondsToWait, cts.Token))
                    {
                        // Çıkış koşulumuz thread işlemini tamamlaması
                        // Çıkış koşulumuz timeout gerçekleşmesi
                        // Hatadan sonra devam
                        if (httpError)
                        {
                            // After an ERROR reply the loop can pause for the same period before
                            // the next attempt, but never after the last one.
                            if (waitAgainOnHttpError && (numberOfAttempts + 1) <= maxAttempts)
                            {
                                await Task.Delay(millisecondsToWait);
                            }

                            if (cts.IsCancellationRequested)
                            {
                                numberOfAttempts = maxAttempts;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // On a timeout the attempt's token is cancelled below so its still-running
                        // request drops its reply, and the loop moves on to the next attempt.
                        if (cts.IsCancellationRequested)
                        {
                            // Belirtilen zamanda tamamlanamadı. Thread'i iptal ettik.
                            numberOfAttempts = maxAttempts;
                            break;
                        }
                        else
                        {
                            // Thread'i uzun süre bekletmek istemiyoruz.
                            cts.Cancel();
                        }
                    }

                    ++numberOfAttempts;
                }

                // Both URLs are built on BASE_ELRONIA_API_URL: a result "u/SmallImage/a.jpg" gives
                // ".../u/SmallImage/a.jpg" and then ".../u/Image/a.jpg".
                if (isUploadSuccessful)
                {
                    imageUrls.Add($"{BASE_ELRONIA_API_URL}/{uploadResult.UploadFileResult}");
                    imageUrls.Add($"{BASE_ELRONIA_API_URL}/{uploadResult.UploadFileResult.Replace("SmallImage", "Image")}");
                }
            }
            catch (Exception)
            {
            }

            return imageUrls;
        }

        // Returns true once the attempt has finished, including when it failed with an exception,
        // so the loop goes on to the next attempt.
        internal static bool WaitForAttempt(Task attempt, int millisecondsToWait, CancellationToken token)
        {
            try
            {
                // Wait returns false if millisecondsToWait passes first, and a faulted attempt
                // throws an AggregateException, which is caught below.
                return attempt.Wait(millisecondsToWait, token);
            }
            catch (AggregateException)
            {
                return true;
            }
        }

        /// <summary>
        /// Posts the caller's JSON string as-is to the share endpoint with a 10-second timeout and
        /// returns the reply body. Any failure, including a timeout, yields an empty string.
        /// </summary>
        public static async Task<string> ShareMessage(string parameters)
        {
            string strResponse = string.Empty;
            try
            {
                string shareMessageEndpoint = $"{BASE_SHARE_API_URL}/share/sharemessage";

                using (var httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(10);
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    var response = await httpClient.PostAsync(shareMessageEndpoint, new StringContent(parameters, Encoding.UTF8, "application/json"));
                    strResponse = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception)
            {
            }

            return strResponse;
        }
    }
}
