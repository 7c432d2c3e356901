using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using SolteVan.VideoSites2;
using SolteVan.Representations;

namespace SolteVan.PortalParser
{
    /// <summary>
    ///  Parser for the German public television network 3sat. 
    /// </summary>
    [SolteVan.Representations.Parser(Name = "DreiSat")]
    class DreiSatParser : VideoSiteParserBase2
    {
        /// <summary>The pattern to extract the title of the video.</summary>
        private const string videoItemTitlePattern = @"<br\s*/>\s*<h[\d]*>(?<Title>[^<]*)</h[\d]*>";

        /// <summary>The pattern to extract the description of the video.</summary>
        private const string videoItemDescriptionPattern = @"<meta\s*name=""description""\s*content=""(?<Description>[^""]*)""\s*/>";

        /// <summary>The pattern to extract the author of the video.</summary>
        private const string videoItemAuthorPattern = @"<meta\s*name=""author""\s*content=""(?<Author>[^""]*)""\s*/>";
        
		/// <summary>The pattern to extract the file url of the asx-file of the video.</summary>
        private const string videoItemASXFileUrlPattern = @"<param\s*name=""filename""\s*value=""(?<ASXFileUrl>[^""]*)""\s*/>";

        /// <summary>The pattern to extract the video url of the asx-file of the video.</summary>
        private const string videoItemVideoUrlFromASXPattern = @"<Ref\s*href=""(?<ContentUrl>[^""]*)""\s*/>";


        /// <summary>
        /// Pulls the publish date from the first right-aligned span on the video page; it is stored
        /// as the raw text, not parsed into a date.
        /// </summary>
        private const string videoItemAddDatePattern = @"<span\s*class=""right"">(?<AddDate>[^<]*)</span>";

                
        /// <summary>
        /// Initializes a new instance of the <see cref="DreiSatParser"/> class.
        /// </summary>
        public DreiSatParser() : base()
        {           
        }

        /// <summary>
        /// Passes the parser configuration to the base class. Members here read the base address,
        /// encoding, protocols, addresses and active flag from it.
        /// </summary>
        public DreiSatParser(ParserInformation2 ParserInfo): base(ParserInfo)
        {            
        }

        /// <summary>
        /// Returns the patterns used on a search result page. The names of the groups built below
        /// must match the names that getVideoSearchResult reads from each match.
        /// </summary>
        protected override string[] getVideoSearchRegexPattern()
        {
            // These variables refer to named groups in the regular expression.
            string _VideoPageURL = "VideoPageUrl";
            // ThumbnailUrl and VideoPageUrl capture paths relative to the site.
            // getVideoSearchResult adds the base address in front of them.
            string _ThumbnailUrl = "ThumbnailUrl";
            string _Title = "Title";
            // Duration takes everything after the leading &nbsp; up to the next '&'. AddDate is
            // three runs of digits split by any single character, so a text such as 12.03.2010
            // fits.
            string _Duration = "Duration";
            string _AddDate = "AddDate";
            // ShowName is optional in the pattern. When the ", show" suffix is absent the group is
            // empty and the publisher becomes an empty string.
            string _ShowName = "ShowName";

            // The search loop tries these patterns in order on every page, so adding a pattern
            // changes how the offset and the stop check behave.
            List<string> regexPatterns = new List<string>();
            // Add the new regular expression pattern
            regexPatterns.Add(
               @"<tr\s*>\s*<td\s*class=""media_result_thumbimg""\s*>\s*<a\s*href=""(?<" + _VideoPageURL + @">[^""]*)""\s*class=""[^""]*"">\s*<span\s*class=""popup"">\s*<img\s*src=""(?<" + _ThumbnailUrl + @">[^""]*)""\s*alt=""[^""]*""\s*title=""[^""]*""\s*/>\s*</span>\s*<img[^>]*>\s*</a>\s*</td>\s*<td[^>]*>\s*<a[^>]*>\s*<span[^>]*>\s*<img\s*[^>]*>\s*</span>\s*<span[^>]*>(?<" + _Title + @">[^<]*)</span>\s*<br\s*/>\s*<span[^>]*>\s*[^<]*</span>\s*<span[^>]*>&nbsp;(?<" + _Duration +@">[^&]*)[^\d]*(?<" + _AddDate +@">[\d]*.[\d]*.[\d]*)(,\s*(?<" + _ShowName +@">[^<]*))?</span>\)</a>\s*</td>\s*</tr>");

            // Holds exactly one pattern, so maxResults in the search loop always reflects this
            // single pattern's match count.
            return regexPatterns.ToArray();
        }

        /// <summary>
        /// An empty array means the playlist search finds nothing here. The playlist entry points
        /// throw before they would use it.
        /// </summary>
        protected override string[] getPlaylistSearchRegexPattern()
        {
            // Left empty on purpose, since playlists are not supported for this site.
            List<string> regexPatterns = new List<string>();
		    //Not supported

            return regexPatterns.ToArray();
        }

        /// <summary>
        /// Generate the query string for retrieving the video search result page.
        /// </summary>
        /// <param name="searchTerm">The term to search at 3sat.</param>
        /// <param name="pageNumberOrOffset">The result offset, zero based, to retrieve.</param>
        /// <returns>The Query object that represents the query string.</returns>
        protected override QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly)
        {
			// The search is sent as a GET, so ToString joins Address and Data with a '?'.
			QueryString searchQuery = new QueryString();
			// BaseAddress is expected to have no trailing slash, because the path here starts with
			// '/'.
			searchQuery.Address = string.Format("{0}/mediathek/mediathek.php", ParserInformation.BaseAddress);
			// offset counts results, not pages, and starts at 0. The caller adds the number of
			// matches found on each page. The results and SearchHDOnly arguments are not used.
			// Only the search term is URL-encoded.
			searchQuery.Data = string.Format("mode=search&rubrik=&red=&more=aktuell&query_order=&query_filter=&query_sort=&query={0}&query_time=365&offset={1}", HttpUtility.UrlEncode(searchTerm), pageNumberOrOffset);
			return searchQuery;
        }

        /// <summary>
        /// Generate the query string for retrieving the playlist search result page.
        /// </summary>
        /// <param name="searchTerm">The term to search at 3sat.</param>
        /// <param name="pageNumberOrOffset">The page number or offset to retrieve.</param>
        /// <param name="results">The amount of playlist search items per page.</param>
        /// <returns>The Query object that represents the query string.</returns>
        protected override QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results)
        {
            // Playlists are not supported, so any request for a playlist query fails here.
            throw new PlaylistNotSupportException();
        }

        /// <summary>
        /// Gets the video item from the specified video search result item.
        /// </summary>
        /// <param name="searchResult">The search result, in video search they retrieves from
        /// the method getVideoSearchResult of the same class.</param>
        /// <returns>The video item of the given search result item.</returns>
        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult)
        {
            // The result is returned in every case, also on failure. Errors are recorded in
            // ExtractionResult and Exception and are never thrown to the caller.
            VideoItemResult2 videoItemResult = new VideoItemResult2();
            videoItemResult.SearchResultItem = searchResult;
            videoItemResult.ParserName = ParserInformation.ParserName;
            try
            {
                // Check mode lets a deactivated portal still be tested. Otherwise the exception is
                // caught below and reported as UnknownError.
                if (!ParserInformation.Active && !IsCheckMode)
                {
                    throw new PortalDeactivatedException();
                }
                VideoItem2 videoItem = new VideoItem2();
                videoItem.VideoPageUrl = searchResult.VideoPageURL;
                videoItem.Protocols = ParserInformation.Protocols;
                // VideoItem is attached before any request is made, so after an exception from
                // this point on the result still carries the partly filled item.
                videoItemResult.VideoItem = videoItem;

                string responseText = MakeRequestAndGetResponseText(searchResult.VideoPageURL, null,
                    "Get", "text/html", ParserInformation.Encoding);
                if (!string.IsNullOrEmpty(responseText))
                {
                    // The thumbnail comes from the search result because the video page itself is
                    // not searched for one.
                    videoItem.ThumbnailUrl = searchResult.ThumbnailUrl;

                    // Each metadata field is optional. A pattern that does not match leaves that
                    // property at its default and does not mark the extraction as failed.
                    Match titleMatch = Regex.Match(responseText, videoItemTitlePattern);
                    if (titleMatch.Success)
                        videoItem.Title = prepareString(titleMatch.Groups["Title"].Value);

                    Match descriptionMatch = Regex.Match(responseText, videoItemDescriptionPattern);
                    if (descriptionMatch.Success)
                        videoItem.Description = prepareString(descriptionMatch.Groups["Description"].Value);

                    Match publisherMatch = Regex.Match(responseText, videoItemAuthorPattern);
                    if (publisherMatch.Success)
                        videoItem.Publisher = prepareString(publisherMatch.Groups["Author"].Value);

                    Match addDateMatch = Regex.Match(responseText, videoItemAddDatePattern);
                    if (addDateMatch.Success)
                        videoItem.PublishDate = addDateMatch.Groups["AddDate"].Value;


                    // The video video stream links are not in the encoded stream like MP4 
                    // but in a asx (sort for: Advanced Stream Redirector) file.
                    Match asxUrlMatch = Regex.Match(responseText, videoItemASXFileUrlPattern);
                    if (asxUrlMatch.Success)
                    {
                        //get the asx file
                        QueryString asxUrl = new QueryString();
                        // The address is used exactly as captured, so it must be absolute. No base
                        // address is added here, unlike the search URLs.
                        asxUrl.Address = asxUrlMatch.Groups["ASXFileUrl"].Value;

                        // The redirector file is read as text, and only the first Ref href is
                        // taken from it.
                        string asxContent = MakeRequestAndGetResponseText(asxUrl, "Get", "application/xml", ParserInformation.Encoding);
                        if (!string.IsNullOrEmpty(asxContent))
                        {
                            Match videoUrlMatch = Regex.Match(asxContent, videoItemVideoUrlFromASXPattern);
                            if (videoUrlMatch.Success)
                            {
                                VideoInfo2 videoInfo = new VideoInfo2();
                                videoInfo.Url = videoUrlMatch.Groups["ContentUrl"].Value;
                                // The extension comes from the stream address, so a URL that ends
                                // in a query string or has no extension gives an odd or empty
                                // value.
                                videoInfo.Extension = System.IO.Path.GetExtension(videoInfo.Url);
                                // The resolution is fixed rather than read from the stream, so
                                // every stream from this site is reported at this size.
                                videoInfo.Resolution = new SolteVan.VideoSites2.Resolution2(688, 384);
                                videoItem.Videos.Add(videoInfo);
                            }
                            else
                            {
                                // The redirector file was loaded, but no stream reference was
                                // found in it.
                                videoItemResult.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                            }
                        }
                        else
                        {
                            // The redirector file request returned nothing.
                            videoItemResult.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                        }
                    }
                    else
                    {
                        // The page has no redirector parameter, so no stream can be resolved.
                        videoItemResult.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                    }
                }
                else
                {
                    // The video page request returned nothing.
                    videoItemResult.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                }
            }
            catch (Exception ex)
            {
                videoItemResult.Exception = ex;
                videoItemResult.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }
            // VideoItem is null only when the method failed before the item was attached, for
            // example because the portal is deactivated.
            if (videoItemResult.VideoItem == null)
            {
                videoItemResult.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }
            else if (videoItemResult.ExtractionResult == VideoItemExtractionResult2.Count)
            {
                videoItemResult.ExtractionResult = VideoItemExtractionResult2.ContentFound;
            }
            return videoItemResult;
        }
        
        /// <summary>
        /// Gets the video search result of 3sat matching the specified search term and
        /// the amount of result per page.
        /// </summary>
        /// <param name="searchTerm">The term to search at 3sat.</param>
        /// <param name="wantedResultCount">The amount of video search items in one page.</param>
        /// <returns>The video search result.</returns>
        public override VideoSearchResult2 getVideoSearchResult(string searchTerm, int wantedResultCount, bool SearchHDOnly)
        {
            // Collects results across several requested pages until wantedResultCount is reached,
            // a duplicate item shows up, the search is cancelled, or a page has no matches.
            VideoSearchResult2 videoSearchResult = new VideoSearchResult2();
			videoSearchResult.SearchTerm = searchTerm;
			videoSearchResult.SearchHQOnly = SearchHDOnly;
			
            // Duration is measured from here, so it includes every page request.
            DateTime startTime = DateTime.Now;
            string responseText = "";

            int offset = 0;
            int remainingResults = wantedResultCount;

            string[] regexPatterns = getVideoSearchRegexPattern();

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
                // Zero or a negative count is rejected. Like the other checks above, the exception
                // is stored in the result and reported through the error event, not thrown.
                if (wantedResultCount <= 0)
                {
                    throw new Exception("The amount of results must be greater than 0.");
                }

                // The started event is raised only after all checks pass. A failed check therefore
                // raises the error event without a started event before it.
                OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2());

                do
                {
                    int newResults = 0;
                    int maxResults = 0;
					
					// wantedResultCount is passed as the per-page size, but the query builder
					// ignores it. The site decides how many items each page holds.
					QueryString searchQuery = getVideoSearchQueryString(searchTerm, offset, wantedResultCount, SearchHDOnly);
					
					responseText = MakeRequestAndGetResponseText(searchQuery,
                        "Get", "text/html", ParserInformation.Encoding);
					
                    foreach (string regexPattern in regexPatterns)
                    {
                        MatchCollection matches;
                        // If the response is null, Regex.Matches throws, and the exception is
                        // recorded as a search error.
                        matches = Regex.Matches(responseText, regexPattern);
                        //some sites use different queries for video searches (sort description and full description of a video)
                        //return at the first match
                        maxResults = matches.Count;
                        if (maxResults != 0)
                        {
                            for (int matchIndex = 0; matchIndex < matches.Count; matchIndex++)
                            {
                                // Duration is refreshed for every item so that early returns carry
                                // the elapsed time up to that point.
                                videoSearchResult.Duration = DateTime.Now - startTime;

                                //if we have enough result items already, route to
                                //successfull and end of the video search
                                if (videoSearchResult.Videos.Count == wantedResultCount)
                                {
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(videoSearchResult));
                                    return videoSearchResult;
                                }

                                ParserVideoSearchProgressEventArgs2 progressEventArgs =
                                      new ParserVideoSearchProgressEventArgs2(videoSearchResult.Videos.Count);
                                OnVideoSearchProgress(progressEventArgs);

                                // A cancel flag set on the parser and a cancel from the progress
                                // handler both stop the search. The parser flag is reset so the
                                // next search is not cancelled at once.
                                if (CancelVideoSearch || progressEventArgs.Cancel)
                                {
                                    CancelVideoSearch = false;
                                    OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(videoSearchResult));
                                    return videoSearchResult;
                                }

                                VideoSearchResultItem2 videoSearchResultItem = new VideoSearchResultItem2();
                                videoSearchResultItem.ParserName = this.ParserInformation.ParserName;
                                videoSearchResultItem.Title = prepareString(matches[matchIndex].Groups["Title"].Value);
                                videoSearchResultItem.Duration = matches[matchIndex].Groups["Duration"].Value;
                                videoSearchResultItem.Publisher = prepareString(matches[matchIndex].Groups["ShowName"].Value);
                                // The captured href is relative and already carries its own query
                                // string, so "&mode=play" is appended rather than "?".
                                videoSearchResultItem.VideoPageURL = string.Format("{0}{1}&mode=play", this.ParserInformation.BaseAddress, matches[matchIndex].Groups["VideoPageUrl"].Value);

                                //compute the full thumbnail URL
                                string thumbnailUrl = matches[matchIndex].Groups["ThumbnailUrl"].Value;
                                videoSearchResultItem.ThumbnailUrl = string.Format("{0}{1}", this.ParserInformation.BaseAddress, thumbnailUrl);

                                

                                // A repeated item means the site has run past the last page of
                                // results, so the search ends as successful with what it has.
                                if (videoSearchResult.Videos.Contains(videoSearchResultItem))
                                {
                                    //already contained, so we are done
                                    videoSearchResult.Duration = DateTime.Now - startTime; 
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(videoSearchResult));
                                    return videoSearchResult;
                                }

                                BeforeParserVideoSearchItemAddedEventArgs2 beforeAddedEventArgs =
                                    new BeforeParserVideoSearchItemAddedEventArgs2(
                                    videoSearchResultItem, videoSearchResult.Videos.Count);

                                // The event BeforeAdded is raised before the new video search result item
                                // will be added to the video search result. If this item shall not added
                                // to the video search result, for example it is already part of it or this
                                // video can not be displayed on the device, it will be canceled and the event
                                // BeforeAdded will be raised.
                                OnBeforeVideoSearchItemAdded(beforeAddedEventArgs);
                                // A handler can veto an item. A vetoed item is not counted in
                                // newResults, so the loop goes on requesting pages to make up the
                                // number.
                                if (!beforeAddedEventArgs.Cancel)
                                {
                                    videoSearchResult.Videos.Add(videoSearchResultItem);
                                    OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(videoSearchResultItem));
                                    newResults++;
                                }

                                responseText.Replace(matches[matchIndex].Value, string.Empty);
                            }
                            // The offset moves forward by every match on the page, vetoed items
                            // included, so the next request starts after this page. For example,
                            // 10 matches with 2 vetoed gives newResults 8 and an offset that grows
                            // by 10.
                            remainingResults = remainingResults - newResults;
                            offset = offset + maxResults;
                        }
                    }

                    //no more that results are matching the regex
                    if (maxResults == 0)
                    {
                        // A page with no matches ends the loop even if fewer results than wanted
                        // were found.
                        remainingResults = 0;
                    }

                } while (remainingResults > 0);
            }
            catch (Exception e)
            {
                videoSearchResult.Exception = e;
            }
            // Every path that is not an early return ends here and raises exactly one of the two
            // end events.
            videoSearchResult.Duration = DateTime.Now - startTime;

            if (videoSearchResult.Exception == null)
            {
                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(videoSearchResult));
            }
            else
            {
                OnVideoSearchError(new ParserVideoSearchErrorEventArgs2(videoSearchResult.Exception));
            }
            return videoSearchResult;
        }
		
        /// <summary>
        /// Gets the playlist search result of 3sat matching the specified search term and
        /// the amount of result per page.
        /// </summary>
        /// <param name="searchTerm">The term to search at 3sat.</param>
        /// <param name="resultCount">The amount of playlist search items in one page.</param>
        /// <returns>The playlist search result.</returns>
        public override PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount)
        {
            // A deactivated portal reports that first. An active one still cannot search
            // playlists.
            if (!ParserInformation.Active && !IsCheckMode)
            {
                throw new PortalDeactivatedException();
            }

            throw new PlaylistNotSupportException();
        }

        /// <summary>
        /// Gets the resolved playlist of the specified playlist url.
        /// </summary>
        /// <param name="playlistUrl">The url query string to retrieve the playlist.</param>
        /// <returns>The resolved playlist.</returns>
        public override PlaylistResult2 getPlaylist(string playlistUrl)
        {
            if (!ParserInformation.Active && !IsCheckMode)
            {
                throw new PortalDeactivatedException();
            }

            throw new PlaylistNotSupportException();
        }

        /// <summary>
        /// This site has no playlist addresses.
        /// </summary>
        public override bool IsPlaylistQueryString(string url)
        {
            return false;
        }

        /// <summary>
        /// A string that is not an absolute URI makes the Uri constructor throw, so it is treated
        /// as not a video address.
        /// </summary>
        public override bool IsVideoQueryString(string queryString)
        {
            try
            {
                Uri testURI = new Uri(queryString);
                // The host must be one of the configured addresses, and the URL must hold an
                // "?obj=" parameter. Digits after it are optional, so "?obj=" on its own also
                // matches.
                return ParserInformation.Addresses.Contains(testURI.Host) &&
			        Regex.IsMatch(queryString, @"\?obj=[\d]*");
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
