using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using APICommon.Common;

namespace Core
{
    /// <summary>
    /// Puts tracks from different stores into one form, so that the same track is known as the
    /// same wherever it was found.
    /// </summary>
    public static class TrackComparisonManager
    {
        private static readonly Regex Spaces = new Regex(@"\s+");
        private static readonly Regex Featuring = new Regex(@"\b(featuring|feat|ft)\b\.?", RegexOptions.IgnoreCase);
        private static readonly Regex BracketedPart = new Regex(@"\s*[\(\[][^\)\]]*[\)\]]");
        private static readonly Regex OriginalMix = new Regex(@"\s*[\(\[]\s*original( mix)?\s*[\)\]]", RegexOptions.IgnoreCase);

        /// <summary>
        /// Artist and title without case, accents, punctuation, spacing or an "(Original Mix)"
        /// part, so that one release listed by two stores gets one key.
        /// </summary>
        public static string BuildComparisonTrackKey(DLL_Track track)
        {
            return NormaliseForKey(track.Artist) + "|" + NormaliseForKey(OriginalMix.Replace(track.Title ?? "", ""));
        }

        /// <summary>
        /// The title without its bracketed mix part, for a second search; unchanged when it has
        /// none.
        /// </summary>
        public static string TransformTitleToAlternativeSearchTitle(string title)
        {
            return BracketedPart.IsMatch(title) ? CollapseSpaces(BracketedPart.Replace(title, " ")) : title;
        }

        /// <summary>
        /// Trims and collapses the spaces of the track's texts and writes every "featuring" form
        /// as "feat.".
        /// </summary>
        public static DLL_Track TransformRawTrackToStandardFormat(DLL_Track track)
        {
            track.Title = StandardText(track.Title);
            track.Artist = StandardText(track.Artist);
            track.Remixer = CollapseSpaces(track.Remixer);
            track.Label = CollapseSpaces(track.Label);
            return track;
        }

        private static string StandardText(string text)
        {
            return text == null ? null : CollapseSpaces(Featuring.Replace(text, "feat."));
        }

        private static string CollapseSpaces(string text)
        {
            return text == null ? null : Spaces.Replace(text, " ").Trim();
        }

        private static string NormaliseForKey(string text)
        {
            var decomposed = Featuring.Replace(text ?? "", "feat").Replace("&", "and").Normalize(NormalizationForm.FormD);
            return new string(decomposed.Where(c => char.IsLetterOrDigit(c) && CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray()).ToLowerInvariant();
        }
    }
}
