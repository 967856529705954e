/*
 * Datasource for the iTunes Search API. The constructor fills the inherited settings,
 * BuildTrackSearchURL fills the search URL template from one search criterion, and
 * ExtractTrackDataFromResponse turns the JSON reply into tracks. Each track gets a price and
 * source link, is normalised by TrackComparisonManager and is kept only if IsEnoughTrackData
 * accepts it.
 */
using System;
using System.Collections.Generic;
using APICommon.Common;
using LosslessChargeType = APICommon.Common.LosslessChargeType;

namespace Core
{
    public class TrackDatasourceiTunes : TrackDatasource
    {
        public TrackDatasourceiTunes()
        {
            Genres = new Dictionary<string, string>();

            BaseDatasourceURLs.Add("__GenreString__");
            AffiliateId = "YOUR_AFFILIATE_ID";
            // The placeholders __SEARCHTERM__ and __ATTRIBUTE__ are replaced per search;
            // AffiliateId is appended here once, so changing AffiliateId later does not change
            // this URL.
            BaseSearchURL = "https://itunes.apple.com/search?term=__SEARCHTERM__&country=US&media=music&entity=musicTrack&attribute=__ATTRIBUTE__&limit=1000&lang=en_us&explicit=Yes&sort=recent&at=" + AffiliateId;
            IgnoreGenreWhenSearching = false;
            BaseDatasourceDomain = "http://itunes.apple.com";
            SetNameLabelAndDescription("iTunes", "iTunes", "Tracks from Apple iTunes");
            DateFormat = "dd'%2f'MM'%2f'yyyy";
            PreviewUrlRequired = false;
            RelaxPreviewMediaRestrictions = true;
            AffiliateTag = "at";
            UseAffiliateTag = true;
            // Fetching latest tracks is off and search is on, so this source serves searches only.
            CanGetLatest = false;
            CanSearch = true;
            FindFriendly = false;

            CanUseShoppingCart = true;
            ViewCartURL = "www.itunes.com";
            AddToCartURL = "www.itunes.com";
            // No tax, a flat lossless charge with zero weighting, and prices fixed in USD without
            // setting a currency on the session.
            TaxRate = 0.0d;

            LosslessWeighting = 0;
            LosslessChargeType = LosslessChargeType.Flat;

            CurrencyNeedsSettingOnSession = false;
            CurrencyDefinitionType = CurrencyDefinitionTypes.NoSpecifics;
            FixedCurrencyCode = "USD";
        }

        public override string BuildTrackSearchURL(SearchCriteria searchCriteria, int page, bool useVoteUrl)
        {
            // A null title becomes "", so the Replace calls below cannot fail.
            string title = searchCriteria.Title ?? "";
            // Strip off standard terms
            title = title.Replace("(Original Mix)", "");
            // Replace is case-sensitive, hence the listed spellings; any other casing, such as
            // "(ORIGINAL MIX)", stays in the title.
            title = title.Replace("(original mix)", "");
            title = title.Replace("(Original mix)", "");
            title = title.Replace("(Original)", "");

            string searchTerm = "";
            string searchAttribute = "";

            // Only one criterion is used, in the order artist, title, label: artist "X" with title
            // "Y" gives term "X" and attribute "artistTerm". A label search leaves the attribute
            // empty, and with all three empty the term is empty too.
            if (!string.IsNullOrEmpty(searchCriteria.Artist))
            {
                searchTerm += searchCriteria.Artist;
                searchAttribute = "artistTerm";
            }
            else if (!string.IsNullOrEmpty(title))
            {
                searchTerm += title;
                searchAttribute = "songTerm";
            }
            else if (!string.IsNullOrEmpty(searchCriteria.Label))
            {
                searchTerm += searchCriteria.Label;
                searchAttribute = "";
            }
            return BaseSearchURL.Replace("__SEARCHTERM__", StringHelper.URLEncode(searchTerm)).Replace("__ATTRIBUTE__", searchAttribute).Trim();
        }

        public override TrackFetchResult ExtractTrackDataFromResponse(string sourceUrl, string oResponseData, bool ignoreGenre, bool isSearch)
        {
            // The whole reply is parsed at once; each entry in results is handled in the order
            // received.
            AppleiTunesFetchResult fetchResult = JSONHelper.ParseITunesJSON(oResponseData);

            List<DLL_Track> tracks = new List<DLL_Track>();

            // Counts items that passed the date checks, including those later dropped for having
            // no price or too little data; it is passed as the third TrackFetchResult argument.
            int counter = 0;
            foreach (AppleiTunesTrackData item in fetchResult.results)
            {
                DateTime releaseDate;
                try
                {
                    releaseDate = DateTime.Parse(item.releaseDate, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {
                    LogWriter.Warn(APICommon.Common.ErrorHandler.ExtractExceptionInfo(ex, "[" + Name + "] Failed parsing date from [" + item.releaseDate + "] for track [" + item.artistName + "][" + item.trackCensoredName + "]", false));
                    // An unparseable release date skips only that item, after a warning.
                    continue;
                }
                // Older track test
                if (!isSearch && releaseDate.Date < TrackReleaseDateStartThreshold.Date)
                {
                    LogWriter.Debug("Older track found, stopping fetch TrackRDate["+releaseDate.Date+"] FromDate["+TrackReleaseDateStartThreshold.Date+"] Artist["+item.artistName+"]");
                    break;
                }

                // The genre array holds just the item's primary genre.
                var release = new List<string>(new[] { item.primaryGenreName });

                ++counter;
                string trackPrice = item.trackPrice;
                // Falls back to the collection price when the track price is null or empty; the
                // item is dropped only when that fallback is null.
                if (string.IsNullOrEmpty(trackPrice))
                {
                    trackPrice = item.collectionPrice;
                }
                if (trackPrice != null)
                {
                    var priceData = ConvertRawPriceToCurrency(trackPrice);
                    priceData.CatNumber = item.trackId;
                    // The catalogue number is the iTunes track id and the format is a fixed label
                    // for every item.
                    priceData.Format = "320 MP3";
                    LogWriter.Debug("DEBUG TrackPrice["+priceData.CurrencyIndicator+"]["+ priceData.Price +"]");
                    // The label is always "NOLABEL", and the title and artist are trimmed before
                    // normalisation.
                    var track = new DLL_Track(item.trackCensoredName.Trim(), item.artistName.Trim(), "", "NOLABEL", release.ToArray(), releaseDate, item.previewUrl, item.artworkUrl100);
                    track = TrackComparisonManager.TransformRawTrackToStandardFormat(track);
                    track.AddPrice(Name, priceData);
                    track.AddSource(Name, item.trackViewUrl);

                    // Tracks failing IsEnoughTrackData are logged with their source URL and left
                    // out of the result.
                    if (IsEnoughTrackData(track))
                    {
                        tracks.Add(track);
                        LogWriter.Debug("EXTRACTED " + track.DumpTrackData(true));
                    }
                    else
                    {
                        LogWriter.Warn(string.Format("Insufficient extracted track data, Name[{0}] SourceURL[{1}] EXTRACTED: {2}", Name, sourceUrl, track.DumpTrackData(true)));
                    }
                }
            }
            // The second argument is null; only the track list and the counter are returned.
            return new TrackFetchResult(tracks, null, counter);
        }
    }

    /// <summary>
    /// Field names mirror the keys of the iTunes Search API JSON reply.
    /// </summary>
    public class AppleiTunesFetchResult
    {
        public int resultCount;
        public List<AppleiTunesTrackData> results = new List<AppleiTunesTrackData>();
    }

    public class AppleiTunesTrackData
    {
        public string trackId;
        public string artistName;
        public string trackCensoredName;
        public string primaryGenreName;
        public string trackViewUrl;
        public string previewUrl;
        public string artworkUrl100;
        public string artworkUrl30;
        public string releaseDate;

        public string trackPrice;
        public string collectionPrice;
        public string currency;
    }
}
