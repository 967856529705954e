/*
 * Turns a fetched page whose tracks are grouped under albums into one flat track list plus a
 * next-page URL. For album-based configurations the response is read as JSON or as HTML, depending
 * on the data type of the root albums path. The albums are picked out with either the search path
 * set or the normal one. Each album's track fragment then goes to the per-fragment extractor with
 * the HTML scrape config. Albums are walked in order, and the walk stops at the first one that
 * reports an older track. Non-album configurations go straight to the base extractor, and any
 * exception is logged while the tracks already gathered are still returned.
 */
using System;
using System.Collections.Generic;
using System.Json;
using System.Text;
using APICommon.Common;
using APICommon.TrackDatasourceConfig;

namespace Core
{
    /// <summary>
    /// Handles pulling album info from /dr/p-qfl1/<json>
    /// Eg. https://www.traxsource.com/dr/p-qfl1/%7B%22module%22%3A%22Releases%22%2C%22options%22%3A%7B%7D%2C%22require%22%3A%7B%22userLoggedIn%22%3Atrue%7D%2C%22excludeShortTracks%22%3Atrue%2C%22page%22%3A1%2C%22sort%22%3A%22newly-published%22%2C%22toFetch%22%3A32%7D
    /// </summary>
    public class TrackDatasourceHtmlFromAlbums : TrackDatasourceHtml
    {
        /// <summary>
        /// Holds the root album array, per-album track data and next-page paths in normal and
        /// search variants; the parameterless constructor leaves it null.
        /// </summary>
        protected readonly TrackDataAlbumScrapeConfig AlbumScrapeConfig;

        internal TrackDatasourceHtmlFromAlbums()
            : base()
        { }

        internal TrackDatasourceHtmlFromAlbums(TrackDatasourceConfig configuration)
            : base(configuration)
        {
            AlbumScrapeConfig = configuration.AlbumScrapeConfig;
        }

        public override TrackFetchResult ExtractTrackDataFromResponse(string sourceUrl, string oResponseData,
            bool ignoreGenre, bool isSearch)
        {
            string nextPageUrl = null;
            List<DLL_Track> tracks = new List<DLL_Track>();
            int noOfRawTracks = 0;

            try
            {
                LogWriter.Debug("Loading JsonValue");
                JsonValue jsonData = new JsonArray();
                // Recorded on the instance before any configured path is looked up for this
                // response.
                CurrentUrl = sourceUrl;

                bool olderTrackFound = false;

                LogWriter.Debug("Getting album items");

                TrackDataItemConfig nextPageUrlConfig;
                string nextPageUrlText;

                if(Configuration.IsAlbumBased)
                {
                    TrackDataItemConfig rootAlbumsArrayPathInfo;
                    TrackDataItemConfig albumBasedTrackInfoPathInfo;

                    // when executing a search URL (if we are doing ajax), we want to override using the
                    // search urls in the config rather than the get-header ones.
                    if (isSearch && (AlbumScrapeConfig.SearchRootAlbumsArrayPath != null))
                    {
                        // The search variant is used only when a search root path is configured,
                        // and its track-info and next-page paths are then taken as well, whatever
                        // they hold.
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

                    IAlbumCollection albumCollection;

                    var albumItemsJsonString = string.Empty;
                    var albumItemsHtml = new HtmlAgilityPack.HtmlDocument();

                    // GetValueFromConfiguredPath creates a json string from JsonValue objects etc.
                    // So we'll work with the string rather than raw objects..

                    if (rootAlbumsArrayPathInfo.DataType.Equals("json"))
                    {
                        try
                        {
                            // A null response is read as empty text; a parse failure is caught and
                            // replaced by an empty object, so the later lookups run against that
                            // instead of the whole extraction failing.
                            jsonData = JsonValue.Load(new System.IO.MemoryStream(Encoding.UTF8.GetBytes(oResponseData??"")));
                        }
                        catch (Exception ex)
                        {
                            LogWriter.Error(ErrorHandler.ExtractExceptionInfo(ex,
                                $"[{Name}] Failed loading json value from ResponseLength[{oResponseData?.Length ?? 0}] of URL[{sourceUrl}]", false));
                            jsonData = JsonValue.Load(new System.IO.MemoryStream(Encoding.UTF8.GetBytes("{}")));
                        }

                        // The configured path yields JSON text rather than objects, so the album
                        // array is parsed again from that text.
                        albumItemsJsonString = GetValueFromConfiguredPath(jsonData, rootAlbumsArrayPathInfo, "RootTracks");
                        if (!string.IsNullOrEmpty(albumItemsJsonString))
                        {
                            albumCollection = new AlbumCollection(JsonValue.Load(
                                    new System.IO.MemoryStream(Encoding.UTF8.GetBytes(albumItemsJsonString??""))) as JsonArray);
                        }
                        else
                        {
                            LogWriter.Error($"Name[{Name}] Failed loading json value from albumItemsJsonString");
                            // The text loaded here is an object, not an array, so the `as
                            // JsonArray` cast hands the collection null.
                            albumCollection = new AlbumCollection(
                                        JsonValue.Load(new System.IO.MemoryStream(Encoding.UTF8.GetBytes("{}"))) as JsonArray);
                        }
                    }
                    else
                    {
                        // HtmlAgilityPack's SelectNodes gives null when nothing matches; this same
                        // document is read again for the next-page link.
                        albumItemsHtml.LoadHtml(oResponseData);
                        albumCollection = new AlbumCollection(albumItemsHtml.DocumentNode.SelectNodes(rootAlbumsArrayPathInfo.ElementPath));
                    }

                    // With no albums the loop is skipped, but a next-page URL is still built, with
                    // no older track and zero raw tracks.
                    if (albumCollection != null && albumCollection.HasAlbums)
                    {
                        LogWriter.Debug($"Album items extracted [{albumCollection.Count}]");

                        for (var i = 0; i < albumCollection.Count; i++)
                        {
                            string tracksInAlbum;
                            var iAlbumItem = albumCollection[i];

                            // Both album properties point at the current album while its tracks
                            // are extracted; no separate rewritten copy is made here.
                            AlbumItem = iAlbumItem;
                            AlbumItemRewritten = AlbumItem;

                            if (rootAlbumsArrayPathInfo.DataType.Equals("json"))
                            {
                                tracksInAlbum = GetValueFromConfiguredPath(iAlbumItem as JsonValue, albumBasedTrackInfoPathInfo, "AlbumBasedRootTracks");
                            }
                            else
                            {
                                tracksInAlbum = GetValueFromConfiguredPath(iAlbumItem as HtmlAgilityPack.HtmlNode, albumBasedTrackInfoPathInfo, "AlbumBasedRootTracks");
                            }

                            // PerRequestUrl is read only after the track-info lookup above, and
                            // replaces the page URL when that path takes its value from a URL
                            // request.
                            var fetchUrl = sourceUrl;
                            if (albumBasedTrackInfoPathInfo.GetsValueFromUrlRequest())
                            {
                                fetchUrl = PerRequestUrl;
                            }

                            // Calls the overload that takes a scrape config, treating this album's
                            // fragment as the response.
                            var albumTracks = ExtractTrackDataFromResponse(Configuration.HtmlScrapeConfig, fetchUrl, tracksInAlbum, ignoreGenre, isSearch);
                            tracks.AddRange(albumTracks.GetTracksFound());

                            // The flag is overwritten per album and the counts are summed; e.g.
                            // albums with 5, 4 and 6 raw tracks where the second reports an older
                            // track end with 9 raw tracks and the flag set, and the third album is
                            // never read.
                            olderTrackFound = albumTracks.OlderTrackFound();
                            noOfRawTracks += albumTracks.GetNoOfRawTracksFound();

                            if (olderTrackFound)
                            { break; }
                        }
                    }

                    // Our next URL fetch may be extracted from either json format or from raw html
                    if (rootAlbumsArrayPathInfo.DataType.Equals("json"))
                    {
                        // The next-page link is read from the whole response, not from an album.
                        nextPageUrlText = GetValueFromConfiguredPath(jsonData, nextPageUrlConfig, "NextPage");
                    }
                    else
                    {
                        nextPageUrlText = GetValueFromConfiguredPath(albumItemsHtml.DocumentNode, nextPageUrlConfig, "NextPage");
                    }
                }
                else
                {
                    // Non-album sources return the base result directly, and AlbumScrapeConfig is
                    // not used.
                    return base.ExtractTrackDataFromResponse(sourceUrl, oResponseData, ignoreGenre, isSearch);
                }

                // Latest fetches are capped by MaxPagesToFetchOnGetLatest, searches by the
                // configured MaxSearchPagesToFetch.
                var defaultPageFetchCount = MaxPagesToFetchOnGetLatest;
                if (isSearch)
                { defaultPageFetchCount = Configuration.MaxSearchPagesToFetch; }

                // Whether another page is fetched is left to BuildNextPageURL, given the
                // older-track flag, the raw count and the page cap.
                nextPageUrl = BuildNextPageURL(sourceUrl, nextPageUrlText,
                                            olderTrackFound, noOfRawTracks, defaultPageFetchCount);
            }
            catch (Exception ex)
            {
                // If this is reached before the next-page step, nextPageUrl stays null, while
                // tracks from albums already processed are still returned.
                LogWriter.Error(ErrorHandler.ExtractExceptionInfo(ex,
                    $"Source[{Name}] Failed extracting album data from response", false));
            }
            
            return new TrackFetchResult(tracks, nextPageUrl, noOfRawTracks);
        }
    }
}
