/*
 * Gathers statistics on listening history and datasource fetch times for display. It reads them
 * through an application object stored in a static field by SetAppLogic. That call must come
 * first: the history getters fall back to 0 or DateTime.MinValue when no object is set, and the
 * fetch-time list comes back empty, but the other members use the field without a check.
 * GetLastFetchTimesData turns each raw fetch-time key into a readable name through
 * MassageLastFetchKey, drops keys that shrink to nothing and sorts the rest newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using APICommon.Common;
using log4net;

namespace Core
{
    public static class StatsHelper
    {
        private static readonly ILog LogWriter = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static and shared by every caller in the process; replaced whenever SetAppLogic runs
        /// again.
        /// </summary>
        private static ApplicationLogic _trackhunterApp;
        /// <summary>
        /// Refreshed from the application on each GetLastFetchTimesData call.
        /// </summary>
        private static Dictionary<string, string> _availableGenreData;

        internal static void SetAppLogic(ApplicationLogic appLogic)
        {
            _trackhunterApp = appLogic;
        }

        public static string GetFriendlyAgeString(DateTime date)
        {
            // Counts whole calendar days and ignores the time of day: a date three days back at
            // any hour gives "3 days", and a future date gives a negative count.
            return Convert.ToInt32((DateTime.Now.Date - date.Date).TotalDays) + " days";
        }

        public static ListeningHistoryStatData GetListenHistoryData()
        {
            // Each of the three values is read by its own null-safe getter, so without an
            // application the result is 0 with two DateTime.MinValue dates.
            return new ListeningHistoryStatData(GetListenedTrackCount(), GetOldestHistoryTrackDate(), GetMostRecentHistoryTrackDate());
        }

        private static int GetListenedTrackCount()
        {
            if (_trackhunterApp == null)
            {
                return 0;
            }

            return _trackhunterApp.GetTrackHistoryManager().GetListenedTrackCount();
        }

        private static DateTime GetOldestHistoryTrackDate()
        {
            if (_trackhunterApp == null)
            {
                return DateTime.MinValue;
            }

            return _trackhunterApp.GetTrackHistoryManager().GetOldestHistoryTrackDate();
        }

        private static DateTime GetMostRecentHistoryTrackDate()
        {
            if (_trackhunterApp == null)
            {
                return DateTime.MinValue;
            }

            return _trackhunterApp.GetTrackHistoryManager().GetMostRecentHistoryTrackDate();
        }

        public static DateTime GetLastAutoSyncTime()
        {
            return _trackhunterApp.GetApplicationSettings().LastAutoSync;
        }

        private static void ClearAllLastFetchTimes()
        {
            _trackhunterApp.GetDatasourceManager().ClearLastFetchTimes();
        }

        private static void ClearLastFetchTime(string key)
        {
            _trackhunterApp.GetDatasourceManager().ClearLastFetchTime(key);
        }

        public static List<LastFetchTimeStatData> GetLastFetchTimesData()
        {
            var statList = new List<LastFetchTimeStatData>();
            // With no application set, the loop is skipped and an empty list is returned.
            if (_trackhunterApp != null)
            {
                _availableGenreData = _trackhunterApp.GetAvailableGenreDataForAllDatasources();
                var clearList = new List<string>();
                foreach (var fromDateStat in _trackhunterApp.GetDataSourceLastFetchTimes())
                {
                    string cleanKey = MassageLastFetchKey(fromDateStat.Key);
                    // Keys that reduce to an empty string after massaging are left out of the
                    // list.
                    if (cleanKey.Length > 0)
                    {
                        var dataToAdd = new LastFetchTimeStatData(fromDateStat.Key, cleanKey, fromDateStat.Value);
                        if (!statList.Contains(dataToAdd))
                        {
                            statList.Add(dataToAdd);
                        }
                    }
                }

                foreach (var key in clearList)
                {
                    ClearLastFetchTime(key);
                }
            }
            // c2 is compared with c1, so the sort is descending and the most recent fetch comes
            // first.
            statList.Sort((c1, c2) => c2.LastFetchDate.CompareTo(c1.LastFetchDate));
            return statList;
        }

        private static string MassageLastFetchKey(string rawKey)
        {
            string returnKey = rawKey.Replace("Include", "");
            returnKey = returnKey.Replace("Exclude", "");
            returnKey = returnKey.Replace("http://", "");
            returnKey = returnKey.Replace("https://", "");
            foreach (string urlPart in new[] { "www.", "api." })
            {
                if (returnKey.StartsWith(urlPart))
                {
                    returnKey = returnKey.Substring(urlPart.Length);
                }
            }
            int index = returnKey.IndexOf('/');
            if (index > -1)
            {
                returnKey = returnKey.Substring(0, index);
                // The lookup uses the trimmed domain, but the genre below is searched for in the
                // full raw key, which still holds the path.
                TrackDatasource dataSource = _trackhunterApp.GetDatasourceManager().GetRegisteredDatasourceByDomain(returnKey);
                if (dataSource != null)
                {
                    string genre = dataSource.GetGenreNameFromValueContainedInString(rawKey);
                    if (!string.IsNullOrEmpty(genre))
                    {
                        returnKey += " (" + genre + ")";
                    }
                    // The "(Stems)" suffix applies only to the datasource with this exact name and
                    // only when the raw key has a "/stems/" path.
                    if (dataSource.GetName().Equals("What People Play") && rawKey.Contains("/stems/"))
                    {
                        returnKey += " (Stems)";
                    }
                }
            }
            return returnKey;
        }
    }

    /// <summary>
    /// Holds read-only values for a single display; the dates are DateTime.MinValue when no
    /// application was set.
    /// </summary>
    public class ListeningHistoryStatData
    {
        public readonly int ListeningTrackCount;
        public readonly DateTime OldestTrack;
        public readonly DateTime MostRecentTrack;

        public ListeningHistoryStatData(int listeningTrackCount, DateTime oldestTrack, DateTime mostRecentTrack)
        {
            ListeningTrackCount = listeningTrackCount;
            OldestTrack = oldestTrack;
            MostRecentTrack = mostRecentTrack;
        }
    }

    /// <summary>
    /// Pairs the raw fetch key with its display name and date; it defines no equality of its own,
    /// so two instances with equal values compare by reference.
    /// </summary>
    public class LastFetchTimeStatData
    {
        private readonly string _rawKey;
        private readonly string _friendlyKey;
        private readonly DateTime _lastFetchDate;

        public string RawKey => _rawKey;

        public string FriendlyKey => _friendlyKey;

        public DateTime LastFetchDate => _lastFetchDate;

        public LastFetchTimeStatData(string rawKey, string friendlyKey, DateTime lastFetchDate)
        {
            _rawKey = rawKey;
            _friendlyKey = friendlyKey;
            _lastFetchDate = lastFetchDate;
        }
    }
}
