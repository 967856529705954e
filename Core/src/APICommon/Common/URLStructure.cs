/*
 * Splits an absolute URL into its host and a dictionary of the parameters found in its query and
 * fragment together.
 */
using System;
using System.Collections.Generic;

namespace APICommon.Common
{
    /// <summary>
    /// A URL split into its host and the parameters of its query and fragment.
    /// </summary>
    public class URLStructure
    {
        public URLStructure(string url)
        {
            Parameters = new Dictionary<string, string>();
            Uri uri;
            // A URL that isn't absolute leaves Host null and Parameters empty rather than
            // throwing.
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return;
            }

            Host = uri.Host;
            // Query and fragment are joined with '&' and read in one pass, so ?a=1#b=2 becomes
            // a=1&b=2.
            var keyValues = Utils.ParseQueryString(uri.Query.TrimStart('?') + "&" + uri.Fragment.TrimStart('#'), true);
            foreach (var key in keyValues.AllKeys)
            {
                Parameters[key] = keyValues[key];
            }
        }

        public string Host { get; private set; }

        public Dictionary<string, string> Parameters { get; private set; }
    }
}
