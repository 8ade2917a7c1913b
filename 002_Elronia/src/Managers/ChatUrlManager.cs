using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Elronia.Models;

namespace Elronia.Managers
{
    public class ChatUrlManager
    {
        /// <summary>
        /// The constructor is private, so the static field below holds the only instance, and
        /// callers reach it through Instance.
        /// </summary>
        ChatUrlManager()
        {
            _titlecheck = null;
        }

        static ChatUrlManager _instance = new ChatUrlManager();
        public static ChatUrlManager Instance { get { return _instance; } }

        /// <summary>
        /// This title pattern is built on the first page fetch in GetWebPageTitle and reused for
        /// later fetches.
        /// </summary>
        Regex _titlecheck;

        /// <summary>
        /// Changes the passed message in place and returns that same object; when the text holds
        /// several links, only the first match is stored, and Url is left as it was when there are
        /// none.
        /// </summary>
        public ChatMessage CheckForUrls(ChatMessage chatMessage)
        {
            List<string> urlList;
            urlList = ParseUrls(chatMessage.Message);

            // Add the the first URL is we find one
            if (urlList.Count > 0)
            {
                chatMessage.Url = urlList.ElementAt(0);
            }

            return chatMessage;
        }

        public async Task<ChatMessage> UpdateMessageWithWebPageTitle(ChatMessage chatMessage)
        {
            try
            {
                if (chatMessage.HasUrl)
                {
                    // The title fetch runs on a worker thread and is awaited, but the title is
                    // then queued to the main thread, so the returned message may not carry
                    // UrlTitle yet.
                    await Task.Run(async () =>
                    {
                        var webPageTitle = await GetWebPageTitle(chatMessage.Url);

                        var title = webPageTitle;
                        if (!string.IsNullOrWhiteSpace(title))
                        {
                            // The title is set and the message saved only when a non-blank title
                            // was found; otherwise the message is returned unchanged.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                chatMessage.UrlTitle = title;
                                App.ElroniaDB.AddMessage(chatMessage);
                            });
                        }
                    });
                }
            }
            catch(Exception ex)
            {
                LogManager.Instance.Log($"ChatUrlManager - UpdateMessageWithWebPageTitle ERROR: {ex.ToString()}");
            }

            return chatMessage;
        }

        public string TryAddElroNiaDomainToImageUrl(string url)
        {
            try
            {
                // Adds the prefix only when it is missing, so calling twice does not double it;
                // for example "/img/a.png" becomes the domain followed by "/img/a.png". A null url
                // makes StartsWith throw, which is logged, and null is returned.
                return url.StartsWith(Strings.Instance.ElroniaApiUrl2) ? url : $"{Strings.Instance.ElroniaApiUrl2}{url}";
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"ChatUrlManager - TryAddElroniaDomainToImageUrl ERROR: {ex.Message}");
                return url;
            }
        }

        public string TryRemoveElroNiaDomainFromImageUrl(string url)
        {
            try
            {
                // Replace removes every occurrence of the domain, not only the leading one.
                return url.StartsWith(Strings.Instance.ElroniaApiUrl2) ? url.Replace(Strings.Instance.ElroniaApiUrl2, "") : url;
            }
            catch(Exception ex)
            {
                LogManager.Instance.Log($"ChatUrlManager - TryRemoveElroniaDomainFromImageUrl ERROR: {ex.Message}");
                return url;
            }
        }

        public bool IsUrl(string possibleUrl)
        {
            bool isUrl = false;

            try
            {
                Regex reg = new Regex(@"http(s)?://([\w-]+\.)+[\w-]+(/[\w-./?%&=#]*)?", RegexOptions.IgnoreCase);
                isUrl = reg.IsMatch(possibleUrl);
            }
            catch(Exception)
            {}

            return isUrl;
        }

        List<string> ParseUrls(string message)
        {
            try
            {
                List<string> urlList = new List<string>();

                // This uses the same pattern as IsUrl, so both methods agree on what a link is; a
                // null message ends in the catch and returns an empty list.
                Regex reg = new Regex(@"http(s)?://([\w-]+\.)+[\w-]+(/[\w-./?%&=#]*)?", RegexOptions.IgnoreCase);
                MatchCollection matches = reg.Matches(message);
                foreach (Match match in matches)
                {
                    urlList.Add(match.Value);
                }

                return urlList;
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }

        async Task<string> GetWebPageTitle(string url)
        {
            string title = String.Empty;

            try
            {
                var request = WebRequest.Create(url) as HttpWebRequest;
                // The timeout is given in milliseconds, here 15 seconds.
                request.Timeout = 15000;
                using (var stream = (await request.GetResponseAsync() as HttpWebResponse).GetResponseStream())
                {
                    if (_titlecheck == null)
                    {
                        _titlecheck = new Regex(@"\<title\b[^>]*\>\s*(?<Title>[\s\S]*?)\</title\>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                    }

                    var bufferSize = 8092;
                    var buffers = new byte[bufferSize];
                    string html = String.Empty;
                    string htmlBufferRaw = String.Empty;
                    int read = 0;

                    // Each chunk is decoded as both UTF-8 and GB2312. The title is searched in the
                    // growing UTF-8 text after every read, so reading stops once a closing title
                    // tag arrives, or once "</head>" appears without one.
                    while ((read = stream.Read(buffers, 0, bufferSize)) > 0)
                    {
                        html += Encoding.UTF8.GetString(buffers, 0, read);
                        htmlBufferRaw += Encoding.GetEncoding("GB2312").GetString(buffers, 0, read);

                        var match = _titlecheck.Match(html);
                        if (match.Success)
                        {
                            // This check is case-sensitive. Pages declaring GB2312 take their
                            // title from the GB2312 decoding instead, and if that text has no
                            // match, the title stays empty.
                            if (html.Contains("charset=GB2312"))
                            {
                                match = _titlecheck.Match(htmlBufferRaw);
                                if (!match.Success)
                                    break;

                                title = match.Groups["Title"].Value;
                                break;
                            }
                            else
                            {
                                title = match.Groups["Title"].Value;
                                break;
                            }
                        }
                        else if (html.Contains("</head>"))
                            break;
                    }
                }
            }
            catch(Exception ex)
            {
                LogManager.Instance.Log($"ChatUrlManager - GetWebPageTitle ERROR: {ex.ToString()}");
            }

            // An empty string comes back when no title was found, the stream ended first, or any
            // step threw.
            return title;
        }
    }
}
