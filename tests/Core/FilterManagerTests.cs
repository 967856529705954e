using APICommon.Common;
using Core;
using Xunit;

namespace Tests.Core
{
    public class FilterManagerTests
    {
        [Fact]
        public void PersistedRulesAreReadBackByANewManager()
        {
            using (var folder = new TempFolder())
            {
                var filters = new FilterManager(new DataAccessManager(folder.File("db.s3db")));
                filters.AddFilter(new TrackFilter(FilterKey.Artist, FilterType.Follow, "Anna Ray", true), false);
                filters.AddFilter(new TrackFilter(FilterKey.Title, FilterType.Contains, "remix", false), false);
                filters.Persist();

                var reloaded = new FilterManager(new DataAccessManager(folder.File("db.s3db")));
                Assert.True(reloaded.HasIncludeFilters());
                Assert.True(reloaded.FilterExists(new TrackFilter(FilterKey.Title, FilterType.Contains, "remix", false)));
                Assert.Equal(2, reloaded.GetFilters().Count);
            }
        }
    }
}
