/*
 * Scrapes one video site for two jobs: a keyword search that turns result-page HTML into search
 * items, and per-video extraction that fills in title, views, description, thumbnail and a
 * downloadable .flv address. Both paths log in with UserCredentials before fetching pages. The
 * search path keeps the session's cookie container in the base class's Cookies property. Failures
 * are mostly recorded on the returned result object rather than thrown, so callers inspect
 * Exception and ExtractionResult. getVideoItem derives the video ID from the page URL, which for
 * search results is BaseAddress plus the captured link. Playlists are not supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using SolteVan.Representations;
using SolteVan.VideoSites2;

namespace SolteVan.PortalParser
{
    /// <summary>
    /// The Parser attribute registers the class under the name NicoVideo; request helpers, events
    /// and settings come from VideoSiteParserBase2.
    /// </summary>
    [Parser(Name = "NicoVideo")]
    class NicoVideoParser : VideoSiteParserBase2
    {
        private const string videoIDPattern = @"so\.addVariable\(""videoId"",\s*""(?<VideoID>[^""]*)""\);";
        private const string videoUrlPattern = @"\&url=(?<VideoUrl>[^\&]*)&";
        /// <summary>
        /// Needs the exact attribute order and double quotes shown; when the tag is absent the
        /// Description group's Value is an empty string, not null.
        /// </summary>
        private const string videoDescriptionPattern = @"<meta\s*name=""description""\s*content=""(?<Description>[^""]*)"">";
        /// <summary>
        /// This and the following patterns read single-quoted values from a script object on the
        /// watch page, so a quote inside a value ends the capture early.
        /// </summary>
        private const string videoThumbnailUrlPattern = @"thumbnail:\s*'(?<ThumbnailUrl>[^']*)'";
        private const string videoTitlePattern = @"title:\s*'(?<Title>[^']*)'";
        /// <summary>
        /// Captures up to the first comma, e.g. "viewCount: 1234," gives "1234".
        /// </summary>
        private const string videoViewsPattern = @"viewCount:\s*(?<Views>[^,]*),";
        private const string videoAddDatePattern = @"postedAt:\s*'(?<AddDate>[^']*)'";
 
        #region Constructors
        public NicoVideoParser()
            : base()
        { }

        public NicoVideoParser(ParserInformation2 ParserInfo)
            : base(ParserInfo)
        { }
        #endregion

        #region VideoItem
        /// <summary>
        /// Builds the result step by step and keeps going after most sub-failures, so partial data
        /// (page fields without a video URL) can come back alongside an error code.
        /// </summary>
        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult)
        {
            VideoItemResult2 result = new VideoItemResult2();
            result.SearchResultItem = searchResult;
            result.ParserName = ParserInformation.ParserName;
            try
            {
                // IsCheckMode lets a deactivated portal still be exercised.
                if (!ParserInformation.Active && !IsCheckMode)
                    throw new PortalDeactivatedException();

                VideoItem2 temp = new VideoItem2();
                temp.VideoPageUrl = searchResult.VideoPageURL;
                temp.Protocols = ParserInformation.Protocols;
                result.VideoItem = temp;

                string videoId = null;
                try
                {
                    // Takes everything after the last slash, e.g. ".../watch/sm9" gives "sm9";
                    // with no slash LastIndexOf is -1, so the whole string is kept.
                    videoId = searchResult.VideoPageURL.Remove(0, searchResult.VideoPageURL.LastIndexOf("/") + 1);
                }
                catch (Exception)
                {
                    // A null VideoPageURL lands here, leaving videoId null so the getflv step is
                    // skipped below.
                    result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                }

                // Logging in before loading the page makes the HD video available for download.
                string fakeLoginUrl;
                string fakeLoginData;
                try
                {
                fakeLoginUrl = "https://secure.nicovideo.jp/secure/login?site=niconico";
                // Format arguments are out of order on purpose: {1} is the mail, {0} the video ID
                // and {2} the password, so next_url decodes to "/watch/sm9" for ID "sm9".
                fakeLoginData = String.Format("&mail={1}&next_url=%2Fwatch%2F{0}&password={2}", 
                                               videoId, HttpUtility.UrlEncode(UserCredentials.Mail), HttpUtility.UrlEncode(UserCredentials.Password));
                MakeRequestAndGetResponseText(fakeLoginUrl, 
                                               fakeLoginData,
                                               "Post", "application/x-www-form-urlencoded", 
                                               base.ParserInformation.Encoding);
                }
                catch (Exception)
                {
                    // A login failure only marks the result; the page is still fetched without a
                    // session.
                    result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                }

                string itemAsString = MakeRequestAndGetResponseText(searchResult.VideoPageURL, null, "Get", "text/html", ParserInformation.Encoding);

                if (!String.IsNullOrEmpty(itemAsString))
                {
                    // Each field falls back to an empty string when its pattern finds nothing.
                    temp.Description = Regex.Match(itemAsString, videoDescriptionPattern).Groups["Description"].Value;
                    temp.ThumbnailUrl = Regex.Match(itemAsString, videoThumbnailUrlPattern).Groups["ThumbnailUrl"].Value.Replace(@"\", "");
                    temp.Title = Regex.Match(itemAsString, videoTitlePattern).Groups["Title"].Value;
                    temp.Views = Regex.Match(itemAsString, videoViewsPattern).Groups["Views"].Value;
                    temp.PublishDate = Regex.Match(itemAsString, videoAddDatePattern).Groups["AddDate"].Value;

                    if (!String.IsNullOrEmpty(videoId))
                    {
                        QueryString flvApiUrl = new QueryString();
                        flvApiUrl.Address = "http://flapi.nicovideo.jp/api/getflv";
                        flvApiUrl.Data = String.Format("v={0}", videoId);
                        // The getflv call returns url-encoded key=value pairs, which is why it is
                        // decoded before matching.
                        string flvInfo = MakeRequestAndGetResponseText(flvApiUrl, 
                                                                       "Post", "application/x-www-form-urlencoded",
                                                                       ParserInformation.Encoding);
                        string flvInfoDecoded = HttpUtility.UrlDecode(flvInfo);
                        // The IsMatch check and the later Success test repeat the same match, so
                        // the inner branch is only reached when a URL was found.
                        if (!String.IsNullOrEmpty(flvInfoDecoded) && Regex.IsMatch(flvInfoDecoded, videoUrlPattern))
                        {
                                Match tempMatch = Regex.Match(flvInfoDecoded, videoUrlPattern);
                                if (tempMatch.Success)
                                {
                                    VideoInfo2 temp2;
                                    temp2 = new VideoInfo2();
                                    temp2.Extension = ".flv";
                                    temp2.Url = tempMatch.Groups["VideoUrl"].Value;
                                    temp.Videos.Add(temp2);
                                }
                        }
                        else
                        {
                            // No video URL in the response means no entry in Videos.
                            result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                        }
                    }
                    else
                    {
                        // Reached when the ID could not be derived from the page URL.
                        result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                    }            
                }
            }
            catch (Exception ex)
            {
                // Any exception, including PortalDeactivatedException, is stored on the result
                // instead of propagating.
                result.Exception = ex;
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }

            // A result whose ExtractionResult still equals Count becomes ContentFound; any error
            // value set earlier is kept.
            if (result.VideoItem == null)
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;

            else if (result.ExtractionResult == VideoItemExtractionResult2.Count)
                result.ExtractionResult = VideoItemExtractionResult2.ContentFound;

            return result;
        }
        #endregion

        #region VideoResult

        /// <summary>
        /// Event order is started, then per match a progress event, a before-add event and an added
        /// event, ending with either a success or an error event.
        /// </summary>
        public override VideoSearchResult2 getVideoSearchResult(string searchTerm, int wantedResultCount, bool SearchHDOnly)
        {
            VideoSearchResult2 result = new VideoSearchResult2();
            result.SearchTerm = searchTerm;
            result.SearchHQOnly = SearchHDOnly;
            DateTime startTime = DateTime.Now;
            string html;
            int currentPage;
            int restResults;
            string[] regexPatterns;
            int currentResults;

            try
            {
                if (!ParserInformation.Active && !IsCheckMode)
                    throw new PortalDeactivatedException();

                if (!ParserInformation.CanSearch && !IsCheckMode)
                    throw new PortalNotSearchableException();

                // Because these checks come before OnVideoSearchStarted, an invalid request raises
                // only the error event.
                if (wantedResultCount <= 0)
                    throw new Exception("The amount of results must be greater than 0.");

                currentPage = 1;
                restResults = wantedResultCount;
                regexPatterns = getVideoSearchRegexPattern();
                currentResults = 0;

                //Anouncing, that the search has started.
                OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2());

                //login
                string postData = "&mail=" + HttpUtility.UrlEncode(UserCredentials.Mail) +
                                  "&password=" + HttpUtility.UrlEncode(UserCredentials.Password);

                // Logs in with a fresh request so a new CookieContainer captures the session
                // cookies.
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create("https://secure.nicovideo.jp/secure/login?site=deniconico");
                webRequest.Method = "post";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                // The form data is URL-encoded ASCII, so its character count equals the byte count
                // written below.
                webRequest.ContentLength = postData.Length;
                webRequest.CookieContainer = new CookieContainer();

                using (StreamWriter sw = new
               StreamWriter(webRequest.GetRequestStream(), Encoding.ASCII))
                {
                    sw.Write(postData);
                }

                using (HttpWebResponse response =
               (HttpWebResponse)webRequest.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new Exception(response.StatusCode.ToString());
                    }
                    // The container is handed to the base class's Cookies property only after an
                    // OK status.
                    Cookies = webRequest.CookieContainer;
                }
                //end login

                int matchCount = 0;
                // Only the first results page is requested; the page number and count do not
                // change the query built below.
                QueryString videoQueryString = getVideoSearchQueryString(searchTerm, currentPage, wantedResultCount, SearchHDOnly);
                html = MakeRequestAndGetResponseText(videoQueryString, "Get", "text/html", ParserInformation.Encoding);

                foreach (string regexPattern in regexPatterns)
                {
                    MatchCollection matches = Regex.Matches(html, regexPattern);
                    matchCount = matches.Count;
                    if (matchCount != 0)
                    {
                        for (int cr = 0; cr < matches.Count; cr++)
                        {
                            result.Duration = (DateTime.Now - startTime);
                            // Checked at the start of each iteration, so the loop stops as soon as
                            // wantedResultCount items are held, before parsing another match.
                            if (result.Videos.Count == wantedResultCount)
                            {
                                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));
                                return result;
                            }

                            ParserVideoSearchProgressEventArgs2 eventArgs = new ParserVideoSearchProgressEventArgs2(result.Videos.Count);
                            OnVideoSearchProgress(eventArgs);
                            // The flag is reset here so the next search does not start already
                            // cancelled.
                            if (CancelVideoSearch || eventArgs.Cancel)
                            {
                                CancelVideoSearch = false;
                                OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(result));
                                return result;
                            }

                            VideoSearchResultItem2 temp = new VideoSearchResultItem2();
                            temp.VideoPageURL = String.Format("{0}/{1}", base.ParserInformation.BaseAddress, matches[cr].Groups["VideoPageUrl"].Value);
                            temp.ThumbnailUrl = matches[cr].Groups["ThumbnailUrl"].Value;
                            temp.Duration = matches[cr].Groups["Duration"].Value;
                            temp.Views = matches[cr].Groups["Views"].Value;
                            temp.Description = matches[cr].Groups["Description"].Value;
                            temp.Title = matches[cr].Groups["Title"].Value;
                            temp.ParserName = base.ParserInformation.ParserName;


                            // A repeat, judged by VideoSearchResultItem2's own equality, ends the
                            // whole search as a success with what was collected.
                            if (result.Videos.Contains(temp))
                            {
                                result.Duration = (DateTime.Now - startTime);
                                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));
                                return result;
                            }

                            BeforeParserVideoSearchItemAddedEventArgs2 eventArgs2 = new BeforeParserVideoSearchItemAddedEventArgs2(temp, result.Videos.Count);
                            OnBeforeVideoSearchItemAdded(eventArgs2);
                            // A handler cancelling one item skips only that item; the loop
                            // continues with the next match.
                            if (!eventArgs2.Cancel)
                            {
                                result.Videos.Add(temp);
                                OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(temp));
                                currentResults++;
                            }
                            
                            html.Replace(matches[cr].Value, string.Empty);
                        }
                        // restResults and currentPage are only bookkeeping; no further page is
                        // requested.
                        restResults -= currentResults;
                        currentResults = 0;
                        currentPage++;
                    }
                }
                // matchCount reflects only the last pattern tried.
                if (matchCount == 0)
                {
                    restResults = 0;
                }
            }
            catch (Exception ex)
            {
                // Collected items stay in the result even when an exception cut the search short.
                result.Exception = ex;
            }

            result.Duration = (DateTime.Now - startTime);
            // The error event is raised when an exception was recorded, otherwise the success
            // event.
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
        /// Inactive portals report deactivation first; otherwise playlists are always rejected.
        /// </summary>
        public override PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount)
        {
            if (!ParserInformation.Active && !IsCheckMode)
                throw new PortalDeactivatedException();

            throw new PlaylistNotSupportException();
        }

        public override PlaylistResult2 getPlaylist(string url)
        {
            if (!ParserInformation.Active && !IsCheckMode)
                throw new PortalDeactivatedException();

            throw new PlaylistNotSupportException();
        }

        #endregion

        #region Parser-specific

        /// <summary>
        /// A single pattern matching one thumbnail table block; the named groups are the ones read
        /// in getVideoSearchResult.
        /// </summary>
        protected override string[] getVideoSearchRegexPattern()
        {
            List<string> result = new List<string>();
            string videoPageUrlGroup = "VideoPageUrl";
            string thumbnailUrlGroup = "ThumbnailUrl";
            string durationGroup = "Duration";
            string viewsGroup = "Views";
            string addDateGroup = "AddDate";
            string titleGroup = "Title";
            string descriptionGroup = "Description";

            result.Add(@"<div\s*class=""thumb_col_[\d]*"">\s*<!-*>\s*<table\s*width=""[^""]*""\s*cellpadding=""[^""]*""\s*cellspacing=""[^""]*""\s*summary=""[^""]*"">\s*<tr valign=""[^""]*"">\s*<td>\s*<div\s*id=""[^""]*""\s*style=""[^""]*""\s*onMouseover=""[^""]*""\s*onMouseout=""[^""]*"">\s*<div\s*id=""[^""]*""\s*style=""[^""]*"">\s*<p\s*id=""[^""]*""\s*class=""[^""]*"">\s*<span\s*style=""[^""]*"">[^<]*</span>\s*</p>\s*</div>\s*</div>\s*<div\s*id=""item[\d]*_thumb""\s*class=""[^""]*"">\s*<table\s*cellspacing=""[^""]*""\s*cellpadding=""[^""]*"">\s*<tr>\s*<td\s*onMouseover=""[^""]*""\s*onMouseout=""[^""]*"">\s*<p>\s*<a\s*href=""(?<"+videoPageUrlGroup+@">[^""]*)"">\s*<img\s*src=""(?<"+thumbnailUrlGroup+@">[^""]*)""\s*alt=""[^""]*""\s*class=""[^""]*"">\s*</a>\s*</p>\s*<p\s*class=""vinfo_length"">\s*<span>(?<"+durationGroup+@">[^<]*)</span>\s*</p>\s*</td>\s*<td\s*class=""[^""]*""\s*align=""[^""]*"">\s*<div\s*style=""[^""]*"">\s*<nobr>[^<]*<strong\s*class=""vinfo_view"">(?<"+viewsGroup+@">[^<]*)</strong>\s*<br>\s*</nobr>\s*<nobr>[^<]*<strong\s*class=""vinfo_res"">[^<]*</strong>\s*<br>\s*</nobr>\s*<nobr>[^<]*<a\s*href=""[^""]*""\s*style=""[^""]*"">\s*<strong\s*class=""vinfo_mylist"">[^<]*</strong>\s*</a>\s*<br>\s*</nobr>\s*<nobr>[^<]*<a\s*href=""[^""]*""\s*style=""[^""]*"">\s*<strong\s*id=""[^""]*""\s*class=""[^""]*"">[^<]*</strong>\s*</a>\s*<br>\s*</nobr>\s*</div>\s*</td>\s*</tr>\s*</table>\s*</div>\s*</td>\s*<td\s*style=""[^""]*"">\s*<div\s*style=""[^""]*"">\s*<p\s*class=""[^""]*"">\s*<strong>(?<"+addDateGroup+@">[^<]*)</strong>[^<]*</p>\s*<p\s*class=""[^""]*""\s*style=""[^""]*"">\s*<nobr>\s*<a\s*href=""[^""]*""\s*class=""[^""]*""\s*title=""(?<"+titleGroup+@">[^""]*)"">[^<]*</a>\s*</nobr>\s*</p>\s*<p\s*class=""vinfo_description""\s*title=""(?<"+descriptionGroup+@">[^""]*)"">[^<]*</p>\s*</div>\s*</td>\s*</tr>\s*</table>\s*<\!-*>\s*</div>\s*</div>");

            return result.ToArray();
        }

        /// <summary>
        /// Returns an empty array because playlists are not supported.
        /// </summary>
        protected override string[] getPlaylistSearchRegexPattern()
        {
            List<string> result = new List<string>();
            return result.ToArray();
        }

        /// <summary>
        /// Page, count and HD arguments are ignored; "cat video" becomes BaseAddress +
        /// "/search/cat+video" with the fixed track parameter as data.
        /// </summary>
        protected override QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly)
        {
            string searchUrl = String.Format("{0}/search/{1}", base.ParserInformation.BaseAddress, HttpUtility.UrlEncode(searchTerm));
            string data = "track=nicouni_search_keyword";
            QueryString result = new QueryString(searchUrl, data);
            return result;
        }

        protected override QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results)
        {
            throw new PlaylistNotSupportException();
        }

        /// <summary>
        /// No URL is ever treated as a playlist.
        /// </summary>
        public override bool IsPlaylistQueryString(string url)
        {
            return false;
        }

        public override bool IsVideoQueryString(string queryString)
        {
            try
            {
                Uri uri = new Uri(queryString);
                // The host must appear in Addresses and "/watch/" may occur anywhere in the
                // string, query included.
                if (ParserInformation.Addresses.Contains(uri.Host) && Regex.IsMatch(queryString, @"/watch/"))
                    return true;

                return false;
            }
            catch (Exception)
            {
                // Null or malformed input throws in the Uri constructor and is reported as not a
                // video URL.
                return false;
            }
        }
        #endregion
    }
}
