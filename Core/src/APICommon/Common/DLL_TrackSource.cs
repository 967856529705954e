using System;

namespace APICommon.Common
{
    /// <summary>
    /// A store that lists a track, with the URL of the track's page there.
    /// </summary>
    [Serializable]
    public class DLL_TrackSource
    {
        public string Source { get; set; }

        public string URL { get; set; }
    }
}
