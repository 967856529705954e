using System.Collections.Generic;
using APICommon.Common;

namespace APICommon.TrackDatasourceConfig
{
    /// <summary>
    /// Describes one store: its URLs, its genres, its prices and cart, and the path to each
    /// value on its pages.
    /// </summary>
    public class TrackDatasourceConfig
    {
        /// <summary>
        /// The datasource class that reads the store: Html, HtmlFromAlbums, HtmlFromJsonBlob,
        /// Beatport, BeatportStems, WhatPeoplePlay or WhatPeoplePlayStems.
        /// </summary>
        public string DatasourceType { get; set; }

        /// <summary>
        /// The oldest code version that may use this configuration; empty for any.
        /// </summary>
        public string MinCodeVersion { get; set; }

        public long ConfigurationVersion { get; set; }

        public string Name { get; set; }

        public string Label { get; set; }

        public string Description { get; set; }

        public Dictionary<string, string> AvailableGenres { get; set; } = new Dictionary<string, string>();

        public List<string> BaseDatasourceURLs { get; set; } = new List<string>();

        public string BaseSearchURL { get; set; }

        public bool IgnoreGenreWhenSearching { get; set; }

        public string BaseDatasourceDomain { get; set; }

        public string PreviewDomain { get; set; }

        public long MaxPreviewBytes { get; set; }

        public bool HasOfflineContentRights { get; set; }

        public bool RelaxPreviewMediaRestrictions { get; set; }

        public string DateFormat { get; set; }

        public double TaxRate { get; set; }

        public double LosslessWeighting { get; set; }

        public LosslessChargeType LosslessChargeType { get; set; }

        public bool CurrencyNeedsSettingOnSession { get; set; }

        public CurrencyDefinitionTypes CurrencyDefinitionType { get; set; }

        public string FixedCurrencyCode { get; set; }

        public bool CartRequiresLogin { get; set; }

        /// <summary>
        /// The key under which the user's login to the store is kept, where the store needs one.
        /// </summary>
        public string WalletKey { get; set; }

        public string CartLoggedInString { get; set; }

        public bool CartIsMultiItemCapable { get; set; }

        public string CartLoginURL { get; set; }

        public string ViewCartURL { get; set; }

        public string AddToCartURL { get; set; }

        public bool AddToCartIsPost { get; set; }

        public string CartPostContentType { get; set; }

        public Dictionary<string, string> AddToCartCustomHeaders { get; set; }

        public bool AddToCartInBrowser { get; set; }

        public string AddToCartClientAccepts { get; set; }

        public string AddToCartReferer { get; set; }

        public bool SupressStampingViewCartURL { get; set; }

        public bool AddToCartSuppressAffiliateTag { get; set; }

        public string AffiliateId { get; set; }

        public string AffiliateTag { get; set; }

        public bool UseAffiliateTag { get; set; }

        public bool UseDifferentURLsPerGenre { get; set; }

        public bool CanSearch { get; set; }

        public bool CanRecheckPrices { get; set; }

        public bool CanGetLatest { get; set; }

        public bool CanGetCharts { get; set; }

        public bool FindFriendly { get; set; }

        public int MaxSearchPagesToFetch { get; set; }

        public string UserAgent { get; set; }

        public bool FollowRequiredForExtraData { get; set; }

        /// <summary>
        /// Where a release's own data is fetched from, its catalogue number in place of __CATNO__.
        /// </summary>
        public string ReleaseDataURL { get; set; }

        public bool IsAlbumBased { get; set; }

        public TrackDataAlbumScrapeConfig AlbumScrapeConfig { get; set; }

        public TrackDataScrapeConfig HtmlScrapeConfig { get; set; }

        public TrackDataScrapeConfig DrillDownScrapeConfig { get; set; }

        public TrackDataItemConfig DrillDownMatchSource { get; set; }

        public string DrillDownMatchValue { get; set; }
    }
}
