/*
 * Checks how DatasourceManager ranks and formats prices from two Html stores: one in euros with a
 * 0.2 tax rate and a flat lossless weighting, and one fixed to pounds. Exchange rates are global
 * state, so they are set before the manager is built. The manager's database lives in a temporary
 * folder that is removed when the using block ends.
 */
using System.Collections.Generic;
using APICommon.Common;
using Core;
using Xunit;

namespace Tests.Core
{
    public class DatasourceManagerPriceTests
    {
        [Fact]
        public void CheapestPriceCountsTaxCurrencyAndLosslessWeighting()
        {
            // Rates are relative to EUR: 0.90 GBP becomes 0.90 / 0.8 = 1.125 EUR, and then 1.125 ×
            // 1.1 ≈ 1.24 USD.
            CurrencyManager.SetExchangeRates(new Dictionary<string, double> { { "EUR", 1.0 }, { "GBP", 0.8 }, { "USD", 1.1 } });
            var euroStore = StoreConfigurations.Store("Euro", "Html");
            euroStore.TaxRate = 0.2;
            euroStore.LosslessWeighting = 1.0;
            euroStore.LosslessChargeType = LosslessChargeType.Flat;
            var poundStore = StoreConfigurations.Store("Pound", "Html");
            poundStore.FixedCurrencyCode = "GBP";

            using (var folder = new TempFolder())
            {
                var manager = new DatasourceManager(new List<TrackDatasource> { new TrackDatasourceHtml(euroStore), new TrackDatasourceHtml(poundStore) },
                    new DataAccessManager(folder.File("db.s3db")), new DLL_Settings());

                var track = new DLL_Track();
                var euroPrice = new DLL_TrackPrice { Source = "Euro", Price = 1.00, CurrencyCode = "EUR", Format = "320 MP3" };
                var poundPrice = new DLL_TrackPrice { Source = "Pound", Price = 0.90, CurrencyCode = "GBP", Format = "MP3" };
                track.AddPrice(euroPrice);
                track.AddPrice(poundPrice);

                // The pound price wins at $1.24, against 1.00 × 1.2 tax × 1.1 = $1.32 for the euro
                // price.
                Assert.Same(poundPrice, manager.GetCheapestAccuratePrice(track, false, "USD", false));
                // A price whose source is not a registered datasource gives null, even though it
                // is the lowest figure.
                Assert.Null(manager.GetCheapestAccuratePrice(new DLL_Track { Prices = { new DLL_TrackPrice { Source = "Gone", Price = 0.50 } } }, false, "USD", false));
                Assert.Equal("$1.32", manager.BuildAccuratePriceString(euroPrice, false, "USD"));
                Assert.Equal("$1.24", manager.BuildAccuratePriceString(poundPrice, false, "USD"));
                // The flat weighting is added before tax: (1.00 + 1.0) × 1.2 × 1.1 = 2.64.
                Assert.Equal("$2.64", manager.BuildAccuratePriceString(euroPrice, true, "USD"));
                Assert.Equal("Not in this format", manager.BuildAccuratePriceString(poundPrice, true, "USD"));
                Assert.Equal("Gone Missing", manager.BuildAccuratePriceString(new DLL_TrackPrice { Source = "Gone" }, false, "USD"));
                // The ordered list runs cheapest first, and each pair's key is the price object
                // itself.
                Assert.Equal(new[] { poundPrice, euroPrice }, manager.GetOrderedAccuratePricesForTrack(track, false, "USD").ConvertAll(pair => pair.Key));
            }
        }
    }
}
