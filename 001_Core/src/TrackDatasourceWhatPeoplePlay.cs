using System;
using System.Collections.Generic;
using APICommon.TrackDatasourceConfig;
using HtmlAgilityPack;

namespace Core
{
    /// <summary>
    /// What People Play: its listing pages are read as HTML, and each release's tracks and
    /// prices come from the release's JSON.
    /// </summary>
    public class TrackDatasourceWhatPeoplePlay : TrackDatasourceHtml
    {
        internal TrackDatasourceWhatPeoplePlay(TrackDatasourceConfig configuration)
            : base(configuration)
        {
        }

        internal override string GetAddTrackToCartURL(APICommon.Common.DLL_Track track, bool lossless)
        {
            throw new NotImplementedException();
        }

        public override TrackFetchResult ExtractTrackDataFromResponse(string sourceUrl, string oResponseData, bool ignoreGenre, bool isSearch)
        {
            throw new NotImplementedException();
        }

        protected string GetAttributeValue(HtmlNode node, string xpath, string attribute)
        {
            throw new NotImplementedException();
        }

        protected string GetHtmlNodeValue(HtmlNode node, string xpath)
        {
            throw new NotImplementedException();
        }

        protected WhatPeoplePlayReleaseData ResolveExtendedTrackData(string catNo)
        {
            throw new NotImplementedException();
        }

        protected string GetNextPageUrl(string sourceUrl, bool isSearch)
        {
            throw new NotImplementedException();
        }
    }
}
