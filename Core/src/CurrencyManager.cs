using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using APICommon.Common;
using Core.WebClientWrapper;
using Newtonsoft.Json;
using log4net;

namespace Core
{
    /// <summary>
    /// The user's country and currency, and the conversion between currencies by exchange
    /// rates, each the value of one unit of the base currency in that currency.
    /// </summary>
    public static class CurrencyManager
    {
        private static readonly ILog LogWriter = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly HashSet<string> EuroCountries = new HashSet<string> { "AT", "BE", "CY", "DE", "EE", "ES", "FI", "FR", "GR", "HR", "IE", "IT", "LT", "LU", "LV", "MT", "NL", "PT", "SI", "SK" };
        private static readonly Dictionary<string, string> Symbols = new Dictionary<string, string> { { "EUR", "€" }, { "USD", "$" }, { "GBP", "£" } };
        private static IWebClient _webClient;
        private static Dictionary<string, double> _exchangeRates = new Dictionary<string, double>();

        /// <summary>
        /// Null takes the plain web client.
        /// </summary>
        public static void Setup(IWebClient webClient)
        {
            _webClient = webClient ?? new WebClientExImpl();
        }

        /// <summary>
        /// The caller's country code as the app's server sees it; null when it can't tell.
        /// </summary>
        public static string ResolveGeoLocation()
        {
            try
            {
                var geoLocation = ApiUtils.Call<GeoLocationInfo>("geolocation");
                return string.IsNullOrEmpty(geoLocation.CountryCode) ? null : geoLocation.CountryCode;
            }
            catch (Exception ex) when (ex is WebException || ex is JsonException)
            {
                LogWriter.Warn(ErrorHandler.ExtractExceptionInfo(ex, "Failed resolving geo location"));
                return null;
            }
        }

        /// <summary>
        /// Pounds in the United Kingdom, euros in the euro area, US dollars elsewhere.
        /// </summary>
        public static string ResolveGeoLocationToCurrency(string countryCode)
        {
            if ("GB".Equals(countryCode, StringComparison.OrdinalIgnoreCase))
            {
                return "GBP";
            }
            return EuroCountries.Contains(countryCode.ToUpperInvariant()) ? "EUR" : "USD";
        }

        /// <summary>
        /// The exchange rates that the app's server gives.
        /// </summary>
        public static Dictionary<string, double> FetchExchangeRates()
        {
            return ApiUtils.Call<Dictionary<string, double>>("rates");
        }

        public static void SetExchangeRates(Dictionary<string, double> exchangeRates)
        {
            _exchangeRates = new Dictionary<string, double>(exchangeRates, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The amount in the target currency; unchanged when either currency is unknown or has
        /// no rate.
        /// </summary>
        public static double Convert(double amount, string fromCurrency, string toCurrency)
        {
            if (string.IsNullOrEmpty(fromCurrency) || string.IsNullOrEmpty(toCurrency) || fromCurrency.Equals(toCurrency, StringComparison.OrdinalIgnoreCase))
            {
                return amount;
            }

            double fromRate, toRate;
            if (!_exchangeRates.TryGetValue(fromCurrency, out fromRate) || !_exchangeRates.TryGetValue(toCurrency, out toRate) || fromRate <= 0)
            {
                LogWriter.Warn($"No exchange rate from [{fromCurrency}] to [{toCurrency}], amount left unconverted");
                return amount;
            }
            return amount / fromRate * toRate;
        }

        /// <summary>
        /// The currency's sign, or its code followed by a space when it has none here.
        /// </summary>
        public static string GetCurrencySymbol(string currencyCode)
        {
            string symbol;
            return currencyCode != null && Symbols.TryGetValue(currencyCode.ToUpperInvariant(), out symbol) ? symbol : currencyCode + " ";
        }

        /// <summary>
        /// The code of the currency whose sign starts the text, or null.
        /// </summary>
        public static string GetCurrencyCodeFromSymbol(string text)
        {
            foreach (var pair in Symbols)
            {
                if (text.StartsWith(pair.Value, StringComparison.Ordinal))
                {
                    return pair.Key;
                }
            }
            return null;
        }
    }
}
