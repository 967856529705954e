/*
 * Checks that starting the app stores what the stub server serves: the country, the store
 * configurations with their version, and the exchange rates.
 */
using System.IO;
using System.Linq;
using Core;
using Xunit;

namespace Tests.Core
{
    public class ApplicationLogicSetupTests
    {
        [Fact]
        public void SetupKeepsTheCountryCurrencyAndStoreConfigurationsFromTheServer()
        {
            using (var program = new RunningApp(data =>
            {
                File.WriteAllText(data.File("geolocation.json"), "{\"CountryCode\":\"DE\"}");
                File.WriteAllText(data.File("rates.json"), "{\"EUR\":1.0,\"USD\":1.1}");
                File.WriteAllText(data.File("configurations.json"), "[{\"ConfigurationVersion\":3,\"DatasourceType\":\"Html\",\"Name\":\"Demo\"}]");
            }))
            {
                // Opens the app's database file directly to read what setup saved.
                var storage = new DataAccessManager(program.AppData.File("trackhunter.s3db"));
                var settings = storage.LoadApplicationSettings();
                Assert.Equal("DE", settings.GeoLocationCountryCode);
                // EUR is expected for country DE.
                Assert.Equal("EUR", settings.CurrencyCode);
                // The stub server's profile gives the sum of ConfigurationVersion over all
                // configurations; here there is one configuration, of version 3.
                Assert.Equal(3, storage.LoadDatasourceConfigurationsVersion());
                Assert.Equal("Demo", storage.LoadDatasourceConfigurations().Single().Name);
                Assert.Equal(1.1, storage.LoadExchangeRates()["USD"]);
            }
        }
    }
}
