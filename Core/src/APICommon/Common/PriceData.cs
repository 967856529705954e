using System;

namespace APICommon.Common
{
    /// <summary>
    /// A price read from a store before it is tagged with the store's name.
    /// </summary>
    [Serializable]
    public class PriceData
    {
        public PriceData(double price, string currencyIndicator, string currencyCode, string format, string id)
        {
            Price = price;
            CurrencyIndicator = currencyIndicator;
            CurrencyCode = currencyCode;
            Format = format;
            CatNumber = id;
        }

        public double Price { get; private set; }

        public string CurrencyIndicator { get; private set; }

        public string CurrencyCode { get; private set; }

        public string Format { get; set; }

        public string CatNumber { get; set; }
    }
}
