/*
 * Plays and preloads the tracks that a local search puts in the playlist. Three previews exist on
 * disk and one does not. The tests cover: skipping tracks on "next", marking history, a disk-space
 * threshold that blocks preloading, an empty preload folder that still raises the finished event,
 * and housekeeping that deletes preload files no list refers to.
 * ApplicationLogic.MinDiskSpaceAllowedInMB is static, so every test that preloads sets it first.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Core;
using Xunit;

namespace Tests.Core
{
    public class PlaybackAndPreloadTests
    {
        /// <summary>
        /// Every row is dated today, so date limits never remove a row.
        /// </summary>
        private static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");

        /// <summary>
        /// A program whose playlist holds a search's tracks: Anna's A1 and A2, Bo's B whose
        /// preview is missing, and Cy's C.
        /// </summary>
        private static RunningApp ProgramWithPlaylist(TempFolder pages)
        {
            var store = StoreConfigurations.Store("Pages", "Html");
            store.BaseSearchURL = "file://" + pages.Path + "/search.html";
            store.HasOfflineContentRights = true;
            foreach (var preview in new[] { "a1.mp3", "a2.mp3", "c.mp3" })
            {
                // No file is written for missing.mp3, so B's preview cannot be loaded.
                File.WriteAllText(pages.File(preview), "audio " + preview);
            }
            File.WriteAllText(pages.File("search.html"), StoreConfigurations.TrackRow("Anna", "A1", Today, preview: "a1.mp3") + StoreConfigurations.TrackRow("Anna", "A2", Today, preview: "a2.mp3")
                + StoreConfigurations.TrackRow("Bo", "B", Today, preview: "missing.mp3") + StoreConfigurations.TrackRow("Cy", "C", Today, preview: "c.mp3"));
            var program = new RunningApp(null, store);
            // The search URL has no placeholder, so any term reads the same page and fills the
            // playlist with A1, A2, B and C in that order.
            program.RunJob(() => program.App.GetMoreByArtist("any"));
            return program;
        }

        [Fact]
        public void NextSkipsTheSameArtistAndATrackThatFailsAndMarksOnlyThePlayedTrackListened()
        {
            using (var pages = new TempFolder())
            using (var program = ProgramWithPlaylist(pages))
            {
                program.App.GetApplicationSettings().bMediaPlayerSkipTracksBySameArtist = true;
                var playlist = program.App.GetTrackList(TrackListType.Playlist);

                program.App.PlayNextPlaylistTrack();
                Assert.Equal("A1", program.App.GetPlayingPlaylistTrack().Title);
                // A2 is skipped because it has the same artist as A1, and B fails because its
                // preview is missing. Playback therefore lands on C.
                program.App.PlayNextPlaylistTrack();

                Assert.Equal("C", program.App.GetPlayingPlaylistTrack().Title);
                // Only A1, which actually played, is in history. Index 2 is B, which failed and is
                // not recorded.
                Assert.True(program.App.GetTrackHistoryManager().IsTrackInHistory(playlist[0]));
                Assert.False(program.App.GetTrackHistoryManager().IsTrackInHistory(playlist[2]));
                // The listen statistics count one listened track.
                Assert.Equal(1, StatsHelper.GetListenHistoryData().ListeningTrackCount);
            }
        }

        [Fact]
        public void PreloadingStopsAtTheDiskSpaceThreshold()
        {
            using (var pages = new TempFolder())
            using (var program = ProgramWithPlaylist(pages))
            {
                // No drive can have int.MaxValue megabytes free, so preloading stops before
                // writing any file.
                ApplicationLogic.MinDiskSpaceAllowedInMB = int.MaxValue;
                program.RunJob(() => program.App.PreloadTracks());

                Assert.StartsWith("Insufficient storage space remaining", program.Notifications.Last());
                // The preload folder either doesn't exist or holds no files.
                Assert.False(Directory.Exists(program.AppData.File("preloads")) && Directory.GetFiles(program.AppData.File("preloads")).Any());

                ApplicationLogic.MinDiskSpaceAllowedInMB = 0;
                program.RunJob(() => program.App.PreloadTracks());
                // With no threshold, A1, A2 and C are preloaded. B has no preview to fetch.
                Assert.Equal(3, program.App.GetTrackList(TrackListType.Playlist).Count(track => track.IsPreloaded()));
            }
        }

        [Fact]
        public void PreloadingWithNoPreloadFolderSetEndsAndSaysItHasFinished()
        {
            using (var program = new RunningApp(null))
            {
                // An empty preload directory must still end the job with the finished event rather
                // than leave it hanging.
                program.Environment.PreloadDirectory = "";
                var finished = new ManualResetEventSlim();
                program.App.PreloadFinishedEvent += () => finished.Set();
                program.RunJob(() => program.App.PreloadTracks());

                // The event has to fire within ten seconds, or the test fails.
                Assert.True(finished.Wait(TimeSpan.FromSeconds(10)));
            }
        }

        [Fact]
        public void HousekeepingDeletesPreloadsThatNoListHolds()
        {
            using (var pages = new TempFolder())
            using (var program = ProgramWithPlaylist(pages))
            {
                ApplicationLogic.MinDiskSpaceAllowedInMB = 0;
                program.RunJob(() => program.App.PreloadTracks());
                // This file name belongs to no track in any list.
                var stray = program.AppData.File("preloads/preview-999.mp3");
                File.WriteAllText(stray, "left from a removed track");

                program.App.Housekeeping();

                Assert.False(File.Exists(stray));
                // Only the three preloads of playlist tracks remain.
                Assert.Equal(3, Directory.GetFiles(program.AppData.File("preloads")).Length);
            }
        }
    }
}
