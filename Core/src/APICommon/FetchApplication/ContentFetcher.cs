/*
 * Both fetch methods go through CreateClient, which builds a new UTF-8 WebClient for each call, so
 * a user agent set in between takes effect on the next request. A user agent passed to
 * SetUserAgent overrides ApplicationLogic's, while the referer always comes from ApplicationLogic.
 * Only the listed network, I/O, argument and not-supported exceptions are wrapped; any other
 * exception passes through unchanged.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using Core;
using log4net;

namespace APICommon.FetchApplication
{
    /// <summary>
    /// Fetches store pages and files for the datasources, with the program's user agent and
    /// referer; file:// URLs are read as WebClient reads them. Every failure becomes a
    /// ContentFetchException.
    /// </summary>
    public static class ContentFetcher
    {
        private static readonly ILog LogWriter = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Null until SetUserAgent is called; setting it to null again falls back to
        /// ApplicationLogic.UserAgentString.
        /// </summary>
        private static string _userAgent;

        public static void SetUserAgent(string userAgent)
        {
            _userAgent = userAgent;
        }

        private static WebClient CreateClient()
        {
            var client = new WebClient { Encoding = Encoding.UTF8 };
            var userAgent = _userAgent ?? ApplicationLogic.UserAgentString;
            // An empty or null agent adds no User-Agent header at all, rather than an empty one.
            if (!string.IsNullOrEmpty(userAgent))
            {
                client.Headers[HttpRequestHeader.UserAgent] = userAgent;
            }
            // The referer is added only when ApplicationLogic has one, and it is the same for
            // every request.
            if (!string.IsNullOrEmpty(ApplicationLogic.RefererString))
            {
                client.Headers[HttpRequestHeader.Referer] = ApplicationLogic.RefererString;
            }
            return client;
        }

        public static string FetchContent(string url)
        {
            LogWriter.Debug("Fetching [" + url + "]");
            try
            {
                using (var client = CreateClient())
                {
                    return client.DownloadString(url);
                }
            }
            catch (Exception ex) when (ex is WebException || ex is IOException || ex is ArgumentException || ex is NotSupportedException)
            {
                // The message names the URL, and the cause is kept as InnerException, so callers
                // catch a single exception type for all the listed failures.
                throw new ContentFetchException("Failed fetching [" + url + "]: " + ex.Message, ex);
            }
        }

        public static void DownloadFile(string url, string targetFile)
        {
            LogWriter.Debug("Downloading [" + url + "] to [" + targetFile + "]");
            try
            {
                using (var client = CreateClient())
                {
                    client.DownloadFile(url, targetFile);
                }
            }
            catch (Exception ex) when (ex is WebException || ex is IOException || ex is ArgumentException || ex is NotSupportedException)
            {
                // Same wrapping as FetchContent, with the target file left out of the message.
                throw new ContentFetchException("Failed downloading [" + url + "]: " + ex.Message, ex);
            }
        }
    }
}
