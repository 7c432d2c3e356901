/*
 * Searches a media library portal and resolves single videos into stream entries. Before every
 * results page, getVideoSearchResult fetches a session id and stores it as a JSESSIONID cookie. It
 * then requests the page through getVideoSearchQueryString with an item offset and turns each
 * regex match into a VideoSearchResultItem2 whose page URL carries '&mode=play'. getVideoItem
 * takes the numeric id from that URL, loads an XML details document and reads title and
 * description. It adds one VideoInfo2 per format whose basetype appears in SupportedBaseTypes,
 * following '.meta' URLs through one more XML request. Both constructors fill SupportedBaseTypes;
 * playlists are rejected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using SolteVan.Representations;
using SolteVan.VideoSites2;

namespace SolteVan.PortalParser
{

    [Parser(Name = "ZDF")]
    public class ZDFParser : VideoSiteParserBase2
    {
        /// <summary>
        /// Exact basetype strings accepted by getVideoItem; a format whose basetype attribute
        /// differs in any character, case included, is skipped.
        /// </summary>
        private List<string> SupportedBaseTypes { get; set; }

        /// <summary>
        /// Builds a fresh list on each call, so every instance owns its own copy.
        /// </summary>
        private List<string> GetSupportedBaseTypes()
        {
            List<string> baseTypes = new List<string>();
            // Order here does not matter: getVideoItem only tests membership, and formats are
            // added in the order the XML lists them.
            baseTypes.Add("h264_aac_mp4_rtmp_zdfmeta_http");
            baseTypes.Add("h264_aac_mp4_http_na_na");
            baseTypes.Add("h264_aac_3gp_http_na_na");
            
            return baseTypes;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZDFParser"/> class.
        /// </summary>
        public ZDFParser()
        {
            // Set in both constructors because getVideoItem reads the list without a null check.
            SupportedBaseTypes = GetSupportedBaseTypes();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZDFParser"/> class.
        /// </summary>
        /// <param name="parserInfo">The parser info.</param>
        public ZDFParser(ParserInformation2 parserInfo)
            : base(parserInfo)
        {
            SupportedBaseTypes = GetSupportedBaseTypes();
        }

        #region VideoSearch specified methods

        /// <summary>
        /// Gets the video search regex pattern.
        /// </summary>
        /// <returns></returns>
        protected override string[] getVideoSearchRegexPattern()
        {
            List<string> patternCollection = new List<string>();
            // One list entry: a linked thumbnail, then a first paragraph link whose text must not
            // begin with 'Thema', which the negative lookahead rejects. Next comes the bold title
            // link, whose text is cut at the first '<br />', and a third link whose text after its
            // first comma becomes the duration, for example 'Video, 05:30' giving '05:30'.
            patternCollection.Add(@"<li[^>]*>\s*<div[^>]*>\s*<a\s*href=""(?<VideoPageUrl>[^""]*)"">\s*<img\s*src=""(?<ThumbnailUrl>[^""]*)""[^>]*>\s*</a>\s*</div>\s*<div[^>]*>\s*<p[^>]*>\s*<a[^>]*>(?!Thema)[^<]*</a>\s*</p>\s*<p[^>]*>\s*<b[^>]*>\s*<a[^>]*>(?<Title>[^<]*)<br\s/>[^<]*</a>\s*</b>\s*</p>\s*<p[^>]*>\s*<a[^>]*>\s*[^,]*,\s*(?<Duration>[^<]*)</a>\s*</p>\s*</div>\s*</li>");
            return patternCollection.ToArray();
        }

        #endregion

        #region PlaylistSearch specified methods

        /// <summary>
        /// Gets the playlist search regex pattern.
        /// </summary>
        /// <returns></returns>
        protected override string[] getPlaylistSearchRegexPattern()
        {
            // No playlist patterns; playlist search throws before any pattern would be used.
            return new string[] { };
        }

        #endregion

        #region QueryString creation

        /// <summary>
        /// Gets the video search query string.
        /// </summary>
        /// <param name="searchTerm">The search term.</param>
        /// <param name="pageNumberOrOffset">The page number or offset.</param>
        /// <param name="results">The results.</param>
        /// <param name="SearchHDOnly">if set to <c>true</c> [search HD only].</param>
        /// <returns></returns>
        protected override QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly)
        {
            QueryString queryString = new QueryString();
            // pageNumberOrOffset is sent as an item offset, not a page number; results and
            // SearchHDOnly are not part of the request.
            queryString.Address = string.Format("{0}/ZDFmediathek/suche", ParserInformation.BaseAddress);
            // The search term is inserted URL encoded, so characters such as '&' or spaces stay
            // part of the term. flash=off requests the plain HTML result list that the
            // search pattern is written for.
            queryString.Data = string.Format("sucheText={0}&offset={1}&flash=off", Uri.EscapeDataString(searchTerm), pageNumberOrOffset);
            return queryString;
        }

        /// <summary>
        /// Gets the playlist search query string.
        /// </summary>
        /// <param name="searchTerm">The search term.</param>
        /// <param name="pageNumberOrOffset">The page number or offset.</param>
        /// <param name="results">The results.</param>
        /// <returns></returns>
        protected override QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results)
        {
            // Playlist search is not offered by this parser.
            throw new PlaylistNotSupportException();
        }

        #endregion

        #region Major Methods

        /// <summary>
        /// Gets the video item.
        /// </summary>
        /// <param name="searchResult">The search result.</param>
        /// <returns></returns>
        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult)
        {
            VideoItemResult2 result = new VideoItemResult2();
            result.SearchResultItem = searchResult;
            result.ParserName = ParserInformation.ParserName;
            try
            {
                // IsCheckMode lets a deactivated portal still be queried.
                if (!ParserInformation.Active && !IsCheckMode)
                {
                    throw new PortalDeactivatedException();
                }

                VideoItem2 video = new VideoItem2();
                video.VideoPageUrl = searchResult.VideoPageURL;
                video.Protocols = ParserInformation.Protocols;
                // Attached before any request so that later failures return the partly filled item
                // alongside the error.
                result.VideoItem = video;

                // The thumbnail comes from the search hit; nothing below looks for one on the
                // video page.
                video.ThumbnailUrl = searchResult.ThumbnailUrl;

                // The page body is only tested for being non-empty; all data comes from the XML
                // service below, keyed by the id in the page URL.
                string htmlPageContent = MakeRequestAndGetResponseText(searchResult.VideoPageURL, null, "Get", "text/html", ParserInformation.Encoding);
                if (!string.IsNullOrEmpty(htmlPageContent))
                {
                    //Get videoid from videourl
                    Match videoIdMatch = Regex.Match(video.VideoPageUrl, @"/(?<VideoID>[\d]{1,})/");
                    if (videoIdMatch.Success)
                    {
                        string videoId = videoIdMatch.Groups["VideoID"].Value;
                        //get the xmldatafile
                        QueryString qs = new QueryString();
                        qs.Address = string.Format("{0}/ZDFmediathek/xmlservice/web/beitragsDetails", ParserInformation.BaseAddress);
                        // ak=web is sent unchanged for every video; only id varies.
                        qs.Data = string.Format("id={0}&ak=web", videoId);
                        string xmlResponse = MakeRequestAndGetResponseText(qs, "Get", "text/xml", ParserInformation.Encoding);
                        XmlDocument xmlDoc = new XmlDocument();
                        // LoadXml throws on an empty or malformed response; the catch below turns
                        // that into UnknownError and keeps the exception.
                        xmlDoc.LoadXml(xmlResponse);
                        // Paths are relative to the document element, so video must be its direct
                        // child, and information and formitaeten direct children of video.
                        XmlNode xVideo = xmlDoc.DocumentElement.SelectSingleNode("./video");
                        if (xVideo != null)
                        {
                            XmlNode xInfo = xVideo.SelectSingleNode("./information");
                            if (xInfo != null)
                            {
                                XmlNode xTitle = xInfo.SelectSingleNode("./title");
                                if (xTitle != null)
                                {
                                    video.Title = prepareString(xTitle.InnerText);
                                }
                                // 'detail' without './' selects the same direct child as
                                // './detail'.
                                XmlNode xDescription = xInfo.SelectSingleNode("detail");
                                if (xDescription != null)
                                {
                                    video.Description = prepareString(xDescription.InnerText);
                                }
                            }
                            else
                            {
                                // Missing information marks the result as an error but still lets
                                // the formats be read, so a result can carry videos and
                                // UnknownError together.
                                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                            }
                            
                            XmlNode xFormats = xVideo.SelectSingleNode("./formitaeten");
                            if (xFormats != null)
                            {
                                // Child nodes are visited in document order, so Videos keeps the
                                // order in which the service lists its formats.
                                foreach (XmlNode xFormat in xFormats)
                                {
                                    if (xFormat.Attributes["basetype"] != null)
                                    {
                                        string baseType = xFormat.Attributes["basetype"].Value;
                                        // Only basetypes in SupportedBaseTypes produce an entry;
                                        // others are passed over without an error, which can leave
                                        // Videos empty.
                                        if (SupportedBaseTypes.Contains(baseType))
                                        {
                                            VideoInfo2 info = new VideoInfo2();
                                            XmlNode xHeight = xFormat.SelectSingleNode("./height");
                                            XmlNode xWidth = xFormat.SelectSingleNode("./width");
                                            // Resolution is set only when both elements exist and
                                            // both parse as integers, for example width 640 and
                                            // height 360 giving Resolution2(640, 360); otherwise
                                            // it stays unset.
                                            if (xHeight != null && xWidth != null)
                                            {
                                                int width = 0;
                                                int height = 0;
                                                
                                                bool widthSuccess = int.TryParse(xWidth.InnerText, out width);
                                                bool heightSuccess = int.TryParse(xHeight.InnerText, out height);
                                                if (heightSuccess)
                                                {
                                                    if (widthSuccess)
                                                    {
                                                        info.Resolution = new Resolution2(width, height);
                                                    }
                                                }
                                            }

                                            XmlNode xUrl = xFormat.SelectSingleNode("./url");
                                            if (xUrl != null)
                                            {
                                                string formatUrl = xUrl.InnerText;
                                                if (!string.IsNullOrEmpty(formatUrl))
                                                {
                                                    // A '.meta' URL names a further XML file; the stream
                                                    // address is read from its default-stream-url
                                                    // element.
                                                    if (formatUrl.EndsWith(".meta"))
                                                    {
                                                        string xmlMetafileContent = MakeRequestAndGetResponseText(formatUrl, null, "Get", "text/xml", ParserInformation.Encoding);
                                                        if (!string.IsNullOrEmpty(xmlMetafileContent))
                                                        {
                                                            // Only the first default-stream-url in the meta file
                                                            // is used.
                                                            Match videourlMatch = Regex.Match(xmlMetafileContent, @"<default-stream-url>(?<VideoUrl>[^<]*)</default-stream-url>");
                                                            if (videourlMatch.Success)
                                                            {
                                                                string videoUrl = videourlMatch.Groups["VideoUrl"].Value;
                                                                info.Url = videoUrl;
                                                                // The '.mp4' test looks anywhere in the URL, not
                                                                // just at its end.
                                                                if (videoUrl.Contains(".mp4"))
                                                                {
                                                                    //.flv must be set even if there is a .mp4 because the file extension is used for the save dialogbox. 
                                                                    info.Extension = ".flv";
                                                                }
                                                                else
                                                                {
                                                                    info.Extension = Path.GetExtension(info.Url);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Any other URL is taken as the stream address
                                                        // itself.
                                                        info.Url = formatUrl;
                                                        // Only the extension, for example ".mp4" for ".../clip.mp4".
                                                        string extension = Path.GetExtension(info.Url);
                                                        // Path.GetExtension gives an empty string when the
                                                        // last URL segment has no dot, which falls to the
                                                        // else branch and leaves Extension empty.
                                                        if (extension.Contains(".mp4"))
                                                        {
                                                            //.flv must be set even if there is a .mp4 because the file extension is used for the save dialogbox. 
                                                            info.Extension = ".flv";
                                                        }
                                                        else
                                                        {
                                                            info.Extension = Path.GetExtension(info.Url);
                                                        }
                                                    }
                                                }
                                            }
                                            // One entry is added per supported format, whether or
                                            // not Url or Resolution could be filled.
                                            video.Videos.Add(info);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The XML holds no video element under its root.
                            result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                        }
                    }
                    else
                    {
                        // The page URL holds no slash-enclosed number, so no details request is
                        // made.
                        result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                    }
                }
                else
                {
                    // An empty page response stops extraction before the id is looked up.
                    result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                }
            }
            catch (Exception ex)
            {
                result.Exception = ex;
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }

            // VideoItem is null only when something threw before it was assigned, such as the
            // deactivation check.
            if (result.VideoItem == null)
            {
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }
            else
            {
                // Any UnknownError set above is kept; a result still equal to Count becomes
                // ContentFound.
                if (result.ExtractionResult == VideoItemExtractionResult2.Count)
                {
                    result.ExtractionResult = VideoItemExtractionResult2.ContentFound;
                }
            }

            return result;
        }

        /// <summary>
        /// Searches the videos.
        /// </summary>
        /// <param name="searchTerm"></param>
        /// <param name="wantedResultCount"></param>
        /// <param name="SearchHDOnly"></param>
        /// <returns></returns>
        public override VideoSearchResult2 getVideoSearchResult(string searchTerm, int wantedResultCount, bool SearchHDOnly)
        {
            VideoSearchResult2 searchResult = new VideoSearchResult2();
            searchResult.SearchTerm = searchTerm;
            searchResult.SearchHQOnly = SearchHDOnly;
            DateTime startTime = DateTime.Now;

            try
            {
                if (!ParserInformation.Active && !IsCheckMode)
                {
                    throw new PortalDeactivatedException();
                }
                if (!ParserInformation.CanSearch && !IsCheckMode)
                {
                    throw new PortalNotSearchableException();
                }
                // Thrown inside the try, so a non-positive count comes back in
                // searchResult.Exception and triggers the error event.
                if (wantedResultCount <= 0)
                {
                    throw new Exception("The amount of results must be greater than 0.");
                }

                // An item offset, for example 0, then 10 after a first page of 10 hits.
                int offset = 0;
                int remainingResultCount = wantedResultCount;
                string responsetext;

                //Do this till wanted resultcount is reached
                int forEachCount;
                int addedCount;
                // Patterns are built once and reused for every page.
                string[] patternCollection = getVideoSearchRegexPattern();
                OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2());
                do
                {
                    // Both counters restart for every page, so remainingResultCount drops only by
                    // items added from this page.
                    addedCount = 0;
                    forEachCount = 0;

                    /*  Befor videos can be requested a session id is need. 
                     *  The id is needed as a cookie. Normally this cookie
                     *  is requested automaticly after first visit on zdf.de
                     *  but that's not true if this videoparser is used.
                     *  So a request is send neccesary to retrieve the session id.
                     * 
                     *  The cookie is set an added to the cookie container for this parsers
                     *  requests so that the following request for a video site is
                     *  successfull.
                     * 
                     *  This should work a long as I'm in the search pages.
                     */
                    string sessionIdResponse = MakeRequestAndGetResponseText("http://www.zdf.de/ZDFmediathek/survey/Session", null, "Get", "\ttext/xml", ParserInformation.Encoding);
                    // The session request is repeated before every results page; if the response
                    // lacks a session element, no cookie is added and the results page is
                    // requested anyway.
                    if (!string.IsNullOrEmpty(sessionIdResponse))
                    {
                        Match sessionIdMatch = Regex.Match(sessionIdResponse, @"<session>(?<SessionID>[^<]*)</session>");
                        if (sessionIdMatch.Success)
                        {
                            Cookie cookie = new Cookie();
                            cookie.Name = "JSESSIONID";
                            cookie.Value = sessionIdMatch.Groups["SessionID"].Value;
                            cookie.Domain = "zdf.de";
                            // Path '/' lets the cookie accompany every request path on its domain.
                            cookie.Path = "/";
                            Cookies.Add(cookie);
                        }
                    }
                    
                    QueryString queryString = getVideoSearchQueryString(searchTerm, offset, wantedResultCount, SearchHDOnly);

                    responsetext = MakeRequestAndGetResponseText(queryString, "Get", "text/html", ParserInformation.Encoding);
                    foreach (string pattern in patternCollection)
                    {
                        MatchCollection videoListItemMatches = Regex.Matches(responsetext, pattern);
                        // forEachCount keeps the count of the last pattern; with the single
                        // pattern here it is this page's number of hits.
                        forEachCount = videoListItemMatches.Count;

                        if (forEachCount != 0)
                        {
                            for (int videoListItemMatchesIndex = 0; videoListItemMatchesIndex < videoListItemMatches.Count; videoListItemMatchesIndex++)
                            {
                                searchResult.Duration = DateTime.Now - startTime;

                                // Checked before each new item, so the method returns here only
                                // when another match is still waiting after the target is met;
                                // otherwise it ends through remainingResultCount.
                                if (searchResult.Videos.Count == wantedResultCount)
                                {
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(searchResult));
                                    return searchResult;
                                }

                                ParserVideoSearchProgressEventArgs2 searchProgress = new ParserVideoSearchProgressEventArgs2(searchResult.Videos.Count);
                                OnVideoSearchProgress(searchProgress);
                                // Clearing the flag keeps the next search on this parser from
                                // stopping immediately.
                                if (CancelVideoSearch || searchProgress.Cancel)
                                {
                                    CancelVideoSearch = false;
                                    OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(searchResult));
                                    return searchResult;
                                }

                                VideoSearchResultItem2 searchResultItem = new VideoSearchResultItem2();
                                searchResultItem.ParserName = ParserInformation.ParserName;
                                searchResultItem.Publisher = prepareString(videoListItemMatches[videoListItemMatchesIndex].Groups["ShowName"].Value);
                                // The duration stays the text captured from the list entry, not a
                                // parsed time span.
                                searchResultItem.Duration = videoListItemMatches[videoListItemMatchesIndex].Groups["Duration"].Value;
                                // The thumbnail URL is stored as captured, with no BaseAddress
                                // prefix.
                                searchResultItem.ThumbnailUrl = videoListItemMatches[videoListItemMatchesIndex].Groups["ThumbnailUrl"].Value;
                                searchResultItem.Title = prepareString(videoListItemMatches[videoListItemMatchesIndex].Groups["Title"].Value);
                                // The captured href is appended to BaseAddress, and '&mode=play'
                                // reads as an extra query parameter only when the href already
                                // carries a '?'. The result must still contain a slash-enclosed
                                // number for getVideoItem to find the id.
                                searchResultItem.VideoPageURL = string.Format("{0}{1}&mode=play", ParserInformation.BaseAddress, videoListItemMatches[videoListItemMatchesIndex].Groups["VideoPageUrl"].Value);

                                // An item equal to one already collected, by
                                // VideoSearchResultItem2's own equality, ends the search
                                // successfully with the items gathered so far.
                                if (searchResult.Videos.Contains(searchResultItem))
                                {
                                    searchResult.Duration = DateTime.Now - startTime;
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(searchResult));
                                    return searchResult;
                                }

                                BeforeParserVideoSearchItemAddedEventArgs2 beforeAdd = new BeforeParserVideoSearchItemAddedEventArgs2(searchResultItem, searchResult.Videos.Count);
                                OnBeforeVideoSearchItemAdded(beforeAdd);
                                // A handler can veto the item; vetoed items neither enter Videos
                                // nor lower remainingResultCount.
                                if (!beforeAdd.Cancel)
                                {
                                    searchResult.Videos.Add(searchResultItem);
                                    OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(searchResultItem));
                                    addedCount++;
                                }

                                responsetext.Replace(videoListItemMatches[videoListItemMatchesIndex].Value, string.Empty);
                            }

                            remainingResultCount -= addedCount;
                            // The offset advances by every hit on the page, vetoed ones included.
                            // With 10 wanted and 10 hits all added, remaining reaches 0 and the
                            // loop stops without a second request.
                            offset += forEachCount;
                        }
                    }

                    // A page without hits ends the search with whatever was collected and no
                    // error.
                    if (forEachCount == 0)
                    { // Lieferte wohl eine fehlerhafte Antwort
                        remainingResultCount = 0;
                    }

                }
                while (remainingResultCount > 0);
            }
            catch (Exception ex)
            {
                // Errors are stored, not thrown; only this path raises the error event below.
                searchResult.Exception = ex;
            }
            searchResult.Duration = DateTime.Now - startTime;
            //check if an error accoured
            if (searchResult.Exception == null)
            {
                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(searchResult));
            }
            else
            {
                OnVideoSearchError(new ParserVideoSearchErrorEventArgs2(searchResult.Exception));
            }
            return searchResult;
        }

        /// <summary>
        /// Gets the playlist search result.
        /// </summary>
        /// <param name="searchTerm">The search term.</param>
        /// <param name="resultCount">The result count.</param>
        /// <returns></returns>
        public override PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount)
        {
            // Deactivation is reported first; otherwise playlist search always throws.
            if (!ParserInformation.Active && !IsCheckMode)
            {
                throw new PortalDeactivatedException();
            }
            else
            {
                throw new PlaylistNotSupportException();
            }
        }

        /// <summary>
        /// Gets the playlist.
        /// </summary>
        /// <param name="playlistUrl">The playlist URL.</param>
        /// <returns></returns>
        public override PlaylistResult2 getPlaylist(string playlistUrl)
        {
            // Playlist URLs cannot be resolved by this parser; only the exception type depends on
            // the Active flag.
            if (!ParserInformation.Active && !IsCheckMode)
            {
                throw new PortalDeactivatedException();
            }
            else
            {
                throw new PlaylistNotSupportException();
            }
        }

        /// <summary>
        /// Determines whether [is playlist query string] [the specified URL].
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>
        ///   <c>true</c> if [is playlist query string] [the specified URL]; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsPlaylistQueryString(string url)
        {
            // No URL is treated as a playlist.
            return false;
        }

        /// <summary>
        /// Determines whether [is video query string] [the specified query string].
        /// </summary>
        /// <param name="queryString">The query string.</param>
        /// <returns>
        ///   <c>true</c> if [is video query string] [the specified query string]; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsVideoQueryString(string queryString)
        {
            try
            {
                Uri uri = new Uri(queryString);
                // Accepts an absolute URL on a host listed in Addresses whose text contains
                // '/video/', digits and a slash, for example '/video/123/'. The digit run may be
                // empty, so '/video//' also passes, though getVideoItem needs at least one digit
                // to find an id.
                if (ParserInformation.Addresses.Contains(uri.Host) && Regex.IsMatch(queryString, @"/video/[\d]*/"))
                {
                    return true;
                }
                else
                    return false;
            }
            catch (Exception)
            {
                // Relative or malformed strings make the Uri constructor throw and are answered
                // with false.
                return false;
            }
        }

        #endregion
    }
}
