/*
 * Extracts tracks from an HTML page whose album data may sit in a JSON blob embedded in that page.
 * The page is parsed once. The blob text is then taken with the search or normal blob path and
 * parsed. For album-based configurations, albums come either from that blob or straight from the
 * HTML, depending on the root path's data type. Each album's track fragment goes to the
 * per-fragment extractor, using the drill-down scrape config for HTML albums that match the
 * configured drill-down value and the HTML scrape config otherwise. The walk stops at the first
 * album reporting an older track. The next-page link is always read from the HTML, and non-album
 * configurations go to the base extractor.
 */
using System;
using System.Collections.Generic;
using System.Json;
using System.Text;
using APICommon.Common;
using APICommon.TrackDatasourceConfig;
using HtmlAgilityPack;

namespace Core
{
    /// <summary>
    /// This datasource is a standard HTML scraper except that it also extracts data that is input to a Json Blob in the html
    ///
    /// Eg. http://www.deejay.de/trance - Have to "Fetch Charts" to see this
    /// http://www.deejay.de/trance%5Ereleases - Fetch Charts/Releases
    /// http://www.deejay.de/charts_VA_Top_100_-_hip_hop_333116
    /// </summary>
    public class TrackDatasourceHtmlFromJsonBlob : TrackDatasourceHtml
    {
        /// <summary>
        /// Holds the blob, album array, per-album track and next-page paths in normal and search
        /// variants; the parameterless constructor leaves it null.
        /// </summary>
        protected readonly TrackDataAlbumScrapeConfig AlbumScrapeConfig;

        internal TrackDatasourceHtmlFromJsonBlob()
            : base()
        { }

        internal TrackDatasourceHtmlFromJsonBlob(TrackDatasourceConfig configuration)
            : base(configuration)
        {
            AlbumScrapeConfig = configuration.AlbumScrapeConfig;
        }

        public override TrackFetchResult ExtractTrackDataFromResponse(string sourceUrl, string oResponseData,
            bool ignoreGenre, bool isSearch)
        {
            string nextPageUrl = null;
            var tracks = new List<DLL_Track>();
            var noOfRawTracks = 0;

            try
            {
                // This one document is read for the blob, the HTML album nodes, the drill-down
                // test and the next-page link.
                var doc = new HtmlDocument();
                doc.LoadHtml(oResponseData);
                LogWriter.Debug("HTML loaded");

                CurrentUrl = sourceUrl;
                bool olderTrackFound = false;

                LogWriter.Debug("Getting track items");

                TrackDataItemConfig nextPageUrlConfig;

                // First get the blob we're going to work on..
                string blobJson = null;
                // The search blob path wins only for searches where it is configured; if neither
                // blob path is set, blobJson stays null.
                if (isSearch && AlbumScrapeConfig.SearchRootAlbumsJsonBlob != null)
                {
                    blobJson = GetValueFromConfiguredPath(doc.DocumentNode, AlbumScrapeConfig.SearchRootAlbumsJsonBlob, "Blob");
                }
                else if (AlbumScrapeConfig.RootAlbumsJsonBlob != null)
                {
                    // Then we'll use the normal get header info..
                    blobJson = GetValueFromConfiguredPath(doc.DocumentNode, AlbumScrapeConfig.RootAlbumsJsonBlob, "Blob");
                }

                // Convert the blob into a JsonValue so we can do Arrays
                JsonValue jsonBlob = null;
                // With no blob text jsonBlob stays null; a blob that is not valid JSON throws, and
                // the outer catch returns an empty result.
                if (!string.IsNullOrEmpty(blobJson))
                {
                    jsonBlob = JsonValue.Load(new System.IO.MemoryStream(Encoding.UTF8.GetBytes(blobJson)));
                }
                else
                {
                    LogWriter.Debug("No Relevant Blob Data Extracted from HTML");
                }

                if(Configuration.IsAlbumBased)
                {
                    object albumsArray = null;
                    var albumCount = 0;

                    TrackDataItemConfig rootAlbumsArrayPathInfo;
                    TrackDataItemConfig albumBasedTrackInfoPathInfo;

                    // when executing a search URL (if we are doing ajax), we want to override using the
                    // search urls in the config rather than the get-header ones.
                    if (isSearch && (AlbumScrapeConfig.SearchRootAlbumsArrayPath != null))
                    {
                        rootAlbumsArrayPathInfo = AlbumScrapeConfig.SearchRootAlbumsArrayPath;
                        albumBasedTrackInfoPathInfo = AlbumScrapeConfig.SearchAlbumBasedTrackInfoUrl;
                        nextPageUrlConfig = AlbumScrapeConfig.SearchRootAlbumsNextPageUrl;
                    }
                    else
                    {
                        rootAlbumsArrayPathInfo = AlbumScrapeConfig.RootAlbumsArrayPath;
                        albumBasedTrackInfoPathInfo = AlbumScrapeConfig.AlbumBasedTrackInfoUrl;
                        nextPageUrlConfig = AlbumScrapeConfig.RootAlbumsNextPageUrl;
                    }

                    if (rootAlbumsArrayPathInfo.DataType.Equals("json"))
                    {
                        // If the blob holds something other than an array at this path, the `as`
                        // cast gives null and no albums are walked.
                        var rootAlbumsText = GetValueFromConfiguredPath(jsonBlob, rootAlbumsArrayPathInfo, "RootAlbums");
                        albumsArray = JsonValue.Load(
                            new System.IO.MemoryStream(Encoding.UTF8.GetBytes(rootAlbumsText??""))) as JsonArray;

                        if (albumsArray != null)
                        {
                            albumCount = (albumsArray as JsonArray).Count;
                        }
                    }
                    else
                    {
                        // the albums are taken from the main document
                        if (isSearch && AlbumScrapeConfig.SearchRootAlbumsArrayPath != null)
                        { albumsArray = doc.DocumentNode.SelectNodes(AlbumScrapeConfig.SearchRootAlbumsArrayPath.ElementPath); }
                        else
                        { albumsArray = doc.DocumentNode.SelectNodes(AlbumScrapeConfig.RootAlbumsArrayPath.ElementPath); }

                        // SelectNodes gives null when no node matches, so the count is read only
                        // after this check.
                        if (albumsArray != null)
                        {
                            albumCount = (albumsArray as HtmlNodeCollection).Count;
                        }
                    }

                    // When no albums were found, the loop is skipped but the next-page link is
                    // still looked up.
                    if (albumsArray != null)
                    {
                        LogWriter.Debug("Album items extracted [" + albumCount + "]");

                        for (var i = 0; i < albumCount; i++)
                        {
                            // This is reset for every album; only HTML albums can switch to the
                            // drill-down route.
                            var destination = "toplevel"; // can be either top level or within a scraped album/group
                            // Set per album from the root path's data type before any lookup for
                            // that album runs.
                            AlbumItemType = rootAlbumsArrayPathInfo.DataType;
                            string albumTracks;

                            if (AlbumItemType.Equals("json"))
                            {
                                var jsonValue = (albumsArray as JsonArray)[i];
                                AlbumItem = jsonValue;

                                albumTracks = GetValueFromConfiguredPath(jsonValue, albumBasedTrackInfoPathInfo, "AlbumBasedRootTracks");
                            }
                            else
                            {
                                var htmlNode = (albumsArray as HtmlNodeCollection)[i];
                                AlbumItem = htmlNode;

                                // we have to rewrite the album item to generate a new node root..
                                var htmlDocument = new HtmlDocument();
                                // The node is written out and reloaded as its own document, so
                                // paths run from AlbumItemRewritten see only this album; an XPath
                                // starting with // on the original node would search the whole
                                // page.
                                htmlDocument.LoadHtml(htmlNode.WriteTo());
                                AlbumItemRewritten = htmlDocument.DocumentNode;

                                // then we get the first element (the rest should be the same config)
                                albumTracks = GetValueFromConfiguredPath(htmlNode, albumBasedTrackInfoPathInfo, "AlbumBasedRootTracks");

                                // use this for the drilldown..
                                if (Configuration.DrillDownMatchSource != null &&
                                    Configuration.DrillDownScrapeConfig != null &&
                                    Configuration.DrillDownMatchValue != null &&
                                    string.Equals(GetValueFromConfiguredPath(htmlNode, Configuration.DrillDownMatchSource, "DrillDownTest"), Configuration.DrillDownMatchValue))
                                {
                                    // Drill-down needs all three settings present and the value
                                    // found on this album to equal the match value exactly;
                                    // otherwise the album stays top level.
                                    destination = "drilldown";
                                }
                            }

                            // PerRequestUrl is read only after the track-info lookup above, and
                            // replaces the page URL when that path gets its value from a URL
                            // request.
                            var fetchUrl = sourceUrl;
                            if (albumBasedTrackInfoPathInfo.GetsValueFromUrlRequest())
                            {
                                fetchUrl = PerRequestUrl;
                            }

                            TrackFetchResult albumTrackResults;
                            // Drill-down albums are parsed with the drill-down scrape config, all
                            // others with the HTML scrape config.
                            if (destination.Equals("drilldown"))
                            {
                                // drilldown into the current album for additional requests.
                                albumTrackResults = ExtractTrackDataFromResponse(Configuration.DrillDownScrapeConfig,
                                    fetchUrl, albumTracks, ignoreGenre, isSearch);

                            }
                            else
                            {
                                // extract the track info directly from this album..
                                albumTrackResults = ExtractTrackDataFromResponse(
                                    Configuration.HtmlScrapeConfig, fetchUrl, albumTracks, ignoreGenre, isSearch);
                            }

                            // Tracks are appended in album order.
                            tracks.AddRange(albumTrackResults.GetTracksFound());

                            // The flag is overwritten per album and the raw counts are summed;
                            // e.g. albums with 3, 7 and 2 raw tracks where the second reports an
                            // older track stop with 10 raw tracks and the flag set.
                            olderTrackFound = albumTrackResults.OlderTrackFound();
                            noOfRawTracks += albumTrackResults.GetNoOfRawTracksFound();

                            if (olderTrackFound)
                            { break; }
                        }
                    }
                }
                else
                {
                    // Non-album sources return the base result directly, so the blob parsed above
                    // is not used.
                    return base.ExtractTrackDataFromResponse(sourceUrl, oResponseData, ignoreGenre, isSearch);
                }

                string nextPageUrlText;

                // This is reached only from the album branch, the only place nextPageUrlConfig is
                // assigned, and the link is read from the page even when albums came from the
                // blob.
                nextPageUrlText = GetValueFromConfiguredPath(doc.DocumentNode, nextPageUrlConfig, "NextPage");

                // Latest fetches are capped by MaxPagesToFetchOnGetLatest, searches by the
                // configured MaxSearchPagesToFetch.
                var defaultPageFetchCount = MaxPagesToFetchOnGetLatest;
                if (isSearch)
                { defaultPageFetchCount = Configuration.MaxSearchPagesToFetch; }
                
                // Whether another page is fetched is left to BuildNextPageURL, given the
                // older-track flag, raw count and page cap.
                nextPageUrl = BuildNextPageURL(sourceUrl, nextPageUrlText,
                                                olderTrackFound, noOfRawTracks, defaultPageFetchCount);
            }
            catch (Exception ex)
            {
                // If this is reached before the next-page step, nextPageUrl stays null, while
                // tracks from albums already processed are still returned.
                LogWriter.Error(ErrorHandler.ExtractExceptionInfo(ex,
                    $"Source[{Name}] Failed extracting trackdata from response", false));
            }
            
            return new TrackFetchResult(tracks, nextPageUrl, noOfRawTracks);
        }
    }
}
