using System.Collections.Generic;
using APICommon.Common;

namespace APICommon
{
    /// <summary>
    /// One page of tracks from the app's server: Offset is the index of the first track of the
    /// page within TotalTracks.
    /// </summary>
    public class GetTracksResponse
    {
        public int TotalTracks { get; set; }

        public int Offset { get; set; }

        public List<DLL_Track> Tracks { get; set; } = new List<DLL_Track>();
    }
}
