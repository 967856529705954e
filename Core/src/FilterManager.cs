/*
 * Keeps the in-memory list of track filters, loaded from the data access manager at construction
 * or by ReloadFilters and written back only by Persist. Add, update and remove calls change that
 * list and, when asked, record each change for auto-sync through
 * AutoSyncManager.RecordUpdateFilters. FilterTracks applies the filters to a track list, checking
 * exclude filters before include filters. It raises start, per-track progress and finished events
 * when GUI updates are requested. Most lookups loop over an array copy of the list rather than the
 * list itself.
 */
using System.Collections.Generic;
using APICommon.Common;
using Core.DataAccess;

namespace Core
{
    public class FilterManager
    {
        private static readonly log4net.ILog LogWriter = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IDataAccessManager _dataAccessManager;

        public delegate void FilterStartEventHandler(int trackCount);

        public event FilterStartEventHandler FilterStartEvent;

        public delegate void FilterProgressEventHandler(int progress);

        public event FilterProgressEventHandler FilterProgressEvent;

        public delegate void FilterFinishedEventHandler();

        public event FilterFinishedEventHandler FilterFinishedEvent;

        /// <summary>
        /// The empty list is replaced by LoadFilters in the constructor.
        /// </summary>
        private List<TrackFilter> _filters = new List<TrackFilter>();

        public FilterManager(IDataAccessManager setDataAccessManager)
        {
            _dataAccessManager = setDataAccessManager;

            _filters = _dataAccessManager.LoadFilters();
        }

        public bool HasIncludeFilters()
        {
            // Decides by the action string equalling the Include mode's name, not by the Inclusive
            // flag that GetIncludeFiltersByKey uses.
            TrackFilter[] tmpFilters = _filters.ToArray();
            foreach (TrackFilter exFilter in tmpFilters)
            {
                if (exFilter.GetActionString().Equals(FilterMode.Include.ToString()))
                    return true;
            }

            return false;
        }

        public void ReloadFilters()
        {
            _filters = _dataAccessManager.LoadFilters();
        }

        public List<TrackFilter> GetFiltersByKey(FilterKey sKey)
        {
            var sFilter = new List<TrackFilter>();

            TrackFilter[] tmpFilters = _filters.ToArray();
            foreach (TrackFilter exFilter in tmpFilters)
            {
                if (exFilter.HasKey(sKey))
                    sFilter.Add(exFilter);
            }

            return sFilter;
        }

        public List<TrackFilter> GetIncludeFiltersByKey(FilterKey sKey)
        {
            var sFilter = new List<TrackFilter>();

            TrackFilter[] tmpFilters = _filters.ToArray();
            foreach (TrackFilter exFilter in tmpFilters)
            {
                // Picks include filters by the Inclusive flag.
                if (exFilter.Inclusive && exFilter.HasKey(sKey))
                    sFilter.Add(exFilter);
            }

            return sFilter;
        }

        public List<TrackFilter> GetFilters()
        {
            // Returns the live list, so a caller's changes alter this manager's filters and what
            // Persist saves.
            return _filters;
        }

        private bool FilterExists(FilterKey sKey, string sValue)
        {
            TrackFilter[] tmpFilters = _filters.ToArray();
            foreach (TrackFilter exFilter in tmpFilters)
            {
                if (exFilter.Equals(sKey, sValue))
                    return true;
            }

            return false;
        }

        public bool FilterExists(TrackFilter newFilter)
        {
            TrackFilter[] tmpFilters = _filters.ToArray();
            foreach (TrackFilter exFilter in tmpFilters)
            {
                // A duplicate needs the same inclusive flag, key, type and value, all four at
                // once.
                if (exFilter.Inclusive == newFilter.Inclusive &&
                    exFilter.Key.Equals(newFilter.Key) &&
                    exFilter.Type.Equals(newFilter.Type) &&
                    exFilter.Value.Equals(newFilter.Value))
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsRoomForNewFilters(int newFilterCount)
        {
            // Example: if MaxFilters were 50, 48 existing plus 2 new gives 50 and fits, while plus
            // 3 does not. Reaching exactly the maximum is allowed.
            bool roomForFilters = _filters.Count + newFilterCount <= ApplicationLogic.MaxFilters;

            LogWriter.Debug(string.Format(@"IsRoomForNewFilters ExistingCount[{0}] NewFilterCount[{1}] Max[{2}] Room?[{3}]", _filters.Count, newFilterCount, ApplicationLogic.MaxFilters, roomForFilters));

            return roomForFilters;
        }

        public bool AddFilter(TrackFilter newFilter, bool recordForAutoSync)
        {
            // When the list is full, nothing is added or recorded.
            if (IsRoomForNewFilters(1))
            {
                _filters.Add(newFilter);

                if (recordForAutoSync)
                {
                    Core.AutoSync.AutoSyncManager.RecordUpdateFilters(new List<APICommon.Common.TrackFilter> { newFilter }, APICommon.ActionTracking.SyncUpdateFilterActionType.Insert);
                }

                return true;
            }

            return false;
        }

        public bool AddFilters(List<TrackFilter> filters, bool recordForAutoSync)
        {
            // All or nothing: if the whole batch does not fit, none of it is added.
            if (IsRoomForNewFilters(filters.Count))
            {
                _filters.AddRange(filters);

                if (recordForAutoSync)
                {
                    Core.AutoSync.AutoSyncManager.RecordUpdateFilters(filters, APICommon.ActionTracking.SyncUpdateFilterActionType.Insert);
                }

                return true;
            }

            return false;
        }

        public void UpdateFilter(FilterKey sKey, string sValue, FilterType newType, bool inclusive, bool recordForAutoSync)
        {
            // Matches on key and value only. The first match gets the new type and inclusive flag
            // in place, and the loop stops there.
            foreach (TrackFilter exFilter in _filters)
            {
                if (exFilter.Key.Equals(sKey) && exFilter.Value.Equals(sValue))
                {
                    exFilter.Inclusive = inclusive;
                    exFilter.Type = newType;

                    if (recordForAutoSync)
                    {
                        Core.AutoSync.AutoSyncManager.RecordUpdateFilters(new List<APICommon.Common.TrackFilter> { exFilter }, APICommon.ActionTracking.SyncUpdateFilterActionType.Update);
                    }

                    break;
                }
            }

            return;
        }

        public void UpdateFilters(List<TrackFilter> updatedFilters, bool recordForAutoSync)
        {
            foreach (TrackFilter updatedFilter in updatedFilters)
            {
                // Each updated filter changes at most the first existing filter with the same key
                // and value. Entries with no match are ignored and not recorded.
                foreach (TrackFilter exFilter in _filters)
                {
                    if (exFilter.Key.Equals(updatedFilter.Key) && exFilter.Value.Equals(updatedFilter.Value))
                    {
                        exFilter.Inclusive = updatedFilter.Inclusive;
                        exFilter.Type = updatedFilter.Type;

                        if (recordForAutoSync)
                        {
                            Core.AutoSync.AutoSyncManager.RecordUpdateFilters(new List<APICommon.Common.TrackFilter> { exFilter }, APICommon.ActionTracking.SyncUpdateFilterActionType.Update);
                        }

                        break;
                    }
                }
            }
        }

        public void RemoveFilter(FilterKey sKey, string sValue, FilterType sType, bool recordForAutoSync)
        {
            // Loops over a copy because the list is changed inside the loop. Removing from the
            // list being enumerated would throw.
            foreach (TrackFilter exFilter in _filters.ToArray())
            {
                if (exFilter.Equals(sKey, sValue, sType))
                {
                    _filters.Remove(exFilter);

                    if (recordForAutoSync)
                    {
                        Core.AutoSync.AutoSyncManager.RecordUpdateFilters(new List<APICommon.Common.TrackFilter> { exFilter }, APICommon.ActionTracking.SyncUpdateFilterActionType.Delete);
                    }

                    // Only the first filter matching key, value and type is removed.
                    break;
                }
            }

            return;
        }

        public void RemoveFilters(List<TrackFilter> filtersToRemove, bool recordForAutoSync)
        {
            foreach (TrackFilter exFilter in _filters.ToArray())
            {
                foreach (TrackFilter filterToRemove in filtersToRemove)
                {
                    // The break stops after the first match for this existing filter, so each
                    // existing filter is removed at most once.
                    if (exFilter.Equals(filterToRemove.Key, filterToRemove.Value, filterToRemove.Type))
                    {
                        _filters.Remove(exFilter);
                        break;
                    }
                }
            }

            if (recordForAutoSync)
            {
                // The whole requested list is recorded as deleted, including entries that matched
                // nothing here.
                Core.AutoSync.AutoSyncManager.RecordUpdateFilters(filtersToRemove, APICommon.ActionTracking.SyncUpdateFilterActionType.Delete);
            }
        }

        public void RemoveFilters(bool recordForAutoSync)
        {
            _filters.Clear();

            if (recordForAutoSync)
            {
                // DeleteAll is recorded with an empty filter list.
                Core.AutoSync.AutoSyncManager.RecordUpdateFilters(new List<APICommon.Common.TrackFilter>(), APICommon.ActionTracking.SyncUpdateFilterActionType.DeleteAll);
            }
        }

        /// <summary>
        /// Static, so the manager's own filter list plays no part. Counts how many of the given
        /// tracks the filter would exclude.
        /// </summary>
        public static int TestFilter(TrackFilter filterToTest, List<DLL_Track> oTracksToFilter)
        {
            int iTracksFiltered = 0;

            try
            {
                foreach (DLL_Track oTrackObject in oTracksToFilter)
                {
                    if (filterToTest.ShouldExclude(oTrackObject))
                        iTracksFiltered++;
                }
            }
            catch (System.Exception oException)
            {
               // An exception stops the count, is logged, and the partial count is returned.
               // Example: with three tracks, a throw on the second after the first was excluded
               // returns 1.
               LogWriter.Error(APICommon.Common.ErrorHandler.ExtractExceptionInfo(oException, "Error while testing Filter"));
            }
            
            return iTracksFiltered;
        }

        public List<DLL_Track> FilterTracks(List<DLL_Track> oTracksToFilter, FilterMode filterMode, bool bUpdateGUI)
        {
            var oOutputTracks = new List<DLL_Track>();
            int progressCounter = 0;

            // Start reports the total track count, so progress values from 1 to N can be shown
            // against it.
            if (bUpdateGUI && FilterStartEvent != null)
            {
                FilterStartEvent(oTracksToFilter.Count);
            }

            foreach (DLL_Track oTrackObject in oTracksToFilter)
            {
                if (bUpdateGUI)
                {
                    // Progress is raised before each track is checked, counting from 1 up to the
                    // number of tracks.
                    progressCounter++;
                    if (FilterProgressEvent != null)
                    {
                        FilterProgressEvent(progressCounter);
                    }
                }

                // Kept tracks stay in their original order.
                if (!TrackShouldBeFilteredOut(oTrackObject, filterMode))
                {
                    oOutputTracks.Add(oTrackObject);
                }
            }

            if (bUpdateGUI && FilterFinishedEvent != null)
            {
                FilterFinishedEvent();
            }

            return oOutputTracks;
        }

        private bool TrackShouldBeFilteredOut(DLL_Track oTrackToCompare, FilterMode filterMode)
        {
            // A null filter list or null track keeps the track.
            if (_filters != null && oTrackToCompare != null)
            {
                var selectedFilters = new List<TrackFilter>();

                TrackFilter[] tmpFilters = _filters.ToArray();
                foreach (TrackFilter exFilter in tmpFilters)
                {
                    // Both selects every filter. Otherwise a filter is used only when its action
                    // string equals the mode's name.
                    if (filterMode.Equals(FilterMode.Both) || exFilter.GetActionString().Equals(filterMode.ToString()))
                        selectedFilters.Add(exFilter);
                }

                return TrackShouldBeFilteredOut(oTrackToCompare, selectedFilters);
            }

            return false;
        }

        private bool TrackShouldBeFilteredOut(DLL_Track oTrackToCompare, List<TrackFilter> filtersToUse)
        {
            // Example: an exclude on genre G and an include on artist A. A track of genre G by A
            // is dropped in the exclude pass. A track by B of another genre matches no include, so
            // it is dropped too. Without any include filter, that track would be kept.
            bool hasIncludeFilters = false;

            // Process the Exclude filters first to strip out excluded tracks
            foreach (var exFilter in filtersToUse)
            {
                if (exFilter.IsExclude())
                {
                    if (exFilter.Matches(oTrackToCompare))
                    {
                        return true;
                    }
                }
            }

            // If we got this far then only do the includes if there are include actions, otherwise the track is valid
            foreach (var exFilter in filtersToUse)
            {
                if (exFilter.IsInclude())
                {
                    hasIncludeFilters = true;

                    if (exFilter.Matches(oTrackToCompare))
                    {
                        return false;
                    }
                }
            }

            // If we got this far then the track needs to be filtered out
            if (hasIncludeFilters)
            {
                // Include filters exist and none of them matched, so the track is dropped.
                return true;
            }

            // If we got this far then the track needs to not be filtered out
            return false;
        }

        public bool TrackPassesThroughFilter(DLL_Track trackToTest, TrackFilter filterToUse)
        {
            // An include filter passes only matching tracks. Any other action passes only tracks
            // that do not match.
            if (filterToUse.IsInclude())
            {
                if (filterToUse.Matches(trackToTest) == true)
                {
                    return true;
                }
                return false;
            }
            else
            {
                // Exclude or other
                if (filterToUse.Matches(trackToTest) == true)
                {
                    return false;
                }
                return true;
            }
        }

        public void Persist()
        {
            // Saves the current in-memory list. Changes not saved here are lost when the list is
            // reloaded.
            _dataAccessManager.SaveFilters(_filters);
        }
    }
}
