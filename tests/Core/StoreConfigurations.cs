/*
 * Builds the configuration objects that tests pass to stores. Html and Json wrap an element path
 * with its data type. HtmlRows combines Html items whose XPaths match the markup TrackRow writes.
 * Store is a base configuration with fixed date format, currency and limits, and HouseAndTechno
 * extends it with two genres and a base URL.
 */
using System.Collections.Generic;
using APICommon.Common;
using APICommon.TrackDatasourceConfig;

namespace Tests.Core
{
    /// <summary>
    /// Store configurations for the tests' input pages.
    /// </summary>
    internal static class StoreConfigurations
    {
        /// <summary>
        /// attribute names the attribute to read from the matched element; it stays null when not
        /// given.
        /// </summary>
        public static TrackDataItemConfig Html(string path, string attribute = null)
        {
            return new TrackDataItemConfig { DataType = "html", ElementPath = path, Attribute = attribute };
        }

        public static TrackDataItemConfig Json(string path)
        {
            return new TrackDataItemConfig { DataType = "json", ElementPath = path };
        }

        /// <summary>
        /// A track row: a div of class track holding spans of class artist, title, date, price
        /// and genre, and a link.
        /// </summary>
        public static TrackDataScrapeConfig HtmlRows(string rowsPath = "//div[@class='track']")
        {
            // The per-field paths begin with ".//" so XPath searches within each matched row.
            // NextPageUrl begins with "//" and so searches the whole page.
            return new TrackDataScrapeConfig
            {
                TrackRows = Html(rowsPath),
                Artist = Html(".//span[@class='artist']"),
                Title = Html(".//span[@class='title']"),
                ReleaseDate = Html(".//span[@class='date']"),
                Price = Html(".//span[@class='price']"),
                Genre = Html(".//span[@class='genre']"),
                Link = Html(".//a", "href"),
                Preview = Html(".//audio", "src"),
                NextPageUrl = Html("//a[@class='next']", "href")
            };
        }

        /// <summary>
        /// The genre is always House and the link is /t/ followed by the title. The audio element
        /// is added only when a preview is given. Arguments are inserted as they are, so any markup
        /// in them becomes part of the row.
        /// </summary>
        public static string TrackRow(string artist, string title, string date, string price = "€1.49", string preview = null)
        {
            return $"<div class='track'><span class='artist'>{artist}</span><span class='title'>{title}</span><span class='date'>{date}</span><span class='price'>{price}</span><span class='genre'>House</span><a href='/t/{title}'>more</a>{(preview == null ? "" : $"<audio src='{preview}'></audio>")}</div>";
        }

        public static TrackDatasourceConfig Store(string name, string type)
        {
            // The name fills both Name and Label. Dates are read as yyyy-MM-dd, prices are fixed
            // to EUR and search fetches at most 3 pages.
            return new TrackDatasourceConfig
            {
                Name = name,
                Label = name,
                DatasourceType = type,
                DateFormat = "yyyy-MM-dd",
                FixedCurrencyCode = "EUR",
                CanSearch = true,
                CanRecheckPrices = true,
                CanGetLatest = true,
                MaxSearchPagesToFetch = 3,
                AvailableGenres = new Dictionary<string, string>(),
                HtmlScrapeConfig = HtmlRows()
            };
        }

        /// <summary>
        /// A store named Pages whose House and Techno genres fill __GenreString__ of the URL.
        /// </summary>
        public static TrackDatasourceConfig HouseAndTechno(string baseUrl)
        {
            var store = Store("Pages", "Html");
            // The keys are the genre names and the values are the lowercase strings used in URLs.
            store.AvailableGenres = new Dictionary<string, string> { { "House", "house" }, { "Techno", "techno" } };
            store.BaseDatasourceURLs = new List<string> { baseUrl };
            return store;
        }
    }
}
