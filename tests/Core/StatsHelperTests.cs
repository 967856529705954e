using System;
using System.Collections.Generic;
using System.Linq;
using APICommon.Common;
using Core;
using Xunit;

namespace Tests.Core
{
    public class StatsHelperTests
    {
        [Fact]
        public void LastFetchKeysNameTheStoreDomainGenreAndStems()
        {
            var store = StoreConfigurations.Store("What People Play", "WhatPeoplePlayStems");
            store.BaseDatasourceDomain = "http://www.wpp.example";
            store.AvailableGenres = new Dictionary<string, string> { { "Deep House", "deep-house" }, { "House", "house" } };
            using (var program = new RunningApp(null, store))
            {
                var fetched = DateTime.Now.AddDays(-2);
                program.App.GetDatasourceManager().SetLastFetchTimes(new SerializableDictionary<string, DateTime>
                {
                    { "Excludehttp://www.wpp.example/releases/deep-house/1", fetched },
                    { "Includehttps://www.wpp.example/stems/house/1", fetched.AddHours(1) },
                    { "Excludelocal-folder", fetched.AddHours(-1) }
                });

                var stats = StatsHelper.GetLastFetchTimesData();

                // Entries run from newest to oldest. "deep-house" becomes "(Deep House)", the
                // stems path adds "(Stems)", and a key without a store URL keeps only its text
                // after the mode.
                Assert.Equal(new[] { "wpp.example (House) (Stems)", "wpp.example (Deep House)", "local-folder" }, stats.Select(stat => stat.FriendlyKey));
                // stats[1] was fetched exactly two days ago, which reads as "2 days".
                Assert.Equal("2 days", StatsHelper.GetFriendlyAgeString(stats[1].LastFetchDate));
            }
        }
    }
}
