/*
 * Scrapes a video portal. The search flow builds a query from BaseAddress, fetches the search
 * page, and applies each pattern from getVideoSearchRegexPattern to turn list items into
 * VideoSearchResultItem2 entries, one page at a time. The item flow fetches one video page and
 * reads title, id, description, thumbnail and a media server base from it. It then fetches an XML
 * descriptor built from that base and id, and adds one VideoInfo2 for each mp4 or flv <type>
 * block. Playlists are not supported, and IsVideoQueryString decides which URLs the item flow
 * accepts. All methods read the inherited ParserInformation, and search raises the base class
 * events in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Text.RegularExpressions;
using SolteVan.Representations;
using SolteVan.VideoSites2;

namespace SolteVan.PortalParser
{
    /// <summary>
    /// Overrides the search, item and playlist hooks of VideoSiteParserBase2; only video search and
    /// single-video extraction do real work.
    /// </summary>
    [Parser(Name = "SpiegelOnline")]
    class SpiegelOnlineParser : VideoSiteParserBase2
    {
        // Clip/Playlist URLs
        // http://www.spiegel.de/video/video-17526.html
        // http://www.spiegel.de/video/video-1272729.html
        // http://www.spiegel.de/video/video-17086.html
        // http://www.spiegel.de/thema/abgehoert/

        // Search URL
        // http://www.spiegel.de/video/suche/index.html

        //Clip POST-Data
        // suchbegriff=test&offset=0&pageNumber=1

        // Search Regex-Pattern

        private const string videoItemTitlePattern = @"<div\s*class=""module-title""[^>]*>(?<Title>[^<]*)</div[^>]*>";
        /// <summary>
        /// Captures the text of the first &lt;p&gt; that directly follows a closing div tag, since
        /// Regex.Match returns only the first match in the page.
        /// </summary>
        private const string videoItemDescriptionPattern = @"</div[^>]*>\s*<p[^>]*>\s*(?<Description>[^<]*)</p[^>]*>";
        /// <summary>
        /// The captured id goes between the server base and ".xml" to form the descriptor URL in
        /// getVideoItem.
        /// </summary>
        private const string videoItemIdVideoPattern = @"var\s*spMetadataAssetId\s*='(?<IdVideo>[^']*)'";
        private const string videoItemThumbnailPattern = @"var\s*poster\s*=\s*""(?<ThumbnailUrl>[^""]*)""";
        /// <summary>
        /// This server base is the prefix for the descriptor URL and for every download filename
        /// read from the descriptor.
        /// </summary>
        private const string videoItemUrlMediaInfo = @"var\s*server\s*=\s*""(?<UrlSourceMediaInfo>[^""]*)""";
        /// <summary>
        /// Matches one whole &lt;type&gt; block only when its children appear in exactly this order
        /// with only whitespace between them. Filename, width, height and duration are captured,
        /// and the other child values are matched but discarded. A block with a missing or
        /// reordered child is skipped.
        /// </summary>
        private const string videoItemInfoMediaType = @"<type[^>]*>\s*<filename[^>]*>(?<DownloadUrl>[^<]*)</filename[^>]*>\s*<fileitem[^>]*>[^<]*</fileitem[^>]*>\s*<codec[^>]*>[^<]*</codec[^>]*>\s*<totalbitrate[^>]*>[^<]*</totalbitrate[^>]*>\s*<averagebitrate[^>]*>[^<]*</averagebitrate[^>]*>\s*<videobitrate[^>]*>[^<]*</videobitrate[^>]*>\s*<audiobitrate[^>]*>[^<]*</audiobitrate[^>]*>\s*<width[^>]*>(?<VideoWidth>[^<]*)</width[^>]*>\s*<height[^>]*>(?<VideoHeight>[^<]*)</height[^>]*>\s*<ratio[^>]*>\s*<w[^>]*>[^<]*</w[^>]*>\s*<h[^>]*>[^<]*</h[^>]*>\s*</ratio[^>]*>\s*<duration[^>]*>(?<Duration>[^<]*)</duration[^>]*>\s*<framerate[^>]*>[^<]*</framerate[^>]*>\s*</type[^>]*>";

        /// <summary>
        /// These names must equal the named groups built into getVideoSearchRegexPattern, because
        /// getVideoSearchResult reads match groups by these strings.
        /// </summary>
        string videoPageUrlGroupName = "VideoPageUrl";
        string titleGroupName = "Title";
        string thumbnailUrlGroupName = "ThumbnailUrl";
        string addDateGroupName = "PublishDate";
        string descriptionGroupName = "Description";
        string durationGroupName = "Duration";
        string viewsGroupName = "Views";

        public SpiegelOnlineParser() : base()
        {
        }

        /// <summary>
        /// The parser information passed here becomes ParserInformation, which supplies base
        /// address, encoding, protocols and the active or searchable flags.
        /// </summary>
        public SpiegelOnlineParser(ParserInformation2 parserInfo)
            : base(parserInfo)
        {
        }

        /// <summary>
        /// Each returned pattern is run against every fetched search page. The single pattern
        /// expects an anchor carrying href, title and an img src, then a date inside &lt;b&gt;, an
        /// optional &lt;strong&gt;, a description span and a trailing empty span, with only
        /// whitespace between tags.
        /// </summary>
        protected override string[] getVideoSearchRegexPattern()
        {
            List<string> regexList = new List<string>();

            regexList.Add(@"<li[^>]*>\s*<a\s*class=""[^""]*""\s*href=""(?<" + this.videoPageUrlGroupName + @">[^""]*)""\s*onclick=""[^""]*""\s*title=""(?<" + this.titleGroupName + @">[^""]*)""[^>]*>\s*<img\s*class=""[^""]*""\s*src=""(?<" + this.thumbnailUrlGroupName + @">[^""]*)[^>]*>\s*<span[^>]*>\s*<[^>]*>[^<]*</span[^>]*>\s*<span[^>]*>\s*<b[^>]*>\s*(?<" + this.addDateGroupName + @">[^<]*)</b[^>]*>\s*</span[^>]*>\s*<span[^>]*>\s*(<strong[^>]*[^<]*</strong[^>]*>)?[^<]*<span[^>]*>[^<]*</span[^>]*>\s*</span[^>]*>\s*<span[^>]*>\s*(?<" + this.descriptionGroupName + @">[^<]*)</span[^>]*>\s*<span[^>]*>\s*</span[^>]*>\s*</a[^>]*>\s*</li[^>]*>");
            
            return regexList.ToArray();
        }

        /// <summary>
        /// The address is BaseAddress plus a fixed search path. The search term is URL-encoded, so
        /// "a b" becomes "suchbegriff=a+b", and page 2 gives "pageNumber=2".
        /// </summary>
        protected override QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly)
        {
            QueryString qs = new QueryString();
            qs.Address = string.Format("{0}/video/suche/index.html", this.ParserInformation.BaseAddress);
            qs.Data = string.Format("suchbegriff={0}&offsets={2}&pageNumber={1}", HttpUtility.UrlEncode(searchTerm), pageNumberOrOffset.ToString(), "154");

            return qs;
        }

        /// <summary>
        /// Always returns a VideoItemResult2; failures are caught and stored in its Exception with
        /// UnknownError, not thrown to the caller.
        /// </summary>
        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult)
        {
            VideoItemResult2 vidItemRes = new VideoItemResult2();
            vidItemRes.SearchResultItem = searchResult;
            vidItemRes.ParserName = this.ParserInformation.ParserName;

            try
            {
                // The throw is caught below, so a deactivated portal shows up as UnknownError with
                // a PortalDeactivatedException, unless check mode is on.
                if (!this.ParserInformation.Active && !this.IsCheckMode)
                    throw new PortalDeactivatedException();

                // VideoItem is set before any request, so a later failure still leaves a non-null
                // item holding only the page URL and protocols.
                VideoItem2 videoItem = new VideoItem2();
                videoItem.VideoPageUrl = searchResult.VideoPageURL;
                videoItem.Protocols = this.ParserInformation.Protocols;
                vidItemRes.VideoItem = videoItem;

                // When the page comes back empty, all scraping is skipped and the item keeps just
                // its URL and protocols.
                string output = this.MakeRequestAndGetResponseText(searchResult.VideoPageURL, null, "Get", "text/html", this.ParserInformation.Encoding);

                if (!string.IsNullOrEmpty(output))
                {
                    //String Title
                    Match matchTitle = System.Text.RegularExpressions.Regex.Match(output, videoItemTitlePattern);
                    // Every scraped field falls back to the value already in the search result
                    // when its pattern does not match.
                    if (matchTitle.Success)
                        videoItem.Title = this.prepareString(matchTitle.Groups["Title"].Value);
                    else
                        videoItem.Title = searchResult.Title;

                    //String IdVideo
                    string idVideo = string.Empty;
                    // If no id is found it stays empty, and the descriptor URL becomes the server
                    // base plus ".xml".
                    Match matchIdVideo = System.Text.RegularExpressions.Regex.Match(output, videoItemIdVideoPattern);
                    if (matchIdVideo.Success)
                        idVideo = matchIdVideo.Groups["IdVideo"].Value;


                    //String Description
                    Match matchDescription = System.Text.RegularExpressions.Regex.Match(output, videoItemDescriptionPattern);
                    if (matchDescription.Success)
                        videoItem.Description = matchDescription.Groups["Description"].Value;
                    else
                        videoItem.Description = searchResult.Description;

                    //String ThumbnailUrl
                    Match matchThumbnailUrl = System.Text.RegularExpressions.Regex.Match(output, videoItemThumbnailPattern);
                    if (matchThumbnailUrl.Success)
                        videoItem.ThumbnailUrl = matchThumbnailUrl.Groups["ThumbnailUrl"].Value;
                    else
                        videoItem.ThumbnailUrl = searchResult.ThumbnailUrl;

                    //String Duration
                    string duration = searchResult.Duration;

                    //MediaInfoUrlSource
                    string urlSourceMediaInfo = string.Empty;
                    // Without a server base, no descriptor is requested and Videos gets nothing
                    // added.
                    Match matchUrlSourceMediaInfo = System.Text.RegularExpressions.Regex.Match(output, videoItemUrlMediaInfo);
                    if (matchUrlSourceMediaInfo.Success)
                        urlSourceMediaInfo = matchUrlSourceMediaInfo.Groups["UrlSourceMediaInfo"].Value;

                    

                    // create the url to the video information
                    if (!string.IsNullOrEmpty(urlSourceMediaInfo))
                    {
                        // Plain concatenation with no separator, so base B and id 123 give
                        // B123.xml; the base must already end in a slash for a path.
                        string urlMediaInfo = urlSourceMediaInfo + idVideo + ".xml";
                        string mediaInfo = this.MakeRequestAndGetResponseText(urlMediaInfo, null, "Get", "text/html", this.ParserInformation.Encoding);

                        if (!string.IsNullOrEmpty(mediaInfo))
                        {
                            // Each matching <type> block is one candidate rendition of the video.
                            MatchCollection matchColMediaInfoType = System.Text.RegularExpressions.Regex.Matches(mediaInfo, videoItemInfoMediaType);

                            foreach (Match matchMediaType in matchColMediaInfoType)
                            {
                                VideoInfo2 videoInfo = new VideoInfo2();
                                

                                //String DownloadUrl
                                videoInfo.Url = urlSourceMediaInfo + matchMediaType.Groups["DownloadUrl"].Value;
                                videoInfo.Extension = this.getExtensionUrl(videoInfo.Url);

                                // Only entries whose URL contains mp4 or flv are kept; mov, m4v,
                                // m3u8 and f4m entries are dropped.
                                if (videoInfo.Extension.ToLower().Contains(".mp4") || videoInfo.Extension.ToLower().Contains(".flv"))
                                {
                                    videoInfo.Duration = matchMediaType.Groups["Duration"].Value;
                                    // The raw duration in seconds is reformatted to minutes and
                                    // seconds by getDurationVideo.
                                    videoInfo.Duration = this.getDurationVideo(videoInfo.Duration);

                                    string tempWidth = matchMediaType.Groups["VideoWidth"].Value;
                                    string tempHeight = matchMediaType.Groups["VideoHeight"].Value;
                                    int width;
                                    int height;

                                    // Resolution is set only when both width and height parse as
                                    // integers; otherwise it keeps its default.
                                    if (int.TryParse(tempWidth, out width) && int.TryParse(tempHeight, out height))
                                        videoInfo.Resolution = new Resolution2(width, height);

                                    videoItem.Videos.Add(videoInfo);
                                }
                            }
                        }
                    }                    
                }
            }
            catch (Exception ex)
            {
                vidItemRes.Exception = ex;
                vidItemRes.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }

            // A result still holding Count after the try block becomes ContentFound, while an
            // UnknownError set in the catch is kept.
            if (vidItemRes.VideoItem == null)
                vidItemRes.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            else
                if (vidItemRes.ExtractionResult == VideoItemExtractionResult2.Count)
                    vidItemRes.ExtractionResult = VideoItemExtractionResult2.ContentFound;

            return vidItemRes;
        }
        
        /// <summary>
        /// Raises OnVideoSearchStarted once. For each match it raises progress and before-added
        /// events, and each item actually added raises an added event. The search ends with exactly
        /// one of the successful-end, stopped or error events.
        /// </summary>
        public override VideoSearchResult2 getVideoSearchResult(string searchTerm, int wantedResultCount, bool SearchHDOnly)
        {
            VideoSearchResult2 searchResult = new VideoSearchResult2();
            searchResult.SearchTerm = searchTerm;
            searchResult.SearchHQOnly = SearchHDOnly;
            DateTime searchStartTime = DateTime.Now;

            try
            {
                if (!this.ParserInformation.Active && !this.IsCheckMode)
                    throw new PortalDeactivatedException();

                if (!this.ParserInformation.CanSearch && !this.IsCheckMode)
                    throw new PortalNotSearchableException();

                // Zero or negative counts throw here and are reported through OnVideoSearchError,
                // not thrown to the caller.
                if (wantedResultCount <= 0)
                    throw new Exception("The amount of results must be greater than 0.");

                // pageNumber is increased once per pattern run, so with the single pattern it
                // moves forward by one page each loop pass.
                int pageNumber = 1;
                int remainingResultCount = wantedResultCount;
                string[] regexPatterns = this.getVideoSearchRegexPattern();
                int currentResultCount = 0;

                OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2());

                while (true)
                {
                    // Reset for each page; after the foreach it holds the match count of the last
                    // pattern tried on that page.
                    int matchesCountInPages = 0;

                    // Create QueryString
                    QueryString qs = getVideoSearchQueryString(searchTerm, pageNumber, wantedResultCount, SearchHDOnly);
                    // Fetch HTML with POST - Pattern is the same for POST and Search
                    string output = this.MakeRequestAndGetResponseText(qs, "Get", "text/html", this.ParserInformation.Encoding);

                    // Execute Regex for all search-Patterns
                    foreach (string regexPattern in regexPatterns)
                    {
                        MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(output, regexPattern);

                        matchesCountInPages = matches.Count;

                        // A pattern with no matches skips the page increment and the
                        // remaining-count subtraction for that pattern.
                        if (matchesCountInPages == 0)
                            continue;

                        for (int i = 0; i < matches.Count; i++)
                        {
                            //If we have collected the wanted amount of results, we can quit
                            
                            if (searchResult.Videos.Count == wantedResultCount)
                            {
                                // Checked before each match, so a page with more matches than
                                // needed stops as soon as the wanted count is reached. This return
                                // bypasses the final event block and raises its own successful-end
                                // event.
                                searchResult.Duration = DateTime.Now - searchStartTime;
                                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(searchResult));
                                return searchResult;
                            }

                            // Raise progress event, so that user-code can do the progress report
                            ParserVideoSearchProgressEventArgs2 progressArgs = new ParserVideoSearchProgressEventArgs2(searchResult.Videos.Count);
                            // Handlers receive the current item count and may set Cancel to stop
                            // the search.
                            OnVideoSearchProgress(progressArgs);

                            // Check if the user code wants to cancel the search
                            if (CancelVideoSearch || progressArgs.Cancel)
                            {
                                searchResult.Duration = DateTime.Now - searchStartTime;
                                // The flag is cleared so the next search on this parser does not
                                // start out cancelled.
                                CancelVideoSearch = false;
                                OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(searchResult));
                                return searchResult;
                            }

                            VideoSearchResultItem2 item = new VideoSearchResultItem2();
                            item.ParserName = base.ParserInformation.ParserName;

                            item.Duration = matches[i].Groups[durationGroupName].Value;
                            item.ThumbnailUrl = HttpUtility.HtmlDecode(matches[i].Groups[thumbnailUrlGroupName].Value);
                            item.Title = this.prepareString(matches[i].Groups[titleGroupName].Value);
                            item.Views = matches[i].Groups[viewsGroupName].Value;
                            // The captured href is appended to BaseAddress, so base B and href
                            // /video/x.html give B/video/x.html; hrefs must be relative paths.
                            item.VideoPageURL = string.Format("{0}{1}", this.ParserInformation.BaseAddress, matches[i].Groups[videoPageUrlGroupName].Value);
                            item.Description = this.prepareString(matches[i].Groups[descriptionGroupName].Value);
                            
                            BeforeParserVideoSearchItemAddedEventArgs2 addedArgs = new BeforeParserVideoSearchItemAddedEventArgs2(item, searchResult.Videos.Count);
                            // A handler that cancels here only skips this item; the search
                            // continues with the next match.
                            OnBeforeVideoSearchItemAdded(addedArgs);

                            if (!addedArgs.Cancel)
                            {
                                // Duplicates are found by comparing VideoPageURL with every item
                                // already collected.
                                bool searchResultItemExists = false;
                                if (searchResult.Videos.Count != 0)
                                {
                                    //If one of the parsers returns a result which is already in this collection, we skip this whole item
                                    foreach (VideoSearchResultItem2 vid in searchResult.Videos)
                                    {
                                        if (vid.VideoPageURL == item.VideoPageURL)
                                        {
                                            searchResultItemExists = true;
                                            wantedResultCount--;
                                        }
                                    }

                                    if (!searchResultItemExists)
                                    {
                                        //And if THIS parser is the one to return a search result we already have in our collection, we skip it as well
                                        searchResult.Videos.Add(item);
                                        OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(item));
                                        currentResultCount++;
                                    }
                                }

                                // The first item of a search is added here, because the duplicate
                                // check only runs when the list is already non-empty. Once that
                                // branch has added an item, the count is at least one, so this
                                // branch cannot add it a second time.
                                if (searchResult.Videos.Count == 0)
                                {
                                    searchResult.Videos.Add(item);
                                    OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(item));
                                    currentResultCount++;
                                }
                            }
                            // Remove the last search result that was found so far from the output. If we don`t do that, it can happen
                            // that we find    again and again the same item
                            output.Replace(matches[i].Value, string.Empty);
                            
                        }
                        
                        // Removes the items this page added from the remaining count. Asking for
                        // 10 with 6 found on page 1 leaves 4, so another page is fetched.
                        remainingResultCount -= currentResultCount;
                        currentResultCount = 0;
                        pageNumber++;
                    }

                    // Stop search as no further result could be found
                    if (matchesCountInPages == 0)
                        remainingResultCount = 0;

                    // No further results to search?
                    if (remainingResultCount <= 0)
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including the precondition throws above, ends the search and is
                // kept on the result for the error event.
                searchResult.Exception = ex;
            }

            searchResult.Duration = DateTime.Now - searchStartTime;

            if (searchResult.Exception == null)
                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(searchResult));
            else
                OnVideoSearchError(new ParserVideoSearchErrorEventArgs2(searchResult.Exception));

            return searchResult;
        }

        /// <summary>
        /// Turns a seconds string into minutes and seconds without zero padding: "125" gives 2 and
        /// 5, so "2:5". Non-numeric input is returned unchanged.
        /// </summary>
        private string getDurationVideo(string seconds)
        {
            int min;
            int sec;

            if (int.TryParse(seconds, out sec))
            {
                min = sec / 60;
                sec = sec % 60;
                seconds = min + ":" + sec;
            }

            return seconds;
        }

        /// <summary>
        /// Checks substrings anywhere in the lowercased URL in a fixed order, and the first hit
        /// wins. A URL containing both "flv" and "mp4" yields ".mp4", and one containing none
        /// yields an empty string.
        /// </summary>
        private string getExtensionUrl(string url)
        {
            string extensionFile = string.Empty;

            if (url.ToLower().Contains("mp4"))
                extensionFile = ".mp4";
            else if (url.ToLower().Contains("flv"))
                extensionFile = ".flv";
            else if (url.ToLower().Contains("mov"))
                extensionFile = ".mov";
            else if (url.ToLower().Contains("m4v"))
                extensionFile = ".m4v";
            else if (url.ToLower().Contains("m3u8"))
                extensionFile = ".m3u8";
            else if (url.ToLower().Contains("f4m"))
                extensionFile = ".f4m";
            else
                extensionFile = "";

            return extensionFile;
        }

        /// <summary>
        /// Returns an empty pattern array, since playlist search is not supported.
        /// </summary>
        protected override string[] getPlaylistSearchRegexPattern()
        {
            List<string> pattern = new List<string>();

            return pattern.ToArray();
        }

        /// <summary>
        /// All playlist operations throw PlaylistNotSupportException.
        /// </summary>
        protected override QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results)
        {
            throw new SolteVan.Representations.PlaylistNotSupportException();
        }

        public override PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount)
        {
            throw new SolteVan.Representations.PlaylistNotSupportException();
        }

        public override PlaylistResult2 getPlaylist(string playlistUrl)
        {
            throw new SolteVan.Representations.PlaylistNotSupportException();
        }

        /// <summary>
        /// No URL is ever treated as a playlist.
        /// </summary>
        public override bool IsPlaylistQueryString(string url)
        {
            return false;
        }

        /// <summary>
        /// True only when the host is in ParserInformation.Addresses and the string contains
        /// "/video/video-" followed by optional digits and a dot, as in /video/video-17526.html.
        /// Strings that are not valid absolute URIs make the Uri constructor throw, and the catch
        /// turns that into false.
        /// </summary>
        public override bool IsVideoQueryString(string queryString)
        {
            try
            {
                Uri url = new Uri(queryString);
                bool isMainHost = this.ParserInformation.Addresses.Contains(url.Host);
                bool matchEmbedFormat = Regex.IsMatch(queryString, @"/video/video-[\d]*\.");

                return isMainHost ? matchEmbedFormat : false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

}
