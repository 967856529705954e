using System;
using System.Collections.Generic;
using System.Reflection;
using APICommon.Common;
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

        public abstract TrackFetchResult ExtractTrackDataFromResponse(string sourceUrl, string oResponseData, bool ignoreGenre, bool isSearch);

        public abstract string BuildTrackSearchURL(SearchCriteria searchCriteria, int page, bool useVoteUrl);

        internal virtual string GetAddTracksToCartURL(List<DLL_Track> tracks, bool lossless)
        {
            throw new NotImplementedException();
        }

        internal virtual string GetAddTrackToCartURL(DLL_Track track, bool lossless)
        {
            throw new NotImplementedException();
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

        public virtual bool CancelFetchingFromCurrentGenre()
        {
            throw new NotImplementedException();
        }

        public virtual bool ResolveExtendedTrackData(DLL_Track track)
        {
            throw new NotImplementedException();
        }

        public void Initialise()
        {
            throw new NotImplementedException();
        }

        public int GetTotalDataChunks()
        {
            throw new NotImplementedException();
        }

        public void ResetCursor()
        {
            throw new NotImplementedException();
        }

        public bool ChunksToFetch()
        {
            throw new NotImplementedException();
        }

        public bool GenreHasMore()
        {
            throw new NotImplementedException();
        }

        public string GetCurrentChunkFetchURL()
        {
            throw new NotImplementedException();
        }

        public List<DLL_Track> GetTrackDataChunk(DateTime fromDate, DateTime toDate)
        {
            throw new NotImplementedException();
        }

        public DLL_Track SearchRecheckPricesTrackData(DLL_Track track, bool useVoteUrl)
        {
            throw new NotImplementedException();
        }

        public string BuildSeeItOnURL(string url)
        {
            throw new NotImplementedException();
        }

        public bool SupportsLosslessFormat()
        {
            throw new NotImplementedException();
        }

        public bool CanPurchase()
        {
            throw new NotImplementedException();
        }

        public string BuildAccuratePriceString(DLL_TrackPrice trackPrice, bool lossless, string targetCurrency)
        {
            throw new NotImplementedException();
        }

        public double BuildAccuratePrice(DLL_TrackPrice trackPrice, bool lossless, string targetCurrency)
        {
            throw new NotImplementedException();
        }

        public string DownloadTrackCoverArt(DLL_Track track, string targetPath)
        {
            throw new NotImplementedException();
        }

        public string GetGenreNameFromValueContainedInString(string text)
        {
            throw new NotImplementedException();
        }

        protected PriceData ConvertRawPriceToCurrency(string rawPrice)
        {
            throw new NotImplementedException();
        }

        protected bool IsEnoughTrackData(DLL_Track track)
        {
            throw new NotImplementedException();
        }

        protected double AddLosslessWeighting(double price, string currencyCode)
        {
            throw new NotImplementedException();
        }

        protected string ReplaceFormatToken(string url, bool lossless)
        {
            throw new NotImplementedException();
        }

        protected string AddAffiliateTag(string url)
        {
            throw new NotImplementedException();
        }
    }
}
