/*
 * Searches and price rechecks run against stores whose search URL points at a local file named
 * after the search term. Stores with no matching file give no results. The first test checks that
 * the results of a working store are gathered across pages while a broken store is passed over.
 * The second checks that a recheck can find the same track on another store under its title
 * without "(Original Mix)" and add that store's price.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using APICommon.Common;
using APICommon.TrackDatasourceConfig;
using Core;
using Xunit;

namespace Tests.Core
{
    public class SearchAndRecheckTests
    {
        private static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");

        private static TrackDatasourceConfig SearchStore(string name, TempFolder pages)
        {
            var store = StoreConfigurations.Store(name, "Html");
            // __SEARCHTERM__ is replaced by the search text, so a search for "Anna Ray" reads
            // "Good-Anna Ray.html".
            store.BaseSearchURL = "file://" + pages.Path + "/" + name + "-__SEARCHTERM__.html";
            return store;
        }

        [Fact]
        public void SearchAddsTheTracksOfEveryStoreThatAnswersAndKeepsTheSearch()
        {
            using (var pages = new TempFolder())
            using (var program = new RunningApp(null, SearchStore("Broken", pages), SearchStore("Good", pages)))
            {
                // The first result page links to a second one, which the search follows.
                File.WriteAllText(pages.File("Good-Anna Ray.html"), StoreConfigurations.TrackRow("Anna Ray", "One", Today) + "<a class='next' href='Good-page2.html'>next</a>");
                File.WriteAllText(pages.File("Good-page2.html"), StoreConfigurations.TrackRow("Anna Ray", "Two", Today));
                var progress = new List<double>();
                program.App.SearchTracksProgressEvent += value => progress.Add(value);

                program.RunJob(() => program.App.GetMoreByArtist("Anna Ray"));

                Assert.Equal(new[] { "One", "Two" }, program.App.GetTrackList(TrackListType.Playlist).Select(t => t.Title));
                Assert.Equal("Anna Ray", program.App.LastSearch.Artist);
                // The last progress value is 100 once the search finishes.
                Assert.Equal(100, progress.Last());
            }
        }

        [Fact]
        public void RecheckFindsACheaperPriceOnAnotherStoreRetryingWithoutTheMixPart()
        {
            using (var pages = new TempFolder())
            using (var program = new RunningApp(null, SearchStore("First", pages), SearchStore("Second", pages)))
            {
                File.WriteAllText(pages.File("First-Anna Ray.html"), StoreConfigurations.TrackRow("Anna Ray", "Night Drive (Original Mix)", Today, "€1.49"));
                // Second's file is named by artist plus the bare title. It only matches once the
                // recheck drops "(Original Mix)" from the search.
                File.WriteAllText(pages.File("Second-Anna Ray Night Drive.html"), StoreConfigurations.TrackRow("Anna Ray", "Night Drive", Today, "€0.99"));
                var settings = program.App.GetDatasourceManager().GetDatasourceUserSettings();
                foreach (var store in new[] { "First", "Second" })
                {
                    // Both stores are enabled for rechecking. Without this flag, a store's prices
                    // are not expected to be rechecked.
                    settings.DatasourceSettings[store] = new SerializableDictionary<string, bool> { { "UseWhenRecheckingPrices", true } };
                }
                program.App.GetDatasourceManager().SetDatasourceUserSettings(settings);
                program.RunJob(() => program.App.GetMoreByArtist("Anna Ray"));
                // AddTrackToShortlist returns true when the single search result goes onto the
                // shortlist.
                Assert.True(program.App.AddTrackToShortlist(program.App.GetTrackList(TrackListType.Playlist).Single()));
                var updatedIds = new List<long>();
                program.App.TracksUpdatedOnShortlistEvent += ids => updatedIds.AddRange(ids);

                program.RunJob(() => program.App.RecheckPrices());

                var shortlisted = program.App.GetTrackList(TrackListType.Shortlist).Single();
                // First's price stays, and Second's cheaper price is added after it.
                Assert.Equal(new[] { "First 1.49", "Second 0.99" }, shortlisted.Prices.Select(p => p.Source + " " + p.Price));
                Assert.Equal(new[] { "First", "Second" }, shortlisted.Sources.Select(s => s.Source));
                // The shortlist update event reports the rechecked track's id.
                Assert.Contains(shortlisted.Id, updatedIds);
            }
        }
    }
}
