using System.Linq;

namespace Core
{
    public static class GenreManager
    {
        /// <summary>
        /// The genre in lower case with "&amp;" read as "and" and only its letters and digits, so
        /// that "Drum &amp; Bass" and "drum and bass" are one genre.
        /// </summary>
        public static string GetNormalisedGenreKey(string genre)
        {
            return new string((genre ?? "").Replace("&", "and").Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
        }
    }
}
