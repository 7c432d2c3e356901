/*
 * Searches the ARD portal for videos and extracts the downloadable streams of one video page,
 * working only on HTML fetched through the base class request helpers and parsed with regular
 * expressions. getVideoSearchResult pages through search results built by
 * getVideoSearchQueryString, matches each page with the patterns from getVideoSearchRegexPattern
 * and turns each match into a VideoSearchResultItem2, raising the base class progress and item
 * events on the way. getVideoItem loads the page of one such item, fills a VideoItem2 from the
 * patterns declared at the top of the class and collects stream URLs. The playlist operations
 * throw PlaylistNotSupportException.
 */
using SolteVan.Representations;
using SolteVan.VideoSites2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SolteVan.Common;
using System.Text.RegularExpressions;
using System.IO;


namespace SolteVan.PortalParser
{

    [Parser(Name = "ARD")]
    class ARDParser: VideoSiteParserBase2
    {
        #region Differing RegexPatterns

        // Rtmp/Http-Url of the video item
        private const string videoItemRtmpUrlPattern = @"addMediaStream\([\d]*,\s*[\d]*,\s*""(?<Host>[^""]*)"",\s*""(?<PlayPathOrHttpUrl>[^""]*)""\);";
        
        // Video item title
        private const string videoItemTitlePattern = @"</form>\s*<h[\d]>(?<Title>[^<]*)</h[\d]*><div[^>]*>";
        
        // Video item description
        private const string videoItemDescriptionPattern = @"<div>\s*<p>(?<Description>[^<]*)</p>\s*</div>";
        
        // Video item series name
        private const string videoItemShowNamePattern = @"<ul>\s*<li>\s*<a[^>]*>\s*<strong>(?<ShowName>[^<]*)</strong>\s*</a>\s*</li>\s*</ul>";
        
        // Video item channel name 
        private const string videoItemChannelNamePattern = @"<br\s*/>[^<]*<strong>(?<ChannelName>[^<]*)</strong>\s*</p>";
        
        // Publishing date of the item
        private const string videoItemAddDatePattern = @"<title>[^,]*,\s*(?<AddDate>[^\s]*)[^<]*</title>";
        
        // List of tags for the video item
        private const string videoItemTagPattern = @"<meta\s*name=""keywords""\s*content=""(?<Tags>[^""]*)""/>";
        
        // Thumbnail image url of the item 
        private const string videoItemThumbnailUrlPattern = @"setPreviewImage\(""(?<ThumbnailUrl>[^""]*)""\);";
        
        #endregion
        

        #region constructor

        public ARDParser() {}

        public ARDParser(ParserInformation2 ParserInfo) : base(ParserInfo) {}

        #endregion

        #region abstract methods

        /// <summary>
        /// Returns the patterns getVideoSearchResult runs against each result page. The group names
        /// are built from these constants so they match the names read there. A group a pattern
        /// doesn't define is read as an empty string.
        /// </summary>
        protected override string[] getVideoSearchRegexPattern() {
            const string RegEx_ThumbnailUrl = "ThumbnailUrl";
            const string RegEx_VideoPageUrl = "VideoPageUrl";
            const string RegEx_MoreInformationUrl = "MoreInformationUrl";
            const string RegEx_Title = "Title";
            const string RegEx_ShowName = "ShowName";
            const string RegEx_AddDate = "AddDate";
            const string RegEx_ChannelName = "ChannelName";
            const string RegEx_Rating = "Rating";

            List<string> output = new List<string>();

            // Matches one search hit as a list item: thumbnail from data-src, page link and title
            // from the mt-title anchor, show name after the first word of the next paragraph, air
            // time, channel name and the digits of the rating paragraph. The \s* gaps tolerate
            // changes in whitespace, but any change in tag order or class names stops the match.
            output.Add(@"<li>\s*<div\s*class=""[^""]*"">\s*<div\s*class=""mt-image"">\s*<span\s*class=""[^""]*"">\s*</span>\s*<img\s*data-src=""(?<"+RegEx_ThumbnailUrl+@">[^""]*)""\s*alt=""[^""]*""\s*/>\s*</div>\s*<h[\d]*\s*class=""mt-title"">\s*<a\s*href=""(?<"+RegEx_VideoPageUrl+@">[^""]*)""\s*class=""[^""]*""\s*rel=""(?<"+RegEx_MoreInformationUrl+@">[^""]*"")>(?<"+RegEx_Title+@">[^<]*)</a>\s*</h[\d]*>\s*<p\s*class=""[^""]*"">[^\s]*\s*(?<"+RegEx_ShowName+@">[^<]*)</p>\s*<p\s*class=""[^""]*"">\s*<span\s*class=""mt-airtime"">(?<"+RegEx_AddDate+@">[^<]*)</span>\s*<span\s*class=""[^""]*"">\s*(?<"+RegEx_ChannelName+@">[^<]*)</span>\s*</p>\s*<p\s*class=""mt-rating""\s*>\s*[^\d]*(?<"+RegEx_Rating+@">[\d]*)[^<]*</p>\s*</div>\s*</li>");

            return output.ToArray();
        }

        /// <summary>
        /// Playlist search isn't supported, so no patterns are returned.
        /// </summary>
        protected override string[] getPlaylistSearchRegexPattern() {
            List<string> output = new List<string>();
            return output.ToArray();
        }
        
        #region Method for constructing request for the searching process

        /// <summary>
        /// The results count and the HD flag are ignored; the page size comes from the fixed
        /// detail=40 and goto carries the 1-based page number. The search term is inserted URL
        /// encoded.
        /// </summary>
        protected override QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly) {
            QueryString qs = new QueryString();
            qs.Address = string.Format("{0}/ard/servlet/content/3517006",ParserInformation.BaseAddress);
            // With searchTerm "a b" and page 2, the data is "detail=40&s=a%20b&inhalt=tv&goto=2".
            qs.Data = string.Format("detail=40&s={0}&inhalt=tv&goto={1}", Uri.EscapeDataString(searchTerm), pageNumberOrOffset);
            return qs;
        }

        protected override QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results) {
            throw new PlaylistNotSupportException();
        }

        #endregion
        
        #region VideoResult

     

        /// <summary>
        /// Loads the page of one search result and builds a VideoItemResult2 from it. Failures
        /// during the request and parsing are stored in Exception, with ExtractionResult set to
        /// UnknownError.
        /// </summary>
        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult) {
            VideoItemResult2 result = new VideoItemResult2();
            result.SearchResultItem = searchResult;
            result.ParserName = ParserInformation.ParserName;


            try {
                // A deactivated portal is only read in check mode. The exception is caught below,
                // leaving VideoItem null and the result UnknownError.
                if (!ParserInformation.Active && !IsCheckMode)
                    throw new PortalDeactivatedException();

                string htmlString = MakeRequestAndGetResponseText(searchResult.VideoPageURL,null,"Get","text/html",ParserInformation.Encoding);

                VideoItem2 item = new VideoItem2();
                item.VideoPageUrl = searchResult.VideoPageURL;
                item.Protocols = ParserInformation.Protocols;
                // The item is attached before parsing, so a later failure still returns the fields
                // filled so far together with the exception.
                result.VideoItem = item;

                // Extract the title

                Match titleMatch = Regex.Match(htmlString, videoItemTitlePattern);
                // Each metadata field is optional: a pattern that doesn't match leaves that
                // property untouched.
                if (titleMatch.Success)
                    item.Title = prepareString(titleMatch.Groups["Title"].Value.Trim());

                // Extract the description

                Match descriptionMatch = Regex.Match(htmlString, videoItemDescriptionPattern);
                if (descriptionMatch.Success)
                    item.Description = prepareString(descriptionMatch.Groups["Description"].Value);

                // Extract the channel name

                Match channelNameMatch = Regex.Match(htmlString, videoItemChannelNamePattern);
                if (channelNameMatch.Success)
                    item.Publisher = prepareString(channelNameMatch.Groups["ChannelName"].Value);


                // Extract the publishing date

                Match addDateMatch = Regex.Match(htmlString, videoItemAddDatePattern);
                // Stores the raw text after the first comma of the page title, up to the next
                // whitespace, without parsing it as a date.
                if (addDateMatch.Success)
                    item.PublishDate = addDateMatch.Groups["AddDate"].Value;

                // Extract the thumbnail url

                Match thumbnailMatch = Regex.Match(htmlString, videoItemThumbnailUrlPattern);
                // The page gives a relative path, so the portal's base address is put in front.
                if (thumbnailMatch.Success)
                    item.ThumbnailUrl = string.Format("{0}{1}", ParserInformation.BaseAddress, thumbnailMatch.Groups["ThumbnailUrl"].Value);
                
                // Extract the tag list

                item.Tags = GetTagList(htmlString);


                
                // Extract the downloadable content of ard.de

                MatchCollection rtmpMatchOfVideosAndMusic = Regex.Matches(htmlString,videoItemRtmpUrlPattern);
                // Each addMediaStream call in the page yields one candidate stream, with a host
                // part and a play path or HTTP URL.
                foreach (Match match in rtmpMatchOfVideosAndMusic)
                {
                    VideoInfo2 myVideoInfo = new VideoInfo2();

                    string host = match.Groups["Host"].Value;

                    // A host ending in "ardfs/" gets "ardfs" appended, so the joined URL becomes
                    // host, then "ardfs/", then the play path.
                    if(host.EndsWith("ardfs/"))
                    {
                        host = host + "ardfs";
                    }                 

                    // An empty host means the second argument already is a complete URL. Otherwise
                    // host and play path are joined with a slash.
                    if (string.IsNullOrEmpty(host)) myVideoInfo.Url = match.Groups["PlayPathOrHttpUrl"].Value;
                    else myVideoInfo.Url = string.Format("{0}/{1}", host, match.Groups["PlayPathOrHttpUrl"].Value);

                    // Cuts the query string so the extension is read from the path: "clip.mp4?x=1"
                    // becomes "clip.mp4", with extension ".mp4".
                    if (myVideoInfo.Url.Contains("?")) myVideoInfo.Url = myVideoInfo.Url.Remove(myVideoInfo.Url.IndexOf("?"));
                    myVideoInfo.Extension = Path.GetExtension(myVideoInfo.Url);
                    // Streams whose path has no extension are taken as MP4.
                    if (string.IsNullOrEmpty(myVideoInfo.Extension)) myVideoInfo.Extension = ".mp4";
                    // ASX and MP3 entries are skipped, so only the remaining streams count as
                    // videos.
                    if (!myVideoInfo.Extension.Contains(".asx") && !myVideoInfo.Extension.Contains(".mp3"))
                        item.Videos.Add(myVideoInfo);
                }

                // A page without any usable stream counts as a failed extraction, even though its
                // metadata may be filled.
                if (item.Videos.Count == 0)
                {
                    result.ExtractionResult = VideoItemExtractionResult2.UnknownError;                   
                }
            }
            catch (Exception err)
            {
                result.Exception = err;
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }

            // No item means the portal check or the page request failed.
            if (result.VideoItem == null)
            {
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }
            else
            {
                // Only an ExtractionResult equal to Count at this point is turned into
                // ContentFound. An UnknownError set above is kept.
                if (result.ExtractionResult == VideoItemExtractionResult2.Count)
                {
                    result.ExtractionResult = VideoItemExtractionResult2.ContentFound;
                }
            }
            return result;

        }

        /// <summary>
        /// Collects up to wantedResultCount hits page by page. Exceptions inside the search are
        /// stored in the result's Exception and reported through OnVideoSearchError instead of
        /// being thrown. Every exit sets Duration and raises an ending event.
        /// </summary>
        public override VideoSearchResult2 getVideoSearchResult(string searchTerm, int wantedResultCount, bool SearchHDOnly) {
            VideoSearchResult2 output = new VideoSearchResult2();
            output.SearchTerm = searchTerm;
            output.SearchHQOnly = SearchHDOnly;
            DateTime startTime = DateTime.Now;

            string resultString;
            int pageNumberOrOffset;
            int remainingResultCount;
            //array for various regex pattern
            string[] patternArray;
            int foundedVideos;
            int currentPageResultsCounter;
            QueryString qs;
            try
            {
                if (!ParserInformation.Active && !IsCheckMode)
                    throw new PortalDeactivatedException();
                if (!ParserInformation.CanSearch && !IsCheckMode)
                    throw new PortalNotSearchableException();
                // These checks throw into the catch below, so a zero or negative count ends in
                // OnVideoSearchError rather than an exception to the caller.
                if (wantedResultCount <= 0)
                    throw new Exception("The amount of results must be greater than 0.");

                // Pages are numbered from 1, matching the goto parameter of the query string.
                pageNumberOrOffset = 1;
                remainingResultCount = wantedResultCount;

                patternArray = getVideoSearchRegexPattern();
                currentPageResultsCounter = 0;

                OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2());


                // Each pass fetches one page. The loop ends once enough added items were counted
                // or a page yields no match.
                while (remainingResultCount > 0)
                {
                    foundedVideos = 0;

                    // wantedResultCount is passed as the results count, which
                    // getVideoSearchQueryString ignores.
                    qs = getVideoSearchQueryString(searchTerm, pageNumberOrOffset, wantedResultCount, SearchHDOnly);
                    resultString = MakeRequestAndGetResponseText(qs, "Get", "text/html", ParserInformation.Encoding);
          
                    // Search all items of video search
                    foreach (string pattern in patternArray)
                    {
                        MatchCollection searchResultGroups = Regex.Matches(resultString, pattern);
                        // foundedVideos keeps only the count of the last pattern. With the single
                        // pattern here, that is the page's match count.
                        foundedVideos = searchResultGroups.Count;

                        if (foundedVideos != 0)
                        {
                            for (int i = 0; i < searchResultGroups.Count; i++)
                            {

                                output.Duration = DateTime.Now - startTime;
                                // The limit is checked before a match is converted, so once enough
                                // items exist, the search ends on the next match. Example: wanting
                                // 50 with 40 hits per page, page 1 adds 40 and leaves 10
                                // remaining; page 2 adds 10 and returns at its eleventh match.
                                if (output.Videos.Count == wantedResultCount)
                                {
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(output));
                                    return output;
                                }

                                ParserVideoSearchProgressEventArgs2 progressArgs = new ParserVideoSearchProgressEventArgs2(output.Videos.Count);
                                OnVideoSearchProgress(progressArgs);
                                // Stops when either the parser's flag or the progress handler asks
                                // for it. The flag is reset so the next search isn't cancelled at
                                // once.
                                if (CancelVideoSearch || progressArgs.Cancel)
								{
									CancelVideoSearch = false;
                                    OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(output));
                                    return output;
								}

                                VideoSearchResultItem2 newItem = new VideoSearchResultItem2();
                                newItem.ParserName = this.ParserInformation.ParserName;
                                // Thumbnail and page URLs in the result list are relative and get
                                // the base address prepended. The rating is kept as the captured
                                // digit string.
                                newItem.Publisher = prepareString(searchResultGroups[i].Groups["ChannelName"].Value.Trim());
                                newItem.ThumbnailUrl = string.Format("{0}{1}", this.ParserInformation.BaseAddress, searchResultGroups[i].Groups["ThumbnailUrl"].Value.Trim());
                                newItem.Title = prepareString(searchResultGroups[i].Groups["Title"].Value.Trim());
                                newItem.Rating = searchResultGroups[i].Groups["Rating"].Value.Trim();
                                newItem.VideoPageURL = string.Format("{0}{1}", this.ParserInformation.BaseAddress, searchResultGroups[i].Groups["VideoPageUrl"].Value.Trim());
                              

                                // This if clause prevents infinity loop
                                if (output.Videos.Contains(newItem))
                                {
                                    // A hit equal to one already collected ends the search as a
                                    // success with the items gathered so far, so a page served
                                    // again can't keep the loop fetching.
                                    output.Duration = DateTime.Now - startTime;
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(output));
                                    return output;

                                }

                                BeforeParserVideoSearchItemAddedEventArgs2 beforeItemAddedArgs = new BeforeParserVideoSearchItemAddedEventArgs2(newItem, output.Videos.Count);
                                OnBeforeVideoSearchItemAdded(beforeItemAddedArgs);
                                // A handler can veto the item. Vetoed items aren't counted, so the
                                // remaining count stays higher and more pages may be fetched.
                                if (!beforeItemAddedArgs.Cancel)
                                {
                                    output.Videos.Add(newItem);
                                    OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(newItem));

                                    currentPageResultsCounter++;
                                }
                                resultString.Replace(searchResultGroups[i].Value, string.Empty);

                            }
                            // Only added items reduce the remaining count. The page number
                            // advances after each pattern that matched.
                            remainingResultCount = remainingResultCount - currentPageResultsCounter;
                            currentPageResultsCounter = 0;
                            pageNumberOrOffset++;

                        }
                    }
                    // A page without matches ends the loop, which then finishes as a success with
                    // whatever was collected.
                    if (foundedVideos == 0)
                    {
                        remainingResultCount = 0;
                    }

                }
            }
            catch (Exception err)
            {
                output.Exception = err;
            }

            output.Duration = DateTime.Now - startTime;

            // Success is reported whenever no exception was stored, even if fewer items than
            // wanted were found.
            if (output.Exception == null)
            {
                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(output));
            }
            else OnVideoSearchError(new ParserVideoSearchErrorEventArgs2(output.Exception));

            return output;
        }

        #endregion

        #region PlaylistResult

        public override PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount) {
            // Throws PortalDeactivatedException for an inactive portal outside check mode, and
            // PlaylistNotSupportException otherwise, so this method never returns.
            if (!ParserInformation.Active && !IsCheckMode) throw new PortalDeactivatedException();
            throw new PlaylistNotSupportException();
        }

        public override PlaylistResult2 getPlaylist(string playlistUrl) {
            throw new PlaylistNotSupportException();
        }

     
        #endregion

        public override bool IsPlaylistQueryString(string url) {
            return false;
        }

        /// <summary>
        /// Reads the comma-separated keywords meta tag into a list. Entries aren't trimmed, so "a,
        /// b" gives "a" and " b". A page without the tag yields an empty list.
        /// </summary>
        private ComparableBindingList<string> GetTagList(String html)
        {
            ComparableBindingList<string> tags = new ComparableBindingList<string>();
            Match match = Regex.Match(html, videoItemTagPattern);
            if(match.Success)
            {
                String tagString = match.Groups["Tags"].Value;

                string[] tagArray = tagString.Split(new char [] {','},StringSplitOptions.RemoveEmptyEntries);

                tags = new ComparableBindingList<string>(tagArray);

            }
            return tags;
        }

        #endregion


        #region override methods

        /// <summary>
        /// A video page URL must have a host listed in ParserInformation.Addresses and contain
        /// "?documentId=". A string that isn't an absolute URI makes the Uri constructor throw, and
        /// the method then returns false.
        /// </summary>
        public override bool IsVideoQueryString(string queryString) {
            try
            {
                Uri uri = new Uri(queryString);
                return ParserInformation.Addresses.Contains(uri.Host) && Regex.IsMatch(queryString, @"\?documentId=");
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion
        
        
    }
}
