using System;
using System.Collections.Generic;
using APICommon.ActionTracking;
using APICommon.Common;

namespace Core.AutoSync
{
    /// <summary>
    /// Queues the changes that are synced with the user's other devices through the app's
    /// server.
    /// </summary>
    public static class AutoSyncManager
    {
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
            throw new NotImplementedException();
        }

        public static void Cleanup()
        {
            throw new NotImplementedException();
        }

        public static void RecordTracksUpdatedInList(List<DLL_Track> tracks, TrackListType trackListType)
        {
            throw new NotImplementedException();
        }

        public static void RecordLastFetchTimesChanged(SerializableDictionary<string, DateTime> lastFetchTimes)
        {
            throw new NotImplementedException();
        }

        public static void RecordUpdateFilters(List<TrackFilter> filters, SyncUpdateFilterActionType actionType)
        {
            throw new NotImplementedException();
        }
    }
}
