/*
 * Static helpers shared across the program: random letter-and-digit strings, URL encoding and
 * decoding, query-string parsing into a NameValueCollection, a date-format guess from the shape of
 * a date, and merging genres into a track without duplicates that differ only in case.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;

namespace APICommon.Common
{
    public static class Utils
    {
        private const string RandomCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        /// <summary>
        /// One Random is shared and locked in RandomString because System.Random is not safe for
        /// use from several threads at once.
        /// </summary>
        private static readonly Random RandomGenerator = new Random();

        public static string RandomString(int length)
        {
            var builder = new StringBuilder(length);
            lock (RandomGenerator)
            {
                for (var i = 0; i < length; i++)
                {
                    // Next(62) returns 0 through 61, so each character is drawn from the 62
                    // letters and digits.
                    builder.Append(RandomCharacters[RandomGenerator.Next(RandomCharacters.Length)]);
                }
            }
            return builder.ToString();
        }

        public static string URLEncode(string text)
        {
            return text == null ? null : Uri.EscapeDataString(text);
        }

        public static string URLDecode(string text)
        {
            // A '+' becomes a space first because form encoding writes spaces as '+', which
            // UnescapeDataString leaves alone. For example, "a+b%21" gives "a b!".
            return text == null ? null : Uri.UnescapeDataString(text.Replace('+', ' '));
        }

        /// <summary>
        /// Reads key=value pairs joined by '&amp;' from a query string, or from the part of a URL
        /// after its '#' (else its '?'). Values are URL-decoded only when asked.
        /// </summary>
        public static NameValueCollection ParseQueryString(string query, bool urlDecode)
        {
            var result = new NameValueCollection();
            if (string.IsNullOrEmpty(query))
            {
                return result;
            }

            // A '#' takes precedence over a '?'. With neither, start is -1 and Substring(0) keeps
            // the whole text, so a bare "a=1&b=2" parses too.
            var start = query.IndexOf('#');
            if (start < 0)
            {
                start = query.IndexOf('?');
            }
            foreach (var pair in query.Substring(start + 1).Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                var separator = pair.IndexOf('=');
                var key = separator < 0 ? pair : pair.Substring(0, separator);
                // A pair without '=' becomes a key with an empty value. A repeated key keeps its
                // last value, since the indexer replaces the earlier one.
                var value = separator < 0 ? "" : pair.Substring(separator + 1);
                result[urlDecode ? URLDecode(key) : key] = urlDecode ? URLDecode(value) : value;
            }
            return result;
        }

        /// <summary>
        /// The DateTime format of a date such as 2020-05-03 (yyyy-MM-dd) or 03-05-2020
        /// (dd-MM-yyyy), found from which part has four digits; null when neither end has.
        /// </summary>
        public static string GetFormatFromDateString(string date, string separator)
        {
            // For example, "2020-05-03" with "-" splits into 2020, 05 and 03 and gives
            // "yyyy-MM-dd", while "3-5-20" has no four-character end and gives null. Only part
            // lengths are checked, not digits.
            var parts = date.Split(new[] { separator }, StringSplitOptions.None);
            if (parts.Length != 3)
            {
                return null;
            }
            if (parts[0].Length == 4)
            {
                return "yyyy" + separator + "MM" + separator + "dd";
            }
            if (parts[2].Length == 4)
            {
                return "dd" + separator + "MM" + separator + "yyyy";
            }
            return null;
        }

        public static void AddGenresToTrack(DLL_Track track, List<string> genres)
        {
            foreach (var genre in genres)
            {
                // The test ignores case, so "house" is not added to a track that has "House". A
                // genre repeated within the list is added once, because the second copy finds the
                // first.
                if (!track.Genres.Exists(g => g.Equals(genre, StringComparison.OrdinalIgnoreCase)))
                {
                    track.Genres.Add(genre);
                }
            }
        }
    }
}
