/*
 * Checks FilterManager: rules persist across managers, filter modes decide which kinds of rule
 * apply, and the rule list is capped. Every manager stores its rules in a database in a temporary
 * folder. Kept reduces a filtering pass over three fixed artists to a comma-joined string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using APICommon.Common;
using Core;
using Xunit;

namespace Tests.Core
{
    public class FilterManagerTests
    {
        [Fact]
        public void PersistedRulesAreReadBackByANewManager()
        {
            using (var folder = new TempFolder())
            {
                var filters = new FilterManager(new DataAccessManager(folder.File("db.s3db")));
                // The last argument marks a rule as include (true) or exclude (false). This one is
                // an include rule that follows "Anna Ray".
                filters.AddFilter(new TrackFilter(FilterKey.Artist, FilterType.Follow, "Anna Ray", true), false);
                filters.AddFilter(new TrackFilter(FilterKey.Title, FilterType.Contains, "remix", false), false);
                // Rules added with AddFilter are written only when Persist is called, and only
                // then can the reloaded manager read them.
                filters.Persist();

                var reloaded = new FilterManager(new DataAccessManager(folder.File("db.s3db")));
                Assert.True(reloaded.HasIncludeFilters());
                // FilterExists matches a newly constructed rule with the same key, type, text and
                // action.
                Assert.True(reloaded.FilterExists(new TrackFilter(FilterKey.Title, FilterType.Contains, "remix", false)));
                Assert.Equal(2, reloaded.GetFilters().Count);
            }
        }
    

        /// <summary>
        /// Anna Ray and Anna Rayne share a prefix, which tests whether Follow rules need a whole
        /// match.
        /// </summary>
        private static readonly List<DLL_Track> Tracks = new[] { "Anna Ray", "Anna Rayne", "Bo" }
            .Select(artist => new DLL_Track(artist + " song", artist, "", "Blue", new[] { "House" }, DateTime.Today, null, null)).ToList();

        private static string Kept(FilterManager filters, FilterMode mode)
        {
            // Returns the artists of the tracks that survive, in their original order, for example
            // "Anna Ray,Bo".
            return string.Join(",", filters.FilterTracks(Tracks, mode, false).Select(track => track.Artist));
        }

        [Fact]
        public void ExcludeRulesBeatIncludeRulesAndIncludeRulesKeepOnlyTheirMatches()
        {
            using (var folder = new TempFolder())
            {
                var filters = new FilterManager(new DataAccessManager(folder.File("db.s3db")));
                filters.AddFilter(new TrackFilter(FilterKey.Artist, FilterType.Contains, "anna", true), false);
                // In Include mode, only the tracks matching the include rule "anna" stay.
                Assert.Equal("Anna Ray,Anna Rayne", Kept(filters, FilterMode.Include));
                // Exclude mode ignores include rules, so all three tracks stay.
                Assert.Equal("Anna Ray,Anna Rayne,Bo", Kept(filters, FilterMode.Exclude));

                filters.AddFilter(new TrackFilter(FilterKey.Artist, FilterType.Follow, "anna rayne", false), false);
                // Both modes apply the include rule and then the exclude rule. "anna" keeps the
                // two Annas, and the whole-match exclusion of "anna rayne" then removes Anna
                // Rayne.
                Assert.Equal("Anna Ray", Kept(filters, FilterMode.Both));
                Assert.Equal("Anna Ray,Bo", Kept(filters, FilterMode.Exclude));
            }
        }

        [Fact]
        public void RulesPastTheCapOfFiveHundredAreRefused()
        {
            using (var folder = new TempFolder())
            {
                var filters = new FilterManager(new DataAccessManager(folder.File("db.s3db")));
                // 499 rules fit under the cap of 500.
                Assert.True(filters.AddFilters(Enumerable.Range(0, 499).Select(i => new TrackFilter(FilterKey.Title, FilterType.Contains, "t" + i, false)).ToList(), false));
                // Adding two more would reach 501, so the whole batch is refused and none of it is
                // added. That is why the next single rule still fits.
                Assert.False(filters.AddFilters(new List<TrackFilter> { new TrackFilter(FilterKey.Title, FilterType.Contains, "a", false), new TrackFilter(FilterKey.Title, FilterType.Contains, "b", false) }, false));
                Assert.True(filters.AddFilter(new TrackFilter(FilterKey.Title, FilterType.Contains, "last", false), false));
                // The 501st rule is refused, and the count stays at 500.
                Assert.False(filters.AddFilter(new TrackFilter(FilterKey.Title, FilterType.Contains, "one more", false), false));
                Assert.Equal(500, filters.GetFilters().Count);
            }
        }
    }
}
