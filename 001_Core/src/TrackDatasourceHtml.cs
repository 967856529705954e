using System;
using System.Json;
using APICommon.Common;
using APICommon.TrackDatasourceConfig;
using HtmlAgilityPack;

namespace Core
{
    /// <summary>
    /// A store whose pages are read through its configuration: each value is found by the
    /// configured path in the page's HTML or JSON.
    /// </summary>
    public class TrackDatasourceHtml : TrackDatasourceWithConfig
    {
        internal TrackDatasourceHtml()
        {
        }

        internal TrackDatasourceHtml(TrackDatasourceConfig configuration)
            : base(configuration)
        {
        }

        public string CurrentUrl { get; set; }

        /// <summary>
        /// The album being walked, as a JsonValue or an HtmlNode; values may be read relative to
        /// it.
        /// </summary>
        public object AlbumItem { get; set; }

        public object AlbumItemRewritten { get; set; }

        public string AlbumItemType { get; set; }

        /// <summary>
        /// The URL last fetched for a value that comes from a URL request.
        /// </summary>
        public string PerRequestUrl { get; protected set; }

        public int MaxPagesToFetchOnGetLatest { get; protected set; }

        public override TrackFetchResult ExtractTrackDataFromResponse(string sourceUrl, string oResponseData, bool ignoreGenre, bool isSearch)
        {
            throw new NotImplementedException();
        }

        public TrackFetchResult ExtractTrackDataFromResponse(TrackDataScrapeConfig scrapeConfig, string sourceUrl, string oResponseData, bool ignoreGenre, bool isSearch)
        {
            throw new NotImplementedException();
        }

        public override string BuildTrackSearchURL(SearchCriteria searchCriteria, int page, bool useVoteUrl)
        {
            throw new NotImplementedException();
        }

        public string GetValueFromConfiguredPath(JsonValue data, TrackDataItemConfig itemConfig, string label)
        {
            throw new NotImplementedException();
        }

        public string GetValueFromConfiguredPath(HtmlNode node, TrackDataItemConfig itemConfig, string label)
        {
            throw new NotImplementedException();
        }

        public string BuildNextPageURL(string sourceUrl, string nextPageUrlText, bool olderTrackFound, int noOfRawTracks, int defaultPageFetchCount)
        {
            throw new NotImplementedException();
        }
    }
}
