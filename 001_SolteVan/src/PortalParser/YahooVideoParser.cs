/*
 * Scrapes one video portal through regular expressions over fetched text. getVideoSearchResult
 * requests search pages one by one and turns each match into a VideoSearchResultItem2. Along the
 * way it raises progress, before-add, added, stopped, ended and error events. getVideoItem takes
 * the numeric ID from a video page URL and fetches the page plus two feed queries built from that
 * ID. It fills a VideoItem2 with metadata and one stream address. Both video methods read
 * ParserInformation for activity state and encoding, and record caught exceptions in their result
 * objects; playlist lookups are not supported.
 */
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
    /// Overrides the VideoSiteParserBase2 members; requests go through the inherited
    /// MakeRequestAndGetResponseText and notifications through the inherited On... event raisers.
    /// </summary>
    [Parser(Name = @"YahooVideo")]
    internal class YahooVideoParser : VideoSiteParserBase2
    {
        #region Constants

        /// <summary>
        /// Applied to the third feed response in getVideoItem; only the Host and Path groups are
        /// read, and they are joined into the stream URL.
        /// </summary>
        private const string urlPattern = @"<media:content url=""(?<Host>[^""]*)"" path=""(?<Path>[^""]*)"" type=""(?<Type>[^""]*"") medium=""(?<Medium>[^""]*)"" expression=""(?<Expression>[^""]*)"" bitrate=""(?<Bitrate>[^""]*)"" duration=""(?<Duration>[^""]*"") height=""(?<Height>[^""]*)"" width=""(?<Width>[^""]*)""/>";
        /// <summary>
        /// Takes the digits between the last matching hyphen and "html", e.g. a page URL ending
        /// "clip-12345.html" yields ID "12345"; the ID is then inserted into both feed queries.
        /// </summary>
        private const string idFromPageUrlPattern = @"-(?<ID>[\d]*).html";

        /// <summary>
        /// Matches the first heading inside a list item whose inner div class starts with "item"
        /// and captures its text as the title.
        /// </summary>
        private const string videoItemTitlePattern = @"<li\s*class=""[^""]*"">\s*<div\s*class=""item[^""]*"">\s*<h[\d]*>(?<Title>[^<]*)</h[\d]*>";
        private const string videoItemStatsPattern = @"<div\s*class=""item[^""]*"">\s*<h[\d]*>(?<Title>[^<]*)</h[\d]*>\s*<p\s*class=""stats"">(?<AddDate>[^-]*).\s*(?<UserName>[^ ]*)\s*(?<Duration>[^ ]*)\s*\|\s*<span\s*class=""views"">(?<Views>[^<]*)</span>[^<]*</p><p\s*class=""description"">(?<Description>[^<]*)</p>\s*</div>";
        /// <summary>
        /// Run against the second feed response; captures the url attribute of a media:content
        /// element laid out in this exact attribute order.
        /// </summary>
        private const string videoItemThumbnailUrlPattern = @"<media:content\s*medium=""[^""]*""\s*url=""(?<ThumbnailUrl>[^""]*)""\s*name=""[^""]*""\s*fileSize=""[^""]*""\s*height=""[^""]*""\s*width=""[^""]*""/>";
        /// <summary>
        /// Captures the text of the stats paragraph up to the first hyphen, so "Jan 5 - user" gives
        /// "Jan 5 ".
        /// </summary>
        private const string videoItemAddDatePattern = @"<p\s*class=""stats"">(?<AddDate>[^-]*)\-[^<]*";
        private const string videoItemNetworkProviderNamePattern = @"<div\s*class=""network-provider-title"">(?<NetworkName>[^<]*)</div>";
        /// <summary>
        /// Expects a minutes:seconds value such as "3:45" directly before the viewcount span; the
        /// colon is required, the digits on either side are not.
        /// </summary>
        private const string videoItemDurationPattern = @"(?<Duration>[\d]*:[\d]*)\s*\|\s*<span\s*class=""viewcount"">\s*<span";
        private const string videoItemViewsPattern = @"<span\s*class=""viewcount"">\s*<span\s*class=""views"">(?<Views>[^<]*)</span>";
        private const string videoItemDescriptionPattern = @"<p\s*class=""description"">(?<Description>[^<]*)</p>";

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="YahooVideoParser"/> class.
        /// </summary>
        public YahooVideoParser()
            : base()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="YahooVideoParser"/> class.
        /// </summary>
        public YahooVideoParser(ParserInformation2 ParserInfo)
            : base(ParserInfo)
        { }

        #endregion

        #region VideoSiteParserBase2 Members

        /// <summary>
        /// Builds a VideoItemResult2 from three responses: the page itself for text metadata, a
        /// feed query for the thumbnail and a stream query for the playable address. Exceptions are
        /// caught and reported as UnknownError instead of being thrown.
        /// </summary>
        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult)
        {
            VideoItemResult2 result = new VideoItemResult2();
            result.SearchResultItem = searchResult;
            result.ParserName = ParserInformation.ParserName;
            try
            {
                // An inactive portal is skipped unless in check mode; the exception is caught
                // below and, since VideoItem is still null, becomes UnknownError.
                if (ParserInformation.Active == false && IsCheckMode == false)
                    throw new PortalDeactivatedException();

                VideoItem2 videoItem = new VideoItem2();
                videoItem.VideoPageUrl = searchResult.VideoPageURL;
                videoItem.Protocols = ParserInformation.Protocols;
                // VideoItem is attached before any request, so the final check treats a failure
                // after this point as an error value only if one was set.
                result.VideoItem = videoItem;

                //http://video.yahoo.com/watch/745083/8132562/news-education--closing-ceremony-at-csn---aug
                //http://cosmos.bcst.yahoo.com/rest/v2/pops;id=8132562;lmsoverride=1;rd=video.yahoo.com;datacontext=mdb;lg=YOUR_LG_KEY?view
                Match matchId = Regex.Match(searchResult.VideoPageURL, idFromPageUrlPattern);
                // When the URL carries no ID, no request is made and the result keeps its
                // VideoItem with only page URL and protocols filled in.
                if (matchId.Success)
                {
                    string id = matchId.Groups["ID"].Value;

                    //create query strings
                    //http://cosmos.bcst.yahoo.com/rest/v2/pops;id=8132562;cb=114270066;lmsoverride=1;outputformat=mrss;rd=video.yahoo.com;datacontext=mdb;lg=YOUR_LG_KEY
                    //http://cosmos.bcst.yahoo.com/rest/v2/pops;id=8132562;bw=700;tech=flv,mp4;element=stream;cb=114292751;lmsoverride=1;outputformat=mrss;rd=video.yahoo.com;datacontext=mdb;lg=YOUR_LG_KEY
                    string cb = @"114270066";
                    string outputformat = @"mrss";
                    string lmsoverride = @"1";
                    string rd = @"video.yahoo.com";
                    string datacontext = @"mdb";
                    string lg = @"YOUR_LG_KEY";
                    string bw = @"700";
                    string tech = @"flv,mp4";
                    string element = @"stream";

                    // Page HTML; every text metadata field below comes from this response.
                    string text1 = MakeRequestAndGetResponseText(searchResult.VideoPageURL, null, @"Get", @"text/xml", ParserInformation.Encoding);

                    string queryString2 = @"http://cosmos.bcst.yahoo.com/rest/v2/pops;id=" + id + ";cb=" + cb + ";outputformat=" + outputformat + ";lmsoverride=" + lmsoverride + ";rd=" + rd + ";datacontext=" + datacontext + ";lg=" + lg;
                    string text2 = MakeRequestAndGetResponseText(queryString2, null, @"Get", @"text/xml", ParserInformation.Encoding);

                    // An empty second response records UnknownError but parsing continues; a null
                    // response makes the later Regex.Match throw ArgumentNullException, which the
                    // catch turns into UnknownError.
                    if (string.IsNullOrEmpty(text2))
                        result.ExtractionResult = VideoItemExtractionResult2.UnknownError;

                    string queryString3 = @"http://cosmos.bcst.yahoo.com/rest/v2/pops;id=" + id + ";bw=" + bw + ";tech=" + tech + ";element="+element+";lmsoverride="+lmsoverride+";cb=" + cb + ";outputformat="+outputformat+";rd=" + rd + ";datacontext=" + datacontext + ";lg=" + lg;
                    string text3 = MakeRequestAndGetResponseText(queryString3, null, @"Get", @"text/xml", ParserInformation.Encoding);

                    // Records ParsingError for an empty stream response; a later successful step
                    // does not clear it, because the final check only replaces the Count value.
                    if (string.IsNullOrEmpty(text3))
                        result.ExtractionResult = VideoItemExtractionResult2.ParsingError;

                    Match matchTitle = Regex.Match(text1, videoItemTitlePattern);
                    if(matchTitle.Success)
                    {
                        videoItem.Title = prepareString(matchTitle.Groups["Title"].Value);
                    }

                    Match matchAddDate = Regex.Match(text1, videoItemAddDatePattern);
                    if(matchAddDate.Success)
                    {
                        videoItem.PublishDate = matchAddDate.Groups["AddDate"].Value;
                    }

                    Match matchNetworkProviderName = Regex.Match(text1, videoItemNetworkProviderNamePattern);
                    if(matchNetworkProviderName.Success)
                    {
                        videoItem.Publisher = prepareString(matchNetworkProviderName.Groups["NetworkName"].Value);
                    }

                    // Kept in a local because the duration is stored on the VideoInfo2, which
                    // exists only if the stream pattern matches.
                    string duration = string.Empty;
                    Match matchDuration = Regex.Match(text1, videoItemDurationPattern);
                    if(matchDuration.Success)
                    {
                        duration = matchDuration.Groups["Duration"].Value;
                    }

                    Match matchViews = Regex.Match(text1, videoItemViewsPattern);
                    if(matchViews.Success)
                    {
                        videoItem.Views = matchViews.Groups["Views"].Value;
                    }

                    Match matchDescription = Regex.Match(text1, videoItemDescriptionPattern);
                    if(matchDescription.Success)
                    {
                        videoItem.Description = prepareString(matchDescription.Groups["Description"].Value);
                    }

                    Match matchThumbnailUrl = Regex.Match(text2, videoItemThumbnailUrlPattern);
                    if(matchThumbnailUrl.Success)
                    {
                        videoItem.ThumbnailUrl = matchThumbnailUrl.Groups["ThumbnailUrl"].Value;
                    }

                    // A failed match here is the one step that marks the whole extraction as
                    // ParsingError, since without it there is no playable URL.
                    Match matchVideoItem = Regex.Match(text3, urlPattern);
                    if(matchVideoItem.Success)
                    {
                        VideoInfo2 videoInfo = new VideoInfo2();
                        videoInfo.Duration = duration;
                        // Host and path are joined with ":1935/", e.g. Host "a" and Path "b/c"
                        // give "a:1935/b/c".
                        videoInfo.Url = string.Format(@"{0}:1935/{1}",
                            matchVideoItem.Groups["Host"].Value,
                            matchVideoItem.Groups["Path"].Value);
                        videoItem.Videos.Add(videoInfo);
                    }
                    else
                        result.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                }
            }
            catch (Exception)
            {
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }

            if (result.VideoItem == null)
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            else if (result.ExtractionResult == VideoItemExtractionResult2.Count)
                result.ExtractionResult = VideoItemExtractionResult2.ContentFound;

            return result;
        }

        /// <summary>
        /// Requests search result pages from page 1 upward until wantedResultCount items are held,
        /// a page yields no matches, an item repeats or the search is cancelled. Each exit raises
        /// exactly one of the ended, stopped or error events.
        /// </summary>
        public override VideoSearchResult2 getVideoSearchResult(string searchTerm, int wantedResultCount, bool SearchHDOnly)
        {
            VideoSearchResult2 result = new VideoSearchResult2();
            result.SearchTerm = searchTerm;
            result.SearchHQOnly = SearchHDOnly;
            DateTime searchStartTime = DateTime.Now;

            try
            {
                if (ParserInformation.Active == false && IsCheckMode == false)
                    throw new PortalDeactivatedException();

                if (ParserInformation.CanSearch == false && IsCheckMode == false)
                    throw new PortalNotSearchableException();

                // Thrown inside the try, so a zero or negative count ends up in result.Exception
                // and raises the error event rather than escaping.
                if (wantedResultCount <= 0)
                    throw new Exception("The amount of results must be greater than 0.");

                int page = 1;
                // Remaining number of items still wanted; reduced after each pattern that matched
                // by the items actually added on that page.
                int count = wantedResultCount;
                string[] patterns = getVideoSearchRegexPattern();
                int added = 0;
                OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2());
                do
                {
                    int matchesCount = 0;
                    QueryString queryString = getVideoSearchQueryString(searchTerm, page, wantedResultCount, SearchHDOnly);
                    string text = MakeRequestAndGetResponseText(queryString, @"Get", @"text/html", ParserInformation.Encoding);
                    foreach (string pattern in patterns)
                    {
                        MatchCollection searchMatches = Regex.Matches(text, pattern);
                        matchesCount = searchMatches.Count;

                        if (matchesCount != 0)
                        {
                            for (int i = 0; i < searchMatches.Count; i++)
                            {
                                // Checked before each match, so the return happens only when
                                // another match is available after the target is reached;
                                // otherwise count drops to zero and the loop ends. With wanted 3
                                // and 10 matches, items 0–2 are added and the return happens at i
                                // = 3.
                                if (result.Videos.Count == wantedResultCount)
                                {
                                    result.Duration = DateTime.Now - searchStartTime;
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));
                                    return result;
                                }

                                var progressArgs = new ParserVideoSearchProgressEventArgs2(result.Videos.Count);
                                OnVideoSearchProgress(progressArgs);

                                // Either the shared CancelVideoSearch flag or a handler setting
                                // Cancel stops the search; the flag is reset so a later search is
                                // not cancelled at its start.
                                if (CancelVideoSearch || progressArgs.Cancel)
                                {
                                    result.Duration = DateTime.Now - searchStartTime;
                                    CancelVideoSearch = false;
                                    OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(result));
                                    return result;
                                }

                                VideoSearchResultItem2 item = new VideoSearchResultItem2();
                                item.ParserName = base.ParserInformation.ParserName;
                                // GeneratePageUrl throws on an empty link or one without a
                                // semicolon, which aborts the whole search into the error path.
                                item.VideoPageURL = GeneratePageUrl(searchMatches[i].Groups["VideoPageUrl"].Value);
                                item.Duration = searchMatches[i].Groups["Duration"].Value;
                                item.Views = searchMatches[i].Groups["Views"].Value;
                                item.ThumbnailUrl = searchMatches[i].Groups["ThumbnailUrl"].Value;
                                item.Title = prepareString(searchMatches[i].Groups["Title"].Value);
                                item.Description = prepareString(searchMatches[i].Groups["Description"].Value);

                                // Relies on the equality that VideoSearchResultItem2 defines; a
                                // match already in the list is taken as the end of new results and
                                // finishes the search successfully.
                                if (result.Videos.Contains(item))
                                {
                                    result.Duration = DateTime.Now - searchStartTime;
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));
                                    return result;
                                }

                                var beforeAddArg = new BeforeParserVideoSearchItemAddedEventArgs2(item, result.Videos.Count);
                                OnBeforeVideoSearchItemAdded(beforeAddArg);

                                // Items vetoed by a before-add handler are not counted in added,
                                // so count stays higher and further pages are requested to make up
                                // for them.
                                if (!beforeAddArg.Cancel)
                                {
                                    result.Videos.Add(item);
                                    OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(item));
                                    added++;
                                }

                                text.Replace(searchMatches[i].Value, string.Empty);
                            }

                            // With wanted 5 and 2 added on page 1, count becomes 3 and page 2 is
                            // requested next.
                            count -= added;
                            added = 0;
                            page++;
                        }
                    }
                    // matchesCount holds the last pattern's result, so a page where that pattern
                    // matches nothing ends the loop.
                    if (matchesCount == 0)
                        count = 0;
                } while (count > 0);
            }
            catch (Exception ex)
            {
                result.Exception = ex;
            }
            // Reached on normal loop end or after an exception; the early returns above have
            // already raised their own event.
            result.Duration = DateTime.Now - searchStartTime;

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

        public override PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount)
        {
            // The activity check runs first, so an inactive portal reports
            // PortalDeactivatedException rather than the unsupported-playlist exception.
            if (ParserInformation.Active == false && IsCheckMode == false)
                throw new PortalDeactivatedException();

            throw new PlaylistNotSupportException();
        }

        public override PlaylistResult2 getPlaylist(string url)
        {
            if (ParserInformation.Active == false && IsCheckMode == false)
                throw new PortalDeactivatedException();

            throw new PlaylistNotSupportException();
        }

        #endregion

        #region VideoSiteParserBase Members

        protected override string[] getVideoSearchRegexPattern()
        {
            List<string> result = new List<string>();

            // One pattern per list item. Captures VideoID, VideoPageUrl, ThumbnailUrl (between
            // single quotes in the img style attribute), Title, PublishDate, Duration, Views and
            // Description. The search loop reads these groups by name, so renaming one leaves that
            // field empty.
            result.Add(@"<li[^>]*>\s*<div\s*class=""[^-]*-(?<VideoID>[\d]*)""[^>]*>\s*<div[^>]*>\s*<a\s*href=""(?<VideoPageUrl>[^""]*)""[^>]*>\s*<img\s*src=""[^""]*""\s*style=""[^']*'(?<ThumbnailUrl>[^']*)'[^>]*>\s*</a>\s*</div>\s*<h[\d]*[^>]*><a[^>]*>(?<Title>[^<]*)</a>\s*</h[\d]*>\s*<p[^>]*>(?<PublishDate>[^<]*)</p>\s*<p[^>]*>\s*(?<Duration>[^\s]*)[^<]*<span[^>]*>(?<Views>[^<]*)</span>[^<]*</p>\s*<p[^>]*>(?<Description>[^<]*)</p>\s*</div>\s*</li>");

            return result.ToArray();
        }

        /// <summary>
        /// An empty pattern list; playlist searching is not supported by this parser.
        /// </summary>
        protected override string[] getPlaylistSearchRegexPattern()
        {
            List<string> result = new List<string>();

            return result.ToArray();
        }

        protected override QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly)
        {
            //http://video.search.yahoo.com/video/search?vc=&va=elmer%20fudds&p=elmer%20fudds&vs=motionpic.com&fr=yfp-t-726&sa=0
            string baseUri = string.Format(@"{0}/search/", ParserInformation.BaseAddress);
            // Page number comes first in the format's argument order but second in the string.
            // HttpUtility.UrlEncode turns spaces into "+", so "elmer fudds" on page 2 gives
            // "page=2&q=elmer+fudds".
            string querystring = string.Format(@"page={1}&q={0}",
                HttpUtility.UrlEncode(searchTerm),
                pageNumberOrOffset);

            QueryString query = new QueryString(baseUri, querystring);

            return query;
        }

        protected override QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results)
        {
            throw new PlaylistNotSupportException();
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Builds the page URL from a search link. The part before the first semicolon is
        /// URL-encoded twice and appended as a crsl fragment. For "/v/clip-1.html;_ylt=x", the
        /// first encoding gives "%2fv%2fclip-1.html" and the second "%252fv%252fclip-1.html",
        /// appended after BaseAddress plus the full raw link.
        /// </summary>
        private string GeneratePageUrl(string rawLink)
        {
            //http://video.news.yahoo.com/video/2491831?format=iframeurl#crsl=%2fvideo%2fnation-09-1-lake-country-pair-asks-public-for-more-253113578.htmlhttp%3a%2f%2fvi.news.search.yahoo.com%2fvideo%2fasset%2f2491831%2f8335642%3fsecure%3dtrue%26video-id%3d2491831%26config%3dhttp%253A%252F%252Fvideo.news.yahoo.com%252Fnonpublished%252Fiframe-vconfig-2491831.ecp%26tnoc%3dfalse%26hnet%3d0%26crsl%3d8335642d1de3745ecfff9cf061b14d4e857c8ec4%26entityid%3d
            if (string.IsNullOrEmpty(rawLink))
                throw new Exception();

            #region Gather data

            string url_hasPageUrl = rawLink;

            string[] tempArr = url_hasPageUrl.Split(';');
            // A link without any semicolon yields a single element and is rejected by throwing.
            if (tempArr.Length < 2)
                throw new Exception();

            return string.Format(
                "{0}{1}#crsl={2}",
                  ParserInformation.BaseAddress,
                  rawLink,
                  HttpUtility.UrlEncode(HttpUtility.UrlEncode(tempArr[0])));

            #endregion
        }

        public override bool IsPlaylistQueryString(string url)
        {
            return false;
        }


        public override bool IsVideoQueryString(string queryString)
        {
            //http://video.news.yahoo.com/video/economic-crisis-high-colleges-cap-140228630.html;_ylt=AjJhG.2jLcdQYc6w2wV5kGp7w_IF;_ylu=X3oDMTM2cWx2ODk5BHNlYwNzcgRwb3MDMQRjb2xvA2diMQR2dGlkAw--
            try
            {
                // An invalid URL makes the Uri constructor throw, which the catch turns into
                // false.
                Uri uri = new Uri(queryString);

                // The host must be one of the configured addresses and the URL must contain
                // ".html;_ylt=…;_ylu=…;_ylg=…;_ylv=" followed by digits, in that order.
                return
                    ParserInformation.Addresses.Contains(uri.Host)
                    && Regex.IsMatch(queryString, @"\.html\;_ylt=[^;]*;_ylu=[^;]*;_ylg=[^;]*;_ylv=[\d]*");
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion
    }
}
