/*
 * Helper members of ApplicationLogic. They cover accessors for its managers and event raisers that
 * check for subscribers. They also handle start-up setup (proxy, version strings, exchange rates,
 * server profile and store configurations), account sign-in and sync, background search and fetch
 * jobs, list merging and continuous playback. Found tracks reach the playlist through
 * PushTracksToPlaylist, which adds new tracks and merges prices, sources and genres into matching
 * ones. Continuous-play state is shared between SetContinuousPlay, HandlePlaybackEnded and the
 * timer ticks, and sync depends on TrackhunterApiLoginManager being logged in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Timers;
using APICommon.Common;
using Core.MediaPlayer;
using Core.ThirdPartyAPI;
using Core.OperationResults;
using Core.WebDialog;
using log4net;

namespace Core
{
    public partial class ApplicationLogic
    {
        private static readonly ILog LogWriter = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static string _platformIdentifier;
        private static string _detailedVersionInformation;
        /// <summary>
        /// The number of playlist tracks after the playing one. HandlePlaybackEnded moves on only
        /// while it is above zero.
        /// </summary>
        private int _playlistSkipBuffer;
        private bool _continuousPlay;
        /// <summary>
        /// The player whose PlaybackEndedEvent is hooked, kept so the handler can be removed when a
        /// different player is passed in.
        /// </summary>
        private IMediaPlayer _continuousPlayer;

        #region Accessors

        internal TrackHistoryManager GetTrackHistoryManager()
        {
            return _trackHistoryManager;
        }

        internal DataAccessManager GetDataAccessManager()
        {
            return _dataAccessManager;
        }

        public DLL_Settings GetApplicationSettings()
        {
            return _appSettings;
        }

        public DatasourceManager GetDatasourceManager()
        {
            return _datasourceManager;
        }

        public FilterManager GetFilterManager()
        {
            return _filterManager;
        }

        /// <summary>
        /// Every store's genres, by name; a name that two stores share is kept once.
        /// </summary>
        internal Dictionary<string, string> GetAvailableGenreDataForAllDatasources()
        {
            // The first store to name a genre wins. Stores are visited in
            // GetAllRegisteredDatasources order, and a later store's value for the same key is
            // dropped.
            var genres = new Dictionary<string, string>();
            foreach (var datasource in _datasourceManager.GetAllRegisteredDatasources())
            {
                foreach (var genre in datasource.GetAllGenres())
                {
                    if (!genres.ContainsKey(genre.Key))
                    {
                        genres.Add(genre.Key, genre.Value);
                    }
                }
            }
            return genres;
        }

        internal SerializableDictionary<string, DateTime> GetDataSourceLastFetchTimes()
        {
            // Returns whatever GetLastFetchTimes gives, without copying it here.
            return _datasourceManager.GetLastFetchTimes();
        }

        #endregion

        #region Event raisers and handlers

        internal static void RaiseUpdateJobLabelEvent(string description)
        {
            // A handler is checked for null before raising, because raising an event that has no
            // subscribers throws NullReferenceException; the same pattern recurs below.
            if (UpdateJobLabelEvent != null)
                UpdateJobLabelEvent(description);
        }

        private void FireAppLoadEvent(string status)
        {
            // The second argument tells listeners whether _configHelper has been set.
            if (AppLoadEvent != null)
                AppLoadEvent(status, _configHelper != null);
        }

        private void RaiseShowMessageEvent(string title, string message, MessageType messageType, MessageButtons messageButtons)
        {
            if (ShowMessageEvent != null)
                ShowMessageEvent(title, message, messageType, messageButtons);
        }

        private void RaiseShowNotificationMessageEvent(string title, string message)
        {
            if (ShowNotificationMessageEvent != null)
                ShowNotificationMessageEvent(title, message);
        }

        private void RaiseOpenWebDialogEvent(WebDialogSpec webDialogSpec)
        {
            if (OpenWebDialogEvent != null)
                OpenWebDialogEvent(webDialogSpec);
        }

        /// <summary>
        /// The job frame shows the progress alone.
        /// </summary>
        private void RaiseJobFrameUpdateEvent(string label, int progress, JobActionResult jobActionResult, bool showProgress)
        {
            if (JobFrameUpdateEvent != null)
                JobFrameUpdateEvent(progress);
        }

        private void RaiseTracksUpdatedOnShortlistEvent(List<DLL_Track> tracks)
        {
            // Listeners receive only the track ids, in list order.
            if (TracksUpdatedOnShortlistEvent != null)
                TracksUpdatedOnShortlistEvent(tracks.Select(track => track.Id).ToArray());
        }

        private void TracksLoadedToTrackList(TrackListType trackListType)
        {
            // Only Playlist and Shortlist raise an event; any other list type does nothing.
            if (trackListType == TrackListType.Playlist && UpdatePlaylistUIEvent != null)
                UpdatePlaylistUIEvent();
            if (trackListType == TrackListType.Shortlist && UpdateShortlistUIEvent != null)
                UpdateShortlistUIEvent();
        }

        private void MigrateStorageProgressUpdate(string status)
        {
            FireAppLoadEvent(status);
        }

        /// <summary>
        /// The buffering notice is shown once, until a preloaded track plays.
        /// </summary>
        private void MediaPlayerBufferingStartedHandler()
        {
            // Once the flag is set, later buffering starts show nothing until something clears it.
            if (!_bufferingMessageShown)
            {
                _bufferingMessageShown = true;
                RaiseShowNotificationMessageEvent(NotificationMessage.General, "Buffering preview..");
            }
        }

        private void MediaPlayerBufferingFinishedHandler()
        {
            LogWriter.Debug("Buffering finished");
        }

        private void HandleAutoSyncPollStartedEvent()
        {
            if (AutoSyncPollStarted != null)
                AutoSyncPollStarted();
        }

        private void HandleAutoSyncPollFinishedEvent()
        {
            if (AutoSyncPollFinished != null)
                AutoSyncPollFinished();
        }

        private void HandleAutoSyncPollErrorEvent(string message)
        {
            RaiseShowNotificationMessageEvent(NotificationMessage.General, "Sync failed: " + message);
        }

        private void HandleAutoSyncLocalQueueChanged(int queueLength)
        {
            if (AutoSyncLocalQueueChanged != null)
                AutoSyncLocalQueueChanged(queueLength);
        }

        private void HandleAutoSyncFullResyncStarted()
        {
            RaiseShowNotificationMessageEvent(NotificationMessage.General, "Full sync started");
        }

        #endregion

        #region Setup

        private string BuildPlatformIdentifier()
        {
            // For example, "Win32NT 64bit" on 64-bit Windows. The bit count follows the process
            // rather than the OS, so a 32-bit process on 64-bit Windows gives "32bit".
            return Environment.OSVersion.Platform + " " + (Environment.Is64BitProcess ? "64" : "32") + "bit";
        }

        private string GetCodeVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private void SetDebugging(bool enabled)
        {
            _debugModeEnabled = enabled;
            ((log4net.Repository.Hierarchy.Hierarchy)LogManager.GetRepository()).Root.Level = enabled ? log4net.Core.Level.Debug : log4net.Core.Level.Info;
        }

        private void CollectAndExposeDetailedVersionInformation()
        {
            // Reads _platformIdentifier, so BuildPlatformIdentifier's result must be stored there
            // first or the text shows "Platform []".
            _detailedVersionInformation = $"Version [{GetCodeVersion()}] Platform [{_platformIdentifier}] Runtime [{Environment.Version}]";
        }

        /// <summary>
        /// Web requests go through the system's proxy, with the user's credentials.
        /// </summary>
        private void SetupProxy()
        {
            // The OS proxy settings apply to every WebRequest, and so every WebClient, created
            // afterwards. DefaultCredentials are those of the user running the process.
            WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
            WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
        }

        private void SaveApplicationSettings()
        {
            _dataAccessManager.SaveApplicationSettings(_appSettings);
        }

        /// <summary>
        /// Stored rates are used while they are younger than ExchangeRateStaleThesholdDays;
        /// older ones are fetched again from the server, and kept when that fails.
        /// </summary>
        private void RefreshExchangeRates()
        {
            var rates = _dataAccessManager.LoadExchangeRates();
            // Rates are fetched when none are stored, or when they were saved at least the
            // threshold in days ago. For example, with a threshold of 1, rates saved 30 hours ago
            // are 1.25 days old and are fetched again.
            if (rates.Count == 0 || (DateTime.Now - _dataAccessManager.LoadExchangeRatesTime()).TotalDays >= ExchangeRateStaleThesholdDays)
            {
                try
                {
                    // A new dictionary is filled rather than clearing the loaded one, so a failure
                    // part-way can fall back to the stored rates.
                    rates = new SerializableDictionary<string, double>();
                    foreach (var rate in CurrencyManager.FetchExchangeRates())
                    {
                        rates.Add(rate.Key, rate.Value);
                    }
                    _dataAccessManager.SaveExchangeRates(rates, DateTime.Now);
                }
                catch (Exception ex) when (ex is WebException || ex is Newtonsoft.Json.JsonException)
                {
                    LogWriter.Warn(ErrorHandler.ExtractExceptionInfo(ex, "Failed fetching exchange rates, using the stored ones"));
                    // Reloaded because rates may hold a half-filled dictionary when the exception
                    // struck.
                    rates = _dataAccessManager.LoadExchangeRates();
                }
            }
            // Always reached, so CurrencyManager gets fresh rates, stored ones, or an empty set
            // when nothing is stored and the fetch fails.
            CurrencyManager.SetExchangeRates(rates);
        }

        private string MakeUserAgentString()
        {
            // The product name, a slash and the code version, then the platform in brackets. Reads
            // _platformIdentifier, which must already be set.
            return $"Trackhunter/{GetCodeVersion()} ({_platformIdentifier})";
        }

        private string MakeRefererString()
        {
            // Keeps only the scheme, host and port of SupportPageURL, plus '/', so the path is
            // dropped. The Uri constructor throws if SupportPageURL is not an absolute URL.
            return new Uri(SupportPageURL).GetLeftPart(UriPartial.Authority) + "/";
        }

        private void SetupGeoLocation()
        {
            _datasourceManager.SetGeoLocationOnDatasources(_appSettings.GeoLocationCountryCode);
        }

        /// <summary>
        /// The skip buffer is the number of playlist tracks after the playing one, which
        /// continuous play can still move on to.
        /// </summary>
        private void RecalculatePlaylistSkipBuffer()
        {
            var tracks = _playlistManager.GetTrackList();
            // IndexOf gives -1 when the playing track isn't in the list, which leaves the buffer
            // at the full count. For example, 10 tracks with the 4th playing (index 3) gives 10 -
            // 4 = 6.
            _playlistSkipBuffer = tracks.Count - (tracks.IndexOf(_playlistManager.GetPlayingTrack()) + 1);
        }

        /// <summary>
        /// Fetches the application profile; when its store configurations are of another version
        /// than the stored ones, the new ones are fetched and stored for the next start.
        /// </summary>
        private void UpdateApplicationProfileAndFetchServerData(int callReason)
        {
            try
            {
                RemoteAppProfile = ApiUtils.GetApplicationProfile(ApplicationInstanceId);
                // Any difference from the stored version triggers the download, whether the
                // server's number is higher or lower.
                if (RemoteAppProfile.ConfigurationsVersion != _dataAccessManager.LoadDatasourceConfigurationsVersion())
                {
                    LogWriter.Info($"Fetching store configurations version [{RemoteAppProfile.ConfigurationsVersion}] CallReason[{callReason}]");
                    // The version is saved with the list, so the next comparison matches and skips
                    // the download.
                    _dataAccessManager.SaveDatasourceConfigurations(ApiUtils.GetDatasourceConfigurations(), RemoteAppProfile.ConfigurationsVersion);
                }
            }
            catch (Exception ex) when (ex is WebException || ex is Newtonsoft.Json.JsonException)
            {
                // Failures are only logged. The stored configurations stay in use, and
                // RemoteAppProfile keeps its earlier value if the profile call threw.
                LogWriter.Warn(ErrorHandler.ExtractExceptionInfo(ex, "Failed updating the application profile"));
            }
        }

        /// <summary>
        /// Signs in to the app's server with the first connected third-party account; after a
        /// failure no sign-in is tried for FailedApiLoginThrottleThresholdSeconds.
        /// </summary>
        private void DoTrackhunterLoginUsingAnyThirdPartyAPI()
        {
            // A failure within the threshold makes the method return at once. Resetting
            // _lastApiLoginFailTime to DateTime.MinValue, as after a Facebook login, always lets
            // an attempt through.
            if ((DateTime.Now - _lastApiLoginFailTime).TotalSeconds < FailedApiLoginThrottleThresholdSeconds)
            {
                return;
            }

            // The array holds only the Facebook manager, so it is the one account tried.
            foreach (var loginManager in new IThirdPartyAPILoginManager[] { _facebookManager })
            {
                if (!loginManager.IsConnected)
                {
                    continue;
                }

                var profileId = TrackhunterApiLoginManager.Login(loginManager, ApplicationInstanceId);
                if (profileId == null)
                {
                    _lastApiLoginFailTime = DateTime.Now;
                    // The failure time is recorded, which blocks further attempts for the
                    // threshold, but the loop still moves on to any remaining managers.
                    continue;
                }

                // The profile id is stored in the settings and saved at once, so later sync calls
                // use it.
                _appSettings.ProfileId = profileId;
                SaveApplicationSettings();
                if (AccountConnectionStateChanged != null)
                    AccountConnectionStateChanged(true);
                return;
            }
        }

        private bool IsConnectedToTrackhunterAPI(bool showMessage)
        {
            if (!TrackhunterApiLoginManager.IsLoggedIn)
            {
                // A sign-in is attempted only when not logged in, and the throttle may make it
                // return without trying.
                DoTrackhunterLoginUsingAnyThirdPartyAPI();
            }
            if (!TrackhunterApiLoginManager.IsLoggedIn && showMessage)
            {
                RaiseShowMessageEvent("Account", "Connect an account to use this feature.", MessageType.Exclamation, MessageButtons.Ok);
            }
            // Read again after the attempt, so a sign-in made just now counts.
            return TrackhunterApiLoginManager.IsLoggedIn;
        }

        private bool IsConnectedToSpotify(bool showMessage)
        {
            var connected = _spotifyManager.IsConnected();
            if (!connected && showMessage)
            {
                RaiseShowMessageEvent("Spotify", "Connect a Spotify account to preview the shortlist there.", MessageType.Exclamation, MessageButtons.Ok);
            }
            return connected;
        }

        public FacebookManager GetFacebookManager()
        {
            return _facebookManager;
        }

        /// <summary>
        /// Takes the URL that the Facebook login dialog redirected to: a cancel does nothing; a
        /// likely login is performed, kept and used to sign in to the app's server. A failed login
        /// is shown as a message. True when the login succeeded.
        /// </summary>
        public bool HandleFacebookLoginRedirect(string redirectUrl)
        {
            // A cancelled or unrecognised redirect returns false without showing any message.
            if (_facebookManager.URLIsFacebookCancelLoginUrl(redirectUrl) || !_facebookManager.LoginIsLikely(redirectUrl))
            {
                return false;
            }

            var result = _facebookManager.PerformLogin(redirectUrl);
            if (!result.LoginSuccessful)
            {
                // The error code "MissingEmail" gets its own advice; every other failure gets the
                // general message.
                RaiseShowMessageEvent("Facebook", "MissingEmail".Equals(result.ErrorCode)
                    ? "The login needs your e-mail address: please allow it and log in again."
                    : "The Facebook login failed.", MessageType.Error, MessageButtons.Ok);
                return false;
            }

            // The login is saved and the throttle reset first, so the server sign-in is tried at
            // once with the new login.
            _facebookManager.SaveState();
            _lastApiLoginFailTime = DateTime.MinValue;
            DoTrackhunterLoginUsingAnyThirdPartyAPI();
            // The sync timer is switched on only if the server sign-in succeeded.
            SetAutoSyncTimer(IsAutoSyncActive());
            return true;
        }

        /// <summary>
        /// Forgets the Facebook login and signs out of the app's server.
        /// </summary>
        public void DisconnectFacebook()
        {
            _facebookManager.ClearLogin();
            _facebookManager.SaveState();
            TrackhunterApiLoginManager.Logout();
            // The sync timer stops because no server session remains.
            SetAutoSyncTimer(false);
            if (AccountConnectionStateChanged != null)
                AccountConnectionStateChanged(false);
        }

        /// <summary>
        /// Drops the preloads whose file is gone.
        /// </summary>
        private void ValidatePreloads()
        {
            var changed = false;
            foreach (var list in new[] { _playlistManager, _shortlistManager })
            {
                var listType = list == _playlistManager ? TrackListType.Playlist : TrackListType.Shortlist;
                // Tracks without a preload are skipped; only a recorded path whose file is missing
                // is cleared and saved.
                foreach (var track in list.GetTrackList().Where(t => !string.IsNullOrEmpty(t.PreloadedFile) && !File.Exists(t.PreloadedFile)))
                {
                    track.PreloadedFile = null;
                    _dataAccessManager.UpdateTrackInList(track, listType, "ValidatePreloads");
                    changed = true;
                }
            }
            // A single event covers all the cleared preloads, raised only if at least one changed.
            if (changed && PreloadsChangedEvent != null)
                PreloadsChangedEvent();
        }

        #endregion

        #region Timers and jobs

        /// <summary>
        /// The fast preview of the playing track is over: the next one plays.
        /// </summary>
        private void FastListenTimerTick(object sender, ElapsedEventArgs e)
        {
            // The timer is disabled first so it fires once per track; SetContinuousPlay enables it
            // again.
            _fastListenTimer.Enabled = false;
            PlayNextPlaylistTrack();
        }

        private void PlayNextTrackTimerTick(object sender, ElapsedEventArgs e)
        {
            // The same one-shot pattern; HandlePlaybackEnded enables this timer.
            _playNextTrackTimer.Enabled = false;
            PlayNextPlaylistTrack();
        }

        private void ReplayCurrentTrackTimerTick(object sender, ElapsedEventArgs e)
        {
            _replayCurrentTrackTimer.Enabled = false;
            // Replays the current track. DontStreamPlayback comes from
            // LockedAppSettingManager.GetAppSetting, given the user's own setting, and is cast to
            // bool.
            _playlistManager.PlayNextTrack(IsFastListenEnabled(), true, false, false,
                (bool)LockedAppSettingManager.GetAppSetting("DontStreamPlayback", _appSettings.DontStreamPlayback), false);
        }

        private void AutoSyncTimerElapsed(object sender, ElapsedEventArgs e)
        {
            DoAutoSync();
        }

        private void HousekeepingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            Housekeeping();
        }

        private void SetAutoSyncTimer(bool enabled)
        {
            _autoSyncTimer.Enabled = enabled;
        }

        /// <summary>
        /// Sync runs while signed in to the app's server.
        /// </summary>
        private bool IsAutoSyncActive()
        {
            return TrackhunterApiLoginManager.IsLoggedIn;
        }

        /// <summary>
        /// Exchanges the queued changes with the app's server while signed in, and applies the
        /// changes that the profile's other devices made.
        /// </summary>
        private void DoAutoSync()
        {
            // Poll receives ApplySyncChanges as the callback for incoming changes. LastAutoSync is
            // saved only when Poll returns true.
            if (IsAutoSyncActive() && AutoSync.AutoSyncManager.Poll(_appSettings.ProfileId, ApplicationInstanceId, ApplySyncChanges))
            {
                _appSettings.LastAutoSync = DateTime.Now;
                SaveApplicationSettings();
            }
        }

        /// <summary>
        /// Filter changes go through FilterManager without being queued again, shortlist tracks
        /// are added or take the new prices, and a fetch time is kept where it is later.
        /// </summary>
        private void ApplySyncChanges(List<AutoSync.SyncChange> changes)
        {
            foreach (var change in changes)
            {
                // ChangeType is "Filters" followed by an action name; for example, "FiltersInsert"
                // gives Insert. An unknown suffix makes Enum.Parse throw ArgumentException, and
                // any other enum member falls to the default branch, which removes all filters.
                if (change.ChangeType.StartsWith("Filters"))
                {
                    var filters = DataAccessManager.FromXml<List<TrackFilter>>(change.Data);
                    switch ((APICommon.ActionTracking.SyncUpdateFilterActionType)Enum.Parse(typeof(APICommon.ActionTracking.SyncUpdateFilterActionType), change.ChangeType.Substring("Filters".Length)))
                    {
                        case APICommon.ActionTracking.SyncUpdateFilterActionType.Insert:
                            // Filters that already exist are skipped, so a change that comes back
                            // from the server doesn't duplicate them.
                            _filterManager.AddFilters(filters.Where(filter => !_filterManager.FilterExists(filter)).ToList(), false);
                            break;
                        case APICommon.ActionTracking.SyncUpdateFilterActionType.Update:
                            _filterManager.UpdateFilters(filters, false);
                            break;
                        case APICommon.ActionTracking.SyncUpdateFilterActionType.Delete:
                            _filterManager.RemoveFilters(filters, false);
                            break;
                        default:
                            _filterManager.RemoveFilters(false);
                            break;
                    }
                    // Persisted once per change, after whichever operation ran.
                    _filterManager.Persist();
                }
                else if (change.ChangeType == "Tracks" + TrackListType.Shortlist)
                {
                    foreach (var track in DataAccessManager.FromXml<List<DLL_Track>>(change.Data))
                    {
                        var existing = _shortlistManager.GetTrackListItemThatMatches(track);
                        if (existing == null)
                        {
                            // The id from the other device is cleared before the track is added
                            // here.
                            track.Id = 0;
                            _shortlistManager.AddTrack(track);
                            continue;
                        }
                        AddPricesAndSources(existing, track);
                        // Unlike the playlist merge, the matched track is saved even when nothing
                        // changed, and genres are not merged.
                        _dataAccessManager.UpdateTrackInList(existing, TrackListType.Shortlist, "AutoSync");
                    }
                }
                else if (change.ChangeType == "LastFetchTimes")
                {
                    var fetchTimes = _datasourceManager.GetLastFetchTimes();
                    foreach (var fetchTime in DataAccessManager.FromXml<SerializableDictionary<string, DateTime>>(change.Data))
                    {
                        DateTime known;
                        // The later time wins. For example, a stored 10:00 and a synced 09:00 keep
                        // 10:00, and a key unknown here is added.
                        if (!fetchTimes.TryGetValue(fetchTime.Key, out known) || known < fetchTime.Value)
                        {
                            fetchTimes[fetchTime.Key] = fetchTime.Value;
                        }
                    }
                    _datasourceManager.Persist();
                }
            }
        }

        private void DoSearchForTracks(SearchCriteria searchCriteria, bool useVoteUrl)
        {
            // The description joins only the non-empty parts; artist "A", no title and label "L"
            // give "Searching for A L..".
            BackgroundJobManager.StartJob(() => BackgroundSearchForTracks(searchCriteria, useVoteUrl), "SearchForTracks",
                "Searching for " + string.Join(" ", new[] { searchCriteria.Artist, searchCriteria.Title, searchCriteria.Label }.Where(part => !string.IsNullOrEmpty(part))) + "..", true);
        }

        /// <summary>
        /// Searches every store used for searching, page by page up to its MaxSearchPagesToFetch,
        /// keeps at most MaxSearchResults tracks and pushes them to the playlist. A store that
        /// can't be fetched is logged and the others go on.
        /// </summary>
        private void BackgroundSearchForTracks(SearchCriteria searchCriteria, bool useVoteUrl)
        {
            var found = new List<DLL_Track>();
            var datasources = _datasourceManager.GetRegisteredDatasourcesForSearching();
            var storesSearched = 0;
            foreach (var datasource in datasources)
            {
                try
                {
                    // The page-1 URL comes first; a null URL means the store builds no search for
                    // these criteria and is skipped.
                    var url = datasource.BuildTrackSearchURL(searchCriteria, 1, useVoteUrl);
                    // At least one page is fetched even when MaxSearchPagesToFetch is 0 or
                    // negative. The loop also stops on a null next-page URL, once MaxSearchResults
                    // tracks are found, or when a stop is pending. For example, with 3 pages
                    // allowed and no next URL on page 2, two pages are fetched.
                    for (var page = 1; url != null && page <= Math.Max(1, datasource.MaxSearchPagesToFetch) && found.Count < MaxSearchResults && !BackgroundJobManager.StopIsPending(); page++)
                    {
                        var result = datasource.ExtractTrackDataFromResponse(url, APICommon.FetchApplication.ContentFetcher.FetchContent(url), datasource.IgnoreGenreWhenSearching, true);
                        found.AddRange(result.GetTracksFound());
                        url = result.GetNextPageUrl();
                    }
                }
                catch (ContentFetchException ex)
                {
                    // Only ContentFetchException is caught here, so any other exception ends the
                    // job before the push and FinishBackgroundJob.
                    LogWriter.Error($"Search at [{datasource.GetName()}] failed [{ex.Message}]");
                }

                if (SearchTracksProgressEvent != null)
                    SearchTracksProgressEvent(100.0 * ++storesSearched / datasources.Count);
            }

            // Take trims the results, because the last page can carry the found count past
            // MaxSearchResults.
            var pushResult = PushTracksToPlaylist(found.Take(MaxSearchResults).ToList());
            _appSettings.LastSearch = searchCriteria;
            SaveApplicationSettings();
            // The listened, filtered-out and compilation counts are 0 because search results skip
            // those steps.
            NotifyUserOfTrackFetchResult(pushResult.TracksAdded.Count, pushResult.TracksUpdated.Count, 0, 0, 0);
            // Runs last, so BackgroundJobManager learns that the job ended only after the results
            // are stored.
            FinishBackgroundJob();
        }

        /// <summary>
        /// Puts a copy of the playlist track on the shortlist; false when the shortlist has it.
        /// </summary>
        public bool AddTrackToShortlist(DLL_Track playlistTrack)
        {
            if (_shortlistManager.IsTrackInList(playlistTrack))
            {
                return false;
            }

            // A clone is stored so that later changes to the shortlist copy and the playlist track
            // don't affect each other.
            _shortlistManager.AddTrack(ObjectCopier.Clone(playlistTrack));
            if (TrackLikedEvent != null)
                TrackLikedEvent();
            return true;
        }

        /// <summary>
        /// Deletes the preloaded previews that no list's track holds any more.
        /// </summary>
        private void CleanupPreloads(int progressStart, int progressSpan)
        {
            // Full paths make the comparison independent of how each path was written;
            // DeleteFilesNotHeld normalizes the folder's files with GetFullPath too.
            var held = new HashSet<string>(GetTrackList(TrackListType.Playlist).Concat(GetTrackList(TrackListType.Shortlist))
                .Where(track => !string.IsNullOrEmpty(track.PreloadedFile)).Select(track => Path.GetFullPath(track.PreloadedFile)));
            DeleteFilesNotHeld(_envSettings.PreloadDirectory, held, progressStart, progressSpan);
        }

        /// <summary>
        /// Deletes the cover art that no list's track shows any more.
        /// </summary>
        private void CleanupCoverArt(int progressStart, int progressSpan)
        {
            var folder = Path.Combine(ConfigurationHelper.sConfigurationPath, "covers");
            // The expected file for each cover URL is built with TrackDatasource.CoverArtFileName
            // inside the covers folder.
            var held = new HashSet<string>(GetTrackList(TrackListType.Playlist).Concat(GetTrackList(TrackListType.Shortlist))
                .Where(track => !string.IsNullOrEmpty(track.CoverURL)).Select(track => Path.Combine(folder, TrackDatasource.CoverArtFileName(track.CoverURL))));
            DeleteFilesNotHeld(folder, held, progressStart, progressSpan);
        }

        /// <summary>
        /// With a span of 0 or more, progress runs from start to start + span through
        /// CleanupProgressEvent.
        /// </summary>
        private void DeleteFilesNotHeld(string folder, HashSet<string> heldFiles, int progressStart, int progressSpan)
        {
            // A missing folder gives nothing to delete and raises no progress events.
            var files = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
            for (var i = 0; i < files.Length; i++)
            {
                if (!heldFiles.Contains(Path.GetFullPath(files[i])))
                {
                    LogWriter.Debug("Deleting [" + files[i] + "]");
                    File.Delete(files[i]);
                }
                if (progressSpan >= 0 && CleanupProgressEvent != null)
                    CleanupProgressEvent(progressStart + progressSpan * (i + 1.0) / files.Length);
            }
        }

        private void FinishBackgroundJob()
        {
            BackgroundJobManager.FinishJob();
        }

        /// <summary>
        /// Fetches the latest tracks of every selected genre of every store: with
        /// FilterMode.Exclude the tracks that no exclude rule drops, with FilterMode.Include
        /// those that the include (follow) rules keep. Days of -1 fetch since the last fetch.
        /// </summary>
        public void GetLatestTracks(FilterMode filterMode, int daysFrom = -1)
        {
            // No new job starts while another one is running.
            if (!BackgroundJobManager.IsProcessing(true))
            {
                BackgroundJobManager.StartJob(() => BackgroundGetLatestTracks(filterMode, daysFrom), "GetLatestTracks",
                    filterMode == FilterMode.Include ? "Getting followed tracks.." : "Getting latest tracks..", true);
            }
        }

        public void GetPopularTracks(List<string> genres)
        {
            if (!BackgroundJobManager.IsProcessing(true))
            {
                // The popular and chart jobs both use FetchTracksFromAPI with FilterMode.Exclude;
                // they differ only in the source name and its argument.
                BackgroundJobManager.StartJob(() => FetchTracksFromAPI("Popular", FilterMode.Exclude, genres), "GetPopularTracks", "Getting popular tracks..", true);
            }
        }

        public void GetChartTracks(string chartId)
        {
            if (!BackgroundJobManager.IsProcessing(true))
            {
                BackgroundJobManager.StartJob(() => FetchTracksFromAPI("Chart", FilterMode.Exclude, chartId), "GetChartTracks", "Getting chart tracks..", true);
            }
        }

        public List<DLL_Track> GetTrackList(TrackListType trackListType)
        {
            // Any list type other than Shortlist gives the playlist.
            return (trackListType == TrackListType.Shortlist ? _shortlistManager : _playlistManager).GetTrackList();
        }

        #endregion

        #region Lists

        /// <summary>
        /// Drops the tracks of compilations: those whose artist or label is Various (Artists)
        /// or VA.
        /// </summary>
        private List<DLL_Track> RemoveTracksOnCompilations(List<DLL_Track> tracks)
        {
            // Both artist and label are checked. "Various Artists" and "va" match; "VA Records"
            // does not, since VA must be the whole name. Null names never match.
            return tracks.Where(track => !new[] { track.Artist, track.Label }.Any(name =>
                name != null && (name.StartsWith("Various", StringComparison.OrdinalIgnoreCase) || name.Equals("VA", StringComparison.OrdinalIgnoreCase)))).ToList();
        }

        /// <summary>
        /// Tracks already listened to are dropped (or kept and marked Listened), and counted.
        /// </summary>
        private ListeningHistoryProcessResult RemoveOrMarkTracksInListeningHistory(List<DLL_Track> tracks, bool remove)
        {
            var result = new ListeningHistoryProcessResult();
            foreach (var track in tracks)
            {
                if (_trackHistoryManager.IsTrackInHistory(track))
                {
                    result.NoOfTracksListened++;
                    // The track is marked in both modes, so the objects passed in are changed even
                    // when they are then dropped.
                    track.Listened = true;
                    if (remove)
                    {
                        continue;
                    }
                }
                result.TracksAfterProcessing.Add(track);
            }
            return result;
        }

        /// <summary>
        /// New tracks are added to the playlist and stored, up to MaxTracklistItems; a track it
        /// already holds takes the new prices, sources and genres and is stored again when any
        /// of them changed.
        /// </summary>
        private PushTracksResult PushTracksToPlaylist(List<DLL_Track> tracks)
        {
            var result = new PushTracksResult();
            foreach (var track in tracks)
            {
                var existing = _playlistManager.GetTrackListItemThatMatches(track);
                if (existing == null)
                {
                    // New tracks beyond MaxTracklistItems are dropped and counted in neither list
                    // of the result.
                    if (_playlistManager.GetTrackList().Count < MaxTracklistItems)
                    {
                        _playlistManager.AddTrack(track);
                        result.TracksAdded.Add(track);
                    }
                    continue;
                }

                // Comparing a snapshot string taken before and after the merge shows whether
                // anything changed, so unchanged tracks are neither rewritten nor reported.
                var before = PricesSourcesAndGenres(existing);
                AddPricesAndSources(existing, track);
                Utils.AddGenresToTrack(existing, track.Genres);
                if (before != PricesSourcesAndGenres(existing))
                {
                    _dataAccessManager.UpdateTrackInList(existing, TrackListType.Playlist, "PushTracksToPlaylist");
                    result.TracksUpdated.Add(existing);
                }
            }

            if (result.TracksAdded.Count > 0 && TracksAddedToPlaylistEvent != null)
                TracksAddedToPlaylistEvent();
            // Listeners receive the ids of the updated tracks.
            if (result.TracksUpdated.Count > 0 && TracksUpdatedOnPlaylistEvent != null)
                TracksUpdatedOnPlaylistEvent(result.TracksUpdated.Select(track => track.Id).ToArray());
            return result;
        }

        /// <summary>
        /// The list's track takes the found track's prices and store pages.
        /// </summary>
        private static void AddPricesAndSources(DLL_Track listTrack, DLL_Track foundTrack)
        {
            // Every price and source of the found track is passed on, and the found track itself
            // is not changed.
            foundTrack.Prices.ForEach(listTrack.AddPrice);
            foundTrack.Sources.ForEach(source => listTrack.AddSource(source.Source, source.URL));
        }

        private static string PricesSourcesAndGenres(DLL_Track track)
        {
            // Used only for comparison: the prices string, then each source's name and URL joined
            // by commas, then the genres, all separated by '|'.
            return track.GetPricesString() + "|" + string.Join(",", track.Sources.Select(source => source.Source + source.URL)) + "|" + string.Join(",", track.Genres);
        }

        private void ReportMaxTracksLimitReached(TrackListType trackListType)
        {
            RaiseShowMessageEvent("Track limit reached", $"The {trackListType.ToString().ToLower()} holds the most tracks it can ({MaxTracklistItems}); remove some to make room for new ones.", MessageType.Exclamation, MessageButtons.Ok);
        }

        private void NotifyUserOfTrackFetchResult(int totalNew, int totalUpdated, int totalListened, int totalFilteredOut, int totalExcluded)
        {
            RaiseShowNotificationMessageEvent(NotificationMessage.General,
                $"{totalNew} new tracks, {totalUpdated} updated, {totalListened} already listened to, {totalFilteredOut} filtered out, {totalExcluded} on compilations");
        }

        #endregion

        #region Playback

        /// <summary>
        /// With continuous play, the end of a track plays the next one, and in fast listening
        /// the next one plays after iFastPreviewSeconds.
        /// </summary>
        private void SetContinuousPlay(IMediaPlayer mediaPlayer, bool continuousPlay)
        {
            _continuousPlay = continuousPlay;
            // The handler moves only when the player changes, so it is never attached twice to the
            // same player. A null player that differs from the current one would throw here.
            if (_continuousPlayer != mediaPlayer)
            {
                if (_continuousPlayer != null)
                    _continuousPlayer.PlaybackEndedEvent -= HandlePlaybackEnded;
                _continuousPlayer = mediaPlayer;
                mediaPlayer.PlaybackEndedEvent += HandlePlaybackEnded;
            }

            RecalculatePlaylistSkipBuffer();
            // Setting false and then the new value restarts an already running timer's interval
            // from now.
            _fastListenTimer.Enabled = false;
            _fastListenTimer.Enabled = continuousPlay && IsFastListenEnabled();
        }

        private void HandlePlaybackEnded()
        {
            // Playback moves on only in continuous play on the playlist with tracks left after the
            // playing one. The next track starts from _playNextTrackTimer's tick rather than
            // directly.
            if (_continuousPlay && _activeTracklist == TrackListType.Playlist && _playlistSkipBuffer > 0)
            {
                if (PlayNextTrackEvent != null)
                    PlayNextTrackEvent();
                _playNextTrackTimer.Enabled = true;
            }
        }

        private void SetActiveTrackList(TrackListType trackListType)
        {
            _activeTracklist = trackListType;
        }

        private bool IsFastListenEnabled()
        {
            return _fastListenModeEnabled;
        }

        #endregion
    }
}
