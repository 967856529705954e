using System;

namespace APICommon.FetchApplication
{
    /// <summary>
    /// Fetches store pages for the datasources.
    /// </summary>
    public static class ContentFetcher
    {
        private static string _userAgent;

        public static void SetUserAgent(string userAgent)
        {
            _userAgent = userAgent;
        }
    }
}
