using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace APICommon.Common
{
    /// <summary>
    /// A track as found on one or more stores, with each store's prices and page.
    /// </summary>
    [Serializable]
    public class DLL_Track
    {
        public DLL_Track()
        {
        }

        public DLL_Track(string title, string artist, string remixer, string label, string[] genres, DateTime releaseDate, string previewUrl, string coverUrl)
        {
            Title = title;
            Artist = artist;
            Remixer = remixer;
            Label = label;
            Genres = new List<string>(genres ?? new string[0]);
            ReleaseDate = releaseDate;
            PreviewURL = previewUrl;
            CoverURL = coverUrl;
        }

        /// <summary>
        /// Assigned by storage; 0 until the track is stored.
        /// </summary>
        public long Id { get; set; }

        public string Title { get; set; }

        public string Artist { get; set; }

        public string Remixer { get; set; }

        public string Label { get; set; }

        public List<string> Genres { get; set; } = new List<string>();

        public DateTime ReleaseDate { get; set; }

        public string PreviewURL { get; set; }

        public string CoverURL { get; set; }

        public int Bpm { get; set; }

        /// <summary>
        /// The local copy of the preview, once preloaded.
        /// </summary>
        public string PreloadedFile { get; set; }

        /// <summary>
        /// Set on a track that the listening history holds, where such tracks are kept.
        /// </summary>
        public bool Listened { get; set; }

        public List<DLL_TrackPrice> Prices { get; set; } = new List<DLL_TrackPrice>();

        public List<DLL_TrackSource> Sources { get; set; } = new List<DLL_TrackSource>();

        public string GetPreviewURL()
        {
            return PreviewURL;
        }

        public bool IsPreloaded()
        {
            return !string.IsNullOrEmpty(PreloadedFile) && File.Exists(PreloadedFile);
        }

        public void AddPrice(string source, PriceData priceData)
        {
            AddPrice(new DLL_TrackPrice
            {
                Source = source,
                Price = priceData.Price,
                CurrencyIndicator = priceData.CurrencyIndicator,
                CurrencyCode = priceData.CurrencyCode,
                Format = priceData.Format,
                CatNumber = priceData.CatNumber
            });
        }

        /// <summary>
        /// Replaces the price of the same store and format, else adds it.
        /// </summary>
        public void AddPrice(DLL_TrackPrice price)
        {
            var index = Prices.FindIndex(p => p.Source == price.Source && p.Format == price.Format);
            if (index >= 0)
            {
                Prices[index] = price;
            }
            else
            {
                Prices.Add(price);
            }
        }

        /// <summary>
        /// Keeps one page a store: a store already listed gets the new URL.
        /// </summary>
        public void AddSource(string source, string url)
        {
            var existing = Sources.Find(s => s.Source == source);
            if (existing != null)
            {
                existing.URL = url;
            }
            else
            {
                Sources.Add(new DLL_TrackSource { Source = source, URL = url });
            }
        }

        public string GetPricesString()
        {
            return string.Join(", ", Prices.Select(p => p.Source + " " + p.Format + " " + p.CurrencyIndicator + p.Price));
        }

        public string DumpTrackData(bool includePrices)
        {
            var dump = $"Title[{Title}] Artist[{Artist}] Label[{Label}] Genres[{string.Join(",", Genres)}] Released[{ReleaseDate:yyyy-MM-dd}] Preview[{PreviewURL}] Cover[{CoverURL}] Bpm[{Bpm}] Sources[{string.Join(", ", Sources.Select(s => s.Source + " " + s.URL))}]";
            return includePrices ? dump + " Prices[" + GetPricesString() + "]" : dump;
        }
    }
}
