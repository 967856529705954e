/*
 * Checks the track comparison rules. Tracks whose titles and artists differ only in case, spacing,
 * "ft."/"feat." or a missing "(Original Mix)" must match. A different mix must not, and the
 * alternative search title drops only the mix part.
 */
using System;
using APICommon.Common;
using Core;
using Xunit;

namespace Tests.Core
{
    public class TrackComparisonTests
    {
        /// <summary>
        /// Every track gets the same label, House genre and today's date, so only the title and
        /// artist differ. Each is put through TransformRawTrackToStandardFormat before the index
        /// sees it.
        /// </summary>
        private static DLL_Track Track(string title, string artist)
        {
            return TrackComparisonManager.TransformRawTrackToStandardFormat(new DLL_Track(title, artist, "", "Label", new[] { "House" }, DateTime.Today, null, null));
        }

        [Fact]
        public void IndexKeepsTheFirstStoresSpellingAndFindsItForTheSecond()
        {
            var first = Track("Night  Drive (Original Mix)", "Anna Ray ft. Bo");
            var second = Track("night drive", "ANNA RAY feat. Bo");
            var other = Track("Night Drive (Dub Mix)", "Anna Ray ft. Bo");

            var index = new TrackComparisonIndex();
            index.AddTrackToIndex(first);
            index.AddTrackToIndex(second);

            // Assert.Same requires the very instance added first, so adding the second track must
            // not replace it.
            Assert.Same(first, index.GetTrackThatMatches(second));
            // The double space in the first title is expected to be collapsed by the transform.
            Assert.Equal("Night Drive (Original Mix)", first.Title);
            Assert.False(index.TrackInIndex(other));
        }

        [Fact]
        public void AlternativeSearchTitleDropsTheMixPartOnly()
        {
            Assert.Equal("Night Drive", TrackComparisonManager.TransformTitleToAlternativeSearchTitle("Night Drive (Extended Mix)"));
            // A title with no mix part is expected back unchanged.
            Assert.Equal("Night Drive", TrackComparisonManager.TransformTitleToAlternativeSearchTitle("Night Drive"));
        }
    }
}
