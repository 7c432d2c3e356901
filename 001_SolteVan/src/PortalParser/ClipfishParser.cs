/*
 * Scrapes one video portal for search results and for the details of single videos, using
 * base-class helpers for HTTP requests and for raising events. getVideoSearchResult builds a paged
 * address through getVideoSearchQueryString, fetches one page per pass, and applies the pattern
 * from getVideoSearchRegexPattern to it. Each match becomes a result item, with progress,
 * before-add and added events raised and cancellation checked along the way. getVideoItem pulls
 * the numeric ID from a result's page URL, reads views, publisher and tags from the HTML page,
 * then reads thumbnail, title, duration and file name from an XML endpoint keyed by that ID.
 * Playlist operations throw PlaylistNotSupportException.
 */
#region Using Directives

using SolteVan.Common;
using SolteVan.Representations;
using SolteVan.VideoSites2;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

#endregion

namespace SolteVan.PortalParser
{
    [Parser(Name = "Clipfish")]
    class ClipfishParser : VideoSiteParserBase2
    {
        #region Constants

        #region Seach Query Format

        /// <summary>
        /// Filled with the base address, the URL-encoded term and the page number; for example, the
        /// term "cat dog" on page 2 gives "{base}/suche/cat+dog/video/bestertreffer/2/".
        /// </summary>
        private const String searchQueryAddressFormat = "{0}/suche/{1}/video/bestertreffer/{2}/";
        /// <summary>
        /// Becomes the data part of the QueryString and repeats the same encoded term.
        /// </summary>
        private const String searchQueryDataFormat = "?search={0}";//{0} Query

        #endregion

        #region Video Page Patterns        

        private const String videoItemThumbnailUrlPattern = @"<imageurl>(?<ThumbnailUrl>[^<]*)</imageurl>";
        /// <summary>
        /// Duration, title and thumbnail are read from the XML endpoint's reply, not from the HTML
        /// page; the CDATA patterns capture only the text inside the CDATA section.
        /// </summary>
        private const String videoItemDurationPattern = @"<duration><\!\[CDATA\[(?<Duration>[^]]*)\]\]></duration>";
        private const String videoItemTitlePattern = @"<title><\!\[CDATA\[(?<Title>[^]]*)\]\]></title>";
        private const String videoItemViewsPattern = @"<meta\s*property=""og:video_views""\s*content=""(?<Views>[^""]*)""\s*/>";        
        /// <summary>
        /// Used for the company-style publisher line; the normal-user pattern below is tried after
        /// it and replaces its value when both match.
        /// </summary>
        private const String videoItemUserNamePatternForCompanys = @"<a\s*href=""[^""]*""\s*class=""[^""]*"">[^<]*</a>[^\:]*\:\s*(?<Author>[^<]*)\s*<br/>";
        private const String videoUserNamePatternForNormalUser = @"<span\s*class=""[^""]*"">[^<]*</span>\s*<a\s*class=""[^""]*""\s*href=""[^""]*"">(?<Author>[^<]*)</a>";
        private const String videoItemTagPattern = @"<meta\s*name=""keywords""\s*content=""(?<Tags>[^""]*)""\s*/>";
        /// <summary>
        /// Captures the digits between "/video/" and the next slash, so ".../video/12345/name/"
        /// gives "12345"; the digit run may be empty, so "/video//" also succeeds with an empty ID.
        /// </summary>
        private const String videoItemVideoIDFromVideoPageUrlPattern = @"/video/(?<VideoID>[\d]*)/";
        private const String videoItemFileNameNodeFromXMLPattern = @"<filename>(?<FileName>[^<]*)</filename>";
        #endregion

        #endregion

        #region Constructors

        public ClipfishParser() : base()
        { }

        public ClipfishParser(ParserInformation2 ParserInfo)
            : base(ParserInfo)
        { }

        #endregion

        /// <summary>
        /// Fills a VideoItemResult2 step by step and sets ExtractionResult only on a failure path;
        /// the closing block turns an untouched outcome into ContentFound.
        /// </summary>
        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult)
        {
            VideoItemResult2 result = new VideoItemResult2();
            result.SearchResultItem = searchResult;
            result.ParserName = ParserInformation.ParserName;
            try
            {
                // Check mode lets a deactivated parser run; otherwise the exception is caught
                // below and reported as UnknownError with the exception attached.
                if (!ParserInformation.Active && !IsCheckMode)
                    throw new PortalDeactivatedException();

                //Video-Item-Ergebnis
                VideoItem2 item = new VideoItem2();
                item.VideoPageUrl = searchResult.VideoPageURL;
                item.Protocols = ParserInformation.Protocols;
                // The item is attached before any request, so a later failure still returns
                // whatever fields were already filled; only the deactivation check runs before
                // this.
                result.VideoItem = item;                

                Match matchvideoID = Regex.Match(searchResult.VideoPageURL, videoItemVideoIDFromVideoPageUrlPattern);
                if (matchvideoID.Success)
                {
                    String videoId = matchvideoID.Groups["VideoID"].Value;

                    //Get Video-Page
                    String url = searchResult.VideoPageURL;
                    // A plain GET with no request data; an empty or null reply is reported as
                    // UnknownError in the else branch further down.
                    String videopage = MakeRequestAndGetResponseText(url, null, "Get", "text/html", ParserInformation.Encoding);

                    if (!String.IsNullOrEmpty(videopage))
                    {
                        Match matchViews = Regex.Match(videopage, videoItemViewsPattern);
                        if (matchViews.Success)
                        {
                            item.Views = matchViews.Groups["Views"].Value;
                        }                        

                        // The normal-user match is checked second, so it wins over the company
                        // match; if neither matches, Publisher is left unchanged.
                        String author = null;
                        Match matchUser = Regex.Match(videopage, videoItemUserNamePatternForCompanys);
                        if (matchUser.Success)
                        {
                            author = prepareString(matchUser.Groups["Author"].Value);
                        }
                        Match matchUserForNormalUser = Regex.Match(videopage, videoUserNamePatternForNormalUser);
                        if (matchUserForNormalUser.Success)
                        {
                            author = prepareString(matchUserForNormalUser.Groups["Author"].Value);
                        }
                        if (!String.IsNullOrEmpty(author))
                        {
                            item.Publisher = author;
                        }
                        item.Tags = getTagList(videopage);

                        //Get Video-Information from XML-Api
                        String xmlApiUrl = String.Format("{0}/devxml/videoinfo/{1}", base.ParserInformation.BaseAddress, videoId);
                        // The XML endpoint is requested with the same "text/html" type and
                        // encoding as the page.
                        String xml = MakeRequestAndGetResponseText(xmlApiUrl, null, "Get", "text/html", ParserInformation.Encoding);
                        if (!String.IsNullOrEmpty(xml))
                        {
                            Match matchthumbnailUrl = Regex.Match(xml, videoItemThumbnailUrlPattern);
                            if (matchthumbnailUrl.Success)
                            {
                                item.ThumbnailUrl = matchthumbnailUrl.Groups["ThumbnailUrl"].Value;
                            }

                            Match matchtitle = Regex.Match(xml, videoItemTitlePattern);
                            if (matchtitle.Success)
                            {
                                item.Title = prepareString(matchtitle.Groups["Title"].Value);
                            }

                            // Duration is kept aside because it is stored only inside the
                            // VideoInfo2 that is created when a file name is found.
                            String duration = null;
                            Match matchduration = Regex.Match(xml, videoItemDurationPattern);
                            if (matchduration.Success)
                            {
                                duration = matchduration.Groups["Duration"].Value;
                            }
                            // The file name is required: without it the result is a ParsingError,
                            // even though the title and thumbnail may already be set.
                            Match matchFileName = Regex.Match(xml, videoItemFileNameNodeFromXMLPattern);
                            if (matchFileName.Success)
                            {
                                VideoInfo2 info = new VideoInfo2();
                                info.Duration = duration;

                                info.Url = matchFileName.Groups["FileName"].Value;
                                // Path.GetExtension takes the part from the last dot of the file
                                // name, so ".../clip.flv" gives ".flv".
                                info.Extension = Path.GetExtension(info.Url);
                                item.Videos.Add(info);
                            }
                            else
                            {
                                result.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                            }
                        }
                        else
                        {
                            result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                        }
                    }
                    else
                    {
                        result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                    }
                }
                else
                {
                    // A page URL without "/video/<digits>/" is treated as unparseable, and no
                    // request is made.
                    result.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including the deactivation check, ends as UnknownError with the
                // exception kept for the caller.
                result.Exception = ex;
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }

            //Result/ExtractionResult-Control
            if (result.VideoItem == null)
            {
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }
            else if (result.ExtractionResult == VideoItemExtractionResult2.Count)
            {
                // No branch above changed the outcome, so it is still Count; this marks success.
                result.ExtractionResult = VideoItemExtractionResult2.ContentFound;
            }

            return result;
        }

        /// <summary>
        /// Pages through the search until enough items are collected, a page yields no matches, a
        /// handler cancels, or an exception occurs; partial results are always returned.
        /// </summary>
        public override VideoSearchResult2 getVideoSearchResult(String searchTerm, int wantedResultCount, bool SearchHDOnly)
        {
            VideoSearchResult2 result = new VideoSearchResult2();
            result.SearchTerm = searchTerm;
            result.SearchHQOnly = SearchHDOnly;

            DateTime timeStamp_Start = DateTime.Now;

            try
            {
                if (!ParserInformation.Active && !IsCheckMode)
                    throw new PortalDeactivatedException();
                if (!ParserInformation.CanSearch && !IsCheckMode)
                    throw new PortalNotSearchableException();
                // Zero or negative counts raise an exception that the catch below stores and
                // reports through OnVideoSearchError.
                if (wantedResultCount <= 0)
                    throw new Exception("The amount of results must be greater than 0.");

                String response = "";
                // Used as the page number in the search address; it starts at 1 and grows by one
                // for each page that produced matches.
                int offset = 1;
                //0 How many Results do we want
                int wantedResults = wantedResultCount;

                //1.a Build a Query-String for Search
                String[] regex_patterns = getVideoSearchRegexPattern();

                int VideosResultAdded = 0;
                OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2(ParserInformation));
                do
                {
                    // Reset for each page; after the pattern loop it holds the count of the last
                    // pattern, and zero ends the search.
                    int matchCount = 0;
                    //1.c. Build a Query-String for next Result-Page
                    QueryString Query = getVideoSearchQueryString(searchTerm, offset, wantedResultCount, SearchHDOnly);
                    //3. Get the Response from the Portal
                    response = MakeRequestAndGetResponseText(Query, "Get", "text/html", ParserInformation.Encoding);
                    //2. Extract the Video-Informations in "VideoSearchResultItem"-Form
                    foreach (String regex_pattern in regex_patterns)
                    {
                        MatchCollection matches = Regex.Matches(response, regex_pattern);
                        matchCount = matches.Count;

                        if (matchCount != 0)
                        {
                            for (int i = 0; i < matches.Count; i++)
                            {
                                // Updated for each match so that the events raised below see the
                                // time spent so far.
                                result.Duration = DateTime.Now - timeStamp_Start;

                                #region Parser Abortion

                                //Check for Enough Results
                                if (result.Videos.Count == wantedResultCount)
                                {
                                    // This check runs before the next item is built: with 3 wanted
                                    // and 10 matches on one page, matches 0 to 2 are added and the
                                    // check on match 3 returns.
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));
                                    return result;
                                }
                                // Progress reports the count before the current match is added.
                                ParserVideoSearchProgressEventArgs2 args = new ParserVideoSearchProgressEventArgs2(result.Videos.Count);
                                OnVideoSearchProgress(args);
                                //Check Cancellation from Event
                                if (CancelVideoSearch || args.Cancel)
                                {
                                    // The flag is cleared so that the next search does not stop at
                                    // once.
                                    CancelVideoSearch = false;
                                    OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(result));
                                    return result;
                                }



                                #endregion

                                VideoSearchResultItem2 El = new VideoSearchResultItem2();
                                String publisher_container_0 = matches[i].Groups["Artist"].Value;
                                String publisher_container_1 = matches[i].Groups["User"].Value;
                                String publisher_container_2 = matches[i].Groups["In"].Value;
                                // Publisher preference is Artist, then In, then User; User may
                                // itself be empty.
                                if (publisher_container_0 != string.Empty)
                                    El.Publisher = publisher_container_0;
                                else
                                    if (publisher_container_2 != string.Empty)
                                        El.Publisher = publisher_container_2;
                                    else
                                        El.Publisher = publisher_container_1;
                                // Matched page links are relative and are prefixed with the base
                                // address.
                                El.VideoPageURL = String.Format("{0}{1}", base.ParserInformation.BaseAddress, matches[i].Groups["VideoPageUrl"].Value);
                                // The embed player address is built from the list item's ID group,
                                // not from the page URL.
                                El.EmbeddedCode = base.GenerateEmbeddedCodeForPortal(String.Format("{0}/cfng/flash/clipfish_player_3.swf?as=0&vid={1}&r=1&area=e&c=990000", base.ParserInformation.BaseAddress, matches[i].Groups["ID"].Value));
                                El.Duration = matches[i].Groups["Duration"].Value;
                                El.Views = matches[i].Groups["Views"].Value;
                                El.ParserName = base.ParserInformation.ParserName;
                                El.ThumbnailUrl = matches[i].Groups["Thumbnail"].Value;
                                El.Title = matches[i].Groups["Title"].Value;

                                // Handlers see the item and the current count and may set Cancel
                                // to skip it; skipped items do not count toward wantedResults, so
                                // more pages may be fetched.
                                BeforeParserVideoSearchItemAddedEventArgs2 e = new BeforeParserVideoSearchItemAddedEventArgs2(El, result.Videos.Count);
                                OnBeforeVideoSearchItemAdded(e);
                                if (!e.Cancel)
                                {
                                    result.Videos.Add(El);
                                    OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(El));
                                    VideosResultAdded++;
                                }
                                response.Replace(matches[i].Value, String.Empty);
                            }

                            //Decrease the amount of results by the amount that was added
                            //because we need more results
                            wantedResults -= VideosResultAdded;
                            //Reset the amount that was added in this iteration
                            VideosResultAdded = 0;
                            //One iteration further
                            offset++;
                        }
                    }

                    if (matchCount == 0)
                        wantedResults = 0;
                    //hint: hitted when user has nonsesne terms, wich have no possible results
                    //iteration does this thousand times even if this thousand iteration do not have any search results

                }
                while (wantedResults > 0);

            }
            catch (Exception ex)
            {
                // The search stops and returns the items collected so far; the exception decides
                // which closing event is raised.
                result.Exception = ex;
            }

            result.Duration = DateTime.Now - timeStamp_Start;

            // Early returns above raise their own closing event, so this point is reached only
            // when the loop ends or an exception is caught.
            if (result.Exception == null)
                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));
            else
                OnVideoSearchError(new ParserVideoSearchErrorEventArgs2(result.Exception));

            return result;
        }

        public override PlaylistSearchResult2 getPlaylistSearchResult(String searchTerm, int resultCount)
        {

            // The deactivation check comes first, so a deactivated parser reports that rather than
            // the missing playlist support.
            if (!ParserInformation.Active && !IsCheckMode)
                throw new PortalDeactivatedException();

            throw new PlaylistNotSupportException();
        }

        public override PlaylistResult2 getPlaylist(String url)
        {

            if (!ParserInformation.Active && !IsCheckMode)
                throw new PortalDeactivatedException();

            throw new PlaylistNotSupportException();
        }

        /// <summary>
        /// Returns one large pattern for a search-result list item. Title, Views and Duration each
        /// occur twice for different markup variants; in .NET, a group name used twice shares one
        /// group, and Value returns its last successful capture. Optional groups cover the parts
        /// that some items lack.
        /// </summary>
        protected override String[] getVideoSearchRegexPattern()
        {
            List<String> regex_patterns = new List<string>();

            String ID_Name = "ID";
            String Thumbnail_Name = "Thumbnail";
            String Title_Name = "Title";
            String Artist_Name = "Artist";
            String Duration_Name = "Duration";
            String Views_Name = "Views";
            String User_Name = "User";
            String In_Name = "In";
            String CommentCount_Name = "CommentCount";
            String VideoPageURL_Name = "VideoPageUrl";

            // Each sub-pattern stops at the next quote or tag and allows an empty match, so
            // missing values give empty strings rather than failed matches.
            String ID_Pattern = @"[\d]*";
            String VideoPageURL_Pattern = @"[^\""]*";
            String Thumbnail_Pattern = @"[^\""]*";
            String Title_Pattern = @"[^\""]*";
            String Artist_Pattern = @"[^<]*";
            String Duration_Pattern = @"[^<]*";
            String Views_Pattern = @"[\d]*";
            String User_Pattern = @"[^<]*";
            String In_Pattern = @"[^<]*";
            String CommentCount_Pattern = @"[\d]*";

            // Literal spaces and attribute order must match the page markup exactly; only the
            // places marked \s* allow varying whitespace.
            regex_patterns.Add(
                @"<li style=""[^""]*"" id=""[^_]*_(?<" + ID_Name + @">" + ID_Pattern +
                @")"">\s*" +
                @"<div style=""[^""]*"">\s*" +
                @"<div class=""liz_cf-video-list-item-image"">\s*" +
                @"<a href=""(?<" + VideoPageURL_Name + @">" + VideoPageURL_Pattern + @")"" ><img width=""[\d]*"" height=""[\d]*"" src=""(?<" + Thumbnail_Name + @">" + Thumbnail_Pattern + @")"" alt=""[^""]*"" title=""(?<" + Title_Name + @">" + Title_Pattern + @")"" /></a>\s*" +
                @"(<div class=""cf-videolist-item-matrix-disturber"">\s*" +
                @"<a href=""[^""]*"" >\s*" +
                @"<img style=""[^""]*"" src=""[^""]*"" alt=""[^""]*"" title=""[^""]*"" />\s*" +
                @"</a>\s*" +
                @"</div>)?\s*" +
                @"</div>\s*" +
                @"</div>\s*" +
                @"<div style=""[^""]*"">\s*" +
                @"<h[\d]* style=""[^""]*"" class=""liz_cf-video-list-item-title""><a href=""[^""]*""\s*" +
                @"title=""(?<" + Title_Name + @">" + Title_Pattern + @")"">[^<]*</a></h[\d]*>\s*" +
                @"<div style=""[^""]*"" class=""liz_cf-video-list-item-info cf-gray"">\s*" +
                @"(&nbsp;<br />[^<]*<a href=""[^""]*""><span class=""cf-headline cf-bold"">(?<" + Artist_Name + @">" + Artist_Pattern + @")</span></a><br />)?" +
                @"([^<]*<span class=""cf-headline cf-bold"">(?<" + Duration_Name + @">" + Duration_Pattern + @")</span>)?" + //can be empty
                @"(<br />)?" +
                @"([^<]*<span class=""cf-headline cf-bold"">(?<" + Views_Name + @">" + Views_Pattern + @")</span>)?" + //can be empty
                @"\s*</div>\s*" +
                @"<div style=""[^""]*"" class=""liz_cf-video-list-item-related cf-gray"">\s*" +
                @"([^<]*<span class=""cf-headline cf-bold"">(?<" + Views_Name + @">" + Views_Pattern + @")</span>)?" + //can be empty                
                @"(<br\s*/>)?\s*" +
                @"[^<]*" +
                @"(<span class=""cf-headline cf-bold"">(?<" + Duration_Name + @">" + Duration_Pattern + @")</span>)?" + //can be empty
                @"(<a target=""[^""]*"" href=""[^""]*""><span class=""cf-headline cf-bold cf-font-size-[\d]* cf-video-inline"">(?<" + User_Name + @">" + User_Pattern + @")</span></a><br\s*/>)?" +
                @"\s*" +
                @"([^<]*<a href=""[^""]*""><span class=""cf-headline cf-bold cf-font-size-[\d]* cf-video-inline"">(?<" + In_Name + @">" + In_Pattern + @")</span></a><br />)?" +
                @"([^<]*<span class=""cf-headline cf-bold"">(?<" + CommentCount_Name + @">" + CommentCount_Pattern + @")</span>)?" +// can be empty
                @"\s*</div>\s*" +
                @"</div>\s*" +
                @"</div>\s*" +
                @"</li>"
                );

            return regex_patterns.ToArray();
        }

        /// <summary>
        /// An empty array, so no playlist search patterns exist.
        /// </summary>
        protected override String[] getPlaylistSearchRegexPattern()
        {
            List<String> regex_patterns = new List<string>();
            return regex_patterns.ToArray();
        }

        protected override QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly)
        {
            // The page number goes into the path; the search term is encoded into both the path
            // and the data part.
            string query = String.Format(searchQueryAddressFormat, base.ParserInformation.BaseAddress, HttpUtility.UrlEncode(searchTerm), pageNumberOrOffset);
            string data = String.Format(searchQueryDataFormat, HttpUtility.UrlEncode(searchTerm));
            QueryString qs = new QueryString(query, data);
            return qs;
        }

        protected override QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results)
        {
            throw new PlaylistNotSupportException();
        }

        #region Helper

        /// <summary>
        /// Splits the keywords meta content on commas, drops empty entries and passes each tag
        /// through prepareString; for example "a,,b" yields two tags, and a page without the meta
        /// tag yields an empty list.
        /// </summary>
        private ComparableBindingList<String> getTagList(String html)
        {
            ComparableBindingList<String> taglist = new ComparableBindingList<string>();

            Match matchTags = Regex.Match(html, videoItemTagPattern);
            if (matchTags.Success)
            {
                String tags = matchTags.Groups["Tags"].Value;
                String[] splittags = tags.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (String tag in splittags)
                {
                    taglist.Add(prepareString(tag));
                }
            }

            return taglist;
        }

        #endregion

        public override bool IsPlaylistQueryString(string url)
        {
            return false;
        }

        /// <summary>
        /// Accepts only absolute URLs whose host is listed exactly in Addresses and that contain
        /// "/video/&lt;digits&gt;/"; malformed or relative strings make the Uri constructor throw,
        /// and the method then returns false.
        /// </summary>
        public override bool IsVideoQueryString(string queryString)
        {
            try
            {
                Uri address = new Uri(queryString);
                return ParserInformation.Addresses.Contains(address.Host)
                    && Regex.IsMatch(queryString, @"/video/[\d]*/");
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
