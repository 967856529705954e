using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using APICommon.Common;
using APICommon.FetchApplication;
using APICommon.TrackDatasourceConfig;
using log4net;

namespace Core
{
    /// <summary>
    /// A music store that tracks are fetched from: its genres are walked page by page (a chunk
    /// is one genre's page), its search pages are read, and its prices are converted.
    /// </summary>
    public abstract class TrackDatasource
    {
        protected static readonly ILog LogWriter = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string _label;
        private string _description;
        private string _geoLocationCountryCode;
        private bool _useWhenSearching = true;
        private bool _useWhenRecheckingPrices = true;
        private Dictionary<string, bool> _supressedGenres = new Dictionary<string, bool>();
        private readonly List<string> _chunkUrls = new List<string>();
        private int _chunkCursor;
        private int _pagesFetchedInGenre;

        public event Action<string> AuthenticationError;

        public TrackDatasourceConfig Configuration { get; protected set; }

        public Dictionary<string, string> Genres { get; protected set; } = new Dictionary<string, string>();

        public List<string> BaseDatasourceURLs { get; } = new List<string>();

        public string Name { get; private set; }

        public string BaseSearchURL { get; protected set; }

        public bool IgnoreGenreWhenSearching { get; protected set; }

        public string BaseDatasourceDomain { get; protected set; }

        public bool RelaxPreviewMediaRestrictions { get; protected set; }

        public string DateFormat { get; protected set; }

        public double TaxRate { get; protected set; }

        public double LosslessWeighting { get; protected set; }

        public LosslessChargeType LosslessChargeType { get; protected set; }

        public bool CurrencyNeedsSettingOnSession { get; protected set; }

        public CurrencyDefinitionTypes CurrencyDefinitionType { get; protected set; }

        public bool CartRequiresLogin { get; protected set; }

        public string CartLoggedInString { get; protected set; }

        public bool CartIsMultiItemCapable { get; protected set; }

        public string CartLoginURL { get; protected set; }

        public string ViewCartURL { get; protected set; }

        public string AddToCartURL { get; protected set; }

        public bool AddToCartIsPost { get; protected set; }

        public string CartPostContentType { get; protected set; }

        public Dictionary<string, string> AddToCartCustomHeaders { get; protected set; }

        public bool AddToCartInBrowser { get; protected set; }

        public string AddToCartClientAccepts { get; protected set; }

        public string AddToCartReferer { get; protected set; }

        public bool SupressStampingViewCartURL { get; protected set; }

        public bool AddToCartSuppressAffiliateTag { get; protected set; }

        public string AffiliateId { get; protected set; }

        public string AffiliateTag { get; protected set; }

        public bool UseAffiliateTag { get; protected set; }

        public string FixedCurrencyCode { get; protected set; }

        public bool UseDifferentURLsPerGenre { get; protected set; }

        public bool CanSearch { get; protected set; }

        public bool CanRecheckPrices { get; protected set; }

        public bool CanGetLatest { get; protected set; }

        public bool FindFriendly { get; protected set; }

        public int MaxSearchPagesToFetch { get; protected set; }

        public string UserAgent { get; protected set; }

        public bool FollowRequiredForExtraData { get; protected set; }

        public bool PreviewUrlRequired { get; protected set; }

        public bool CanUseShoppingCart { get; protected set; }

        /// <summary>
        /// The URL of the current genre's next page; null when the genre has no more.
        /// </summary>
        public string GenreMoreURL { get; protected set; }

        /// <summary>
        /// Tracks released before this date end a fetch of latest tracks.
        /// </summary>
        public DateTime TrackReleaseDateStartThreshold { get; protected set; }

        /// <summary>
        /// The pages of one genre that a fetch of latest tracks reads at most; 0 for no limit.
        /// </summary>
        public int MaxPagesToFetchOnGetLatest { get; protected set; } = 10;

        /// <summary>
        /// The names of the genres that the user has not suppressed, set by Initialise.
        /// </summary>
        protected List<string> ActiveGenres { get; } = new List<string>();

        public abstract TrackFetchResult ExtractTrackDataFromResponse(string sourceUrl, string oResponseData, bool ignoreGenre, bool isSearch);

        public abstract string BuildTrackSearchURL(SearchCriteria searchCriteria, int page, bool useVoteUrl);

        /// <summary>
        /// A cart of several tracks; null where the store has no such cart.
        /// </summary>
        internal virtual string GetAddTracksToCartURL(List<DLL_Track> tracks, bool lossless)
        {
            return null;
        }

        /// <summary>
        /// The cart URL with the catalogue number of the track's price in the wanted format, or
        /// null when the store has none.
        /// </summary>
        internal virtual string GetAddTrackToCartURL(DLL_Track track, bool lossless)
        {
            var price = track == null ? null : track.Prices.FirstOrDefault(p => p.Source == Name && IsLosslessFormat(p.Format) == lossless && !string.IsNullOrEmpty(p.CatNumber));
            if (price == null || string.IsNullOrEmpty(AddToCartURL))
            {
                return null;
            }
            return AddAffiliateTag(ReplaceFormatToken(AddToCartURL.Replace("__CATNO__", price.CatNumber), lossless));
        }

        protected void SetNameLabelAndDescription(string name, string label, string description)
        {
            Name = name;
            _label = label;
            _description = description;
        }

        public string GetName()
        {
            return Name;
        }

        public string GetLabel()
        {
            return _label;
        }

        public void SetGeoLocation(string geoLocationCountryCode)
        {
            _geoLocationCountryCode = geoLocationCountryCode;
        }

        public IEnumerable<KeyValuePair<string, string>> GetAllGenres()
        {
            return Genres;
        }

        public bool FollowRequired()
        {
            return FollowRequiredForExtraData;
        }

        public void SetSupressedGenres(Dictionary<string, bool> supressedGenres)
        {
            _supressedGenres = supressedGenres;
        }

        public void SetUseWhenSearching(bool useWhenSearching)
        {
            _useWhenSearching = useWhenSearching;
        }

        public void SetUseWhenRecheckingPrices(bool useWhenRecheckingPrices)
        {
            _useWhenRecheckingPrices = useWhenRecheckingPrices;
        }

        public bool UseForSearching()
        {
            return CanSearch && _useWhenSearching;
        }

        public bool UseForRecheckingPrices()
        {
            return CanRecheckPrices && _useWhenRecheckingPrices;
        }

        /// <summary>
        /// Builds the fetch plan: a chunk for each base URL and active genre, the genre's value
        /// taking the place of __GenreString__ (a base URL without it is one chunk), or, with
        /// UseDifferentURLsPerGenre, each active genre's value as its own URL.
        /// </summary>
        public void Initialise()
        {
            ActiveGenres.Clear();
            foreach (var genre in Genres)
            {
                bool suppressed;
                if (!_supressedGenres.TryGetValue(genre.Key, out suppressed) || !suppressed)
                {
                    ActiveGenres.Add(genre.Key);
                }
            }

            _chunkUrls.Clear();
            if (UseDifferentURLsPerGenre)
            {
                _chunkUrls.AddRange(ActiveGenres.Select(genre => Genres[genre]));
            }
            else
            {
                foreach (var baseUrl in BaseDatasourceURLs)
                {
                    if (baseUrl.Contains("__GenreString__"))
                    {
                        _chunkUrls.AddRange(ActiveGenres.Select(genre => baseUrl.Replace("__GenreString__", Genres[genre])));
                    }
                    else
                    {
                        _chunkUrls.Add(baseUrl);
                    }
                }
            }
            ResetCursor();
        }

        public int GetTotalDataChunks()
        {
            return _chunkUrls.Count;
        }

        public void ResetCursor()
        {
            _chunkCursor = 0;
            _pagesFetchedInGenre = 0;
            GenreMoreURL = null;
        }

        public bool ChunksToFetch()
        {
            return _chunkCursor < _chunkUrls.Count;
        }

        /// <summary>
        /// True while the current genre has a next page to fetch.
        /// </summary>
        public bool GenreHasMore()
        {
            return GenreMoreURL != null;
        }

        /// <summary>
        /// The URL of the current genre (the same for each of its pages); null when every chunk
        /// is done.
        /// </summary>
        public string GetCurrentChunkFetchURL()
        {
            return ChunksToFetch() ? _chunkUrls[_chunkCursor] : null;
        }

        /// <summary>
        /// Ends the current genre, so that the next fetch starts the next one.
        /// </summary>
        public virtual bool CancelFetchingFromCurrentGenre()
        {
            if (!ChunksToFetch())
            {
                return false;
            }
            NextChunk();
            return true;
        }

        private void NextChunk()
        {
            _chunkCursor++;
            _pagesFetchedInGenre = 0;
            GenreMoreURL = null;
        }

        /// <summary>
        /// Fetches the current genre's next page (its first, or GenreMoreURL) with the dates
        /// filled into __FROMDATE__ and __TODATE__, and keeps the page's next page while the
        /// genre has more and the page limit allows; otherwise, or when the page can't be
        /// fetched, moves on to the next genre.
        /// </summary>
        public List<DLL_Track> GetTrackDataChunk(DateTime fromDate, DateTime toDate)
        {
            TrackReleaseDateStartThreshold = fromDate;
            var url = (GenreMoreURL ?? GetCurrentChunkFetchURL())
                .Replace("__FROMDATE__", FormatDate(fromDate))
                .Replace("__TODATE__", FormatDate(toDate));

            TrackFetchResult result;
            try
            {
                result = ExtractTrackDataFromResponse(url, ContentFetcher.FetchContent(url), false, false);
            }
            catch (ContentFetchException)
            {
                // A page that can't be fetched ends its genre, so the job goes on to the next.
                NextChunk();
                throw;
            }
            _pagesFetchedInGenre++;

            var nextPageUrl = result.GetNextPageUrl();
            if (!string.IsNullOrEmpty(nextPageUrl) && !result.OlderTrackFound()
                && (MaxPagesToFetchOnGetLatest <= 0 || _pagesFetchedInGenre < MaxPagesToFetchOnGetLatest))
            {
                GenreMoreURL = nextPageUrl;
            }
            else
            {
                NextChunk();
            }
            return result.GetTracksFound();
        }

        private string FormatDate(DateTime date)
        {
            return date.ToString(string.IsNullOrEmpty(DateFormat) ? "yyyy-MM-dd" : DateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Searches by the track's artist and title and returns the found track whose comparison
        /// key is the track's, or null.
        /// </summary>
        public DLL_Track SearchRecheckPricesTrackData(DLL_Track track, bool useVoteUrl)
        {
            var url = BuildTrackSearchURL(new SearchCriteria(track.Artist, track.Title, true), 1, useVoteUrl);
            var key = TrackComparisonManager.BuildComparisonTrackKey(track);
            return ExtractTrackDataFromResponse(url, ContentFetcher.FetchContent(url), IgnoreGenreWhenSearching, true)
                .GetTracksFound()
                .FirstOrDefault(found => TrackComparisonManager.BuildComparisonTrackKey(found) == key);
        }

        /// <summary>
        /// Follows a RESOLVE[...] preview URL where the store requires it: the page it names is
        /// read like a search page and the preview of the same track is kept.
        /// </summary>
        public virtual bool ResolveExtendedTrackData(DLL_Track track)
        {
            if (!FollowRequired() || !DatasourceManager.UrlNeedsResolving(track.GetPreviewURL()))
            {
                return false;
            }

            var followUrl = DatasourceManager.GetResolveUrl(track.GetPreviewURL());
            var key = TrackComparisonManager.BuildComparisonTrackKey(track);
            var found = ExtractTrackDataFromResponse(followUrl, ContentFetcher.FetchContent(followUrl), true, true)
                .GetTracksFound()
                .FirstOrDefault(resolved => TrackComparisonManager.BuildComparisonTrackKey(resolved) == key);
            if (found == null || string.IsNullOrEmpty(found.GetPreviewURL()) || DatasourceManager.UrlNeedsResolving(found.GetPreviewURL()))
            {
                return false;
            }

            track.PreviewURL = found.GetPreviewURL();
            return true;
        }

        public string BuildSeeItOnURL(string url)
        {
            return AddAffiliateTag(url);
        }

        protected string AddAffiliateTag(string url)
        {
            if (!UseAffiliateTag || string.IsNullOrEmpty(AffiliateTag) || string.IsNullOrEmpty(AffiliateId) || string.IsNullOrEmpty(url))
            {
                return url;
            }
            return url + (url.Contains("?") ? "&" : "?") + AffiliateTag + "=" + AffiliateId;
        }

        /// <summary>
        /// __FORMAT__ becomes wav for lossless and mp3 otherwise.
        /// </summary>
        protected string ReplaceFormatToken(string url, bool lossless)
        {
            return url.Replace("__FORMAT__", lossless ? "wav" : "mp3");
        }

        public bool SupportsLosslessFormat()
        {
            return LosslessWeighting > 0;
        }

        public bool CanPurchase()
        {
            return !string.IsNullOrEmpty(AddToCartURL);
        }

        private static bool IsLosslessFormat(string format)
        {
            var lower = (format ?? "").ToLowerInvariant();
            return lower.Contains("wav") || lower.Contains("lossless") || lower.Contains("flac") || lower.Contains("aiff");
        }

        /// <summary>
        /// The price a buyer pays in the target currency: a lossless purchase of a price in a
        /// lossy format adds LosslessWeighting as LosslessChargeType says, then TaxRate (a
        /// fraction) is added, then the sum is converted.
        /// </summary>
        public double BuildAccuratePrice(DLL_TrackPrice trackPrice, bool lossless, string targetCurrency)
        {
            var amount = trackPrice.Price;
            if (lossless && !IsLosslessFormat(trackPrice.Format))
            {
                amount = AddLosslessWeighting(amount, trackPrice.CurrencyCode);
            }
            amount += amount * TaxRate;
            return Math.Round(CurrencyManager.Convert(amount, trackPrice.CurrencyCode, targetCurrency), 2);
        }

        public string BuildAccuratePriceString(DLL_TrackPrice trackPrice, bool lossless, string targetCurrency)
        {
            var amount = BuildAccuratePrice(trackPrice, lossless, targetCurrency);
            return amount == 0 ? ApplicationLogic.ZeroPriceLabel : CurrencyManager.GetCurrencySymbol(targetCurrency) + amount.ToString("0.00", CultureInfo.InvariantCulture);
        }

        protected double AddLosslessWeighting(double price, string currencyCode)
        {
            return LosslessChargeType == LosslessChargeType.Flat ? price + LosslessWeighting : price;
        }

        /// <summary>
        /// Reads a price such as "€1.49", "$1.29" or "£0.99"; a bare number is in
        /// FixedCurrencyCode. Null when no number can be read.
        /// </summary>
        protected PriceData ConvertRawPriceToCurrency(string rawPrice)
        {
            var text = (rawPrice ?? "").Trim();
            var currencyCode = CurrencyManager.GetCurrencyCodeFromSymbol(text);
            if (currencyCode != null)
            {
                text = text.Substring(CurrencyManager.GetCurrencySymbol(currencyCode).Length).Trim();
            }
            else
            {
                currencyCode = FixedCurrencyCode;
            }

            double price;
            if (!double.TryParse(text.Contains(".") ? text : text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out price))
            {
                LogWriter.Warn("[" + Name + "] Failed reading price from [" + rawPrice + "]");
                return null;
            }
            return new PriceData(price, CurrencyManager.GetCurrencySymbol(currencyCode), currencyCode, null, null);
        }

        /// <summary>
        /// An artist, a title, and a price or a preview.
        /// </summary>
        protected bool IsEnoughTrackData(DLL_Track track)
        {
            return !string.IsNullOrEmpty(track.Artist) && !string.IsNullOrEmpty(track.Title)
                && (track.Prices.Count > 0 || !string.IsNullOrEmpty(track.GetPreviewURL()));
        }

        /// <summary>
        /// Fetches the track's cover into the target folder, named after the URL, and returns the
        /// file; a cover fetched before is not fetched again.
        /// </summary>
        public string DownloadTrackCoverArt(DLL_Track track, string targetPath)
        {
            var file = Path.Combine(targetPath, CoverArtFileName(track.CoverURL));
            if (!File.Exists(file))
            {
                Directory.CreateDirectory(targetPath);
                ContentFetcher.DownloadFile(track.CoverURL, file);
            }
            return file;
        }

        /// <summary>
        /// The name of the file that holds the cover at the URL.
        /// </summary>
        internal static string CoverArtFileName(string coverUrl)
        {
            return ((uint)coverUrl.GetHashCode()).ToString("x8") + Path.GetExtension(new Uri(coverUrl).AbsolutePath);
        }

        /// <summary>
        /// The genre whose value the text contains (the longest, where several do), or null.
        /// </summary>
        public string GetGenreNameFromValueContainedInString(string text)
        {
            return Genres.Where(genre => !string.IsNullOrEmpty(genre.Value) && text.Contains(genre.Value))
                .OrderByDescending(genre => genre.Value.Length)
                .Select(genre => genre.Key)
                .FirstOrDefault();
        }
    }
}
