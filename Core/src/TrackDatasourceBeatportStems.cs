using System.Collections.Generic;
using APICommon.Common;
using APICommon.TrackDatasourceConfig;

namespace Core
{
    /// <summary>
    /// This uses the Beatport handling for track retrieval but changes the add to Cart URL to handle stems..
    /// </summary>
    public class TrackDatasourceBeatportStems : TrackDatasourceBeatport
    {
        internal TrackDatasourceBeatportStems(
            TrackDatasourceConfig config)
            : base(config)
        { }

        /// <summary>
        /// Builds a single cart URL holding a JSON item list with one stem entry per track, e.g.
        /// three tracks give
        /// {"items":[{"type":"stem","id":1},{"type":"stem","id":2},{"type":"stem","id":3}]}.
        /// </summary>
        internal override string GetAddTracksToCartURL(List<DLL_Track> tracks, bool lossless)
        {
            // beatport stems is different - because it's a different stem for each track..
            // so..
            // we need to create the add to cart url with all the caT-id's of the different tracks..
            // [{"type":"stem","id":6033546},{"type":"stem","id":6433208},{"type":"stem","id":6013821}]}
            // then append with the rest... This is outside the standard mode...

            var tracksArray = "{\"items\":[";
            for (var index = 0; index < tracks.Count; index++)
            {
                var track = tracks[index];
                var catNo = "";
                // we need to access the catalogue number to do this.
                foreach (var p in track.Prices)
                {
                    if ((!lossless && p.Format.Contains("stem-lossy"))
                        || (lossless && p.Format.Contains("stem-lossless")))
                    {
                        catNo = p.CatNumber;
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(catNo))
                {
                    // Items after the first are preceded by a comma, so skipped tracks leave none
                    // behind.
                    if (!tracksArray.EndsWith("["))
                    {
                        tracksArray += ",";
                    }

                    tracksArray += "{\"type\":\"stem\",\"id\":" + catNo + "}";
                }
            }

            tracksArray += "]}";

            // The JSON is appended unencoded as the query string.
            return AddToCartURL + "?" + tracksArray;
        }
    }
}
