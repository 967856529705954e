/*
 * Base for datasources built from a configuration object; its constructor copies each setting onto
 * the inherited datasource members and keeps the whole object in Configuration for settings read
 * later.
 */
using APICommon.FetchApplication;

namespace Core
{
    /// <summary>
    /// This implements the core functionality of each datasource implementation.
    /// </summary>
    public abstract class TrackDatasourceWithConfig : TrackDatasource
    {
        /// <summary>
        /// Leaves Configuration and every copied setting unassigned, so only the base defaults
        /// apply.
        /// </summary>
        internal TrackDatasourceWithConfig()
            : base()
        { }

        /// <summary>
        /// Copies the source configuration into the datasource's own settings; the base
        /// parameterless constructor runs first, so the base's defaults stand where nothing is
        /// assigned here.
        /// </summary>
        internal TrackDatasourceWithConfig(APICommon.TrackDatasourceConfig.TrackDatasourceConfig configuration)
        {
            // The whole object is kept, so settings not copied below, such as IsAlbumBased or the
            // scrape configs, are read through Configuration by subclasses.
            Configuration = configuration;
            Genres = configuration.AvailableGenres;

            // AddRange appends to the list the base supplies rather than replacing it, and a null
            // list in the configuration would throw here.
            BaseDatasourceURLs.AddRange(configuration.BaseDatasourceURLs);
            BaseSearchURL = configuration.BaseSearchURL;
            IgnoreGenreWhenSearching = configuration.IgnoreGenreWhenSearching;
            BaseDatasourceDomain = configuration.BaseDatasourceDomain;
            // Name, label and description are set together through one base call.
            SetNameLabelAndDescription(configuration.Name, configuration.Label, configuration.Description);
            RelaxPreviewMediaRestrictions = configuration.RelaxPreviewMediaRestrictions;

            DateFormat = configuration.DateFormat;

            // Currency & Cart Settings
            TaxRate = configuration.TaxRate;
            // The lossless weighting and charge type are copied as they stand; the price weighting
            // is applied elsewhere from these values.
            LosslessWeighting = configuration.LosslessWeighting;
            LosslessChargeType = configuration.LosslessChargeType;
            CurrencyNeedsSettingOnSession = configuration.CurrencyNeedsSettingOnSession;
            CurrencyDefinitionType = configuration.CurrencyDefinitionType;
            CartRequiresLogin = configuration.CartRequiresLogin;
            CartLoggedInString = configuration.CartLoggedInString;
            CartIsMultiItemCapable = configuration.CartIsMultiItemCapable;
            CartLoginURL = configuration.CartLoginURL;
            ViewCartURL = configuration.ViewCartURL;

            // The add-to-cart template and its request options are copied unchanged; cart URLs are
            // built from this template later.
            AddToCartURL = configuration.AddToCartURL;
            AddToCartIsPost = configuration.AddToCartIsPost;
            CartPostContentType = configuration.CartPostContentType;
            AddToCartCustomHeaders = configuration.AddToCartCustomHeaders;
            AddToCartInBrowser = configuration.AddToCartInBrowser;
            AddToCartClientAccepts = configuration.AddToCartClientAccepts;
            AddToCartReferer = configuration.AddToCartReferer;
            SupressStampingViewCartURL = configuration.SupressStampingViewCartURL;
            AddToCartSuppressAffiliateTag = configuration.AddToCartSuppressAffiliateTag;
            AffiliateId = configuration.AffiliateId;
            AffiliateTag = configuration.AffiliateTag;
            UseAffiliateTag = configuration.UseAffiliateTag;

            FixedCurrencyCode = configuration.FixedCurrencyCode;

            UseDifferentURLsPerGenre = configuration.UseDifferentURLsPerGenre;

            CanSearch = configuration.CanSearch;
            CanRecheckPrices = configuration.CanRecheckPrices;
            CanGetLatest = configuration.CanGetLatest;

            FindFriendly = configuration.FindFriendly;

            MaxSearchPagesToFetch = configuration.MaxSearchPagesToFetch;

            UserAgent = configuration.UserAgent;

            FollowRequiredForExtraData = configuration.FollowRequiredForExtraData;

            // if there's a useragent specified on the configuration file, use it always
            if(!string.IsNullOrEmpty(configuration.UserAgent))
            {
                // Only a non-empty agent is pushed to ContentFetcher, so an empty setting leaves
                // the fetcher's current agent in place.
                ContentFetcher.SetUserAgent(configuration.UserAgent);
            }
        }
    }
}
