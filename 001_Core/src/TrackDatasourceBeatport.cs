using System;
using System.Collections.Generic;
using APICommon.Common;
using APICommon.TrackDatasourceConfig;

namespace Core
{
    /// <summary>
    /// Beatport: its pages are read through its configuration; its cart takes several tracks.
    /// </summary>
    public class TrackDatasourceBeatport : TrackDatasourceHtml
    {
        internal TrackDatasourceBeatport(TrackDatasourceConfig configuration)
            : base(configuration)
        {
        }

        internal override string GetAddTracksToCartURL(List<DLL_Track> tracks, bool lossless)
        {
            throw new NotImplementedException();
        }
    }
}
