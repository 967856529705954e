using System;
using System.Collections.Generic;
using APICommon.Common;
using Core.DataAccess;

namespace Core
{
    /// <summary>
    /// The program's SQLite database.
    /// </summary>
    public class DataAccessManager : IDataAccessManager
    {
        private readonly string _databasePath;

        public delegate void TracksLoadedToTracklistEventHandler(TrackListType trackListType);

        public event TracksLoadedToTracklistEventHandler TracksLoadedToTracklistEvent;

        public static bool IsInitialised { get; private set; }

        public DataAccessManager(string databasePath)
        {
            _databasePath = databasePath;
        }

        public void OptimiseDatabase()
        {
            throw new NotImplementedException();
        }

        public void ResetToNewDatabase()
        {
            throw new NotImplementedException();
        }

        public DLL_Settings LoadApplicationSettings()
        {
            throw new NotImplementedException();
        }

        public void UpdateTrackInList(DLL_Track track, TrackListType trackListType, string reason)
        {
            throw new NotImplementedException();
        }

        public FacebookState LoadFacebookState()
        {
            throw new NotImplementedException();
        }

        public void SaveFacebookState(FacebookState facebookState)
        {
            throw new NotImplementedException();
        }

        public SerializableDictionary<string, DateTime> LoadLastFetchTimes()
        {
            throw new NotImplementedException();
        }

        public void SaveLastFetchTimes(SerializableDictionary<string, DateTime> lastFetchTimes)
        {
            throw new NotImplementedException();
        }

        public SerializableDictionary<string, SerializableDictionary<string, bool>> LoadSupressedGenres()
        {
            throw new NotImplementedException();
        }

        public void SaveSupressedGenres(SerializableDictionary<string, SerializableDictionary<string, bool>> supressedGenres)
        {
            throw new NotImplementedException();
        }

        public SerializableDictionary<string, SerializableDictionary<string, bool>> LoadDatasourceSettings()
        {
            throw new NotImplementedException();
        }

        public void SaveDatasourceSettings(SerializableDictionary<string, SerializableDictionary<string, bool>> datasourceSettings)
        {
            throw new NotImplementedException();
        }

        public List<TrackFilter> LoadFilters()
        {
            throw new NotImplementedException();
        }

        public void SaveFilters(List<TrackFilter> filters)
        {
            throw new NotImplementedException();
        }
    }
}
