using System;
using System.Collections.Generic;
using System.Reflection;
using APICommon.ActionTracking;
using APICommon.Common;
using log4net;

namespace Core.AutoSync
{
    /// <summary>
    /// Queues in the database the changes that are synced with the user's other devices through
    /// the app's server. Until Initialise nothing is queued.
    /// </summary>
    public static class AutoSyncManager
    {
        private static readonly ILog LogWriter = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static ApplicationLogic _applicationLogic;
        private static IEnvironmentSettings _environmentSettings;
        private static DataAccessManager _dataAccessManager;

        public delegate void AutoSyncPollStartedEventHandler();

        public delegate void AutoSyncPollFinishedEventHandler();

        public delegate void AutoSyncPollErrorEventHandler(string message);

        public delegate void LocalQueueChangedEventHandler(int queueLength);

        public static event AutoSyncPollStartedEventHandler AutoSyncPollStarted;

        public static event AutoSyncPollFinishedEventHandler AutoSyncPollFinished;

        public static event AutoSyncPollErrorEventHandler AutoSyncPollError;

        public static event LocalQueueChangedEventHandler LocalQueueChanged;

        public static event EmptyEventHandler FullResyncStarted;

        public static event EmptyEventHandler CollectFullSyncDataFinished;

        public static void Initialise(ApplicationLogic applicationLogic, IEnvironmentSettings environmentSettings)
        {
            _applicationLogic = applicationLogic;
            _environmentSettings = environmentSettings;
            _dataAccessManager = applicationLogic.GetDataAccessManager();
        }

        /// <summary>
        /// Drops the queued changes that were already sent.
        /// </summary>
        public static void Cleanup()
        {
            if (_dataAccessManager != null)
            {
                _dataAccessManager.RemoveSentFromSyncQueue();
            }
        }

        public static void RecordTracksUpdatedInList(List<DLL_Track> tracks, TrackListType trackListType)
        {
            if (tracks.Count > 0)
            {
                Record("Tracks" + trackListType, tracks);
            }
        }

        public static void RecordLastFetchTimesChanged(SerializableDictionary<string, DateTime> lastFetchTimes)
        {
            Record("LastFetchTimes", lastFetchTimes);
        }

        public static void RecordUpdateFilters(List<TrackFilter> filters, SyncUpdateFilterActionType actionType)
        {
            Record("Filters" + actionType, filters);
        }

        private static void Record<T>(string changeType, T change)
        {
            if (_dataAccessManager == null)
            {
                LogWriter.Debug($"Sync not initialised, [{changeType}] not queued");
                return;
            }

            var queueLength = _dataAccessManager.AddToSyncQueue(changeType, change);
            if (LocalQueueChanged != null)
                LocalQueueChanged(queueLength);
        }
    }
}
