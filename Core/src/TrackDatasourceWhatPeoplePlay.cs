/*
 * Turns one What People Play listing page into a TrackFetchResult. ExtractTrackDataFromResponse
 * walks each release block of the HTML through the two XPath helpers, filtering by genre,
 * catalogue number and date. For each release that passes, it fetches the release's JSON through
 * ResolveExtendedTrackData and builds one track per JSON item, with an MP3 price and a WAV price.
 * GetNextPageUrl supplies the following page's URL only when the page held raw tracks and no
 * release older than the fetch start was met.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using APICommon.Common;
using APICommon.FetchApplication;
using APICommon.TrackDatasourceConfig;
using HtmlAgilityPack;
using Newtonsoft.Json;

namespace Core
{
    /// <summary>
    /// What People Play: its listing pages are read as HTML, and each release's tracks and
    /// prices come from the release's JSON (ReleaseDataURL).
    /// </summary>
    public class TrackDatasourceWhatPeoplePlay : TrackDatasourceHtml
    {
        internal TrackDatasourceWhatPeoplePlay(TrackDatasourceConfig configuration)
            : base(configuration)
        {
        }

        /// <summary>
        /// Each release on the listing page becomes a track for each item of its JSON, priced in
        /// MP3 and, with the lossless weighting added, in WAV. Releases outside the active
        /// genres are dropped (not on searches); a release older than the fetch start ends the
        /// page.
        /// </summary>
        public override TrackFetchResult ExtractTrackDataFromResponse(string sourceUrl, string oResponseData, bool ignoreGenre, bool isSearch)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(oResponseData);
            var tracks = new List<DLL_Track>();
            var olderTrackFound = false;
            var noOfRawTracks = 0;

            // SelectNodes gives null when nothing matches, so the empty collection makes the loop
            // run zero times. The page then counts no raw tracks and yields no next page. The
            // class test is an exact string match, trailing space included.
            foreach (var release in doc.DocumentNode.SelectNodes(".//div[@class='listItem ' or @class='listItem listItem_bgCol']") ?? new HtmlNodeCollection(null))
            {
                var genre = GetHtmlNodeValue(release, "./div[@class='headline']/div[@class='headline_3']") ?? ApplicationLogic.EmptyGenreLabel;
                var releaseDate = GetHtmlNodeValue(release, "./div[@class='headline']/div[@class='headline_1']");
                // A search page holds "playRelease('4711');" in onclick, and a listing holds
                // "javascript:playRelease(4711);" in href. Stripping the wrapper leaves "4711" in
                // both cases.
                var catNo = (GetAttributeValue(release, "./div[@class='foot']/div[@class='playaddalltoplayer']/a[1]", isSearch ? "onclick" : "href") ?? "")
                    .Replace(isSearch ? "playRelease('" : "javascript:playRelease(", "").Replace(isSearch ? "');" : ");", "");
                DateTime rdate;
                // When the headline is missing, the genre falls back to EmptyGenreLabel, so such
                // releases pass only if that label is among the active genres.
                if (!isSearch && !ActiveGenres.Contains(genre))
                {
                    // A filtered release still counts as raw, so a page holding only inactive
                    // genres leads on to the next page.
                    noOfRawTracks++;
                    continue;
                }
                // The length test runs before Substring, so a short date never reaches it. The
                // format is guessed from the first ten characters with "-" as separator, falling
                // back to dd-MM-yyyy. Releases skipped here are not counted as raw.
                if (releaseDate == null || releaseDate.Length < 10 || !StringHelper.StringIsNumber(catNo)
                    || !DateTime.TryParseExact(releaseDate.Substring(0, 10), Utils.GetFormatFromDateString(releaseDate.Substring(0, 10), "-") ?? "dd-MM-yyyy", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out rdate))
                {
                    LogWriter.Warn("[" + Name + "] Release without a date or catalogue number, Jumping to next");
                    continue;
                }
                // Only the date parts are compared, so a release on the start day itself is kept.
                // The break stops the page, and any later releases on it are not read.
                if (!isSearch && rdate.Date < TrackReleaseDateStartThreshold.Date)
                {
                    olderTrackFound = true;
                    break;
                }

                // This makes one extra request per release. A null result skips the release
                // without counting its tracks.
                var releaseData = ResolveExtendedTrackData(catNo);
                if (releaseData == null)
                {
                    continue;
                }

                // Link, cover and label may each be null. The domain is prefixed to link and cover
                // only when they are present.
                var link = GetAttributeValue(release, "./div[@class='col_2']/div/p/a", "href");
                var cover = GetAttributeValue(release, "./div[@class='col_1']/div[@class='col_1_topDiv']/div[@class='img']/a/img", "src");
                var label = GetHtmlNodeValue(release, "./div[@class='col_1']/div[@class='col_1_topDiv']/div[@class='text']/a[3]");
                foreach (var data in releaseData.releaselist)
                {
                    noOfRawTracks++;
                    var track = TrackComparisonManager.TransformRawTrackToStandardFormat(new DLL_Track(data.title.Trim(), data.name.Trim(), "", label, new[] { genre }, rdate,
                        BaseDatasourceDomain + data.path + "_000.00_000.45.mp3", cover == null ? null : BaseDatasourceDomain + cover));
                    // The euro sign makes ConvertRawPriceToCurrency read the JSON price as euros.
                    // When it gives null, the track gets no prices but can still be kept.
                    var price = ConvertRawPriceToCurrency("€" + data.price);
                    if (price != null)
                    {
                        track.AddPrice(Name, new PriceData(price.Price, price.CurrencyIndicator, price.CurrencyCode, "320 MP3", data.track_id));
                        // The "w" prefix keeps the WAV price's id distinct from the MP3 price's id
                        // of the same track.
                        track.AddPrice(Name, new PriceData(AddLosslessWeighting(price.Price, price.CurrencyCode), price.CurrencyIndicator, price.CurrencyCode, "WAV", "w" + data.track_id));
                    }
                    track.AddSource(Name, link == null ? null : BaseDatasourceDomain + link);
                    track.Bpm = data.bpm;
                    // Tracks without enough data are still counted as raw but are not returned.
                    if (IsEnoughTrackData(track))
                    {
                        tracks.Add(track);
                    }
                }
            }

            // A page with no release blocks gives null here, which ends paging. The same holds
            // once a release older than the fetch start is found.
            return new TrackFetchResult(tracks, !olderTrackFound && noOfRawTracks > 0 ? GetNextPageUrl(sourceUrl, isSearch) : null, noOfRawTracks, olderTrackFound);
        }

        protected string GetAttributeValue(HtmlNode node, string xpath, string attribute)
        {
            // Gives null when either the node or the attribute is missing. Otherwise the value is
            // HTML-entity-decoded and trimmed.
            var found = node.SelectSingleNode(xpath);
            var value = found == null ? null : found.GetAttributeValue(attribute, null);
            return value == null ? null : WebUtility.HtmlDecode(value).Trim();
        }

        protected string GetHtmlNodeValue(HtmlNode node, string xpath)
        {
            var found = node.SelectSingleNode(xpath);
            return found == null ? null : WebUtility.HtmlDecode(found.InnerText).Trim();
        }

        /// <summary>
        /// The release's JSON from ReleaseDataURL; null when it can't be fetched or read.
        /// </summary>
        protected WhatPeoplePlayReleaseData ResolveExtendedTrackData(string catNo)
        {
            // The __CATNO__ placeholder in the configured URL is replaced by the catalogue number.
            var url = Configuration.ReleaseDataURL.Replace("__CATNO__", catNo);
            try
            {
                // Only fetch and JSON errors are caught. Any other exception propagates out of the
                // page extraction.
                return JsonConvert.DeserializeObject<WhatPeoplePlayReleaseData>(ContentFetcher.FetchContent(url));
            }
            catch (Exception ex) when (ex is ContentFetchException || ex is JsonException)
            {
                LogWriter.Warn(ErrorHandler.ExtractExceptionInfo(ex, "[" + Name + "] No release data from [" + url + "]"));
                return null;
            }
        }

        /// <summary>
        /// The same URL with its page parameter one higher (page 2 where it has none); null on a
        /// search past MaxSearchPagesToFetch.
        /// </summary>
        protected string GetNextPageUrl(string sourceUrl, bool isSearch)
        {
            var page = 1;
            // TryParse leaves 0 when the parameter is missing or not a number, and Math.Max turns
            // that into 1. So "?q=x" gives page 2 and "?q=x&page=3" gives page 4.
            int.TryParse(sourceUrl.GetNameValuePairsFromQueryString().Get("page"), out page);
            var nextPage = Math.Max(page, 1) + 1;
            // A limit of 0 or less means no limit. With a limit of 5 on page 5, the next page
            // would be 6, so null is returned.
            if (isSearch && MaxSearchPagesToFetch > 0 && nextPage > MaxSearchPagesToFetch)
            {
                return null;
            }

            // The ? or & must precede "page=", so a parameter such as "subpage=" is not touched.
            // An empty number also matches, and only the first match is replaced.
            var pageParameter = new System.Text.RegularExpressions.Regex(@"([?&])page=\d*");
            return pageParameter.IsMatch(sourceUrl)
                ? pageParameter.Replace(sourceUrl, "${1}page=" + nextPage, 1)
                : sourceUrl + (sourceUrl.Contains("?") ? "&" : "?") + "page=" + nextPage;
        }
    }
}
