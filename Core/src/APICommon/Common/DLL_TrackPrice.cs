using System;

namespace APICommon.Common
{
    /// <summary>
    /// One store's price for a track in one format, in the store's own currency.
    /// </summary>
    [Serializable]
    public class DLL_TrackPrice
    {
        public string Source { get; set; }

        public double Price { get; set; }

        public string CurrencyIndicator { get; set; }

        public string CurrencyCode { get; set; }

        public string Format { get; set; }

        public string CatNumber { get; set; }
    }
}
