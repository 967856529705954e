using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Timers;
using APICommon.Common;
using Core.MediaPlayer;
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
            throw new NotImplementedException();
        }

        private void MigrateStorageProgressUpdate(string status)
        {
            FireAppLoadEvent(status);
        }

        private void MediaPlayerBufferingStartedHandler()
        {
            throw new NotImplementedException();
        }

        private void MediaPlayerBufferingFinishedHandler()
        {
            throw new NotImplementedException();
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
            throw new NotImplementedException();
        }

        private void HandleAutoSyncLocalQueueChanged(int queueLength)
        {
            if (AutoSyncLocalQueueChanged != null)
                AutoSyncLocalQueueChanged(queueLength);
        }

        private void HandleAutoSyncFullResyncStarted()
        {
            throw new NotImplementedException();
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

        private void SetupProxy()
        {
            throw new NotImplementedException();
        }

        private void SaveApplicationSettings()
        {
            _dataAccessManager.SaveApplicationSettings(_appSettings);
        }

        private void RefreshExchangeRates()
        {
            throw new NotImplementedException();
        }

        private string MakeUserAgentString()
        {
            throw new NotImplementedException();
        }

        private string MakeRefererString()
        {
            throw new NotImplementedException();
        }

        private void SetupGeoLocation()
        {
            throw new NotImplementedException();
        }

        private void RecalculatePlaylistSkipBuffer()
        {
            throw new NotImplementedException();
        }

        private void UpdateApplicationProfileAndFetchServerData(int callReason)
        {
            throw new NotImplementedException();
        }

        private void DoTrackhunterLoginUsingAnyThirdPartyAPI()
        {
            throw new NotImplementedException();
        }

        private bool IsConnectedToTrackhunterAPI(bool showMessage)
        {
            throw new NotImplementedException();
        }

        private bool IsConnectedToSpotify(bool showMessage)
        {
            throw new NotImplementedException();
        }

        private void ValidatePreloads()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Timers and jobs

        private void FastListenTimerTick(object sender, ElapsedEventArgs e)
        {
            throw new NotImplementedException();
        }

        private void PlayNextTrackTimerTick(object sender, ElapsedEventArgs e)
        {
            throw new NotImplementedException();
        }

        private void ReplayCurrentTrackTimerTick(object sender, ElapsedEventArgs e)
        {
            throw new NotImplementedException();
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
            throw new NotImplementedException();
        }

        private bool IsAutoSyncActive()
        {
            throw new NotImplementedException();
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
