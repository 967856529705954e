/*
 * Checks automatic sync against the stub server. A filter added on this device is queued and then
 * sent, and a filter that another device posted to the same profile comes back and is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using APICommon.Common;
using Core;
using Xunit;

namespace Tests.Core
{
    public class AutoSyncTests
    {
        [Fact]
        public void QueuedFilterChangesAreSentAndAnotherDevicesChangeIsApplied()
        {
            using (var program = new RunningApp(null, storage => storage.SaveFacebookState(new FacebookState("token", DateTime.Now.AddHours(1), "fb-2", "Anna")), 1))
            {
                var queueLengths = new List<int>();
                // The event is static on ApplicationLogic and reports the local queue length each
                // time it changes.
                ApplicationLogic.AutoSyncLocalQueueChanged += length => queueLengths.Add(length);
                var storage = new DataAccessManager(program.AppData.File("trackhunter.s3db"));

                program.App.GetFilterManager().AddFilter(new TrackFilter(FilterKey.Artist, FilterType.Follow, "Anna Ray", true), true);
                Assert.Equal(1, storage.GetSyncQueueLength());
                var profileId = program.App.GetApplicationSettings().ProfileId;
                // Posts as other-device under the app's own profile. Whatever the order of this
                // post and the app's syncs, the stub hands the change to the app on its first sync
                // after the post, because it skips only changes already delivered to that instance
                // and the app's own changes.
                ApiUtils.Call<object>("sync", new
                {
                    ProfileId = profileId,
                    ApplicationInstanceId = "other-device",
                    Changes = new[] { new { ChangeType = "FiltersInsert", Data = DataAccessManager.ToXml(new List<TrackFilter> { new TrackFilter(FilterKey.Label, FilterType.Contains, "blue", false) }) } }
                });

                var applied = new TrackFilter(FilterKey.Label, FilterType.Contains, "blue", false);
                // Polls up to 200 times at 100 ms, about 20 seconds, until a sync has run and a
                // second filter is stored.
                for (var waited = 0; waited < 200 && (program.App.GetApplicationSettings().LastAutoSync == DateTime.MinValue || storage.LoadFilters().Count < 2); waited++)
                {
                    Thread.Sleep(100);
                }

                Assert.True(program.App.GetFilterManager().FilterExists(applied));
                Assert.Equal(0, storage.GetSyncQueueLength());
                // The queue went from 1 when the filter was added to 0 once it was sent.
                Assert.Equal(1, queueLengths.First());
                Assert.Equal(0, queueLengths.Last());
                Assert.Equal(2, storage.LoadFilters().Count);
                Assert.NotEqual(DateTime.MinValue, program.App.GetApplicationSettings().LastAutoSync);
            }
        }
    }
}
