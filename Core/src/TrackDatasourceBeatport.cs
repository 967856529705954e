using System.Collections.Generic;
using System.Linq;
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

        /// <summary>
        /// One cart URL for all the tracks: a JSON item list of each track's Beatport catalogue
        /// number in the wanted format, tracks without one left out.
        /// </summary>
        internal override string GetAddTracksToCartURL(List<DLL_Track> tracks, bool lossless)
        {
            var items = tracks
                .Select(track => track.Prices.FirstOrDefault(p => p.Source == Name && !string.IsNullOrEmpty(p.CatNumber) && (p.Format ?? "").ToLower().Contains(lossless ? "wav" : "mp3")))
                .Where(price => price != null)
                .Select(price => "{\"type\":\"track\",\"id\":" + price.CatNumber + "}");
            return AddToCartURL + "?{\"items\":[" + string.Join(",", items) + "]}";
        }
    }
}
