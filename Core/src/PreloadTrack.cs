using System.Collections.Generic;
using APICommon.Common;

namespace Core
{
    /// <summary>
    /// A track to preload, with the lists that hold it.
    /// </summary>
    public class PreloadTrack
    {
        public DLL_Track Track { get; set; }

        public List<TrackListType> TrackListTypes { get; set; }
    }
}
