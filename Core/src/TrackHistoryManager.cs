using System;
using System.Reflection;
using APICommon.Common;
using log4net;

namespace Core
{
    /// <summary>
    /// The tracks that the user has listened to, known by their comparison key, so that a track
    /// listened to on one store counts on every store. Entries older than HistoryKeptDays are
    /// cleaned up.
    /// </summary>
    public class TrackHistoryManager
    {
        private static readonly ILog LogWriter = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const int HistoryKeptDays = 365;
        private readonly ConfigurationHelper _configHelper;
        private readonly DataAccessManager _dataAccessManager;

        public TrackHistoryManager(ConfigurationHelper configHelper, DataAccessManager dataAccessManager)
        {
            _configHelper = configHelper;
            _dataAccessManager = dataAccessManager;
        }

        public void AddTrackToHistory(DLL_Track track)
        {
            _dataAccessManager.AddToHistory(TrackComparisonManager.BuildComparisonTrackKey(track), DateTime.Now);
        }

        public bool IsTrackInHistory(DLL_Track track)
        {
            return _dataAccessManager.IsInHistory(TrackComparisonManager.BuildComparisonTrackKey(track));
        }

        public void CleanupTrackHistory()
        {
            LogWriter.Debug($"Removed [{_dataAccessManager.RemoveHistoryBefore(DateTime.Now.AddDays(-HistoryKeptDays))}] old history entries");
        }

        public int GetListenedTrackCount()
        {
            return _dataAccessManager.GetHistorySummary().Item1;
        }

        public DateTime GetOldestHistoryTrackDate()
        {
            return _dataAccessManager.GetHistorySummary().Item2;
        }

        public DateTime GetMostRecentHistoryTrackDate()
        {
            return _dataAccessManager.GetHistorySummary().Item3;
        }
    }
}
