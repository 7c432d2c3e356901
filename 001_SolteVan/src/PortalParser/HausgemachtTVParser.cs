/*
 * Scrapes a video portal for search hits and per-video details using regular expressions over
 * fetched HTML and XML. getVideoSearchResult requests result pages through
 * getVideoSearchQueryString and matches each page with the pattern from
 * getVideoSearchRegexPattern. Each match becomes a VideoSearchResultItem2, so the group names in
 * that pattern must line up with the keys the search loop reads. getVideoItem later takes one such
 * item and reads title, publisher, views and description from its page. It then follows the page's
 * playlist_file variable to an XML file that supplies the thumbnail and the video URL. Playlist
 * searches and playlist URLs are rejected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using SolteVan.VideoSites2;
using SolteVan.Representations;

namespace SolteVan.PortalParser
{
    [Parser(Name = "HausgemachtTV")]
    class HausgemachtTVParser:VideoSiteParserBase2
    {
        /// <summary>
        /// Captures the text of the td with class hdl, whatever its height attribute holds; the
        /// first such cell on the page becomes the title.
        /// </summary>
        private const string videoItemTitlePattern = @"<td\s*height=""[^""]*""\s*class=""hdl"">(?<Title>[^<]*)</td>";
        /// <summary>
        /// Matches the first td whose content starts with a link and takes the link text as the
        /// publisher, so any earlier linked cell would be picked instead.
        /// </summary>
        private const string videoItemPublisherPattern = @"<td[^>]*>[^<]*<a[^>]*>(?<Publisher>[^<]*)</a>\s*</td>";
        /// <summary>
        /// Takes only the first whitespace-free run of the span text, so a cell reading '1234
        /// views' yields '1234'; the trailing &lt;/tr&gt;&lt;tr&gt; ties the match to the end of a
        /// table row.
        /// </summary>
        private const string videoItemViewCountPattern = @"</div>\s*</td>\s*<td[^>]*>\s*<span[^>]*>(?<ViewCount>[^\s]*)[^<]*</span>\s*</td>\s*</tr>\s*<tr>";
        /// <summary>
        /// Reads the JavaScript assignment playlist_file = "..."; getVideoItem URL-decodes the
        /// captured value and joins it to BaseAddress.
        /// </summary>
        private const string videoItemMetaXmlFileUrlPattern = @"var\s*playlist_file\s*=\s*""(?<XmlFileUrl>[^""]*)"";";
        /// <summary>
        /// The optional (\.\.) swallows a leading '..', so
        /// '&lt;image&gt;../thumbs/a.jpg&lt;/image&gt;' captures '/thumbs/a.jpg', which
        /// getVideoItem appends directly to BaseAddress.
        /// </summary>
        private const string videoItemThumbnailUrlFromMetaPattern = @"<image>(\.\.)?(?<ThumbnailUrl>[^<]*)</image>";
        /// <summary>
        /// Requires the location element to be followed directly by an image element, so only a
        /// location in that position supplies the video URL.
        /// </summary>
        private const string videoItemVideoUrlFromMetaPattern = @"<location>(?<VideoUrl>[^<]*)</location>\s*<image>";
        /// <summary>
        /// The content attribute of the page's description meta tag becomes the video description.
        /// </summary>
        private const string videoItemDescriptionPattern = @"<meta\s*name=""description""\s*content=""(?<Description>[^""]*)"">";

        public HausgemachtTVParser() : 
            base() { }

        public HausgemachtTVParser(ParserInformation2 ParserInfo) : 
            base (ParserInfo) { }

        #region VideoSearch specified methods

        /// <summary>
        /// Gets the video search regex pattern.
        /// </summary>
        /// <returns></returns>
        protected override string[] getVideoSearchRegexPattern()
        {
            // These group names are the keys getVideoSearchResult reads from each match, with
            // ProfileName stored as the publisher; renaming one here without changing the reader
            // leaves that field empty, because a missing group yields an empty Value.
            string videoPageUrlGroupName = "VideoPageUrl";
            string thumbnailUrlGroupName = "ThumbnailUrl";
            string titleGroupName = "Title";
            string profilePageUrlGroupName = "ProfilePageUrl";
            string profileNamGroupName = "ProfileName";

            List<string> patternCollection = new List<string>();
            // One result cell: a page link around the thumbnail, a bold title link, an image
            // followed by the profile link and name, another image, then any number of further
            // links with trailing text before the closing td. Every piece in between must match,
            // so a cell lacking one of them is skipped rather than read in part.
            patternCollection.Add(@"<td[^>]*>\s*<a\s*href=""(?<" + videoPageUrlGroupName + @">[^""]*)"">\s*<img\s*src=""(?<" + thumbnailUrlGroupName + @">[^""]*)""[^>]*></a>\s*<br>\s*<a\s*href=""[^""]*""[^>]*""><strong>(?<" + titleGroupName + @">[^<]*)</strong>\s*</a>\s*<br>\s*<img\s*src=""[^""]*""\s*[^>]*>\s*<a\s*href=""(?<" + profilePageUrlGroupName + @">[^""]*)""[^>]*>\s*<span\s*[^>]*>(?<" + profileNamGroupName + @">[^<]*)</span>\s*</a>\s*<br>\s*<img[^>]*>\s*<br>\s*(<a\s*href=""[^""]*"">[^<]*</a>[^<]*)*\s*</td>");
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
            // No playlist patterns exist; getPlaylistSearchQueryString throws, so none would be
            // used.
            List<string> patternCollection = new List<string>();
            return patternCollection.ToArray();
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
            // Each request asks for 12 hits and sends pageNumberOrOffset unchanged as npos;
            // results and SearchHDOnly do not change the request.
            queryString.Address = string.Format("{0}/showSearchResult.php", ParserInformation.BaseAddress);
            // The search term is URL-encoded before it is inserted.
            queryString.Data = string.Format("searchtext={0}&count=12&npos={1}", HttpUtility.UrlEncode(searchTerm), pageNumberOrOffset);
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
                // IsCheckMode bypasses the Active flag, so a deactivated portal can still be
                // queried in check mode.
                if (!ParserInformation.Active && !IsCheckMode)
                {
                    throw new PortalDeactivatedException();
                }

                // VideoItem is attached before any network call, so a later failure still returns
                // the partly filled item together with the exception.
                VideoItem2 video = new VideoItem2();
                video.VideoPageUrl = searchResult.VideoPageURL;
                video.Protocols = ParserInformation.Protocols;
                result.VideoItem = video;

                // Each pattern below is optional: a field whose pattern does not match stays unset
                // without turning the result into an error.
                string htmlPageContent = MakeRequestAndGetResponseText(searchResult.VideoPageURL, null, "Get", "text/html", ParserInformation.Encoding);
                Match titleMatch = Regex.Match(htmlPageContent, videoItemTitlePattern);
                if (titleMatch.Success)
                {
                    video.Title = prepareString(titleMatch.Groups["Title"].Value);
                }

                Match publisherMatch = Regex.Match(htmlPageContent, videoItemPublisherPattern);
                if (publisherMatch.Success)
                {
                    video.Publisher = prepareString(publisherMatch.Groups["Publisher"].Value);
                }

                Match viewCountMatch = Regex.Match(htmlPageContent, videoItemViewCountPattern);
                if (viewCountMatch.Success)
                {
                    video.Views = viewCountMatch.Groups["ViewCount"].Value;
                }

                Match descriptionMatch = Regex.Match(htmlPageContent, videoItemDescriptionPattern);
                if (descriptionMatch.Success)
                {
                    video.Description = prepareString(descriptionMatch.Groups["Description"].Value);
                }

                // Without a playlist_file variable no second request is made and no VideoInfo2 is
                // added, yet the result can still end as ContentFound.
                Match metaDataXmlFileUrlMatch = Regex.Match(htmlPageContent, videoItemMetaXmlFileUrlPattern);
                if (metaDataXmlFileUrlMatch.Success)
                {
                    // Example: a captured 'xml%2Fclip.xml' is decoded to 'xml/clip.xml' and
                    // requested as BaseAddress + '/xml/clip.xml'.
                    string metaDataXmlFileUrl = string.Format("{0}/{1}", ParserInformation.BaseAddress, HttpUtility.UrlDecode(metaDataXmlFileUrlMatch.Groups["XmlFileUrl"].Value));
                    string metaDataXmlFileContent = MakeRequestAndGetResponseText(metaDataXmlFileUrl, null, "Get", "text/xml", ParserInformation.Encoding);
                    Match thumbnailUrlMatch = Regex.Match(metaDataXmlFileContent, videoItemThumbnailUrlFromMetaPattern);
                    if (thumbnailUrlMatch.Success)
                    {
                        // No separator is inserted because the captured path already begins with
                        // '/' once a leading '..' is stripped.
                        video.ThumbnailUrl = string.Format("{0}{1}", ParserInformation.BaseAddress,thumbnailUrlMatch.Groups["ThumbnailUrl"].Value);
                    }

                    Match videoUrlMatch = Regex.Match(metaDataXmlFileContent, videoItemVideoUrlFromMetaPattern);
                    if (videoUrlMatch.Success)
                    {
                        VideoInfo2 info = new VideoInfo2();
                        info.Url = videoUrlMatch.Groups["VideoUrl"].Value;
                        // The extension comes straight from the URL, for example '.flv' for one
                        // ending in 'clip.flv'; a URL without an extension gives an empty string.
                        info.Extension = Path.GetExtension(info.Url);
                        video.Videos.Add(info);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, from the deactivation check to a network or parsing error, is
                // reported through the result instead of being thrown to the caller.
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
                // Only the catch above sets an outcome in this method; a result still equal to
                // Count becomes ContentFound, while UnknownError is kept.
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
            // startTime feeds Duration, which is refreshed for every match so progress handlers
            // see the elapsed time, and once more before returning.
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
                // searchResult.Exception and raises the error event instead of escaping to the
                // caller.
                if (wantedResultCount <= 0)
                {
                    throw new Exception("The amount of results must be greater than 0.");
                }

                // Page starts at 0 and grows by one after each page that produced matches; each
                // value is sent as npos.
                int Page = 0;
                int remainingResultCount = wantedResultCount;
                string responsetext;

                //Do this till wanted resultcount is reached
                int forEachCount;
                int addedCount = 0;
                // Patterns are built once and reused for every page.
                string[] patternCollection = getVideoSearchRegexPattern();
                OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2(ParserInformation));
               
                do
                {
                    forEachCount = 0;

                    QueryString queryString = getVideoSearchQueryString(searchTerm, Page, wantedResultCount, SearchHDOnly);

                    responsetext = MakeRequestAndGetResponseText(queryString, "Get", "text/html", ParserInformation.Encoding);
                    foreach (string pattern in patternCollection)
                    {
                        MatchCollection videoListItemMatches = Regex.Matches(responsetext, pattern);
                        // forEachCount ends up holding the match count of the last pattern; with
                        // the single pattern used here, a page without matches ends the loop
                        // below.
                        forEachCount = videoListItemMatches.Count;

                        if (forEachCount != 0)
                        {
                            for (int videoListItemMatchesIndex = 0; videoListItemMatchesIndex < videoListItemMatches.Count; videoListItemMatchesIndex++)
                            {
                                searchResult.Duration = DateTime.Now - startTime;

                                // Checked before the next item is built, so the method returns
                                // here only when another match is still waiting after the target
                                // is met; otherwise the loop ends through remainingResultCount.
                                if (searchResult.Videos.Count == wantedResultCount)
                                {
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(searchResult));
                                    return searchResult;
                                }

                                ParserVideoSearchProgressEventArgs2 searchProgress = new ParserVideoSearchProgressEventArgs2(searchResult.Videos.Count);
                                OnVideoSearchProgress(searchProgress);
                                // The flag is cleared before returning so the next search on this
                                // parser does not stop at once.
                                if (CancelVideoSearch || searchProgress.Cancel)
                                {
                                    CancelVideoSearch = false;
                                    OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(searchResult));
                                    return searchResult;
                                }

                                VideoSearchResultItem2 searchResultItem = new VideoSearchResultItem2();
                                searchResultItem.ParserName = ParserInformation.ParserName;
                                searchResultItem.Publisher = prepareString(videoListItemMatches[videoListItemMatchesIndex].Groups["ProfileName"].Value);
                                // The captured thumbnail path is joined to BaseAddress with '/',
                                // while the page URL below is used exactly as captured.
                                searchResultItem.ThumbnailUrl = string.Format("{0}/{1}", ParserInformation.BaseAddress, videoListItemMatches[videoListItemMatchesIndex].Groups["ThumbnailUrl"].Value);
                                searchResultItem.Title = prepareString(videoListItemMatches[videoListItemMatchesIndex].Groups["Title"].Value);
                                searchResultItem.VideoPageURL = string.Format("{0}", videoListItemMatches[videoListItemMatchesIndex].Groups["VideoPageUrl"].Value);

                                // Equality is whatever VideoSearchResultItem2 defines; a match
                                // equal to an item already collected ends the search successfully
                                // with the items gathered so far.
                                if (searchResult.Videos.Contains(searchResultItem))
                                {
                                    searchResult.Duration = DateTime.Now - startTime;
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(searchResult));
                                    return searchResult;
                                }

                                BeforeParserVideoSearchItemAddedEventArgs2 beforeAdd = new BeforeParserVideoSearchItemAddedEventArgs2(searchResultItem, searchResult.Videos.Count);
                                OnBeforeVideoSearchItemAdded(beforeAdd);
                                // A handler can veto the item; vetoed items are not counted in
                                // addedCount, so they do not reduce remainingResultCount.
                                if (!beforeAdd.Cancel)
                                {
                                    searchResult.Videos.Add(searchResultItem);
                                    OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(searchResultItem));
                                    addedCount++;
                                }

                                responsetext.Replace(videoListItemMatches[videoListItemMatchesIndex].Value, string.Empty);
                            }

                            // Example: with 20 wanted and 12 added from the first page, 8 remain,
                            // Page becomes 1 and a second page is fetched.
                            remainingResultCount -= addedCount; 
                            addedCount = 0;
                            Page++;
                        }
                    }

                    // A page with no matches ends the search with whatever was gathered, without
                    // an error.
                    if (forEachCount == 0)
                    { // Lieferte wohl eine fehlerhafte Antwort
                        remainingResultCount = 0;
                    }

                }
                while (remainingResultCount > 0);
            }
            catch (Exception ex)
            {
                // Errors are stored rather than thrown; only in this case is the error event
                // raised below.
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
            // Playlists are not supported, so no URL is treated as a playlist.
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
                // A URL on a host listed in Addresses that contains '?node_id=42' is accepted; the
                // digit run may be empty, so '?node_id=' alone also passes.
                bool hostMatches = ParserInformation.Addresses.Contains(uri.Host);
                bool queryMatches = Regex.IsMatch(queryString, @"\?node_id=[\d]*");
                return hostMatches == true && queryMatches == true ? true : false;
            }
            catch (Exception)
            {
                // A string that is not an absolute URI makes the Uri constructor throw, which is
                // answered with false.
                return false;
            }
        }

        #endregion
    }
}
