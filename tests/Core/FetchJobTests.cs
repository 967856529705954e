/*
 * Runs whole fetch jobs through RunningApp and checks the playlist and the summary notification
 * each job posts. Latest fetches read local genre pages written by WritePages. A second run shows
 * that changed tracks are updated and listened tracks dropped, a genre whose first page is missing
 * is skipped, and popular fetches read a 250-track catalogue file placed in the app data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using APICommon.Common;
using Core;
using Newtonsoft.Json;
using Xunit;

namespace Tests.Core
{
    public class FetchJobTests
    {
        [Fact]
        public void LatestAddsNewTracksThenUpdatesChangedOnesAndDropsListenedOnes()
        {
            var pages = new TempFolder();
            var today = DateTime.Today.ToString("yyyy-MM-dd");
            // Rewrites all four pages. Only track A's price changes between calls. House and
            // techno each span two pages.
            void WritePages(string housePrice)
            {
                File.WriteAllText(pages.File("house-1.html"), StoreConfigurations.TrackRow("Anna", "A", today, housePrice) + StoreConfigurations.TrackRow("Bo", "B", today) + "<a class='next' href='house-2.html'>next</a>");
                File.WriteAllText(pages.File("house-2.html"), StoreConfigurations.TrackRow("Cy", "C", today));
                File.WriteAllText(pages.File("techno-1.html"), StoreConfigurations.TrackRow("Dee", "D", today) + "<a class='next' href='techno-2.html'>next</a>");
                File.WriteAllText(pages.File("techno-2.html"), StoreConfigurations.TrackRow("Eve", "E", today));
            }
            WritePages("€1.49");
            using (pages)
            using (var program = new RunningApp(null, StoreConfigurations.HouseAndTechno("file://" + pages.Path + "/__GenreString__-1.html")))
            {
                program.App.GetDatasourceManager().UnsupressAllGenres();
                program.RunJob(() => program.App.GetLatestTracks(FilterMode.Exclude));
                // The summary lists, in order, the counts of new, updated, already listened,
                // filtered-out and compilation tracks.
                Assert.Equal("5 new tracks, 0 updated, 0 already listened to, 0 filtered out, 0 on compilations", program.Notifications.Last());
                Assert.Equal(new[] { "A", "B", "C", "D", "E" }, program.App.GetTrackList(TrackListType.Playlist).Select(t => t.Title));

                WritePages("€0.99");
                // Index 2 of the playlist is C, which is marked as listened before the second run.
                program.App.GetTrackHistoryManager().AddTrackToHistory(program.App.GetTrackList(TrackListType.Playlist)[2]);
                program.RunJob(() => program.App.GetLatestTracks(FilterMode.Exclude, 3));
                // Nothing is new the second time. A counts as updated because its price changed, C
                // counts as listened, and the unchanged B, D and E appear in no count.
                Assert.Equal("0 new tracks, 1 updated, 1 already listened to, 0 filtered out, 0 on compilations", program.Notifications.Last());
                // A's old price is replaced rather than added to, so exactly one price remains.
                Assert.Equal(0.99, program.App.GetTrackList(TrackListType.Playlist)[0].Prices.Single().Price);
            }
        }

        [Fact]
        public void LatestEndsAGenreWhosePageCantBeFetchedAndGoesOnToTheNext()
        {
            var pages = new TempFolder();
            // No house pages exist, so house ends at once and techno still yields D.
            File.WriteAllText(pages.File("techno-1.html"), StoreConfigurations.TrackRow("Dee", "D", DateTime.Today.ToString("yyyy-MM-dd")));
            using (pages)
            using (var program = new RunningApp(null, StoreConfigurations.HouseAndTechno("file://" + pages.Path + "/__GenreString__-1.html")))
            {
                program.App.GetDatasourceManager().UnsupressAllGenres();
                program.RunJob(() => program.App.GetLatestTracks(FilterMode.Exclude));
                Assert.Equal("1 new tracks, 0 updated, 0 already listened to, 0 filtered out, 0 on compilations", program.Notifications.Last());
                Assert.Equal(new[] { "D" }, program.App.GetTrackList(TrackListType.Playlist).Select(t => t.Title));
            }
        }

        [Fact]
        public void PopularPagesThroughEveryTrackOfTheGenre()
        {
            // The tracks alternate between House and Deep House, so both requested genres match
            // 125 tracks each.
            var catalogue = Enumerable.Range(1, 250).Select(i => new DLL_Track("Track " + i, "Artist " + i, "", "Label", new[] { i % 2 == 0 ? "House" : "Deep House" }, DateTime.Today, null, null)).ToList();
            // The setup callback writes the catalogue as catalogue.json into the app data folder
            // before the program starts.
            using (var program = new RunningApp(data => File.WriteAllText(data.File("catalogue.json"), JsonConvert.SerializeObject(catalogue))))
            {
                program.RunJob(() => program.App.GetPopularTracks(new List<string> { "house", "deep house" }));

                Assert.Equal(250, program.App.GetTrackList(TrackListType.Playlist).Count);
                Assert.Equal("250 new tracks, 0 updated, 0 already listened to, 0 filtered out, 0 on compilations", program.Notifications.Last());
            }
        }
    }
}
