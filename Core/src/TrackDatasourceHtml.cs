/*
 * Reads tracks out of fetched store pages as the configuration directs. Each value is found by a
 * configured path: an XPath into HTML, or a dotted key/index path into JSON. The page-level
 * ExtractTrackDataFromResponse loads the page, lets FindRows pick the track rows and ReadValue
 * read each field, then asks BuildNextPageURL whether to go on. Paths starting with "album:" read
 * from AlbumItem instead of the row, and a value can be replaced by the body of a further URL
 * request. CurrentUrl, the album and the page-run counter persist between calls, so mixing page
 * sequences on one instance resets the run count.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Json;
using System.Linq;
using System.Net;
using System.Text;
using APICommon.Common;
using APICommon.FetchApplication;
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
        /// <summary>
        /// Marks a path that reads from the current album rather than from the row passed to
        /// ReadValue.
        /// </summary>
        private const string AlbumPathPrefix = "album:";

        /// <summary>
        /// These two fields count consecutive pages. Each next-page URL that is returned is
        /// remembered; fetching exactly that URL extends the run, and any other URL starts a new
        /// run at 1.
        /// </summary>
        private string _expectedNextPageUrl;
        private int _pagesInSequence;

        internal TrackDatasourceHtml()
        {
        }

        internal TrackDatasourceHtml(TrackDatasourceConfig configuration)
            : base(configuration)
        {
        }

        /// <summary>
        /// The base that URL-request values are made absolute against. Only the page-level
        /// extraction sets it; other callers set it through the public setter.
        /// </summary>
        public string CurrentUrl { get; set; }

        /// <summary>
        /// The album being walked, as a JsonValue or an HtmlNode; paths that start with "album:"
        /// read from it.
        /// </summary>
        public object AlbumItem { get; set; }

        /// <summary>
        /// The album being walked, as the root of a document of its own where it is HTML.
        /// </summary>
        public object AlbumItemRewritten { get; set; }

        public string AlbumItemType { get; set; }

        /// <summary>
        /// The URL last fetched for a value that comes from a URL request.
        /// </summary>
        public string PerRequestUrl { get; protected set; }

        /// <summary>
        /// A plain page: its tracks through HtmlScrapeConfig, and its next page.
        /// </summary>
        public override TrackFetchResult ExtractTrackDataFromResponse(string sourceUrl, string oResponseData, bool ignoreGenre, bool isSearch)
        {
            // The album is cleared so that "album:" paths on a plain page read from a null source
            // and find nothing.
            CurrentUrl = sourceUrl;
            AlbumItem = null;
            AlbumItemRewritten = null;
            var scrapeConfig = Configuration.HtmlScrapeConfig;
            var page = LoadPage(oResponseData, scrapeConfig.TrackRows.DataType);
            var result = ExtractTracks(scrapeConfig, sourceUrl, page, isSearch);

            string nextPageUrlText = null;
            if (scrapeConfig.NextPageUrl != null)
            {
                // The parsed page is reused when the next-page link has the same data type as the
                // rows. Otherwise the response is parsed again in the other form, for example rows
                // read from JSON but the link read from HTML.
                var nextPageSource = scrapeConfig.NextPageUrl.DataType == scrapeConfig.TrackRows.DataType ? page : LoadPage(oResponseData, scrapeConfig.NextPageUrl.DataType);
                nextPageUrlText = ReadValue(nextPageSource, scrapeConfig.NextPageUrl, "NextPage");
            }
            // For searches the page limit is the configured search maximum, and otherwise it is
            // the latest-fetch maximum. The count checked against it is kept in BuildNextPageURL.
            var nextPageUrl = BuildNextPageURL(sourceUrl, nextPageUrlText, result.OlderTrackFound(), result.GetNoOfRawTracksFound(),
                isSearch ? Configuration.MaxSearchPagesToFetch : MaxPagesToFetchOnGetLatest);
            return new TrackFetchResult(result.GetTracksFound(), nextPageUrl, result.GetNoOfRawTracksFound(), result.OlderTrackFound());
        }

        /// <summary>
        /// Reads each row that the scrape config's TrackRows finds into a track, and stops at a
        /// release older than TrackReleaseDateStartThreshold (not on searches). Gives no next
        /// page; unreadable data gives no tracks.
        /// </summary>
        public TrackFetchResult ExtractTrackDataFromResponse(TrackDataScrapeConfig scrapeConfig, string sourceUrl, string oResponseData, bool ignoreGenre, bool isSearch)
        {
            return ExtractTracks(scrapeConfig, sourceUrl, LoadPage(oResponseData, scrapeConfig.TrackRows.DataType), isSearch);
        }

        /// <summary>
        /// The tracks of a page already loaded as HTML or JSON.
        /// </summary>
        private TrackFetchResult ExtractTracks(TrackDataScrapeConfig scrapeConfig, string sourceUrl, object page, bool isSearch)
        {
            var tracks = new List<DLL_Track>();
            var noOfRawTracks = 0;
            var olderTrackFound = false;

            foreach (var row in FindRows(page, scrapeConfig.TrackRows))
            {
                // Counted before any check, so rows skipped for a bad date or too little data
                // still count as raw tracks and keep paging going.
                noOfRawTracks++;
                DateTime releaseDate;
                var releaseDateText = ReadValue(row, scrapeConfig.ReleaseDate, "ReleaseDate");
                if (!TryParseReleaseDate(releaseDateText, out releaseDate))
                {
                    LogWriter.Warn("[" + Name + "] Failed parsing release date from [" + releaseDateText + "], Jumping to next");
                    continue;
                }
                // The first row older than the threshold ends the loop, so rows after it are not
                // read even if they are newer. Searches ignore the threshold.
                if (!isSearch && releaseDate.Date < TrackReleaseDateStartThreshold.Date)
                {
                    LogWriter.Debug("Older track found, stopping fetch TrackRDate[" + releaseDate.Date + "] FromDate[" + TrackReleaseDateStartThreshold.Date + "]");
                    olderTrackFound = true;
                    break;
                }

                var genre = ReadValue(row, scrapeConfig.Genre, "Genre");
                // The album field is passed as empty. An empty genre becomes the application's
                // empty-genre label, so each track gets exactly one genre.
                var track = TrackComparisonManager.TransformRawTrackToStandardFormat(new DLL_Track(
                    ReadValue(row, scrapeConfig.Title, "Title"),
                    ReadValue(row, scrapeConfig.Artist, "Artist"),
                    "",
                    ReadValue(row, scrapeConfig.Label, "Label"),
                    new[] { string.IsNullOrEmpty(genre) ? ApplicationLogic.EmptyGenreLabel : genre },
                    releaseDate,
                    MakeAbsolute(sourceUrl, ReadValue(row, scrapeConfig.Preview, "Preview")),
                    MakeAbsolute(sourceUrl, ReadValue(row, scrapeConfig.Cover, "Cover"))));

                // Without a parsable price the catalogue number is not read either, so the track
                // gets no price entry for this store. A cart built from prices, as in the Beatport
                // datasource, then leaves it out.
                var price = ConvertRawPriceToCurrency(ReadValue(row, scrapeConfig.Price, "Price"));
                if (price != null)
                {
                    price.CatNumber = ReadValue(row, scrapeConfig.CatalogueNumber, "CatalogueNumber");
                    track.AddPrice(Name, price);
                }
                // Falls back to the page URL when the row gives no link.
                track.AddSource(Name, MakeAbsolute(sourceUrl, ReadValue(row, scrapeConfig.Link, "Link")) ?? sourceUrl);
                int bpm;
                // A missing or non-integer BPM, such as "128.5", leaves Bpm unset.
                if (int.TryParse(ReadValue(row, scrapeConfig.Bpm, "Bpm"), out bpm))
                {
                    track.Bpm = bpm;
                }

                if (IsEnoughTrackData(track))
                {
                    tracks.Add(track);
                    LogWriter.Debug("EXTRACTED " + track.DumpTrackData(true));
                }
                else
                {
                    LogWriter.Warn($"Insufficient extracted track data, Name[{Name}] SourceURL[{sourceUrl}] EXTRACTED: {track.DumpTrackData(true)}");
                }
            }

            // No next page is set here; the page-level caller adds it.
            return new TrackFetchResult(tracks, null, noOfRawTracks, olderTrackFound);
        }

        /// <summary>
        /// Fills the search term (the criteria's artist, title and label that are set) into
        /// __SEARCHTERM__ and the page into __PAGE__.
        /// </summary>
        public override string BuildTrackSearchURL(SearchCriteria searchCriteria, int page, bool useVoteUrl)
        {
            // Empty parts are dropped: artist "A" and label "L" with no title give "A L". The term
            // is URL-encoded before it replaces the placeholder.
            var term = string.Join(" ", new[] { searchCriteria.Artist, searchCriteria.Title, searchCriteria.Label }.Where(part => !string.IsNullOrEmpty(part)));
            return BaseSearchURL.Replace("__SEARCHTERM__", StringHelper.URLEncode(term)).Replace("__PAGE__", page.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Entry point for callers that walk their own JSON or HTML. It gives the same result as
        /// ReadValue, including album paths and URL requests.
        /// </summary>
        public string GetValueFromConfiguredPath(JsonValue data, TrackDataItemConfig itemConfig, string label)
        {
            return ReadValue(data, itemConfig, label);
        }

        public string GetValueFromConfiguredPath(HtmlNode node, TrackDataItemConfig itemConfig, string label)
        {
            return ReadValue(node, itemConfig, label);
        }

        /// <summary>
        /// The next page's absolute URL from the page's link text; null when an older track was
        /// found, the page gave no raw track, or this is the last page that the limit allows.
        /// </summary>
        public string BuildNextPageURL(string sourceUrl, string nextPageUrlText, bool olderTrackFound, int noOfRawTracks, int defaultPageFetchCount)
        {
            // Example with a limit of 3: the first page returns URL u2 and remembers it. Fetching
            // u2 makes the count 2, and the page it names makes 3, which meets the limit, so null
            // is returned. Any URL that was not expected resets the count to 1.
            _pagesInSequence = sourceUrl == _expectedNextPageUrl ? _pagesInSequence + 1 : 1;
            // Cleared before any return, so a stop leaves nothing to match and the next call
            // starts a new run.
            _expectedNextPageUrl = null;
            if (olderTrackFound || noOfRawTracks == 0 || string.IsNullOrEmpty(nextPageUrlText)
                || (defaultPageFetchCount > 0 && _pagesInSequence >= defaultPageFetchCount))
            {
                return null;
            }
            _expectedNextPageUrl = MakeAbsolute(sourceUrl, nextPageUrlText);
            return _expectedNextPageUrl;
        }

        private static object LoadPage(string data, string dataType)
        {
            // Only the exact, case-sensitive text "json" means JSON. Any other type, null
            // included, is read as HTML.
            if ("json".Equals(dataType))
            {
                try
                {
                    return JsonValue.Load(new MemoryStream(Encoding.UTF8.GetBytes(data ?? "")));
                }
                catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is InvalidOperationException)
                {
                    LogWriter.Warn(ErrorHandler.ExtractExceptionInfo(ex, "Response is not JSON"));
                    return null;
                }
            }
            var document = new HtmlDocument();
            // Null data is loaded as an empty string, and the parser still returns a document node
            // to search.
            document.LoadHtml(data ?? "");
            return document.DocumentNode;
        }

        private IEnumerable<object> FindRows(object page, TrackDataItemConfig rowsConfig)
        {
            var node = page as HtmlNode;
            if (node != null)
            {
                // SelectNodes gives null rather than an empty collection when nothing matches;
                // both cases become an empty sequence.
                var rows = node.SelectNodes(rowsConfig.ElementPath);
                return rows == null ? Enumerable.Empty<object>() : rows.Cast<object>();
            }
            // On JSON the path has to end at an array; an object or a scalar there gives no rows.
            var array = FollowJsonPath(page as JsonValue, rowsConfig.ElementPath) as JsonArray;
            return array == null ? Enumerable.Empty<object>() : array.Cast<object>();
        }

        /// <summary>
        /// The value as text (an array or object as its JSON text), or null where the path finds
        /// nothing. A value from a URL request is the answer to that request.
        /// </summary>
        private string ReadValue(object source, TrackDataItemConfig itemConfig, string label)
        {
            if (itemConfig == null || string.IsNullOrEmpty(itemConfig.ElementPath))
            {
                return null;
            }

            var path = itemConfig.ElementPath;
            // An album path ignores the source passed in. A JSON album is read directly; an HTML
            // album is read through AlbumItemRewritten when set, so absolute XPaths resolve within
            // the album's own document, and through AlbumItem otherwise.
            if (path.StartsWith(AlbumPathPrefix, StringComparison.Ordinal))
            {
                path = path.Substring(AlbumPathPrefix.Length);
                source = AlbumItem is JsonValue ? AlbumItem : AlbumItemRewritten ?? AlbumItem;
            }

            string value;
            var node = source as HtmlNode;
            if (node != null)
            {
                // Only the first match is read. With no Attribute the node's text is used, and a
                // named attribute that is missing gives null. Entities are decoded and whitespace
                // is trimmed, so " Drum &amp; Bass " gives "Drum & Bass".
                var found = node.SelectSingleNode(path);
                value = found == null ? null
                    : WebUtility.HtmlDecode(string.IsNullOrEmpty(itemConfig.Attribute) ? found.InnerText : found.GetAttributeValue(itemConfig.Attribute, null))?.Trim();
            }
            else
            {
                var found = FollowJsonPath(source as JsonValue, path);
                // A JSON string is unquoted through the cast. Numbers, booleans, arrays and
                // objects come back as JSON text, so the number 128 gives "128".
                value = found == null ? null : found.JsonType == JsonType.String ? (string)found : found.ToString();
            }

            // The found value is placed into the request template at __VALUE__ and made absolute
            // against CurrentUrl, and the fetched body replaces the value. PerRequestUrl keeps
            // that URL for callers.
            if (value != null && itemConfig.GetsValueFromUrlRequest())
            {
                PerRequestUrl = MakeAbsolute(CurrentUrl, itemConfig.UrlRequest.Replace("__VALUE__", value));
                LogWriter.Debug($"[{Name}] {label} from URL [{PerRequestUrl}]");
                value = ContentFetcher.FetchContent(PerRequestUrl);
            }
            return value;
        }

        private static JsonValue FollowJsonPath(JsonValue value, string path)
        {
            // Steps are split on dots and empty steps are skipped, so "data.tracks.0.title" goes
            // to key data, key tracks, index 0, then key title. A step that misses, including an
            // out-of-range index, gives null. A path with no steps returns the value unchanged.
            foreach (var step in path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int index;
                var array = value as JsonArray;
                var jsonObject = value as JsonObject;
                // A numeric step that is not a valid array index falls through to the key test, so
                // "0" also works as an object key.
                if (array != null && int.TryParse(step, out index) && index >= 0 && index < array.Count)
                {
                    value = array[index];
                }
                else if (jsonObject != null && jsonObject.ContainsKey(step))
                {
                    value = jsonObject[step];
                }
                else
                {
                    return null;
                }
            }
            return value;
        }

        private bool TryParseReleaseDate(string text, out DateTime releaseDate)
        {
            // The configured DateFormat is tried first on the trimmed text. If it is unset or
            // fails, a general invariant-culture parse is tried on the untrimmed text. Null text
            // fails.
            releaseDate = DateTime.MinValue;
            return text != null
                && (!string.IsNullOrEmpty(DateFormat) && DateTime.TryParseExact(text.Trim(), DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out releaseDate)
                    || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out releaseDate));
        }

        private static string MakeAbsolute(string baseUrl, string url)
        {
            Uri baseUri;
            // An empty url gives null, and a url is returned unchanged when the base is not
            // absolute. Otherwise it resolves against the base: a page at /shop/list/2 with link
            // "../item/7" gives /shop/item/7 on the same host, and an absolute url replaces the
            // base.
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(baseUrl, UriKind.Absolute, out baseUri))
            {
                return string.IsNullOrEmpty(url) ? null : url;
            }
            return new Uri(baseUri, url).ToString();
        }
    }
}
