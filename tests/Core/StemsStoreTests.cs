using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using APICommon.Common;
using Core;
using Xunit;

namespace Tests.Core
{
    public class StemsStoreTests
    {
        /// <summary>
        /// Builds one listing item with the date and genre in the headline, a cover under
        /// /img/medium/, a label anchor and a release link. The foot holds catNoAnchor, whose play
        /// call carries the release number; an empty anchor leaves the item with no number.
        /// </summary>
        private static string Release(string genre, string date, string catNoAnchor)
        {
            return "<div class='listItem '><div class='headline'><div class='headline_1'>" + date + " 10:00</div><div class='headline_3'>" + genre + "</div></div>"
                + "<div class='col_1'><div class='col_1_topDiv'><div class='img'><a><img src='/img/medium/1.jpg'/></a></div><div class='text'><a>x</a><a>y</a><a>Blue Label</a></div></div></div>"
                + "<div class='col_2'><div><p><a href='/release/1'>r</a></p></div></div>"
                + "<div class='foot'><div class='playaddalltoplayer'>" + catNoAnchor + "</div></div></div>";
        }

        [Fact]
        public void ListingAndSearchPagesGiveEachReleasesTracksWithLossyAndLosslessStemPrices()
        {
            using (var folder = new TempFolder())
            {
                // The trailing space in "Anna " and the "(plus STEM)" suffix are expected to be
                // gone from the parsed track. The 2.49 price becomes the lossy price.
                File.WriteAllText(folder.File("release-101.json"), "{\"releaselist\":[{\"name\":\"Anna \",\"title\":\"One (plus STEM)\",\"bpm\":124,\"path\":\"/tracks/101\",\"price\":\"2.49\",\"track_id\":\"5001\"}]}");
                File.WriteAllText(folder.File("release-102.json"), "{\"releaselist\":[{\"name\":\"Bo\",\"title\":\"Two\",\"bpm\":128,\"path\":\"/tracks/102\",\"price\":\"1.99\",\"track_id\":\"5002\"}]}");
                var config = StoreConfigurations.Store("What People Play", "WhatPeoplePlayStems");
                config.BaseDatasourceDomain = "http://wpp.example";
                // __CATNO__ is filled with the number from each item's play call, so release 101
                // reads release-101.json from the temp folder.
                config.ReleaseDataURL = "file://" + folder.Path + "/release-__CATNO__.json";
                config.AvailableGenres = new Dictionary<string, string> { { "House", "house" }, { "Techno", "techno" } };
                config.LosslessWeighting = 1.0;
                config.AddToCartURL = "http://wpp.example/cart/add/__CATNO__/__FORMAT__";
                var store = new TrackDatasourceWhatPeoplePlayStems(config);
                // Techno is suppressed, so the Techno release 102 is expected to be missing from
                // the listing result. The search page at the end still yields it.
                store.SetSupressedGenres(new Dictionary<string, bool> { { "Techno", true } });
                store.Initialise();

                var today = DateTime.Today.ToString("dd-MM-yyyy");
                // Holds three items: one with no play anchor, House release 101 and Techno release
                // 102. Only 101 is expected to come through.
                var listing = Release("House", today, "") + Release("House", today, "<a href='javascript:playRelease(101);'>p</a>") + Release("Techno", today, "<a href='javascript:playRelease(102);'>p</a>");
                var latest = store.ExtractTrackDataFromResponse("http://wpp.example/stems?page=1", listing, false, false);

                var track = latest.GetTracksFound().Single();
                Assert.Equal("One", track.Title);
                Assert.Equal("Anna", track.Artist);
                Assert.Equal(DateTime.Today, track.ReleaseDate);
                Assert.Equal(124, track.Bpm);
                Assert.Equal("http://wpp.example/trax/101_000.00_000.45.mp3", track.GetPreviewURL());
                // The cover expected here is the listing image's path with medium replaced by
                // large, put under BaseDatasourceDomain.
                Assert.Equal("http://wpp.example/img/large/1.jpg", track.CoverURL);
                // The lossy price keeps the JSON track_id and price. The lossless one prefixes the
                // number with "w" and is expected at 3.49, one above 2.49, with LosslessWeighting
                // set to 1.0.
                Assert.Equal(new[] { "stem-lossy 2.49 5001", "stem-lossless 3.49 w5001" }, track.Prices.Select(p => p.Format + " " + p.Price + " " + p.CatNumber));
                // The listing URL asks for page=1, and the next page expected is page=2.
                Assert.Equal("http://wpp.example/stems?page=2", latest.GetNextPageUrl());
                // false picks the lossy price, giving mp3 and 5001 in __FORMAT__ and __CATNO__.
                // true picks the lossless one, giving wav and w5001.
                Assert.Equal("http://wpp.example/cart/add/5001/mp3", store.GetAddTrackToCartURL(track, false));
                Assert.Equal("http://wpp.example/cart/add/w5001/wav", store.GetAddTrackToCartURL(track, true));

                // Unlike the listing, this page uses the configured yyyy-MM-dd date and an onclick
                // play call with the number in quotes.
                var searchPage = Release("Techno", DateTime.Today.ToString("yyyy-MM-dd"), "<a onclick=\"playRelease('102');\">p</a>");
                var search = store.ExtractTrackDataFromResponse("http://wpp.example/search?q=bo", searchPage, false, true);
                Assert.Equal("Two", search.GetTracksFound().Single().Title);
                Assert.Equal("Techno", search.GetTracksFound().Single().Genres.Single());
            }
        }

        [Fact]
        public void BeatportStemsCartListsEveryTrackWithAStemPriceAndNoTrailingComma()
        {
            // Three tracks are built: stem-lossy prices numbered 11 and 12, and an mp3 price
            // numbered 13. Only the two stems are expected in the items JSON, with numeric ids and
            // no comma after the last.
            var config = StoreConfigurations.Store("Beatport", "BeatportStems");
            config.AddToCartURL = "http://beatport.example/cart";
            var store = new TrackDatasourceBeatportStems(config);
            var tracks = new[] { "11", "12", null }.Select(catNo =>
            {
                var track = new DLL_Track();
                track.AddPrice(new DLL_TrackPrice { Source = "Beatport", Format = catNo == null ? "mp3" : "stem-lossy", CatNumber = catNo ?? "13" });
                return track;
            }).ToList();

            Assert.Equal("http://beatport.example/cart?{\"items\":[{\"type\":\"stem\",\"id\":11},{\"type\":\"stem\",\"id\":12}]}", store.GetAddTracksToCartURL(tracks, false));
        }
    }
}
