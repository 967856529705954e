using System;
using Core.WebClientWrapper;

namespace Core
{
    /// <summary>
    /// The user's country and currency, and the exchange rates between currencies.
    /// </summary>
    public static class CurrencyManager
    {
        private static IWebClient _webClient;

        /// <summary>
        /// Null takes the plain web client.
        /// </summary>
        public static void Setup(IWebClient webClient)
        {
            _webClient = webClient ?? new WebClientExImpl();
        }

        public static string ResolveGeoLocation()
        {
            throw new NotImplementedException();
        }

        public static string ResolveGeoLocationToCurrency(string countryCode)
        {
            throw new NotImplementedException();
        }
    }
}
