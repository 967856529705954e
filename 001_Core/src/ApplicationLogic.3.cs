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
        private int _playlistSkipBuffer;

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

        /// <summary>
        /// Every store's genres, by name; a name that two stores share is kept once.
        /// </summary>
        internal Dictionary<string, string> GetAvailableGenreDataForAllDatasources()
        {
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
            return _datasourceManager.GetLastFetchTimes();
        }

        #endregion

        #region Event raisers and handlers

        internal static void RaiseUpdateJobLabelEvent(string description)
        {
            if (UpdateJobLabelEvent != null)
                UpdateJobLabelEvent(description);
        }

        private void FireAppLoadEvent(string status)
        {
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
            if (TracksUpdatedOnShortlistEvent != null)
                TracksUpdatedOnShortlistEvent(tracks.Select(track => track.Id).ToArray());
        }

        private void TracksLoadedToTrackList(TrackListType trackListType)
        {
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
            _detailedVersionInformation = $"Version [{GetCodeVersion()}] Platform [{_platformIdentifier}] Runtime [{Environment.Version}]";
        }

        /// <summary>
        /// Web requests go through the system's proxy, with the user's credentials.
        /// </summary>
        private void SetupProxy()
        {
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
            if (rates.Count == 0 || (DateTime.Now - _dataAccessManager.LoadExchangeRatesTime()).TotalDays >= ExchangeRateStaleThesholdDays)
            {
                try
                {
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
                    rates = _dataAccessManager.LoadExchangeRates();
                }
            }
            CurrencyManager.SetExchangeRates(rates);
        }

        private string MakeUserAgentString()
        {
            return $"Trackhunter/{GetCodeVersion()} ({_platformIdentifier})";
        }

        private string MakeRefererString()
        {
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
                if (RemoteAppProfile.ConfigurationsVersion != _dataAccessManager.LoadDatasourceConfigurationsVersion())
                {
                    LogWriter.Info($"Fetching store configurations version [{RemoteAppProfile.ConfigurationsVersion}] CallReason[{callReason}]");
                    _dataAccessManager.SaveDatasourceConfigurations(ApiUtils.GetDatasourceConfigurations(), RemoteAppProfile.ConfigurationsVersion);
                }
            }
            catch (Exception ex) when (ex is WebException || ex is Newtonsoft.Json.JsonException)
            {
                LogWriter.Warn(ErrorHandler.ExtractExceptionInfo(ex, "Failed updating the application profile"));
            }
        }

        /// <summary>
        /// Signs in to the app's server with the first connected third-party account; after a
        /// failure no sign-in is tried for FailedApiLoginThrottleThresholdSeconds.
        /// </summary>
        private void DoTrackhunterLoginUsingAnyThirdPartyAPI()
        {
            if ((DateTime.Now - _lastApiLoginFailTime).TotalSeconds < FailedApiLoginThrottleThresholdSeconds)
            {
                return;
            }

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
                    continue;
                }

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
                DoTrackhunterLoginUsingAnyThirdPartyAPI();
            }
            if (!TrackhunterApiLoginManager.IsLoggedIn && showMessage)
            {
                RaiseShowMessageEvent("Account", "Connect an account to use this feature.", MessageType.Exclamation, MessageButtons.Ok);
            }
            return TrackhunterApiLoginManager.IsLoggedIn;
        }

        private bool IsConnectedToSpotify(bool showMessage)
        {
            throw new NotImplementedException();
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
                foreach (var track in list.GetTrackList().Where(t => !string.IsNullOrEmpty(t.PreloadedFile) && !File.Exists(t.PreloadedFile)))
                {
                    track.PreloadedFile = null;
                    _dataAccessManager.UpdateTrackInList(track, listType, "ValidatePreloads");
                    changed = true;
                }
            }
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
            _fastListenTimer.Enabled = false;
            PlayNextPlaylistTrack();
        }

        private void PlayNextTrackTimerTick(object sender, ElapsedEventArgs e)
        {
            _playNextTrackTimer.Enabled = false;
            PlayNextPlaylistTrack();
        }

        private void ReplayCurrentTrackTimerTick(object sender, ElapsedEventArgs e)
        {
            _replayCurrentTrackTimer.Enabled = false;
            _playlistManager.PlayNextTrack(IsFastListenEnabled(), true, false, false,
                (bool)LockedAppSettingManager.GetAppSetting("DontStreamPlayback", _appSettings.DontStreamPlayback), false);
        }

        private void AutoSyncTimerElapsed(object sender, ElapsedEventArgs e)
        {
            throw new NotImplementedException();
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

        private void DoAutoSync()
        {
            throw new NotImplementedException();
        }

        private void DoSearchForTracks(SearchCriteria searchCriteria, bool isPriceRecheck)
        {
            throw new NotImplementedException();
        }

        private void CleanupPreloads(int progressStart, int progressSpan)
        {
            throw new NotImplementedException();
        }

        private void CleanupCoverArt(int progressStart, int progressSpan)
        {
            throw new NotImplementedException();
        }

        private void FinishBackgroundJob()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Lists

        private List<DLL_Track> RemoveTracksOnCompilations(List<DLL_Track> tracks)
        {
            throw new NotImplementedException();
        }

        private ListeningHistoryProcessResult RemoveOrMarkTracksInListeningHistory(List<DLL_Track> tracks, bool remove)
        {
            throw new NotImplementedException();
        }

        private PushTracksResult PushTracksToPlaylist(List<DLL_Track> tracks)
        {
            throw new NotImplementedException();
        }

        private void ReportMaxTracksLimitReached(TrackListType trackListType)
        {
            throw new NotImplementedException();
        }

        private void NotifyUserOfTrackFetchResult(int totalNew, int totalUpdated, int totalListened, int totalFilteredOut, int totalExcluded)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Playback

        private void SetContinuousPlay(IMediaPlayer mediaPlayer, bool continuousPlay)
        {
            throw new NotImplementedException();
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
