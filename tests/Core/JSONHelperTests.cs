/*
 * Checks that ParseITunesJSON turns text that isn't JSON into an empty result with zero count,
 * while ParseAndCastJson lets the JsonException through to the caller.
 */
using System;
using Core;
using Newtonsoft.Json;
using Xunit;

namespace Tests.Core
{
    public class JSONHelperTests
    {
        [Fact]
        public void ITunesParserSwallowsBadTextWhileTheGenericParserThrows()
        {
            var result = JSONHelper.ParseITunesJSON("<html>not json</html>");
            Assert.Equal(0, result.resultCount);
            Assert.Empty(result.results);

            Assert.ThrowsAny<JsonException>(() => JSONHelper.ParseAndCastJson<AppleiTunesFetchResult>("<html>not json</html>"));
        }
    }
}
