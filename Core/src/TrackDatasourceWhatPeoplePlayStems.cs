using System;
using System.Collections.Generic;
using System.Globalization;
using APICommon.Common;
using APICommon.TrackDatasourceConfig;
using HtmlAgilityPack;

namespace Core
{
    public class TrackDatasourceWhatPeoplePlayStems : TrackDatasourceWhatPeoplePlay
    {
        internal TrackDatasourceWhatPeoplePlayStems(
            TrackDatasourceConfig config)
            : base(config)
        { }

        /// <summary>
        /// Picks this source's stem-lossless price for lossless carts and any other format of this
        /// source for lossy ones; the last matching price wins. Returns null when none matches or
        /// it has no catalogue number.
        /// </summary>
        internal override string GetAddTrackToCartURL(DLL_Track track, bool lossless)
        {
            // Stems handling, we need to look for stem tracks, not standard tracks..
            DLL_TrackPrice requiredPrice = null;
            foreach (var p in track.Prices)
            {
                if (p.Source.Equals(Name))
                {
                    if ((p.Format.Equals("stem-lossless") & lossless) ||
                        ((!p.Format.Equals("stem-lossless")) && (!lossless)))
                    {
                        requiredPrice = p;
                    }
                }
            }

            if (requiredPrice != null && !string.IsNullOrEmpty(requiredPrice.CatNumber))
            {
                var url = AddToCartURL.Replace("__CATNO__", requiredPrice.CatNumber);
                url = ReplaceFormatToken(url, lossless);
                return AddAffiliateTag(url);
            }

            return null;
        }

        public override TrackFetchResult ExtractTrackDataFromResponse(
            string sourceUrl, string oResponseData, bool ignoreGenre, bool isSearch)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(oResponseData);
            LogWriter.Debug("HTML loaded");

            var tracks = new List<DLL_Track>();

            var olderTrackFound = false;
            var noOfRawTracks = 0;

            //Step 1: Create a html node collection of all release information
            
            //Step 2: Define the node list to be used in the for each loop
            //we're looking here for a title - which in the search case will appear as one of 2 classes.
            //therefore we need both.
            var relList = doc.DocumentNode.SelectNodes(
                ".//div[@class='listItem ' or @class='listItem listItem_bgCol']");

            // there are two types of release track records on a search - one has a colored BG..
            if (relList != null)
            {
                foreach (var releaseInformation in relList)
                {
                    if (BackgroundJobManager.StopIsPending()) break;

                    //Step 3: Get the the track link

                    string linkUrl = GetAttributeValue(releaseInformation, "./div[@class='col_2']/div/p/a", "href");
                    if (linkUrl != null)
                    {
                        // The link is site-relative, so the domain is prefixed; a missing link
                        // stays null.
                        linkUrl = BaseDatasourceDomain + linkUrl;
                    }

                    //Step 6: Label
                    //String selection statement according to type of page!
                    var label = GetHtmlNodeValue(releaseInformation,
                        "./div[@class='col_1']/div[@class='col_1_topDiv']/div[@class='text']/a[3]");

                    //Step 7: Get the genres
                    var genres = new List<string>();

                    //make sure we have all the genres 
                    var rawGenre = GetHtmlNodeValue(releaseInformation,
                        "./div[@class='headline']/div[@class='headline_3']");

                    // A missing genre becomes "Unspecified"; searches keep every genre while other
                    // fetches keep only active ones.
                    foreach (var raw in (rawGenre ?? ApplicationLogic.EmptyGenreLabel).Split(new[] { ',' }))
                    {
                        if ((isSearch) || (ActiveGenres.Contains(raw)))
                        {
                            genres.Add(raw);
                        }
                    }

                    if (genres.Count == 0)
                    {
                        // we skip the rest of this due to a mismatch in genres
                        noOfRawTracks++;
                        continue;
                    }

                    //Step 8: Get the RDate into a Date Object format

                    DateTime rdate;
                    var releaseDate = GetHtmlNodeValue(releaseInformation, "./div[@class='headline']/div[@class='headline_1']");

                    if (releaseDate != null)
                    {
                        //the raw_date will contain the time as well, so we have to strip it as we don't need it over here
                        releaseDate = releaseDate.Substring(0, 10);
                        var dateFormat = Utils.GetFormatFromDateString(releaseDate, "-") ?? "dd-MM-yyyy";

                        try
                        {
                            rdate = DateTime.ParseExact(releaseDate, dateFormat, DateTimeFormatInfo.InvariantInfo);
                            LogWriter.Debug("RDate[" + rdate + "]");
                        }
                        catch (Exception)
                        {
                            LogWriter.Warn("[" + Name + "] Failed parsing release date from [" + releaseDate +
                                                "] using format [" + dateFormat + "], Jumping to next");
                            continue;
                        }
                    }
                    else
                    {
                        LogWriter.Debug("Jumping to next");
                        // We'll go to the next track
                        continue;
                    }

                    // check that the rdate is not older then the configured track release start offset date..
                    // we will also stop anything that is too far
                    if (!isSearch && rdate.Date < TrackReleaseDateStartThreshold.Date)
                    {
                        olderTrackFound = true;
                        LogWriter.Debug("Older track found, stopping fetch TrackRDate["
                            + rdate.Date + "] FromDate[" + TrackReleaseDateStartThreshold.Date + "]");
                        break;
                    }

                    //Step 9: Get the about the cover

                    LogWriter.Debug("Extracting CoverURL");

                    var coverUrl = GetAttributeValue(releaseInformation, "./div[@class='col_1']/div[@class='col_1_topDiv']/div[@class='img']/a/img", "src");

                    if (coverUrl != null)
                    {
                        // Swaps the medium image path for the large one before making it absolute.
                        coverUrl = BaseDatasourceDomain + coverUrl.Replace("/medium/", "/large/");
                    }

                    LogWriter.Debug("CoverURL[" + coverUrl + "]");

                    //Step 10: Add a new Track Container and add it to our track container list which is also a return so it will appear in the frontend    
                    // the catalogue number sits in a different attribute on search pages
                    var catNoAttribute = "href";
                    var catNoPrefix = "javascript:playRelease(";
                    var catNoSuffix = ");";
                    if (isSearch)
                    {
                        catNoAttribute = "onclick";
                        catNoPrefix = "playRelease('";
                        catNoSuffix = "');";
                    }

                    var catNoString = GetAttributeValue(releaseInformation, "./div[@class='foot']/div[@class='playaddalltoplayer']/a[1]", catNoAttribute);
                    // A missing anchor or attribute gives null here, which the number check skips.
                    catNoString = catNoString?.Replace(catNoPrefix, "").Replace(catNoSuffix, "");

                    if (!StringHelper.StringIsNumber(catNoString))
                    {
                        LogWriter.Warn("Failed to extract catalogue number");
                        continue;
                    }

                    // get the extended track data from WPP
                    var releaseData = ResolveExtendedTrackData(catNoString);
                    if (releaseData == null)
                    { continue; }
                    
                    foreach (var data in releaseData.releaselist)
                    {
                        var trackArtist = data.name.Trim();
                        var title = data.title.Replace("(plus STEM)","").Trim();
                        var bpm = data.bpm;

                        // wpp has the path to the mp3 in "path"
                        var previewUrl = (BaseDatasourceDomain + data.path + "_000.00_000.45.mp3").Replace("/tracks/", "/trax/");
                        LogWriter.Debug("PreviewURL[" + previewUrl + "]");

                        var prices = new List<PriceData>();
                        // Prices are read as euros by prefixing the euro sign to the raw value.
                        var price = ConvertRawPriceToCurrency("€" + data.price);

                        if (price != null)
                        {
                            // WPP provides the same lossy price but adds the oggprice for lossless info
                            // we will reprice and add a fake id to make sure this is seen as a separate entry..                                                
                            var priceData =
                                new PriceData(price.Price, price.CurrencyIndicator,
                                    price.CurrencyCode, "stem-lossy", data.track_id);
                            prices.Add(priceData);
                            // The lossless entry is the lossy price with the lossless weighting
                            // added, and its id is prefixed with "w" so it is kept as a separate
                            // price.
                            priceData = new PriceData(AddLosslessWeighting(price.Price, price.CurrencyCode),
                                price.CurrencyIndicator, price.CurrencyCode, "stem-lossless", "w" + data.track_id);
                            prices.Add(priceData);
                        }
                        
                        // Counted before the data check, so tracks rejected for insufficient data
                        // still keep paging going.
                        noOfRawTracks++;

                        // Step 11: Done initialising..clean up all track releated-data by removing
                        // all unwanted characters using Track Comparison Manager and add them to the
                        // return list
                        var track = TrackComparisonManager.TransformRawTrackToStandardFormat(
                            new DLL_Track(title, trackArtist, "", label, genres.ToArray(), rdate, previewUrl, coverUrl));
                        
                        // add a price for each..
                        foreach (var p in prices)
                        { track.AddPrice(Name, p); }
                        track.AddSource(Name, linkUrl);
                        track.Bpm = bpm;

                        if (IsEnoughTrackData(track))
                        {
                            tracks.Add(track);
                            LogWriter.Debug("EXTRACTED " + track.DumpTrackData(true));
                        }
                        else
                        {
                            LogWriter.Warn(
                                $"Insufficient extracted track data, Name[{Name}] SourceURL[{sourceUrl}] EXTRACTED: {track.DumpTrackData(true)}");
                        }
                    }
                }
            }
            else
            {
                LogWriter.Debug("Missing Info Cells or basic track data");
            }

            string nextPageUrl = null;
            LogWriter.Debug("More pages? OlderTrackFound[" + olderTrackFound + "] noOfRawTracks[" + noOfRawTracks + "]");

            // Another page is requested only when no older release was seen and this page yielded
            // at least one raw track; an empty page ends paging.
            if (!olderTrackFound && noOfRawTracks > 0)
            {
                nextPageUrl = GetNextPageUrl(sourceUrl, isSearch);
            }

            return new TrackFetchResult(tracks, nextPageUrl, noOfRawTracks);
        }
    }
}
