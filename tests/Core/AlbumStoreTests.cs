using System;
using System.IO;
using System.Linq;
using System.Net;
using APICommon.TrackDatasourceConfig;
using Core;
using Xunit;
using static Tests.Core.StoreConfigurations;

namespace Tests.Core
{
    public class AlbumStoreTests
    {
        private static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");

        /// <summary>
        /// Turns a plain store into an album-based one that uses the given album paths.
        /// </summary>
        private static TrackDatasourceConfig AlbumStore(string type, TrackDataAlbumScrapeConfig albums)
        {
            var store = Store("Albums", type);
            store.IsAlbumBased = true;
            store.AlbumScrapeConfig = albums;
            return store;
        }

        /// <summary>
        /// Joins each found track as Title/Label, so a track without a label shows a trailing
        /// slash, as in One/.
        /// </summary>
        private static string Titles(TrackFetchResult result)
        {
            return string.Join(",", result.GetTracksFound().Select(t => t.Title + "/" + t.Label));
        }

        [Fact]
        public void JsonAlbumPageGivesEachAlbumsTracksAndTheNextPage()
        {
            // Albums come from the albums array and each album's rows from its tracks string. The
            // next page comes from paging.next.
            var store = AlbumStore("HtmlFromAlbums", new TrackDataAlbumScrapeConfig { RootAlbumsArrayPath = Json("albums"), AlbumBasedTrackInfoUrl = Json("tracks"), RootAlbumsNextPageUrl = Json("paging.next") });
            // The album: prefix reads the label from the album instead of the track row, which is
            // how One and Two both get Blue.
            store.HtmlScrapeConfig.Label = Json("album:label");
            var page = "{\"albums\":[{\"label\":\"Blue\",\"tracks\":\"" + TrackRow("Anna", "One", Today) + TrackRow("Bo", "Two", Today) + "\"},{\"label\":\"Red\",\"tracks\":\"" + TrackRow("Cy", "Three", Today) + "\"}],\"paging\":{\"next\":\"?page=2\"}}";

            var result = new TrackDatasourceHtmlFromAlbums(store).ExtractTrackDataFromResponse("http://store.example/new?page=1", page, false, false);

            Assert.Equal("One/Blue,Two/Blue,Three/Red", Titles(result));
            Assert.Equal(3, result.GetNoOfRawTracksFound());
            Assert.Equal("http://store.example/new?page=2", result.GetNextPageUrl());
        }

        [Fact]
        public void HtmlAlbumPageFetchesEachAlbumsTracksAndGivesTheNextPage()
        {
            using (var folder = new TempFolder())
            {
                File.WriteAllText(folder.File("a1.html"), TrackRow("Anna", "One", Today));
                File.WriteAllText(folder.File("a2.html"), TrackRow("Bo", "Two", Today));
                // Each album's href is used as is (UrlRequest __VALUE__) and resolved against the
                // page URL. So a1.html becomes the file beside page1.html, and that file is read
                // for its rows.
                var store = AlbumStore("HtmlFromAlbums", new TrackDataAlbumScrapeConfig
                {
                    RootAlbumsArrayPath = Html("//div[@class='album']"),
                    AlbumBasedTrackInfoUrl = new TrackDataItemConfig { DataType = "html", ElementPath = ".//a", Attribute = "href", UrlRequest = "__VALUE__" },
                    RootAlbumsNextPageUrl = Html("//a[@class='next']", "href")
                });
                // page1.html is never written; only its URL serves as the base for the links.
                var page = "<div class='album'><a href='a1.html'>A1</a></div><div class='album'><a href='a2.html'>A2</a></div><a class='next' href='page2.html'>next</a>";

                var result = new TrackDatasourceHtmlFromAlbums(store).ExtractTrackDataFromResponse("file://" + folder.File("page1.html"), page, false, false);

                // No label path is set, so every label comes out empty.
                Assert.Equal("One/,Two/", Titles(result));
                Assert.Equal("file://" + folder.File("page2.html"), result.GetNextPageUrl());
            }
        }

        [Fact]
        public void JsonBlobStoreThatIsNotAlbumBasedReadsThePageItself()
        {
            var store = Store("Plain", "HtmlFromJsonBlob");
            // On a store that is not album-based, an empty album config leaves the answer itself
            // read as track rows.
            store.AlbumScrapeConfig = new TrackDataAlbumScrapeConfig();

            var result = new TrackDatasourceHtmlFromJsonBlob(store).ExtractTrackDataFromResponse("http://store.example/new", TrackRow("Anna", "One", Today), false, false);

            Assert.Equal("One/", Titles(result));
        }

        [Fact]
        public void JsonAlbumsReadTheirOwnAlbumFieldsAfterASearchOfHtmlAlbums()
        {
            // The ordinary albums are JSON inside a script element, while the search albums are
            // HTML div elements.
            var store = AlbumStore("HtmlFromJsonBlob", new TrackDataAlbumScrapeConfig
            {
                RootAlbumsJsonBlob = Html("//script[@id='blob']"),
                RootAlbumsArrayPath = Json("albums"),
                AlbumBasedTrackInfoUrl = Json("tracks"),
                SearchRootAlbumsArrayPath = Html("//div[@class='album']"),
                SearchAlbumBasedTrackInfoUrl = Html(".//p")
            });
            store.HtmlScrapeConfig.Label = Json("album:label");
            var datasource = new TrackDatasourceHtmlFromJsonBlob(store);

            // The rows are HTML-encoded so they sit inside the p element as text rather than as
            // child elements.
            var searchPage = "<div class='album'><p>" + WebUtility.HtmlEncode(TrackRow("Dee", "Four", Today)) + "</p></div>";
            // With true as the last argument the Search paths apply. These albums are HTML, so the
            // album: label gives nothing and the label is empty.
            Assert.Equal("Four/", Titles(datasource.ExtractTrackDataFromResponse("http://store.example/search", searchPage, false, true)));

            var page = "<script id='blob'>{\"albums\":[{\"label\":\"Blue\",\"tracks\":\"" + TrackRow("Anna", "One", Today) + "\"}]}</script>";
            // After the search, the ordinary page still takes its label from the JSON album, which
            // gives One/Blue.
            Assert.Equal("One/Blue", Titles(datasource.ExtractTrackDataFromResponse("http://store.example/new", page, false, false)));
        }

        [Fact]
        public void AnswerThatIsNotJsonGivesNoTracksAndNoNextPage()
        {
            var store = AlbumStore("HtmlFromAlbums", new TrackDataAlbumScrapeConfig { RootAlbumsArrayPath = Json("albums"), AlbumBasedTrackInfoUrl = Json("tracks"), RootAlbumsNextPageUrl = Json("next") });

            // An HTML answer where JSON albums are expected gives an empty result with no next
            // page, not an exception.
            var result = new TrackDatasourceHtmlFromAlbums(store).ExtractTrackDataFromResponse("http://store.example/new", "<html>maintenance</html>", false, false);

            Assert.Empty(result.GetTracksFound());
            Assert.Null(result.GetNextPageUrl());
        }

        [Fact]
        public void JsonBlobPageIsSearchedThroughItsSearchPathsAndADrilldownAlbumUsesItsOwnRows()
        {
            using (var folder = new TempFolder())
            {
                File.WriteAllText(folder.File("single.html"), TrackRow("Anna", "One", Today));
                File.WriteAllText(folder.File("various.html"), $"<li><b>Bo</b><i>Two</i><u>{Today}</u><s>€0.99</s></li><li><b>Cy</b><i>Three</i><u>{Today}</u><s>€0.99</s></li>");
                var store = AlbumStore("HtmlFromJsonBlob", new TrackDataAlbumScrapeConfig
                {
                    RootAlbumsJsonBlob = Html("//script[@id='blob']"),
                    RootAlbumsArrayPath = Html("//div[@class='album']"),
                    AlbumBasedTrackInfoUrl = new TrackDataItemConfig { DataType = "html", ElementPath = ".//a", Attribute = "href", UrlRequest = "__VALUE__" },
                    RootAlbumsNextPageUrl = Html("//a[@class='next']", "href"),
                    SearchRootAlbumsJsonBlob = Html("//script[@id='found']"),
                    SearchRootAlbumsArrayPath = Json("found"),
                    SearchAlbumBasedTrackInfoUrl = Json("tracks"),
                    SearchRootAlbumsNextPageUrl = Html("//a[@class='more']", "href")
                });
                // An album whose span.kind text is various is drilled into. Its linked page is
                // read with the DrillDownScrapeConfig layout (li rows with b, i, u and s) instead
                // of the store's own rows, while single.html keeps the ordinary layout.
                store.DrillDownMatchSource = Html(".//span[@class='kind']");
                store.DrillDownMatchValue = "various";
                store.DrillDownScrapeConfig = new TrackDataScrapeConfig { TrackRows = Html("//li"), Artist = Html(".//b"), Title = Html(".//i"), ReleaseDate = Html(".//u"), Price = Html(".//s") };
                var datasource = new TrackDatasourceHtmlFromJsonBlob(store);

                var page = "<div class='album'><a href='single.html'>A</a></div><div class='album'><span class='kind'>various</span><a href='various.html'>B</a></div><a class='next' href='page2.html'>next</a>";
                var latest = datasource.ExtractTrackDataFromResponse("file://" + folder.File("page1.html"), page, false, false);
                // One comes from single.html, and Two and Three come from the drill-down page, in
                // album order.
                Assert.Equal("One/,Two/,Three/", Titles(latest));
                Assert.Equal("file://" + folder.File("page2.html"), latest.GetNextPageUrl());

                // The search page keeps its albums as JSON in the found script and links its next
                // page through a.more.
                var searchPage = "<script id='found'>{\"found\":[{\"tracks\":\"" + TrackRow("Dee", "Four", Today) + "\"}]}</script><a class='more' href='search2.html'>more</a>";
                var search = datasource.ExtractTrackDataFromResponse("file://" + folder.File("search1.html"), searchPage, false, true);
                Assert.Equal("Four/", Titles(search));
                Assert.Equal("file://" + folder.File("search2.html"), search.GetNextPageUrl());
            }
        }
    }
}
