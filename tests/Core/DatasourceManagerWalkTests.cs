/*
 * Walks an Html store's genre pages through DatasourceManager's cursor loop: ResetAllCursors, then
 * fetch chunks while ChunksToFetch is true. The pages are local files linked by "next" anchors.
 * The first test checks that every selected genre is followed across its pages, that rows older
 * than the allowed window are left out, and that one fetch time is kept per genre. The second
 * checks that popular and chart walks leave those fetch times alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using APICommon.Common;
using Core;
using Xunit;

namespace Tests.Core
{
    public class DatasourceManagerWalkTests
    {
        [Fact]
        public void LatestWalksEveryPageOfEverySelectedGenreAndKeepsAFetchTimePerGenre()
        {
            // These day limits are static, so each test sets them before it builds a manager.
            ApplicationLogic.MaxGetLatestDays = 30;
            ApplicationLogic.MinGetLatestDays = 0;
            var today = DateTime.Today.ToString("yyyy-MM-dd");
            // Sixty days back lies outside the 30-day maximum, so a row with this date is not
            // expected in the results.
            var old = DateTime.Today.AddDays(-60).ToString("yyyy-MM-dd");
            using (var folder = new TempFolder())
            {
                foreach (var genre in new[] { "house", "techno" })
                {
                    // The last page of each genre links to a third page that is never written. The
                    // walk still ends with the rows it has already read.
                    File.WriteAllText(folder.File(genre + "-1.html"), StoreConfigurations.TrackRow("Anna", genre + " one", today) + $"<a class='next' href='{genre}-2.html'>next</a>");
                    File.WriteAllText(folder.File(genre + "-2.html"), StoreConfigurations.TrackRow("Bo", genre + " two", today) + StoreConfigurations.TrackRow("Cy", genre + " old", old) + $"<a class='next' href='{genre}-3.html'>next</a>");
                }
                var store = StoreConfigurations.Store("Pages", "Html");
                // Trance has no page files. It is suppressed below, so it is never fetched.
                store.AvailableGenres = new Dictionary<string, string> { { "House", "house" }, { "Techno", "techno" }, { "Trance", "trance" } };
                // __GenreString__ is replaced by each genre's string, which gives URLs such as
                // house-1.html and techno-1.html.
                store.BaseDatasourceURLs = new List<string> { "file://" + folder.Path + "/__GenreString__-1.html" };

                var manager = new DatasourceManager(new List<TrackDatasource> { new TrackDatasourceHtml(store) }, new DataAccessManager(folder.File("db.s3db")), new DLL_Settings());
                manager.UnsupressAllGenres();
                manager.GetSupressedGenres()["Pages"]["Trance"] = true;
                manager.Persist();
                // Two chunks, one each for House and Techno.
                Assert.Equal(2, manager.GetTotalDataChunks());

                var titles = new List<string>();
                manager.ResetAllCursors();
                while (manager.ChunksToFetch())
                {
                    titles.AddRange(manager.GetNextChunk(FilterMode.Exclude, -1).Select(t => t.Title));
                }

                Assert.Equal(new[] { "house one", "house two", "techno one", "techno two" }, titles);
                // There is only one key per genre: the mode name plus the URL of that genre's
                // first page, and never one for a later page.
                Assert.Equal(new[] { "Excludefile://" + folder.Path + "/house-1.html", "Excludefile://" + folder.Path + "/techno-1.html" }, manager.GetLastFetchTimes().Keys.OrderBy(k => k));
            }
        }

        [Fact]
        public void PopularAndChartWalksLeaveTheLatestFetchTimesSoLatestStillFindsTracksOfTheLastDays()
        {
            ApplicationLogic.MaxGetLatestDays = 30;
            ApplicationLogic.MinGetLatestDays = 0;
            using (var folder = new TempFolder())
            {
                // The single row is two days old, which lies inside the 0 to 30 day window.
                File.WriteAllText(folder.File("house-1.html"), StoreConfigurations.TrackRow("Anna", "two days old", DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd")));
                var store = StoreConfigurations.Store("Pages", "Html");
                store.AvailableGenres = new Dictionary<string, string> { { "House", "house" } };
                store.BaseDatasourceURLs = new List<string> { "file://" + folder.Path + "/__GenreString__-1.html" };
                var manager = new DatasourceManager(new List<TrackDatasource> { new TrackDatasourceHtml(store) }, new DataAccessManager(folder.File("db.s3db")), new DLL_Settings());
                manager.UnsupressAllGenres();

                // Each walk needs its own ResetAllCursors, or ChunksToFetch would report that
                // nothing is left after the first walk.
                manager.ResetAllCursors();
                while (manager.ChunksToFetch())
                {
                    manager.GetPopularTracksChunk(FilterMode.Exclude, null);
                }
                manager.ResetAllCursors();
                while (manager.ChunksToFetch())
                {
                    manager.GetTracksFromChartChunk(FilterMode.Exclude, null);
                }

                var titles = new List<string>();
                manager.ResetAllCursors();
                while (manager.ChunksToFetch())
                {
                    titles.AddRange(manager.GetNextChunk(FilterMode.Exclude, -1).Select(t => t.Title));
                }
                // The later latest walk still returns the two-day-old track, so the popular and
                // chart walks did not shorten its window.
                Assert.Equal(new[] { "two days old" }, titles);
            }
        }
    }
}
