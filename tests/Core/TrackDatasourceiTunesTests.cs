/*
 * Feeds a fixed iTunes search answer to TrackDatasourceiTunes and checks which results become
 * tracks, their prices and the raw count. It also checks that search URLs choose term and
 * attribute by whichever of artist, title or label is given, and end with the affiliate id.
 */
using System;
using System.Linq;
using Core;
using APICommon.Common;
using Xunit;

namespace Tests.Core
{
    public class TrackDatasourceiTunesTests
    {
        /// <summary>
        /// Has five results: a complete one, one with an empty trackPrice but a collectionPrice,
        /// one with an unparsable date, one with no price and one with an empty artist.
        /// </summary>
        private const string Answer = @"{ ""resultCount"": 5, ""results"": [
            { ""trackId"": ""1"", ""artistName"": "" Anna Ray "", ""trackCensoredName"": ""Night Drive"", ""primaryGenreName"": ""House"", ""trackViewUrl"": ""https://store.example/1"", ""previewUrl"": ""https://store.example/1.m4a"", ""artworkUrl100"": ""https://store.example/1.jpg"", ""releaseDate"": ""2026-12-01T08:00:00Z"", ""trackPrice"": ""1.29"" },
            { ""trackId"": ""2"", ""artistName"": ""Bo"", ""trackCensoredName"": ""Album Cut"", ""primaryGenreName"": ""Techno"", ""trackViewUrl"": ""https://store.example/2"", ""releaseDate"": ""2026-12-02T08:00:00Z"", ""trackPrice"": """", ""collectionPrice"": ""9.99"" },
            { ""trackId"": ""3"", ""artistName"": ""Cy"", ""trackCensoredName"": ""Bad Date"", ""releaseDate"": ""not a date"", ""trackPrice"": ""1.29"" },
            { ""trackId"": ""4"", ""artistName"": ""Di"", ""trackCensoredName"": ""No Price"", ""releaseDate"": ""2026-12-03T08:00:00Z"" },
            { ""trackId"": ""5"", ""artistName"": """", ""trackCensoredName"": ""No Artist"", ""releaseDate"": ""2026-12-03T08:00:00Z"", ""trackPrice"": ""0.99"" } ] }";

        [Fact]
        public void AnswerGivesCompleteTracksWithTheirPricesAndCountsEveryDatedItem()
        {
            var result = new TrackDatasourceiTunes().ExtractTrackDataFromResponse("https://itunes.example/search", Answer, false, true);

            var tracks = result.GetTracksFound().ToList();
            // Only the first two results are expected to become tracks; the others lack a date, a
            // price or an artist.
            Assert.Equal(new[] { "Night Drive", "Album Cut" }, tracks.Select(t => t.Title));
            Assert.Equal("Anna Ray", tracks[0].Artist);
            Assert.Equal(1.29, tracks[0].Prices.Single().Price);
            // The currency, format and catalogue number come from the source, not the answer: USD,
            // "320 MP3" and the trackId.
            Assert.Equal("USD", tracks[0].Prices.Single().CurrencyCode);
            Assert.Equal("320 MP3", tracks[0].Prices.Single().Format);
            Assert.Equal("1", tracks[0].Prices.Single().CatNumber);
            // With an empty trackPrice, the collectionPrice of 9.99 is used.
            Assert.Equal(9.99, tracks[1].Prices.Single().Price);
            Assert.Equal("https://store.example/2", tracks[1].Sources.Single().URL);
            // Results 1, 2, 4 and 5 are counted because their dates parse. Result 3 is not, though
            // 4 and 5 give no track.
            Assert.Equal(4, result.GetNoOfRawTracksFound());
            Assert.Null(result.GetNextPageUrl());
        }

        [Fact]
        public void SearchUrlsCarryTheAffiliateIdAndSearchByArtistTitleOrLabel()
        {
            var itunes = new TrackDatasourceiTunes();
            // With an artist given, the artist is the term and the attribute is artistTerm.
            var byArtist = itunes.BuildTrackSearchURL(new SearchCriteria("Anna Ray", "Night Drive", false), 1, false);
            Assert.Contains("term=Anna%20Ray&", byArtist);
            Assert.Contains("attribute=artistTerm&", byArtist);
            Assert.EndsWith("&at=YOUR_AFFILIATE_ID", byArtist);

            var byTitle = itunes.BuildTrackSearchURL(new SearchCriteria(null, "Night Drive (Original Mix)", false), 1, false);
            // With only a title, the mix part is dropped, leaving "Night Drive " with its trailing
            // space encoded as %20.
            Assert.Contains("term=Night%20Drive%20&", byTitle);
            Assert.Contains("&attribute=songTerm&", byTitle);

            var byLabel = itunes.BuildTrackSearchURL(new SearchCriteria(null, null, "Blue", false), 1, false);
            Assert.Contains("term=Blue&", byLabel);
            // A label-only search sends the label as the term with an empty attribute.
            Assert.Contains("&attribute=&", byLabel);
        }
    }
}
