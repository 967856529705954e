/*
 * Keeps a lookup of tracks keyed by TrackComparisonManager.BuildComparisonTrackKey, so tracks that
 * produce the same key count as one. The first track added for a key is kept and later ones are
 * ignored. Lookup, removal and matching each rebuild the key from the track passed in.
 */
using System.Collections.Generic;
using APICommon.Common;
using Core;

namespace Core
{
    public class TrackComparisonIndex
    {
        private readonly Dictionary<string, DLL_Track> _trackListIndex = new Dictionary<string, DLL_Track>();

        public bool TrackInIndex(DLL_Track track)
        {
            string key = TrackComparisonManager.BuildComparisonTrackKey(track);
            return _trackListIndex.ContainsKey(key);
        }

        public void AddTrackToIndex(DLL_Track track)
        {
            string key = TrackComparisonManager.BuildComparisonTrackKey(track);
            // A second track with an equal key is silently skipped, leaving the first one stored.
            if (!_trackListIndex.ContainsKey(key))
            {
                _trackListIndex.Add(key, track);
            }
        }

        public void AddTracksToIndex(IEnumerable<DLL_Track> tracks)
        {
            foreach (var track in tracks)
            {
                AddTrackToIndex(track);
            }
        }

        public void RemoveTrackFromIndex(DLL_Track track)
        {
            string key = TrackComparisonManager.BuildComparisonTrackKey(track);
            // Removal goes by key, so passing any track with the same key removes whichever track
            // was stored.
            if (_trackListIndex.ContainsKey(key))
            {
                _trackListIndex.Remove(key);
            }
        }

        public void ClearIndex()
        {
            _trackListIndex.Clear();
        }

        public DLL_Track GetTrackThatMatches(DLL_Track track)
        {
            string key = TrackComparisonManager.BuildComparisonTrackKey(track);
            // Returns the stored track, which may be a different object from the argument, or null
            // when no track has that key.
            return !_trackListIndex.ContainsKey(key) ? null : _trackListIndex[key];
        }
    }

}
