/*
 * Checks that DatasourceManager stores fetch times, per-store switches and genre choices in its
 * database, so that a second manager opened on the same file reads them back. Both managers come
 * from NewManager with identical datasources, so any difference between them must come from what
 * was stored. The genre test also shows that a fresh manager has no genre selected until one is
 * unsuppressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using APICommon.Common;
using Core;
using Xunit;

namespace Tests.Core
{
    public class DatasourceManagerTests
    {
        /// <summary>
        /// Builds the same two datasources each time, iTunes and the "Pages" Html store. Only the
        /// database path links one manager to the next.
        /// </summary>
        private static DatasourceManager NewManager(string databasePath)
        {
            var pages = StoreConfigurations.HouseAndTechno("http://pages.example/__GenreString__");
            return new DatasourceManager(new List<TrackDatasource> { new TrackDatasourceiTunes(), new TrackDatasourceHtml(pages) }, new DataAccessManager(databasePath), new DLL_Settings());
        }

        [Fact]
        public void PersistedChoicesAndFetchTimesAreReadBackByANewManager()
        {
            using (var folder = new TempFolder())
            {
                var manager = NewManager(folder.File("db.s3db"));
                var fetched = new DateTime(2026, 12, 1, 10, 0, 0);
                // Each fetch-time key is the filter mode name followed directly by the fetched
                // URL.
                manager.SetLastFetchTimes(new SerializableDictionary<string, DateTime> { { "Excludehttp://store.example/house", fetched } });
                // The suppressed-genre map includes an entry for "Gone", a store that no manager
                // registers.
                manager.SetDatasourceUserSettings(new DatasourceUserSettings
                {
                    DatasourceSettings = new SerializableDictionary<string, SerializableDictionary<string, bool>> { { "iTunes", new SerializableDictionary<string, bool> { { "UseWhenSearching", false } } } },
                    SuppressedGenres = new SerializableDictionary<string, SerializableDictionary<string, bool>> { { "iTunes", new SerializableDictionary<string, bool> { { "Pop", false } } }, { "Gone", new SerializableDictionary<string, bool>() } }
                });

                var reloaded = NewManager(folder.File("db.s3db"));
                Assert.Equal(fetched, reloaded.GetLastFetchTimes()["Excludehttp://store.example/house"]);
                Assert.False(reloaded.GetDatasourceSettings()["iTunes"]["UseWhenSearching"]);
                // With UseWhenSearching turned off, iTunes drops out of the search list and only
                // Pages remains.
                Assert.Equal(new[] { "Pages" }, reloaded.GetRegisteredDatasourcesForSearching().Select(datasource => datasource.GetName()));
                // The "Gone" entry is not read back. Only registered datasources appear, in the
                // order they were registered.
                Assert.Equal(new[] { "iTunes", "Pages" }, reloaded.GetSupressedGenres().Keys);
                Assert.False(reloaded.GetSupressedGenres()["iTunes"]["Pop"]);
            }
        }

        [Fact]
        public void GenreSelectionSurvivesANewManager()
        {
            using (var folder = new TempFolder())
            {
                var manager = NewManager(folder.File("db.s3db"));
                // A new manager counts zero chunks because it has no selected genres yet.
                Assert.Equal(0, manager.GetTotalDataChunks());
                manager.UnsupressAllGenres("Pages");
                // The dictionary returned here is live: setting Techno to true suppresses it, and
                // Persist then saves the change.
                manager.GetSupressedGenres()["Pages"]["Techno"] = true;
                manager.Persist();

                var reloaded = NewManager(folder.File("db.s3db"));
                // The selected genre comes back as the store's genre string "house", not as the
                // display name "House".
                Assert.Equal(new[] { "house" }, reloaded.GetAllSelectedGenres());
                Assert.Equal(new[] { "Pages" }, reloaded.GetAllSelectedDatasourceNames());
                // One chunk for the one selected genre.
                Assert.Equal(1, reloaded.GetTotalDataChunks());
            }
        }
    }
}
