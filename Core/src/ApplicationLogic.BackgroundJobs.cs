/*
 * Runs the long background work behind track fetching, preview preloading, shortlist price
 * rechecking and Spotify shortlist syncing, and also steps through playlist playback. The public
 * entry points start a job through BackgroundJobManager.StartJob only while IsProcessing(true)
 * reports idle, and otherwise just log and drop the request. The job bodies poll
 * BackgroundJobManager.StopIsPending between steps, report progress through events, and call
 * FinishBackgroundJob before saving their final action or raising a finished event. Both fetch
 * routines can chain into PreloadTracks afterwards, and the playback methods share the
 * _trackFailedToPlay flag between calls.
 */
using APICommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using APICommon.Common;
using APICommon.ThirdPartyAPI;
using APICommon.ThirdPartyAPI.Spotify;
using Core.ActionTracking;
using Core.AutoSync;
using Core.ThirdPartyAPI;
using Core.OperationResults;
using log4net;

namespace Core
{
    public partial class ApplicationLogic
    {
        #region Events

        /// <summary>
        /// Forwards preload progress to subscribers only when a handler is attached.
        /// BackgroundPreloadTracks passes null tracks for its opening 0% report and a one-element
        /// list for each track it handles.
        /// </summary>
        internal void RaisePreloadProgressEvent(int progress, string text, JobActionResult jobActionResult, List<PreloadTrack> tracks)
        {
            if (PreloadProgressEvent != null)
                PreloadProgressEvent(progress, text, jobActionResult, tracks);
        }

        /// <summary>
        /// BackgroundPreloadTracks raises this after FinishBackgroundJob on both its early exit and
        /// its normal end, so listeners get the signal whether or not anything was preloaded.
        /// </summary>
        internal void RaisePreloadFinishedEvent()
        {
            if (PreloadFinishedEvent != null)
                PreloadFinishedEvent();
        }

        /// <summary>
        /// Carries no payload, so listeners have to read the playlist again themselves to see what
        /// changed.
        /// </summary>
        internal void RaisePlaylistChangedEvent()
        {
            if (PlaylistChangedEvent != null)
                PlaylistChangedEvent();
        }

        #endregion

        #region BackgroundJob Methods
        /// <summary>
        /// Pulls chunks from the datasource manager until no chunks remain, a stop is requested,
        /// the playlist reaches MaxTracklistItems or an unexpected exception occurs. Each chunk is
        /// filtered, optionally stripped of compilation tracks, checked against listening history,
        /// resolved further for datasources that require follow, pushed to the playlist and
        /// reported. The totals are then shown to the user, the job is finished, a cancelled or
        /// finished action is recorded, and a preload may follow.
        /// </summary>
        private void BackgroundGetLatestTracks(FilterMode filterMode, int daysFrom)
        {
            // These running totals live outside the try block, so the summary after the outer
            // catch still reports whatever was counted before a failure.
            var totalNew = 0;
            var totalUpdated = 0;
            var totalListened = 0;
            var totalFilteredOut = 0;
            var totalExcluded = 0;
            // Decides which final action is saved and blocks the automatic preload after a
            // cancelled run.
            var stopPending = false;
            // A breadcrumb written into the outer catch's log entry to show how far the failing
            // iteration got.
            var stage = 0;
            try
            {
                double progress = 0;
                // The bar is split evenly across all data chunks. For example, 4 chunks give 25
                // per step. The bar only advances when a genre runs out of pages (see the
                // GenreHasMore check below).
                var progressIncrement = 100.0 / _datasourceManager.GetTotalDataChunks();

                LogWriter.Info("Getting latest tracks");
                // FilterMode.Exclude records the plain get-latest action; every other mode records
                // the followed variant.
                if (filterMode.Equals(FilterMode.Exclude))
                {
                    ActionManager.SaveGetLatestAction();
                }
                else
                {
                    ActionManager.SaveGetLatestFollowedAction();
                }

                stage = 1;
                // Cursors are reset first so each run starts from the first chunk of every
                // datasource.
                _datasourceManager.ResetAllCursors();
                while (_datasourceManager.ChunksToFetch() && !BackgroundJobManager.StopIsPending())
                {
                    var fetchedDatasource = "";
                    // The limit is checked before fetching, so no chunk is requested once the
                    // playlist is already full.
                    if (_playlistManager.GetTrackList().Count >= MaxTracklistItems)
                    {
                        ReportMaxTracksLimitReached(TrackListType.Playlist);
                        break;
                    }

                    // This starts empty so that, when the fetch throws ContentFetchException, the
                    // later stages run on nothing and the chunk is reported as Error instead of
                    // ending the job.
                    var tracksToProcess = new List<DLL_Track>();
                    var stageFailure = false;
                    try
                    {
                        var tracksChunk = _datasourceManager.GetNextChunk(filterMode, daysFrom);
                        fetchedDatasource = _datasourceManager.GetCurrentDatasourceName();

                        var tracksPassingFilters = _filterManager.FilterTracks(tracksChunk, filterMode, false);
                        // Counts tracks rejected by the filters. For example, a 50-track chunk
                        // with 42 passing adds 8.
                        totalFilteredOut = totalFilteredOut + (tracksChunk.Count - tracksPassingFilters.Count);

                        tracksToProcess = _appSettings.ExcludeTracksOnCompilations ? RemoveTracksOnCompilations(tracksPassingFilters) : tracksPassingFilters;
                        // Counts only the compilation removals. For example, 42 passing with 39
                        // left after compilation removal adds 3. When the setting is off, both
                        // counts match and this adds 0.
                        totalExcluded = totalExcluded + tracksPassingFilters.Count - tracksToProcess.Count;
                    }
                    catch (ContentFetchException cfe)
                    {
                        // Only ContentFetchException is absorbed per chunk; any other exception
                        // goes to the outer catch and ends the whole loop.
                        stageFailure = true;
                        LogWriter.Error("Exception raised [" + cfe.Message + "]");
                    }
                    

                    stage = 2;
                    // Returns the tracks that survive the listening-history pass along with how
                    // many tracks had already been listened to.
                    var processTracksResult = RemoveOrMarkTracksInListeningHistory(tracksToProcess, true);
                    var filteredTracks = processTracksResult.TracksAfterProcessing;

                    // Extended data is looked up only for tracks the playlist does not yet hold,
                    // so tracks already present cost no extra lookup.
                    if (_datasourceManager.CurrentDatasourceRequiresFollow())
                    {
                        foreach (var track in filteredTracks)
                        {
                            if (!_playlistManager.IsTrackInList(track))
                            {
                                _datasourceManager.ResolveExtendedTrackDataUsingCurrentDatasource(track);
                            }

                            // This break only leaves the per-track loop. The tracks resolved so
                            // far are still pushed, and the stop check after the push then ends
                            // the chunk loop.
                            if (BackgroundJobManager.StopIsPending())
                            {
                                stopPending = true;
                                break;
                            }

                        }
                    }

                    stage = 3;
                    var processResult = PushTracksToPlaylist(filteredTracks);
                    var tracksAdded = processResult.TracksAdded.Count;
                    var tracksUpdated = processResult.TracksUpdated.Count;

                    // Stopping here keeps the chunk's tracks in the playlist, but its counts never
                    // reach the totals and no progress event is sent for it.
                    if (BackgroundJobManager.StopIsPending())
                    {
                        stopPending = true;
                        break;
                    }

                    JobActionResult jobActionResult;

                    // The result is Error when the fetch failed, Success when at least one track
                    // was added or updated, and Warning otherwise, for example when every track
                    // was filtered out or already listened to.
                    if (stageFailure)
                    {
                        jobActionResult = JobActionResult.Error;
                    }
                    else if ((processResult.TracksAdded.Count + processResult.TracksUpdated.Count) > 0)
                    {
                        jobActionResult = JobActionResult.Success;
                    }
                    else
                    {
                        jobActionResult = JobActionResult.Warning;
                    }


                    stage = 4;
                    // This second limit check ends the loop as soon as this chunk filled the
                    // playlist. Breaking here also leaves this chunk's counts out of the totals
                    // and sends no progress event.
                    if (_playlistManager.GetTrackList().Count >= MaxTracklistItems)
                    {
                        ReportMaxTracksLimitReached(TrackListType.Playlist);
                        break;
                    }

                    stage = 5;

                    LogWriter.Info($"Tracks Added [{tracksAdded}] Tracks Updated [{tracksUpdated}] Tracks Already Listened [{processTracksResult.NoOfTracksListened}] Source[{fetchedDatasource}]");

                    stage = 6;
                    totalNew = totalNew + tracksAdded;
                    totalUpdated = totalUpdated + tracksUpdated;
                    totalListened = totalListened + processTracksResult.NoOfTracksListened;

                    stage = 7;
                    // Progress advances and settings are saved only when the current genre has no
                    // more pages, so a genre spread over several pages moves the bar once.
                    if (!_datasourceManager.GenreHasMore())
                    {
                        progress = progress + progressIncrement;

                        stage = 8;
                        SaveApplicationSettings();
                    }

                    stage = 9;
                    // The cast truncates. For example, three steps of 33.33 give 99.99, which
                    // reports 99.
                    if (TrackUpdateProgressEvent != null)
                        TrackUpdateProgressEvent((int)progress, jobActionResult);

                    // There is no break here; the while condition reads StopIsPending again and
                    // exits.
                    if (BackgroundJobManager.StopIsPending())
                    {
                        stopPending = true;
                        LogWriter.Info("Getting latest tracks cancelled");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception other than a chunk fetch failure ends fetching but falls through
                // to the summary and FinishBackgroundJob. Because stopPending is usually still
                // false, the automatic preload can still start.
                LogWriter.Error(ErrorHandler.ExtractExceptionInfo(ex, $"BackgroundGetLatest DebugStage[{stage}]", false));
            }

            LogWriter.Info($"New Tracks Found [{totalNew}] Tracks Updated [{totalUpdated}] Tracks Already Listened [{totalListened}]");
            NotifyUserOfTrackFetchResult(totalNew, totalUpdated, totalListened, totalFilteredOut, totalExcluded);

            // This runs before PreloadTracks, which starts nothing while IsProcessing(true) is
            // true.
            FinishBackgroundJob();

            LogWriter.Info("Finished getting latest tracks");
            if (stopPending)
            {
                ActionManager.SaveGetCancelledAction();
            }
            else
            {
                ActionManager.SaveGetFinishedAction();
            }

            if (_appSettings.bAutoPreloadAfterGetLatest && !stopPending)
            {
                PreloadTracks();
            }
        }

        /// <summary>
        /// Pages through an API result set by offset. data must be a List&lt;string&gt; for
        /// "Popular" and a string for "Chart". Any other fetchType throws
        /// ArgumentOutOfRangeException inside the loop; that is caught as a failed page, and the
        /// initial increment of 100 then ends the loop after one pass.
        /// </summary>
        private void FetchTracksFromAPI(string fetchType, FilterMode filterMode, object data)
        {
            double progress = 0;
            // Starts at a full 100 so that a first response with no tracks, or a failed first
            // request, ends the loop after one iteration.
            double progressIncrement = 100;
            // The offset sent to the API; 0 requests the first page.
            var start = 0;

            LogWriter.Info($"Getting [{fetchType}] tracks from API");

            // Only these two fetch types record a start action.
            if (fetchType.Equals("Popular"))
            {
                ActionManager.SaveGetPopularAction();
            }
            else if (fetchType.Equals("Chart"))
            {
                ActionManager.SaveGetChartPlaylistAction();
            }

            int totalNew = 0;
            int totalUpdated = 0;
            int totalListened = 0;
            bool stopPending = false;

            while (progress < 100 && !BackgroundJobManager.StopIsPending())
            {
                if (_playlistManager.GetTrackList().Count >= MaxTracklistItems)
                {
                    ReportMaxTracksLimitReached(TrackListType.Playlist);
                    break;
                }

                // Empty by default, so a failed request or a response with zero tracks pushes
                // nothing.
                List<DLL_Track> filteredTracks = new List<DLL_Track>();
                bool stageFailure = false;
                try
                {
                    GetTracksResponse getTracksResponse;
                    switch (fetchType)
                    {
                        case "Popular":
                            getTracksResponse = ApiUtils.GetPopularTracks((List<string>)data, start, ApplicationInstanceId);
                            break;
                        case "Chart":
                            getTracksResponse = ApiUtils.GetChartTracks((string)data, start, ApplicationInstanceId);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(fetchType));
                    }

                    LogWriter.Debug($"Finished Fetching Tracks From API Count[{getTracksResponse.TotalTracks}]");
                    if (getTracksResponse.TotalTracks > 0)
                    {
                        filteredTracks = _filterManager.FilterTracks(getTracksResponse.Tracks, filterMode, false);

                        // Each page is worth 100 divided by the page count. For example, 250
                        // tracks with 50 per page gives 5 pages of 20, and the fifth page reaches
                        // 100. With 260 tracks, each step is about 19.23, and the sixth page
                        // pushes progress past 100 to end the loop.
                        progressIncrement = 100 / (((double)getTracksResponse.TotalTracks) / ApiUtils.TracksToReturnDuringGet);

                        // The offset moves only while tracks remain past this page. For example,
                        // at offset 200 with 50 tracks returned and a total of 250, nothing
                        // remains, so start stays put. The next offset comes from the page size,
                        // not from how many tracks came back.
                        if (getTracksResponse.TotalTracks > getTracksResponse.Offset + getTracksResponse.Tracks.Count)
                        {
                            start = getTracksResponse.Offset + ApiUtils.TracksToReturnDuringGet;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed page still advances progress by the last known increment, so
                    // repeated failures cannot keep the loop running forever.
                    stageFailure = true;
                    LogWriter.Error("Exception raised [" + ex.Message + "]");
                }

                // Runs even on an empty list, which yields no tracks and a listened count of 0.
                var processTracksResult = RemoveOrMarkTracksInListeningHistory(filteredTracks, true);
                LogWriter.Debug($"Processed Tracks for Listening History ListenedCount[{processTracksResult.NoOfTracksListened}]");
                var tracksAfterProcessing = processTracksResult.TracksAfterProcessing;
                var tracksListenedTo = processTracksResult.NoOfTracksListened;


                var processResult = PushTracksToPlaylist(tracksAfterProcessing);
                
                LogWriter.Debug($"Pushed tracks to playlist");

                // A stop after the push keeps the page's tracks but leaves its counts out of the
                // totals.
                if (BackgroundJobManager.StopIsPending())
                {
                    stopPending = true;
                    break;
                }

                JobActionResult jobActionResult;

                if (stageFailure)
                {
                    jobActionResult = JobActionResult.Error;
                }
                else if ((processResult.TracksAdded.Count + processResult.TracksUpdated.Count) > 0)
                {
                    jobActionResult = JobActionResult.Success;
                }
                else
                {
                    jobActionResult = JobActionResult.Warning;
                }


                // This break also skips adding the page's counts and sending its progress event.
                if (_playlistManager.GetTrackList().Count >= MaxTracklistItems)
                {
                    ReportMaxTracksLimitReached(TrackListType.Playlist);
                    break;
                }

                LogWriter.Info($"Tracks Added [{processResult.TracksAdded.Count}] " +
                               $"Tracks Updated [{processResult.TracksUpdated.Count}] " +
                               $"Tracks Already Listened [{tracksListenedTo}]");

                totalNew = totalNew + processResult.TracksAdded.Count;
                totalUpdated = totalUpdated + processResult.TracksUpdated.Count;
                totalListened = totalListened + tracksListenedTo;

                progress = progress + progressIncrement;
                if (TrackUpdateProgressEvent != null)
                    TrackUpdateProgressEvent((int)progress, jobActionResult);

                if (BackgroundJobManager.StopIsPending())
                {
                    stopPending = true;
                    LogWriter.Info($"Getting [{fetchType}] tracks from API cancelled");
                }
            }

            LogWriter.Info($"New Tracks Found [{totalNew}] Tracks Updated [{totalUpdated}] Tracks Already Listened [{totalListened}]");
            // This path neither counts filtered-out nor compilation-excluded tracks, so both are
            // reported as 0.
            NotifyUserOfTrackFetchResult(totalNew, totalUpdated, totalListened, 0, 0);

            FinishBackgroundJob();

            LogWriter.Info($"Finished getting [{fetchType}] tracks from API");
            if (stopPending)
            {
                ActionManager.SaveGetCancelledAction();
            }
            else
            {
                ActionManager.SaveGetFinishedAction();
            }

            // This mirrors the latest-tracks job, so either fetch can be followed by an automatic
            // preload when it was not cancelled.
            if (_appSettings.bAutoPreloadAfterGetLatest && !stopPending)
            {
                PreloadTracks();
            }
        }

        /// <summary>
        /// Unknown makes BackgroundPreloadTracks consider both the playlist and the shortlist. A
        /// request made while a job is running is logged and dropped, not queued.
        /// </summary>
        public void PreloadTracks()
        {
            LogWriter.Debug("Requesting TrackPreload job");

            if (!BackgroundJobManager.IsProcessing(true))
            {
                BackgroundJobManager.StartJob(() =>
                {
                    BackgroundPreloadTracks(TrackListType.Unknown); 
                }, "Preloading tracks..");
            }
            else
            {
                LogWriter.Debug("Background Job Manager reports BUSY");
            }
        }

        /// <summary>
        /// Playlist or Shortlist limits the candidates to that list. Any value other than those two
        /// or Unknown collects no tracks, so the job finishes after a "0 of 0" report.
        /// </summary>
        public void PreloadTracks(TrackListType listType)
        {
            LogWriter.Debug("Requesting TrackPreload job");

            if (!BackgroundJobManager.IsProcessing(true))
            {
                BackgroundJobManager.StartJob(() =>
                {
                    BackgroundPreloadTracks(listType);
                }, "Preloading tracks..");
            }
            else
            {
                LogWriter.Debug("Background Job Manager reports BUSY");
            }
        }

        /// <summary>
        /// Gathers tracks not yet preloaded from the requested lists, merges duplicates, caps the
        /// batch, then preloads each track while watching free disk space, preview URL resolution
        /// and content rights. Progress is reported per handled track, and the job is finished
        /// before the finished event.
        /// </summary>
        private void BackgroundPreloadTracks(TrackListType listType)
        {
            // Without a directory, the job is still finished and the finished event raised, so
            // this early exit closes the job like the normal path.
            if (string.IsNullOrEmpty(_envSettings.PreloadDirectory))
            {
                LogWriter.Warn("NOT Preloading, no preload directory set");
                FinishBackgroundJob();
                RaisePreloadFinishedEvent();
                return;
            }

            LogWriter.Debug("Performing Background TrackPreload()");

            var downloadTracks = new List<PreloadTrack>();
            if (listType.Equals(TrackListType.Unknown) || listType.Equals(TrackListType.Playlist))
            {
                // Iterates an array copy of what GetNonPreloadedTracks returns.
                foreach (var preloadableTrack in _playlistManager.GetNonPreloadedTracks().ToArray())
                {
                    downloadTracks.Add(new PreloadTrack() { Track = preloadableTrack, TrackListTypes = new List<TrackListType>() { TrackListType.Playlist} });
                }
            }

            if (listType.Equals(TrackListType.Unknown) || listType.Equals(TrackListType.Shortlist))
            {
                // A track that is not yet preloaded on both lists becomes one PreloadTrack
                // carrying both list types. It is downloaded once, and both list entries are
                // updated afterwards. Matching uses Track.Equals with a linear scan of the tracks
                // gathered so far.
                foreach (var preloadableTrack in _shortlistManager.GetNonPreloadedTracks().ToArray())
                {
                    var foundIt = false;
                    foreach (var pT in downloadTracks)
                    {
                        if (pT.Track.Equals(preloadableTrack))
                        {
                            pT.TrackListTypes.Add(TrackListType.Shortlist);
                            foundIt = true;
                            break;
                        }
                    }
                    if (!foundIt)
                    { 
                        downloadTracks.Add(new PreloadTrack() { Track = preloadableTrack, TrackListTypes = new List<TrackListType>(){TrackListType.Shortlist} });
                    }
                }
            }

            // A batch size of 0 or less means no cap. For example, 120 candidates with a size of
            // 50 keep the first 50, and playlist tracks come first because they were added first.
            if (_appSettings.batchPreloadAmount > 0 && downloadTracks.Count > _appSettings.batchPreloadAmount)
            {
                downloadTracks = downloadTracks.Take(_appSettings.batchPreloadAmount).ToList();
            }

            LogWriter.Info($"Preloading [{downloadTracks.Count}] tracks");

            RaisePreloadProgressEvent(0, $"Preloading tracks.. 0 of {downloadTracks.Count}", JobActionResult.Success, null);
            double progress = 0;
            double progressIncrement = 0;
            // Skipping the division for an empty batch leaves the increment at 0.
            if (downloadTracks.Count > 0)
            {
                progressIncrement = 100.0 / downloadTracks.Count;
            }

            bool diskSpaceLow = false;
            int numTracksCached = 0;
            bool shownTrackContentRightsMsg = false;

            foreach (var preloadableTrack in downloadTracks)
            {
                if (BackgroundJobManager.StopIsPending())
                {
                    break;
                }

                // Free space is read again before every track, so preloading stops as soon as the
                // threshold is crossed mid-batch.
                var freeSpace = NetworkHelper.GetDiskSpaceFromPathInMB(_envSettings.PreloadDirectory);
                if (freeSpace <= MinDiskSpaceAllowedInMB)
                {
                    LogWriter.Warn($"Free space threshold of [{MinDiskSpaceAllowedInMB}]MB reached, Freespace on [{_envSettings.PreloadDirectory}] is [{freeSpace}]MB");

                    diskSpaceLow = true;
                    break;
                }

                bool trackPreviewResolvingFailed = false;
                // A failed resolution does not skip the track. It falls through, is reported with
                // Error and is counted as handled.
                if (_datasourceManager.TrackPreviewUrlNeedsResolving(preloadableTrack.Track))
                {
                    LogWriter.Debug("Resolving PreviewURL [" + preloadableTrack.Track.GetPreviewURL() + "]");
                    if (!_datasourceManager.ResolveExtendedTrackData(preloadableTrack.Track))
                    {
                        trackPreviewResolvingFailed = true;
                        LogWriter.Warn("Failed resolving PreviewURL [" + preloadableTrack.Track.GetPreviewURL() + "] for Track[" + preloadableTrack.Track.Title + "]");
                    }
                    else
                    {
                        LogWriter.Debug("PostResolve PreviewURL [" + preloadableTrack.Track.GetPreviewURL() + "]");
                    }
                }

                var hasContentRights = _datasourceManager.AtLeastOneDatasourceHasContentRights(preloadableTrack.Track);
                // A track is skipped only when there are no extended permissions, no datasource
                // has content rights and the override is off. Skipped tracks advance neither
                // progress nor the counter, so the bar can end below 100 and the text below the
                // total. The message appears at most once per job.
                if (!HasExtendedPermissions() && !hasContentRights && !_envSettings.OverrideOfflineContentRightsRestriction)
                {
                    if (!shownTrackContentRightsMsg)
                    {
                        RaiseShowMessageEvent("Content Rights", "Some or all the tracks in your list cannot be cached for offline listening due to restricted content rights, only tracks without that restriction will be cached.", MessageType.Exclamation, MessageButtons.Ok);
                        shownTrackContentRightsMsg = true;
                    }
                }
                else
                {
                    JobActionResult actionResult;
                    // Short-circuits so PreloadTrack is never called for a track whose preview URL
                    // failed to resolve.
                    if (!trackPreviewResolvingFailed && _playlistManager.PreloadTrack(preloadableTrack.Track))
                    {
                        foreach (var type in preloadableTrack.TrackListTypes)
                        {
                            // Persists the preload against every list the track was merged from.
                            _dataAccessManager.UpdateTrackInList(preloadableTrack.Track, type, "Preload");
                        }
                        actionResult = JobActionResult.Success;
                    }
                    else
                    {
                        actionResult = JobActionResult.Error;
                    }
                    
                    progress = progress + progressIncrement;
                    // This counts failed attempts too, so "n of total" shows handled tracks, not
                    // successful downloads.
                    numTracksCached++;

                    RaisePreloadProgressEvent((int)progress, $"Preloading tracks.. {numTracksCached} of {downloadTracks.Count}", actionResult, new List<PreloadTrack>() { preloadableTrack });

                }
            }

            // The disk warning is shown once, after the loop, instead of from inside it.
            if (diskSpaceLow)
            {
                LogWriter.Warn($"Free space threshold of [{MinDiskSpaceAllowedInMB}MB] reached for preload directory, preloading terminated");
                RaiseShowMessageEvent("Insufficient storage space remaining", $"The free space threshold of {MinDiskSpaceAllowedInMB}MB has been reached so no more track previews can be preloaded.\n\nPlease clear up some space before trying to preload any more tracks.", MessageType.Exclamation, MessageButtons.Ok);
            }

            FinishBackgroundJob();

            RaisePreloadFinishedEvent();
            LogWriter.Debug("Finished Background TrackPreload()");
        }
        #endregion

        #region BackgroundJobs
        /// <summary>
        /// Takes a clone of the shortlist before the job starts, so the worker iterates a snapshot
        /// while writing its changes to the live items it matches.
        /// </summary>
        public void RecheckPrices()
        {
            LogWriter.Debug($"Start RecheckPrices() of all shortlist tracks");

            if (!BackgroundJobManager.IsProcessing(true))
            {
                var oTracksToCheck = ObjectCopier.Clone(_shortlistManager.GetTrackList());
                BackgroundJobManager.StartJob(() => { DoRecheckPrices(oTracksToCheck); }, "RecheckPrices", "Rechecking prices..", true);
            }
            else
            {
                LogWriter.Debug("Background Job Manager reports BUSY");
            }
        }

        /// <summary>
        /// Like RecheckPrices, the job works on a cloned snapshot of the shortlist.
        /// </summary>
        public void PreviewShortlistInSpotify()
        {
            LogWriter.Debug($"Start PreviewShortlistInSpotify()");

            if (!BackgroundJobManager.IsProcessing(true))
            {
                var tracksToPreview = ObjectCopier.Clone(_shortlistManager.GetTrackList());
                BackgroundJobManager.StartJob(() => { DoSpotifyPreview(tracksToPreview); }, "PreviewShortlistInSpotify", "Syncing shortlist to Spotify..", true);
            }
            else
            {
                LogWriter.Debug("Background Job Manager reports BUSY");
            }
        }

        /// <summary>
        /// Unlike the overload above, this passes the caller's list without cloning.
        /// DoRecheckPrices adds prices and sources to those track objects, so the caller's tracks
        /// are changed.
        /// </summary>
        public void RecheckPrices(List<DLL_Track> tracksToCheck)
        {
            LogWriter.Debug($"Start RecheckPrices of {tracksToCheck.Count} tracks");

            if (!BackgroundJobManager.IsProcessing(true))
            {
                BackgroundJobManager.StartJob(() => { DoRecheckPrices(tracksToCheck); }, "RecheckPrices", "Rechecking prices..", true);
            }
            else
            {
                LogWriter.Debug("Background Job Manager reports BUSY");
            }
        }

        /// <summary>
        /// For each track, builds the current cheapest accurate price, then queries every recheck
        /// datasource in turn (retrying once with an alternative title). Prices, the first source,
        /// genres, cover and BPM are merged into both the snapshot track and the live shortlist
        /// item, which is persisted after each hit. Prices without a format are then stripped. At
        /// the end, it records the action unless stopped, reports the updated tracks to
        /// AutoSyncManager and finishes the job.
        /// </summary>
        private void DoRecheckPrices(List<DLL_Track> tracksToCheck)
        {
            var tracksChecked = new List<DLL_Track>();

            var datasources = _datasourceManager.GetRegisteredDatasourcesForRecheckingPrices(true);

            LogWriter.Info($"Rechecking prices using {datasources.Count} datasources");

            double progress = 0;
            // There is one step per datasource and track pair. For example, 3 datasources and 10
            // tracks give 3.33 per step. Tracks that are no longer on the shortlist never advance
            // the bar.
            double progressIncrement = 100.0 / (datasources.Count * tracksToCheck.Count);

            var trackNo = 0;
            foreach (var trackToCheck in tracksToCheck)
            {
                trackNo++;
                LogWriter.Info($"{trackNo}/{tracksToCheck.Count} Rechecking price on [{trackToCheck.Artist}][{trackToCheck.Title}]..");

                var currentCheapestPrice = _datasourceManager.GetCheapestAccuratePrice(trackToCheck, _appSettings.bPreferredFormatIsLossless, _appSettings.CurrencyCode, false);
                // A starting value that any real price below it beats when no current cheapest
                // price could be built.
                var cheapestPriceFoundSoFar = 99999.0;
                if (currentCheapestPrice != null)
                {
                    // If the price's source is no longer registered, the starting value above
                    // stays in place.
                    var ts = _datasourceManager.GetRegisteredDatasourceByName(currentCheapestPrice.Source);
                    if (ts != null)
                    {
                        cheapestPriceFoundSoFar = ts.BuildAccuratePrice(currentCheapestPrice, _appSettings.bPreferredFormatIsLossless, _appSettings.CurrencyCode);
                        LogWriter.Debug("CurrentCheapest[" + currentCheapestPrice.Source + ", " + cheapestPriceFoundSoFar + "]");
                    }
                    else
                    {
                        LogWriter.Warn($"Datasource[{currentCheapestPrice.Source}] missing when rechecking prices");
                    }
                }

                DLL_TrackPrice cheaperTrackPrice = null;
                TrackDatasource cheaperTrackSource = null;
                // Works on the live shortlist item. If the track has left the shortlist since the
                // snapshot was taken, all of its datasource checks are skipped.
                var shortlistTrackToUpdate = _shortlistManager.GetTrackListItemThatMatches(trackToCheck);
                if (shortlistTrackToUpdate != null)
                {
                    // The registered datasources are fetched again for each track instead of
                    // reusing the list counted above.
                    foreach (var ds in _datasourceManager.GetRegisteredDatasourcesForRecheckingPrices(true))
                    {
                        LogWriter.Info("Checking prices at [" + ds.GetName() + "]");

                        var performedTitleCorrectionRetry = false;
                        var trackTitleToSearchFor = ObjectCopier.Clone(trackToCheck);  //Need a copy cuz it might change with replaced title

                        DLL_Track foundShortlistTrack;
                        // This runs at most two searches: the original title, then the transformed
                        // title when the first search returned null or threw
                        // ContentFetchException.
                        while (true)
                        {
                            try
                            {
                                foundShortlistTrack = ds.SearchRecheckPricesTrackData(trackTitleToSearchFor, _appSettings.VoteForUnavailableTracks);
                            }
                            catch (ContentFetchException)
                            {
                                foundShortlistTrack = null;
                            }
                            
                            if (performedTitleCorrectionRetry || foundShortlistTrack != null)
                            {
                                break;
                            }

                            performedTitleCorrectionRetry = true;
                            var transformedTrackTitle = TrackComparisonManager.TransformTitleToAlternativeSearchTitle(trackTitleToSearchFor.Title);

                            //Check to determine if title name transformation yield different title results
                            //If not can't do a retry anyway
                            if (transformedTrackTitle.Equals(trackTitleToSearchFor.Title))
                            {
                                break;
                            }

                            trackTitleToSearchFor.Title = transformedTrackTitle;
                        }

                        JobActionResult jobActionResult;
                        if (foundShortlistTrack != null)
                        {
                            // Starts as Warning, meaning found but not cheaper. Each new price is
                            // compared with the price from before the search, which is not lowered
                            // here, so every later price below it replaces cheaperTrackPrice and
                            // sets Success.
                            jobActionResult = JobActionResult.Warning;
                            foreach (var newTrackPrice in foundShortlistTrack.Prices)
                            {
                                trackToCheck.AddPrice(newTrackPrice);
                                shortlistTrackToUpdate.AddPrice(newTrackPrice);
                                // Looks up each price's own source for the log line, while the
                                // comparison below uses the datasource being queried.
                                LogWriter.Debug("Checked [" + newTrackPrice.Source + "] Base[" + newTrackPrice.Price +
                                               "] Accurate[" + _datasourceManager.GetRegisteredDatasourceByName(newTrackPrice.Source)
                                .BuildAccuratePrice(newTrackPrice, _appSettings.bPreferredFormatIsLossless, _appSettings.CurrencyCode) + "]..");

                                if (ds.BuildAccuratePrice(newTrackPrice, _appSettings.bPreferredFormatIsLossless, _appSettings.CurrencyCode) < cheapestPriceFoundSoFar)
                                {
                                    cheaperTrackPrice = newTrackPrice;
                                    cheaperTrackSource = ds;
                                    jobActionResult = JobActionResult.Success;
                                }
                            }

                            // Only the first source entry of the found track is recorded.
                            trackToCheck.AddSource(foundShortlistTrack.Sources[0].Source, foundShortlistTrack.Sources[0].URL);
                            shortlistTrackToUpdate.AddSource(foundShortlistTrack.Sources[0].Source, foundShortlistTrack.Sources[0].URL);

                            if (foundShortlistTrack.Genres.Count > 0)
                            {
                                Utils.AddGenresToTrack(trackToCheck, foundShortlistTrack.Genres);
                                Utils.AddGenresToTrack(shortlistTrackToUpdate, foundShortlistTrack.Genres);
                            }

                            // A found cover fills the item only when it has none, and never
                            // overwrites an existing one.
                            if (!string.IsNullOrEmpty(foundShortlistTrack.CoverURL) && string.IsNullOrEmpty(shortlistTrackToUpdate.CoverURL))
                            {
                                shortlistTrackToUpdate.CoverURL = foundShortlistTrack.CoverURL;
                                trackToCheck.CoverURL = foundShortlistTrack.CoverURL;
                            }

                            // A positive BPM that differs replaces the stored value on both
                            // copies.
                            if (foundShortlistTrack.Bpm > 0 && !shortlistTrackToUpdate.Bpm.Equals(foundShortlistTrack.Bpm))
                            {
                                shortlistTrackToUpdate.Bpm = foundShortlistTrack.Bpm;
                                trackToCheck.Bpm = foundShortlistTrack.Bpm;
                            }

                            // Listeners are notified and the live item is persisted after every
                            // datasource that finds the track, not once per track.
                            this.RaiseTracksUpdatedOnShortlistEvent(new List<DLL_Track>() { shortlistTrackToUpdate });
                            _dataAccessManager.UpdateTrackInList(shortlistTrackToUpdate, TrackListType.Shortlist, "RecheckPrices");

                            // A track found by several datasources is recorded once for
                            // AutoSyncManager.
                            if (!tracksChecked.Contains(shortlistTrackToUpdate))
                            {
                                tracksChecked.Add(shortlistTrackToUpdate);
                            }

                        }
                        else
                        {
                            LogWriter.Debug("Checked [" + ds.GetName() + "] NO trackdata found");
                            jobActionResult = JobActionResult.Warning;
                        }

                        // Progress advances for every datasource queried, whether or not it found
                        // the track.
                        progress = progress + progressIncrement;
                        if (RecheckPricesProgressEvent != null)
                            RecheckPricesProgressEvent((int)progress, jobActionResult);

                        if (BackgroundJobManager.StopIsPending())
                        {
                            // This only leaves the datasource loop; the check after the summary
                            // log below ends the track loop.
                            break;
                        }
                    }

                    if (cheaperTrackPrice != null)
                    {
                        LogWriter.Info("Cheaper price found [" + cheaperTrackPrice.Source + ", " + cheaperTrackSource.BuildAccuratePrice(cheaperTrackPrice, _appSettings.bPreferredFormatIsLossless, _appSettings.CurrencyCode) + "]");
                    }
                    else
                    {
                        LogWriter.Info("No cheaper price found");
                    }

                    if (BackgroundJobManager.StopIsPending())
                    {
                        // A track cancelled here keeps its format-less prices, because the cleanup
                        // below is skipped.
                        break;
                    }

                    // Prices without a format are dropped only when at least one formatted price
                    // remains. For example, 3 prices with 1 unformatted lose that one, while 2
                    // prices that are both unformatted are all kept.
                    var pricesToRemove = new List<DLL_TrackPrice>();
                    foreach (var price in trackToCheck.Prices)
                    {
                        if (string.IsNullOrEmpty(price.Format))
                        {
                            pricesToRemove.Add(price);
                        }
                    }


                    if (trackToCheck.Prices.Count > pricesToRemove.Count)
                    {
                        foreach (var price in pricesToRemove)
                        {
                            trackToCheck.Prices.Remove(price);
                        }
                        // The live item is cleaned with the same rule, but the guard above counts
                        // only the snapshot's prices.
                        shortlistTrackToUpdate.Prices.RemoveAll(price => string.IsNullOrEmpty(price.Format));
                        
                        // Persists the snapshot track, which carries the same merged prices and
                        // sources, under the shortlist.
                        _dataAccessManager.UpdateTrackInList(trackToCheck, TrackListType.Shortlist, "RecheckPrices");
                    }
                }
            }

            // The action is saved only when the job was not stopped, while the AutoSync recording
            // and FinishBackgroundJob run either way.
            if (!BackgroundJobManager.StopIsPending())
            {
                ActionManager.SaveRecheckPricesAction();
            }
            AutoSyncManager.RecordTracksUpdatedInList(tracksChecked, TrackListType.Shortlist);

            FinishBackgroundJob();
            LogWriter.Debug("Finished RecheckPrices()");
        }

        /// <summary>
        /// Finds each shortlist track's Spotify id, collects ids not already in the preview
        /// playlist and adds them in one call, then tells the user the outcome. When it is not
        /// connected, the list is empty or no playlist id comes back, it only finishes the job.
        /// </summary>
        private void DoSpotifyPreview(List<DLL_Track> tracksToPreview)
        {
            var tracksToAdd = new List<string>();
            LogWriter.Info($"Syncing TrackCount[{tracksToPreview.Count}] tracks to Spotify");

            if (IsConnectedToSpotify(true) && tracksToPreview.Count > 0)
            {
                double progress = 0;
                var progressIncrement = 100.0 / tracksToPreview.Count;
                // An empty id skips all searching and messaging, so the user only sees the job
                // end.
                var playlistId = _spotifyManager.CreateDistinctPlaylist(SpotifyPreviewPlaylistSettings);
                if (!string.IsNullOrEmpty(playlistId))
                {

                    // Existing ids are read once and used to avoid adding duplicates.
                    var existingTracks = _spotifyManager.GetPlaylistTracks(playlistId);

                    var trackNo = 0;
                    var totalFoundOnSpotify = 0;
                    foreach (var track in tracksToPreview)
                    {
                        trackNo++;
                        LogWriter.Info($"{trackNo}/{tracksToPreview.Count} Synching track [{track.Artist}][{track.Title}]..");

                        var shortlistTrackToUpdate = _shortlistManager.GetTrackListItemThatMatches(track);
                        // Tracks that have left the shortlist are skipped without a progress step.
                        if (shortlistTrackToUpdate != null)
                        {
                            var jobActionResult = JobActionResult.Warning;
                            var spotifyId = _spotifyManager.GetTrackId(track.Artist, track.Title);

                            if (!string.IsNullOrEmpty(spotifyId))
                            {
                                LogWriter.Info($"Track found on Spotify SpotifyId[{spotifyId}]");
                                // A track already in the playlist still counts as found and as
                                // Success; it is just not added again.
                                if (!existingTracks.Contains(spotifyId))
                                {
                                    tracksToAdd.Add(spotifyId);
                                }
                                else
                                {
                                    LogWriter.Debug($"Skipped already in spotify playlist");
                                }
                                jobActionResult = JobActionResult.Success;
                                totalFoundOnSpotify++;
                            }

                            progress = progress + progressIncrement;
                            RaiseJobFrameUpdateEvent(null, (int)progress, jobActionResult, true);

                            if (BackgroundJobManager.StopIsPending())
                            {
                                // After a stop, the tracks collected so far are still added below.
                                break;
                            }
                        }

                    }


                    // For example, with 10 tracks, 7 found and 4 new, it reports "4 shortlist
                    // tracks added". If all 7 found tracks were already present, it reports that 3
                    // can't be found. If none were found, it shows an error.
                    if (totalFoundOnSpotify > 0)
                    {
                        if (tracksToAdd.Count > 0)
                        {
                            if (_spotifyManager.AddTracksToPlaylist(playlistId, tracksToAdd))
                            {
                                RaiseShowNotificationMessageEvent(NotificationMessage.General, $"{tracksToAdd.Count} shortlist tracks added to Spotify");
                            }
                            else
                            {
                                RaiseShowMessageEvent("Spotify Preview", $"Failed adding {tracksToAdd.Count} shortlist tracks to Spotify", MessageType.Error, MessageButtons.Ok);
                            }

                        }
                        else
                        {
                            RaiseShowNotificationMessageEvent(NotificationMessage.General, $"All shortlist tracks on Spotify, {tracksToPreview.Count - totalFoundOnSpotify} can't be found");
                        }
                    }
                    else
                    {
                        RaiseShowMessageEvent("Spotify Preview", "Failed finding any shortlist tracks on Spotify", MessageType.Error, MessageButtons.Ok);
                    }
                }
            }

            FinishBackgroundJob();
            LogWriter.Debug("Finished DoSpotifyPreview()");
        }
        #endregion


        /// <summary>
        /// Steps back, turns continuous play on for the playlist player and makes the playlist the
        /// active list.
        /// </summary>
        public void PlayPreviousPlaylistTrack()
        {
            _playlistManager.PlayPreviousTrack();
            SetContinuousPlay(_playlistManager.GetPlayer(), true);
            SetActiveTrackList(TrackListType.Playlist);
        }

        public DLL_Track GetPlayingPlaylistTrack()
        {
            return _playlistManager.GetPlayingTrack();
        }

        public DLL_Track GetPlayingShortlistTrack()
        {
            return _shortlistManager.GetPlayingTrack();
        }

        /// <summary>
        /// When the previous attempt failed, _trackFailedToPlay stops that track from being marked
        /// as listened and is then cleared. A failed play sets the flag and calls this method
        /// again, which repeats until a track plays. Each finished call then reapplies continuous
        /// play and the active list.
        /// </summary>
        public void PlayNextPlaylistTrack()
        {
            LogWriter.Debug("Playing the NextPlaylistTrack");
            var markPrevious = true;
            if (_trackFailedToPlay)
            {
                LogWriter.Debug("Previous track failed to play so not marking it as listened");
                markPrevious = false;
                _trackFailedToPlay = false;
            }

            // DontStreamPlayback is read through LockedAppSettingManager, with the local setting
            // passed alongside.
            if (!_playlistManager.PlayNextTrack(IsFastListenEnabled(), false, _appSettings.bMediaPlayerSkipTracksBySameArtist, 
                _appSettings.bMediaPlayerSkipMixesOfSameTrack, (bool)LockedAppSettingManager.GetAppSetting("DontStreamPlayback", _appSettings.DontStreamPlayback), markPrevious))
            {
                _trackFailedToPlay = true;
                // The error is shown only when the setting is on, a track is current and its
                // preview URL still needs resolving.
                if (_appSettings.bShowMessageOnPlaybackErrors && _playlistManager.GetPlayingTrack() != null && DatasourceManager.UrlNeedsResolving(_playlistManager.GetPlayingTrack().GetPreviewURL()))
                {
                    RaiseShowMessageEvent("Player Error", "The preview URL could not be resolved from it's source []. The source is a broken link.", MessageType.Error, MessageButtons.Ok);
                }

                this.PlayNextPlaylistTrack();
            }

            SetContinuousPlay(_playlistManager.GetPlayer(), true);
            SetActiveTrackList(TrackListType.Playlist);
            // The buffering-message flag is reset only after a preloaded track started without
            // failure and the streaming warning setting is on.
            if (!_trackFailedToPlay &&
                _playlistManager.GetPlayingTrack() != null &&
                _playlistManager.GetPlayingTrack().IsPreloaded() &&
                (bool)LockedAppSettingManager.GetAppSetting("bWarnOnStreamingPlayback", _appSettings.bWarnOnStreamingPlayback))
            {
                _bufferingMessageShown = false;
            }
        }
    }
}
