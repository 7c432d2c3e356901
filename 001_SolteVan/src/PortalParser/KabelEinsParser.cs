/*
 * Turns portal pages into video search results and single video items by fetching HTML and
 * matching regular expressions against it. A search requests result pages one after another
 * through getVideoSearchQueryString, matches each page with the pattern from
 * getVideoSearchRegexPattern, and raises started, progress, item and end events while it collects
 * items. getVideoItem fetches one clip page, reads its meta tags, and builds the stream address
 * from a file name and a region token found in inline script, using the geoHosts table that both
 * constructors fill. Playlists are not supported: the playlist members throw, return an empty
 * pattern list or return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SolteVan.Representations;
using System.Text.RegularExpressions;
using System.Web;
using SolteVan.VideoSites2;


namespace SolteVan.PortalParser
{
    /// <summary>
    /// Represents the Parser for the KabelEins portal
    /// </summary>
    [Parser(Name = "KabelEins")]
    public class KabelEinsParser : VideoSiteParserBase2
    {
        #region regex patterns

        //Title: <meta name="title" content="Kabel Eins - TV total"/>
        private const string titlePattern =
            @"<meta\s*name=""title""\s*content=""(?<Title>[^""]*)""\s*/>";
        
        //Video: <source src="http://i.kabeleins.de/video/2412/185440/tv_total_182_090713_159y0lhvcz_141x080.mp4" type="video/mp4" />
        private const string videoUrlPattern =
            @"<source\s*src=""(?<VideoUrl>[^""]*)""[^>]*>";

        //Duration:         <meta name="video_duration" content="1635"/>
        private const string durationPattern =
            @"<meta\s*name=""video_duration""\s*content=""(?<Duration>[^""]*)""\s*/>";

        //Description:      <meta name="description" content="Seit 1999 macht TV total die Woche zur Beute ..."/>
        private const string descriptionPattern =
            @"<meta\s*name=""description""\s*content=""(?<Description>[^""]*)""\s*/>";

        //ThumbnailUrl:     <link rel="image_src" href="http://i.kabeleins.de/video/2412/185440/tv_total_182_090713_159y0lhvcz_890x500.jpg"/>
        private const string thumbnailUrlPattern =
            @"<link\s*rel=""image_src""\s*href=""(?<ThumbnailUrl>[^""]*)""\s*/>";

        //PublishDate:      <meta name="video_broadcast_date" content="09.07.2013 23:55"/>
        private const string publishDatePattern =
            @"<meta\s*name=""video_broadcast_date""\s*content=""(?<PublishDate>[^""]*)""\s*/>";

        //"downloadFilename":"tv_total_182_090713_159y0lhvcz","geoblocking":"de",
        private const string downloadFilenameIdentifierPattern =
            @"""downloadFilename"":""(?<FileName>[^""]*)"",""geoblocking"":""(?<GeoToken>[^""]*)"",";

        #endregion

        #region servers

        /// <summary>
        /// Maps the region token read from a clip page to the stream host prefix that getVideoUrl
        /// puts before the file name; a token missing from this map makes getVideoUrl return null.
        /// </summary>
        private Dictionary<string, string> geoHosts;

        #endregion


        /// <summary>
        /// Both constructors fill geoHosts with the same three entries, so a change to the table
        /// has to be made in both.
        /// </summary>
        public KabelEinsParser()
        {
            geoHosts = new Dictionary<string, string>()
            {
                { "de", "rtmpte://pssimkabel1fs.fplive.net/pssimkabel1ls/geo_d/" },
                { "de_at_ch", "rtmpte://pssimkabel1fs.fplive.net/pssimkabel1ls/geo_d_at_ch/" },
                { "ww", "rtmpte://pssimkabel1fs.fplive.net/pssimkabel1ls/geo_worldwide/" }
            };
        }

        /// <summary>
        ///KabelEinsParser constructor using an initialized parser information.
        /// </summary>
        /// <param name="parserInfo">The parser information.</param>
        public KabelEinsParser(ParserInformation2 parserInfo) : base(parserInfo)
        {
            geoHosts = new Dictionary<string, string>()
            {
                { "de", "rtmpte://pssimkabel1fs.fplive.net/pssimkabel1ls/geo_d/" },
                { "de_at_ch", "rtmpte://pssimkabel1fs.fplive.net/pssimkabel1ls/geo_d_at_ch/" },
                { "ww", "rtmpte://pssimkabel1fs.fplive.net/pssimkabel1ls/geo_worldwide/" }
            };
        }

        #region overwritten methods

        /// <summary>
        /// Each match of this pattern is one result block, and getVideoSearchResult reads its named
        /// groups by exactly these names; renaming a group here without changing the reads there
        /// leaves those fields empty.
        /// </summary>
        protected override string[] getVideoSearchRegexPattern()
        {
            List<string> regexPatterns = new List<string>();

            string videoPageUrlGroupName1 = "VideoPageUrl";
            string titleGroupName1 = "Title";
            string descriptionGroupName1 = "Description";
            string thumbnailUrlGroupName1 = "ThumbnailUrl";
            string publishDateGroupName1 = "PublishDate";
            string durationGroupName1 = "Duration";

            // The pattern expects a fixed nesting: an outer div holding a text div (linked title,
            // description paragraph, a second link) and a media div (thumbnail, a div with date
            // and duration paragraphs, an empty link). The [^<]* groups stop at the next tag, so
            // getVideoSearchResult removes b tags before matching, which lets highlighted words
            // inside titles and descriptions still match.
            regexPatterns.Add(
                @"<div[^>]*>\s*" +
                    @"<div[^>]*>\s*" +
                        @"<p[^>]*>\s*" +
                            @"<a\s*href=""(?<" + videoPageUrlGroupName1 + @">[^""]*)""[^>]*>(?<" + titleGroupName1 + @">[^<]*)</a>\s*" +
                        @"</p>\s*" +
                        @"<p[^>]*>(?<" + descriptionGroupName1 + @">[^<]*)</p>\s*" +
                        @"<p[^>]*>\s*" +
                            @"<a[^>]*>[^<]*</a>\s*" +
                        @"</p>\s*" +
                    @"</div>\s*" +
                    @"<div[^>]*>\s*" +
                        @"<img\s*src=""(?<" + thumbnailUrlGroupName1 + @">[^""]*)""[^>]*>\s*" +
                        @"<div[^>]*>\s*" +
                            @"<p[^>]*>(?<" + publishDateGroupName1 + @">[^<]*)</p>\s*" +
                            @"<p[^>]*>(?<" + durationGroupName1 + @">[^<]*)</p>\s*" +
                        @"</div>\s*" +
                        @"<a[^>]*>\s*" +
                        @"</a>\s*" +
                    @"</div>\s*" +
                @"</div>"
                );

            return regexPatterns.ToArray();
        }

        /// <summary>
        /// Returns an empty array, as this parser offers no playlist search.
        /// </summary>
        protected override string[] getPlaylistSearchRegexPattern()
        {
            List<string> regexPatterns = new List<string>();

            return regexPatterns.ToArray();
        }

        protected override QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly)
        {
            QueryString queryString = new QueryString();
            queryString.Address = string.Format("{0}/suche", ParserInformation.BaseAddress);
            // The page number goes into p and the search term is inserted URL encoded. The
            // results count is not sent, so the page size is whatever the portal uses.
            queryString.Data = string.Format("p={0}&s={1}&searchtype=video", pageNumberOrOffset, HttpUtility.UrlEncode(searchTerm));

            return queryString;
        }

        /// <summary>
        /// Playlist search is not offered; any call throws.
        /// </summary>
        protected override QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results)
        {
            throw new PlaylistNotSupportException();
        }

        #endregion

        #region IParser

        /// <summary>
        /// Gets the video item.
        /// </summary>
        /// <param name="searchResult">The search result.</param>
        /// <returns>A <see cref="VideoItemResult2" /> object which contains the extraction result for the given video specified by the search result item and matches the extraction result code.</returns>
        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult)
        {
            // The result is created before the try block so that an exception raised inside it is
            // stored on the result rather than passed to the caller.
            VideoItemResult2 result = new VideoItemResult2();
            result.SearchResultItem = searchResult;
            result.ParserName = ParserInformation.ParserName;

            try
            {
                //check if this parser is active, if not, this method should not run at all
                if (!ParserInformation.Active && !IsCheckMode)
                {
                    // Caught below like any other exception, so a deactivated portal yields
                    // UnknownError with this exception attached.
                    throw new PortalDeactivatedException();
                }

                //store the raw video informations from the portal in an intermediate object
                VideoItem2 videoItem = new VideoItem2();
                videoItem.VideoPageUrl = searchResult.VideoPageURL;
                videoItem.Protocols = ParserInformation.Protocols;
                // Assigned before the request, so the final check sees a non-null VideoItem even
                // when a later step fails; only a failure before this point leads to the null
                // branch.
                result.VideoItem = videoItem;

                #region make the request

                // Fetches the clip page with a GET request, no post data and the portal's
                // configured encoding; all meta tags and the download identifier are read from
                // this one response.
                string html = MakeRequestAndGetResponseText(
                    searchResult.VideoPageURL,
                    null,
                    "Get",
                    "text/html",
                    ParserInformation.Encoding
                    );

                #endregion

                #region parse the response

                // Each meta pattern takes only its first match, and a missing tag just leaves the
                // field unset without failing the extraction; only the download identifier decides
                // the result code.
                Match title = Regex.Match(
                    html,
                    titlePattern
                    );

                if (title.Success)
                {
                    videoItem.Title = title.Groups["Title"].Value;
                }

                Match description = Regex.Match(
                    html,
                    descriptionPattern
                    );
                if (description.Success)
                {
                    // Only the description goes through prepareString; title, thumbnail and date
                    // are stored as found.
                    videoItem.Description = prepareString(description.Groups["Description"].Value);
                }

                Match thumbnailUrl = Regex.Match(
                    html,
                    thumbnailUrlPattern
                    );

                if (thumbnailUrl.Success)
                {
                    videoItem.ThumbnailUrl = thumbnailUrl.Groups["ThumbnailUrl"].Value;
                }

                Match publishDate = Regex.Match(
                    html,
                    publishDatePattern
                    );

                if (publishDate.Success)
                {
                    // The date is kept as the text from the page, in the form shown next to its
                    // pattern, without parsing.
                    videoItem.PublishDate = publishDate.Groups["PublishDate"].Value;
                }

                // File name and region token come from one inline fragment where downloadFilename
                // must be followed directly by geoblocking; another key order or added spaces
                // means no match and a ParsingError result.
                Match downloadFilenameMatch = Regex.Match(
                    html,
                    downloadFilenameIdentifierPattern
                    );

                if (downloadFilenameMatch.Success)
                {
                    // Example: token "de" with file name "clip" gives the prefix stored under "de"
                    // followed by "clip"; a token not in geoHosts gives null and the result
                    // LocationBasedContent.
                    string videoUrl = getVideoUrl(downloadFilenameMatch.Groups["FileName"].Value, downloadFilenameMatch.Groups["GeoToken"].Value);
                    if (!string.IsNullOrEmpty(videoUrl))
                    {
                        VideoInfo2 videoObject = new VideoInfo2();
                        videoObject.Url = videoUrl;
                        // Path.GetExtension looks only after the last slash, so a file name
                        // without a dot, like the sample next to the pattern, gives an empty
                        // extension rather than part of the host name.
                        videoObject.Extension = System.IO.Path.GetExtension(videoObject.Url);

                        #region get the duration

                        // The duration is read only once a stream URL was built, and is kept as
                        // the raw content text.
                        Match durationMatch = Regex.Match(
                            html,
                            durationPattern
                            );
                        if (durationMatch.Success)
                        {
                            videoObject.Duration = durationMatch.Groups["Duration"].Value;
                        }

                        #endregion

                        // A successful match adds exactly one video and leaves ExtractionResult
                        // unassigned, so the final check marks it ContentFound.
                        videoItem.Videos.Add(videoObject);
                    }
                    else
                    {
                        result.ExtractionResult = VideoItemExtractionResult2.LocationBasedContent;
                    }
                }
                else
                {
                    // Without the download identifier no stream address can be built.
                    result.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                }
                #endregion
            }
            catch (Exception exception)
            {
                result.Exception = exception;
                // Every exception, including the deactivation check and request failures, becomes
                // UnknownError with the exception kept for the caller.
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }

            //sets the result code to the right value
            if (result.VideoItem == null)
            {
                // A null VideoItem can only follow a failure before it was assigned, and is
                // reported as UnknownError.
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }
            else if (result.ExtractionResult == VideoItemExtractionResult2.Count)
            {
                // The branches above assign only LocationBasedContent, ParsingError or
                // UnknownError, so a result still equal to Count here is one where a video was
                // added; it becomes ContentFound.
                result.ExtractionResult = VideoItemExtractionResult2.ContentFound;
            }

            //the end
            return result;
        }

        /// <summary>
        /// Requests result pages until wantedResultCount items are collected, a page has no
        /// matches, an item repeats, or a listener cancels. Each way out raises an end event:
        /// successful end, stopped, or error.
        /// </summary>
        public override VideoSearchResult2 getVideoSearchResult(string searchTerm, int wantedResultCount, bool SearchHDOnly)
        {
            //start the watch
            VideoSearchResult2 result = new VideoSearchResult2();
            result.SearchTerm = searchTerm;
            result.SearchHQOnly = SearchHDOnly;
            // Start time for result.Duration, which is refreshed at each exit so it spans the
            // whole search.
            DateTime now = DateTime.Now;

            try
            {
                //check if this parser is active, if not, this method should not run at all
                if (!ParserInformation.Active && !IsCheckMode)
                {
                    // Like the checks below, this is caught at the end of the method: the caller
                    // gets a result with Exception set and the error event is raised.
                    throw new PortalDeactivatedException();
                }

                //check if this portal is searchable, if not, this method should not run at all
                if (!ParserInformation.CanSearch && !IsCheckMode)
                {
                    throw new PortalNotSearchableException();
                }

                // Thrown inside the try block, so a count of zero or less comes back as a result
                // carrying this exception instead of a throw.
                if (wantedResultCount <= 0)
                {
                    throw new Exception("The amount of results must be greater than 0.");
                }


                // Pages are counted from 1 and the number goes straight into the p parameter of
                // the query.
                int page = 1; // start page
                // open counts results still wanted; each page that matched lowers it by the items
                // added from that page, counted in i.
                int open = wantedResultCount;   //the amount of open results

                //regex patterns check
                string[] regexPatterns = getVideoSearchRegexPattern();

                // i counts items added from the current page's matches and is reset after each
                // matching page.
                int i = 0;


                // Raised once, before the first request.
                OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2(this.ParserInformation));

                do
                {
                    string searchCode;
                    int matches = 0;

                    // Only the page number changes between rounds; wantedResultCount is passed
                    // along but not put into the query.
                    QueryString queryString = getVideoSearchQueryString(searchTerm, page, wantedResultCount, SearchHDOnly);

                    #region make the request

                    searchCode = MakeRequestAndGetResponseText(
                        queryString,
                        "Get",
                        "text/html",
                        ParserInformation.Encoding
                        );

                    #endregion

                    #region replace { b } tags

                    // Bold tags are removed so highlighted search words do not split a title or
                    // description, which the pattern reads up to the next tag.
                    searchCode = searchCode.Replace("<b>", "");
                    searchCode = searchCode.Replace("</b>", "");

                    #endregion

                    #region search trough the whole result text
                    // With one pattern in the array this loop runs once per page; matches keeps
                    // the count from the last pattern, and zero ends paging.
                    foreach (string pattern in regexPatterns)
                    {
                        MatchCollection mc = Regex.Matches(
                            searchCode,
                            pattern);

                        matches = mc.Count;
                        if (matches != 0)
                        {
                            for (int j = 0; j < mc.Count; j++)
                            {
                                result.Duration = DateTime.Now - now;

                                //Raise Events
                                if (result.Videos.Count == wantedResultCount)
                                {
                                    // The count is checked before each new item is built. Example:
                                    // wanted 3 and a page with 5 matches adds items for the first
                                    // three, then returns at the fourth; if the page runs out
                                    // first, the loop goes on and the end event comes after it.
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));
                                    return result;
                                }

                                // The progress event reports the number of items collected so far;
                                // a handler can stop the search by setting Cancel, or
                                // CancelVideoSearch can be set from outside.
                                var progressEvent = new ParserVideoSearchProgressEventArgs2(result.Videos.Count);
                                OnVideoSearchProgress(progressEvent);
                                if (CancelVideoSearch || progressEvent.Cancel)
                                {
                                    // The flag is cleared so that the next search on this parser
                                    // does not stop at once.
                                    CancelVideoSearch = false;
                                    OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(result));
                                    return result;
                                }

                                VideoSearchResultItem2 item = new VideoSearchResultItem2();
                                item.ParserName = this.ParserInformation.ParserName;
                                // Group names must match those built in
                                // getVideoSearchRegexPattern; Title and Description pass through
                                // prepareString, the other values are used raw.
                                item.Duration = mc[j].Groups["Duration"].Value;
                                item.ThumbnailUrl = mc[j].Groups["ThumbnailUrl"].Value;
                                item.Title = prepareString(mc[j].Groups["Title"].Value);
                                item.VideoPageURL = mc[j].Groups["VideoPageUrl"].Value;
                                item.Description = prepareString(mc[j].Groups["Description"].Value);

                                #region only add if not already exists

                                // Contains uses the list's comparison of items; an item already
                                // present ends the whole search at once as a success, so paging
                                // stops at the first repeat.
                                if (!result.Videos.Contains(item))
                                {
                                    var beforeAddingEvent = new BeforeParserVideoSearchItemAddedEventArgs2(item, result.Videos.Count);
                                    OnBeforeVideoSearchItemAdded(beforeAddingEvent);
                                    // A handler that cancels skips only this item: it is neither
                                    // added nor counted in i, so open stays higher and more pages
                                    // may be requested.
                                    if (!beforeAddingEvent.Cancel)
                                    {
                                        result.Videos.Add(item);
                                        OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(item));
                                        i++;
                                    }
                                }
                                else
                                {
                                    result.Duration = DateTime.Now - now;
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));
                                    return result;
                                }

                                #endregion

                                searchCode.Replace(mc[j].Value, string.Empty);
                            }

                            // Example: wanted 10 and the first page adds 6, so open goes from 10
                            // to 4 and page 2 is requested; if page 2 adds 4 more, open reaches 0
                            // and the loop ends.
                            open -= i;
                            i = 0;
                            page++;
                        }
                    }
                    #endregion

                    if (matches == 0)
                    {
                        // A page with no matches ends the loop even when fewer items than wanted
                        // were found.
                        open = 0;
                    }
                } while (open > 0);
            }
            catch (Exception exception)
            {
                // Only the exception is stored; items collected before the failure stay in
                // result.Videos.
                result.Exception = exception;
            }

            result.Duration = DateTime.Now - now;

            if (result.Exception == null)
            {
                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));
            }
            else
            {
                OnVideoSearchError(new ParserVideoSearchErrorEventArgs2(result.Exception));
            }

            return result;
        }

        /// <summary>
        /// The active check runs first, so a deactivated portal reports that rather than the
        /// playlist exception; unlike the video search, both reach the caller as throws.
        /// </summary>
        public override PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount)
        {
            //check if this parser is active, if not, this method should not run at all
            if (!ParserInformation.Active && !IsCheckMode)
            {
                throw new PortalDeactivatedException();
            }
            throw new PlaylistNotSupportException();
        }

        public override PlaylistResult2 getPlaylist(string playlistUrl)
        {
            throw new PlaylistNotSupportException();
        }

        public override bool IsPlaylistQueryString(string url)
        {
            return false;
        }

        /// <summary>
        /// Accepts a URL whose host is among the configured portal addresses and whose text
        /// contains the clip path; any input the Uri constructor rejects, such as null or a
        /// relative path, returns false.
        /// </summary>
        public override bool IsVideoQueryString(string queryString)
        {
            try
            {
                Uri addr = new Uri(queryString);

                return ParserInformation.Addresses.Contains(addr.Host) &&
                    Regex.IsMatch(queryString, "/videos/clip/"); ;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region private Methods

        /// <summary>
        /// Puts the host prefix for the token directly before the file name with no separator, so
        /// each prefix in geoHosts must end with a slash; a token not in the table returns null.
        /// </summary>
        private string getVideoUrl(string fileName, string geoToken)
        {
            if (geoHosts.ContainsKey(geoToken))
            {
                return string.Format("{0}{1}", geoHosts[geoToken], fileName);
            }

            return null;
        }

        #endregion
    }
}
