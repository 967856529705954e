/*
 * Two small string helpers: a check that text is non-empty and made only of digits, and URL
 * encoding handed to Utils.URLEncode.
 */
using System.Linq;

namespace APICommon.Common
{
    public static class StringHelper
    {
        public static bool StringIsNumber(string text)
        {
            return !string.IsNullOrEmpty(text) && text.All(char.IsDigit);
        }

        public static string URLEncode(string text)
        {
            return Utils.URLEncode(text);
        }
    }
}
