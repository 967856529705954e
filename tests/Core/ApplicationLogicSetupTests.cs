using System.Linq;
using System.IO;
using App;
using Core;
using Xunit;

namespace Tests.Core
{
    public class ApplicationLogicSetupTests
    {
        [Fact]
        public void SetupKeepsTheCountryCurrencyAndStoreConfigurationsFromTheServer()
        {
            using (var serverData = new TempFolder())
            using (var appData = new TempFolder())
            {
                File.WriteAllText(serverData.File("geolocation.json"), "{\"CountryCode\":\"DE\"}");
                File.WriteAllText(serverData.File("rates.json"), "{\"EUR\":1.0,\"USD\":1.1}");
                File.WriteAllText(serverData.File("configurations.json"), "[{\"ConfigurationVersion\":3,\"DatasourceType\":\"Html\",\"Name\":\"Demo\"}]");
                using (var server = StubServer.Server.Start(TestEnvironment.FreePort(), serverData.Path))
                {
                    ApiUtils.ServerUrl = server.Url;
                    new ApplicationLogic((status, initialised) => { }, new TestEnvironment(appData.Path), new ConsoleMediaPlayer(), null);
                }

                var storage = new DataAccessManager(appData.File("trackhunter.s3db"));
                var settings = storage.LoadApplicationSettings();
                Assert.Equal("DE", settings.GeoLocationCountryCode);
                Assert.Equal("EUR", settings.CurrencyCode);
                Assert.Equal(3, storage.LoadDatasourceConfigurationsVersion());
                Assert.Equal("Demo", storage.LoadDatasourceConfigurations().Single().Name);
                Assert.Equal(1.1, storage.LoadExchangeRates()["USD"]);
            }
        }
    }
}
