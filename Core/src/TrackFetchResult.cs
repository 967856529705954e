using System.Collections.Generic;
using APICommon.Common;

namespace Core
{
    /// <summary>
    /// What one page of a store gave: its tracks, the next page's URL (null when there is none),
    /// how many raw tracks it held, and whether it reached a track older than the fetch start.
    /// </summary>
    public class TrackFetchResult
    {
        private readonly List<DLL_Track> _tracks;
        private readonly string _nextPageUrl;
        private readonly int _noOfRawTracks;
        private readonly bool _olderTrackFound;

        public TrackFetchResult(List<DLL_Track> tracks, string nextPageUrl, int noOfRawTracks, bool olderTrackFound = false)
        {
            _tracks = tracks;
            _nextPageUrl = nextPageUrl;
            _noOfRawTracks = noOfRawTracks;
            _olderTrackFound = olderTrackFound;
        }

        public List<DLL_Track> GetTracksFound()
        {
            return _tracks;
        }

        public string GetNextPageUrl()
        {
            return _nextPageUrl;
        }

        public int GetNoOfRawTracksFound()
        {
            return _noOfRawTracks;
        }

        public bool OlderTrackFound()
        {
            return _olderTrackFound;
        }
    }
}
