using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using APICommon.ActionTracking;
using APICommon.Common;
using log4net;
using Newtonsoft.Json;

namespace Core.AutoSync
{
    /// <summary>
    /// Queues in the database the changes that are synced with the user's other devices through
    /// the app's server, and exchanges them with it. Until Initialise nothing is queued.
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

        private class SyncAnswer
        {
            public List<SyncChange> Changes { get; set; } = new List<SyncChange>();
        }

        /// <summary>
        /// Sends the queue to the server, which answers with the changes that the profile's other
        /// devices sent since this one's last poll; those are handed to apply. The queue is
        /// emptied once the server has it. False, with AutoSyncPollError raised and the queue
        /// kept, when the server can't be reached.
        /// </summary>
        internal static bool Poll(string profileId, string applicationInstanceId, Action<List<SyncChange>> apply)
        {
            if (AutoSyncPollStarted != null)
                AutoSyncPollStarted();

            var queue = _dataAccessManager.LoadSyncQueue();
            SyncAnswer answer;
            try
            {
                answer = ApiUtils.Call<SyncAnswer>("sync", new { ProfileId = profileId, ApplicationInstanceId = applicationInstanceId, Changes = queue });
            }
            catch (Exception ex) when (ex is WebException || ex is JsonException)
            {
                LogWriter.Warn(ErrorHandler.ExtractExceptionInfo(ex, "Sync failed"));
                if (AutoSyncPollError != null)
                    AutoSyncPollError(ex.Message);
                return false;
            }

            if (queue.Count > 0)
            {
                _dataAccessManager.MarkSyncQueueSent(queue.Max(change => change.Id));
                Cleanup();
                if (LocalQueueChanged != null)
                    LocalQueueChanged(_dataAccessManager.GetSyncQueueLength());
            }
            apply(answer.Changes);

            if (AutoSyncPollFinished != null)
                AutoSyncPollFinished();
            return true;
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
