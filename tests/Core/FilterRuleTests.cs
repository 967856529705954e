/*
 * Checks single TrackFilter rules on three fixed tracks. TestFilter returns how many tracks a rule
 * would drop. Rule equality ignores case in the text, but a different key or filter type makes two
 * rules differ.
 */
using System;
using System.Collections.Generic;
using APICommon.Common;
using Core;
using Xunit;

namespace Tests.Core
{
    public class FilterRuleTests
    {
        private static readonly List<DLL_Track> Tracks = new List<DLL_Track>
        {
            new DLL_Track("Night Drive (Remix)", "Anna Ray", "", "Blue", new[] { "House" }, DateTime.Today, null, null),
            new DLL_Track("Day Drive", "Anna Rayne", "", "Blue", new[] { "Techno", "Deep House" }, DateTime.Today, null, null),
            new DLL_Track("Morning", "Bo", "", "Red", new[] { "Trance" }, DateTime.Today, null, null)
        };

        [Fact]
        public void ExcludeRulesDropWhatTheyContainAndFollowRulesKeepOnlyWholeMatches()
        {
            // The exclude rule "REMIX" matches "(Remix)" regardless of case and drops one track.
            Assert.Equal(1, FilterManager.TestFilter(new TrackFilter(FilterKey.Title, FilterType.Contains, "REMIX", false), Tracks));
            // Contains matches "Deep House" as well as "House", so two tracks are dropped.
            Assert.Equal(2, FilterManager.TestFilter(new TrackFilter(FilterKey.Genre, FilterType.Contains, "house", false), Tracks));
            // An include rule drops what it doesn't match. Follow "anna ray" keeps only the exact
            // Anna Ray, which drops Anna Rayne and Bo: 2.
            Assert.Equal(2, FilterManager.TestFilter(new TrackFilter(FilterKey.Artist, FilterType.Follow, "anna ray", true), Tracks));
        }

        [Fact]
        public void RuleIdentityIgnoresCaseButNotType()
        {
            var rule = new TrackFilter(FilterKey.Label, FilterType.Follow, "Blue", true);
            Assert.Equal("Include", rule.GetActionString());
            Assert.True(rule.Equals(FilterKey.Label, "blue"));
            // The same key and text with a different filter type is a different rule.
            Assert.False(rule.Equals(FilterKey.Label, "blue", FilterType.Contains));
            Assert.False(rule.Equals(FilterKey.Artist, "Blue"));
        }
    }
}
