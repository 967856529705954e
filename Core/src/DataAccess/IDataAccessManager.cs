/*
 * Loads and saves the fetch times, genre choices, per-source settings and filter rules.
 * DataAccessManager implements it. Its loads return an empty collection when nothing is stored.
 */
using System;
using System.Collections.Generic;
using APICommon.Common;

namespace Core.DataAccess
{
    public interface IDataAccessManager
    {
        SerializableDictionary<string, DateTime> LoadLastFetchTimes();

        void SaveLastFetchTimes(SerializableDictionary<string, DateTime> lastFetchTimes);

        SerializableDictionary<string, SerializableDictionary<string, bool>> LoadSupressedGenres();

        void SaveSupressedGenres(SerializableDictionary<string, SerializableDictionary<string, bool>> supressedGenres);

        SerializableDictionary<string, SerializableDictionary<string, bool>> LoadDatasourceSettings();

        void SaveDatasourceSettings(SerializableDictionary<string, SerializableDictionary<string, bool>> datasourceSettings);

        /// <summary>
        /// DataAccessManager returns the rules in the order SaveFilters received them.
        /// </summary>
        List<TrackFilter> LoadFilters();

        void SaveFilters(List<TrackFilter> filters);
    }
}
