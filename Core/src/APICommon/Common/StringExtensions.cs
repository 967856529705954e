using System.Collections.Specialized;
using System.Web;

namespace APICommon.Common
{
    public static class StringExtensions
    {
        /// <summary>
        /// The decoded parameters of the URL's query string; empty when it has none.
        /// </summary>
        public static NameValueCollection GetNameValuePairsFromQueryString(this string url)
        {
            var start = url.IndexOf('?');
            return HttpUtility.ParseQueryString(start < 0 ? "" : url.Substring(start + 1));
        }
    }
}
