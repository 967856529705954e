using System;

namespace Core
{
    /// <summary>
    /// The tracks that the user has listened to.
    /// </summary>
    public class TrackHistoryManager
    {
        private readonly ConfigurationHelper _configHelper;
        private readonly DataAccessManager _dataAccessManager;

        public TrackHistoryManager(ConfigurationHelper configHelper, DataAccessManager dataAccessManager)
        {
            _configHelper = configHelper;
            _dataAccessManager = dataAccessManager;
        }

        public void CleanupTrackHistory()
        {
            throw new NotImplementedException();
        }

        public int GetListenedTrackCount()
        {
            throw new NotImplementedException();
        }

        public DateTime GetOldestHistoryTrackDate()
        {
            throw new NotImplementedException();
        }

        public DateTime GetMostRecentHistoryTrackDate()
        {
            throw new NotImplementedException();
        }
    }
}
