/*
 * Scrapes one video site. It finds videos by tag search, then reads a video page's metadata and
 * its playable renditions. A search fetches result pages in turn and matches each entry with a
 * regular expression. It raises progress, before-add and added events, and stops when enough items
 * are collected, when a page has no matches, or on a duplicate or a cancel. Reading a video item
 * is a chain of three GET requests: the page, a feed that yields a guid, and a feed that lists
 * renditions. All failures are caught and reported through the result object or an error event.
 * Playlists are rejected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using SolteVan.Common;
using SolteVan.Representations;
using SolteVan.VideoSites2;

namespace SolteVan.PortalParser
{
    /// <summary>
    /// Parser for the "Spike" portal. All regex patterns are stored as constants or built per call,
    /// so instances hold no scraping state beyond what the base class keeps.
    /// </summary>
    [Parser(Name = "Spike")]
    class SpikeParser : VideoSiteParserBase2
    {
        /// <summary>
        /// Captures the value of the player's "movie" param. getVideoItem takes its last path
        /// segment as the key for the first feed request.
        /// </summary>
        private const string mgidUrlPattern = "<param name=\"movie\" value=\"(?<VideoUrl>[^\"]*)\"/>";
        private const string videoItemTitlePattern = "<meta\\s*property=\"og:title\"\\s*content=\"(?<Title>[^\"]*)\"\\s*/>";
        private const string videoItemDescriptionPattern = "<meta\\s*property=\"og:description\"\\s*content=\"(?<Description>[^\"]*)\"\\s*/>";
        private const string videoItemThumbnailUrlPattern = "<meta\\s*property=\"og:image\"\\s*content=\"(?<ThumbnailUrl>[^\"]*)\"\\s*/>";
        private const string videoItemTagPattern = "<div\\s*class=\"tags_replace\">(?<Tags>[^<]*)</div>";
        /// <summary>
        /// The date text follows a strong label inside the posted-information paragraph. No method
        /// shown here reads this pattern.
        /// </summary>
        private const string videoItemAddDatePattern = "<p\\sclass=\"postedInformation\">\\s*<strong>[^<]*</strong>(?<AddDate>[^<]*)</p>";
        /// <summary>
        /// Two alternatives cover renditions whose attributes come in different orders, with or
        /// without a cdn attribute. Both fill the same named groups, so the loop in getVideoItem
        /// reads Bitrate, Duration, height, width and the src URL in the same way.
        /// </summary>
        private const string videoItemInformationPattern = "(<rendition\\s*bitrate=\"(?<Bitrate>[^\"]*)\"\\s*cdn=\"[^\"]*\"\\s*duration=\"(?<Duration>[^\"]*)\"\\s*height=\"(?<VideoHeight>[^\"]*)\"\\s*type=\"[^\"]*\"\\s*width=\"(?<VideoWidth>[^\"]*)\">|<rendition\\s*bitrate=\"(?<Bitrate>[^\"]*)\"\\s*duration=\"(?<Duration>[^\"]*)\"\\s*height=\"(?<VideoHeight>[^\"]*)\"\\s*width=\"(?<VideoWidth>[^\"]*)\"\\s*type=\"[^\"]*\">\\s*)\\s*<src>(?<VideoUrl>[^<]*)</src>\\s*</rendition>";
        /// <summary>
        /// Matches the guid element of the first feed. Its inner text is the identifier that gets
        /// URL-decoded for the renditions request.
        /// </summary>
        private const string videoItemMgidPattern = "<guid\\s*isPermaLink=\"[^\"]*\">(?<MGID>[^<]*)</guid>";

        public SpikeParser()
        {
        }

        /// <summary>
        /// Passes the portal settings (active flag, base address, encoding, protocols, addresses)
        /// to the base class. The methods below read them through ParserInformation.
        /// </summary>
        public SpikeParser(ParserInformation2 ParserInfo) : base(ParserInfo)
        { }

        /// <summary>
        /// Builds a VideoItemResult2 for one search hit. Errors never escape: each exception is
        /// stored in result.Exception and mapped to UnknownError.
        /// </summary>
        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult)
        {
            VideoItemResult2 result = new VideoItemResult2();
            result.SearchResultItem = searchResult;
            result.ParserName = ParserInformation.ParserName;
            try
            {
                // Check mode skips the active check, so a deactivated portal can still be tested.
                if (!ParserInformation.Active && !IsCheckMode) { throw new PortalDeactivatedException(); }

                VideoItem2 videoItem = new VideoItem2();
                videoItem.VideoPageUrl = searchResult.VideoPageURL;
                videoItem.Protocols = ParserInformation.Protocols;

                // VideoItem is attached before any request is made. After this point the null
                // check at the end can only fire for a failure above it, such as the deactivation
                // exception.
                result.VideoItem = videoItem;

                //get html code
                string html = MakeRequestAndGetResponseText(searchResult.VideoPageURL, null, "Get", "text/html", ParserInformation.Encoding);

                Match titleMatch = Regex.Match(html, videoItemTitlePattern);
                if (titleMatch.Success) { videoItem.Title = prepareString(titleMatch.Groups["Title"].Value); }

                Match descriptionMatch = Regex.Match(html, videoItemDescriptionPattern);
                if (descriptionMatch.Success) { videoItem.Description = prepareString(descriptionMatch.Groups["Description"].Value); }

                Match thumbnailUrlMatch = Regex.Match(html, videoItemThumbnailUrlPattern);
                if (thumbnailUrlMatch.Success) { videoItem.ThumbnailUrl = thumbnailUrlMatch.Groups["ThumbnailUrl"].Value; }

                videoItem.Tags = getTagList(html);

                string videoUrl = null;

                // Without the movie param there is no key for the feeds. ParsingError is set, and
                // the title, description and tags gathered so far stay in the result.
                Match mgidUrlMatch = Regex.Match(html, mgidUrlPattern);
                if (mgidUrlMatch.Success)
                {
                    videoUrl = mgidUrlMatch.Groups["VideoUrl"].Value;
                }
                else { result.ExtractionResult = VideoItemExtractionResult2.ParsingError; }

                if (!string.IsNullOrEmpty(videoUrl))
                {
                    // Keeps only the text after the last '/'. If there is no '/', LastIndexOf
                    // returns -1, the +1 gives 0, and the whole value is used. For example,
                    // ".../abc/mgid:x:y" becomes "mgid:x:y", which is then percent-encoded for the
                    // query string.
                    string coded = System.Web.HttpUtility.UrlEncode(videoUrl.Substring(videoUrl.LastIndexOf("/") + 1));
                    string mgidAddress = string.Format("http://udat.mtvnservices.com/service1/dispatch.htm?feed=player_arc_feed&mgid={0}&site=spike.com&dart=spike.nol", coded);
                    string mgidResponseText = MakeRequestAndGetResponseText(mgidAddress, null, "Get", "text/html", ParserInformation.Encoding);

                    MatchCollection mgidMatchCollection = Regex.Matches(mgidResponseText, videoItemMgidPattern);
                    if (mgidMatchCollection.Count > 0)
                    {
                        // Only the first guid in the feed is used. Later matches are ignored.
                        int index = 0;

                        string mgid = System.Web.HttpUtility.UrlDecode(mgidMatchCollection[index].Groups["MGID"].Value);
                        // The decoded guid is placed in both the mgid and mgidOfMrssFeed
                        // parameters, through the repeated {0}.
                        string videoInfoAddress = string.Format("http://udat.mtvnservices.com/service1/dispatch.htm?feed=mediagen_arc_feed&account=spike.com&mgid={0}&site=spike.com&segment=0&mgidOfMrssFeed={0}", mgid);
                        string videoInfoHtml = MakeRequestAndGetResponseText(videoInfoAddress, null, "Get", "text/html", ParserInformation.Encoding);

                        if (!string.IsNullOrEmpty(videoInfoHtml))
                        {
                            MatchCollection videoInfoResult = Regex.Matches(videoInfoHtml, videoItemInformationPattern);
                            if (videoInfoResult.Count > 0)
                            {
                                foreach (Match match in videoInfoResult)
                                {
                                    // A src containing "video_loc" marks the item as
                                    // ProtectedContent, but the rendition is still added to Videos
                                    // below.
                                    if (match.Groups["VideoUrl"].Value.Contains("video_loc"))
                                    {
                                        result.ExtractionResult = VideoItemExtractionResult2.ProtectedContent;
                                    }
                                    //get video information
                                    VideoInfo2 info = new VideoInfo2();
                                    info.Url = match.Groups["VideoUrl"].Value;
                                    // int.Parse throws on an empty or non-numeric attribute. The
                                    // catch below turns that into UnknownError, and the renditions
                                    // added before it stay in the list.
                                    int width = int.Parse(match.Groups["VideoWidth"].Value);
                                    int height = int.Parse(match.Groups["VideoHeight"].Value);
                                    info.Resolution = new Resolution2(width, height);
                                    // Path.GetExtension yields the trailing extension with its
                                    // dot, for example ".mp4", or an empty string if the URL has
                                    // none.
                                    info.Extension = System.IO.Path.GetExtension(info.Url);

                                    videoItem.Videos.Add(info);
                                }                                
                            }
                            else { result.ExtractionResult = VideoItemExtractionResult2.ParsingError; }                            
                        }
                        else result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                    }
                    else { result.ExtractionResult = VideoItemExtractionResult2.ParsingError; }
                }
            }
            catch(Exception ex)
            {
                result.Exception = ex;
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }

            // ContentFound replaces Count only when no step changed ExtractionResult from Count.
            // ParsingError, ProtectedContent and UnknownError set above are kept.
            if (result.VideoItem == null) { result.ExtractionResult = VideoItemExtractionResult2.UnknownError; }
            else if (result.ExtractionResult == VideoItemExtractionResult2.Count) { result.ExtractionResult = VideoItemExtractionResult2.ContentFound; }

            return result;
        }

        /// <summary>
        /// Collects up to wantedResultCount items across result pages. The results and HD arguments
        /// reach the query builder, which ignores them.
        /// </summary>
        public override VideoSearchResult2 getVideoSearchResult(string searchTerm, int wantedResultCount, bool SearchHDOnly)
        {
            VideoSearchResult2 videoSearchResult = new VideoSearchResult2();
            videoSearchResult.SearchTerm = searchTerm;
            videoSearchResult.SearchHQOnly = SearchHDOnly;
            // Duration is measured from here. It is refreshed before each early return and at the
            // end.
            DateTime startTime = DateTime.Now;
            try
            {
                if (!ParserInformation.Active && !IsCheckMode) { throw new PortalDeactivatedException(); }
                if (!ParserInformation.CanSearch && !IsCheckMode) { throw new PortalNotSearchableException(); }
                // The validation exceptions are caught below. The search-started event is not
                // raised for them, but the error event is.
                if (wantedResultCount <= 0) { throw new Exception("The amount of results must be greater than 0."); }

                int currentPage = 1;

                // loopCounter counts the items still wanted. For example, with 25 wanted and 20
                // added from page 1, it drops to 5 and page 2 is fetched. Items vetoed by the
                // before-add event do not lower it, so another page is requested for them.
                int loopCounter = wantedResultCount;
                string[] regexPattern = getVideoSearchRegexPattern();
                int countPerLoop = 0;
                OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2(ParserInformation));
                do
                {
                    int match_count = 0;

                    QueryString queryString = getVideoSearchQueryString(searchTerm, currentPage, wantedResultCount, SearchHDOnly);

                    string html = MakeRequestAndGetResponseText(queryString, "Get", "text/html", ParserInformation.Encoding);

                    foreach (string pattern in regexPattern)
                    {
                        MatchCollection matchCollection = Regex.Matches(html, pattern);
                        // match_count keeps the count of the last pattern tried. Only that value
                        // decides the end-of-results check after the pattern loop.
                        match_count = matchCollection.Count;
                        if (match_count != 0)
                        {
                            for (int i = 0; i < matchCollection.Count; i++)
                            {
                                videoSearchResult.Duration = DateTime.Now - startTime;
                                // The limit is checked before each item is processed. Once the
                                // list is full, the next match returns at once. If the page runs
                                // out first, the loop condition ends the search.
                                if (videoSearchResult.Videos.Count == wantedResultCount)
                                {
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(videoSearchResult));
                                    return videoSearchResult;
                                }
                                //event for an extern tool to update the process
                                ParserVideoSearchProgressEventArgs2 progressEventArgs = new ParserVideoSearchProgressEventArgs2(videoSearchResult.Videos.Count);
                                OnVideoSearchProgress(progressEventArgs);
                                if (CancelVideoSearch || progressEventArgs.Cancel)
                                {
                                    // The flag is reset so that the next search on this instance
                                    // is not cancelled straight away.
                                    CancelVideoSearch = false;
                                    OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(videoSearchResult));
                                    return videoSearchResult;
                                }

                                VideoSearchResultItem2 videoSearchResultItem = new VideoSearchResultItem2();
                                videoSearchResultItem.ParserName = base.ParserInformation.ParserName;
                                // When a group captured nothing, Publisher and Duration get the
                                // fixed marker literal instead of an empty string.
                                videoSearchResultItem.Publisher = !string.IsNullOrEmpty(matchCollection[i].Groups["ChannelName"].Value) ? prepareString(matchCollection[i].Groups["ChannelName"].Value) : "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}";
                                videoSearchResultItem.ThumbnailUrl = matchCollection[i].Groups["ThumbnailUrl"].Value;
                                videoSearchResultItem.Title = prepareString(matchCollection[i].Groups["Title"].Value);
                                videoSearchResultItem.VideoPageURL = matchCollection[i].Groups["VideoPageUrl"].Value;
                                videoSearchResultItem.Duration = !string.IsNullOrEmpty(matchCollection[i].Groups["Duration"].Value) ? matchCollection[i].Groups["Duration"].Value : "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}";

                                // no duplicate
                                if (videoSearchResult.Videos.Contains(videoSearchResultItem))
                                {
                                    videoSearchResult.Duration = DateTime.Now - startTime;

                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(videoSearchResult));

                                    return videoSearchResult;
                                }

                                //event to extract a videoitem
                                BeforeParserVideoSearchItemAddedEventArgs2 args = new BeforeParserVideoSearchItemAddedEventArgs2(videoSearchResultItem, videoSearchResult.Videos.Count);
                                OnBeforeVideoSearchItemAdded(args);

                                // Handlers of the before-add event can veto an item. A vetoed item
                                // is neither stored nor counted toward loopCounter.
                                if (!args.Cancel)
                                {
                                    videoSearchResult.Videos.Add(videoSearchResultItem);
                                    OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(videoSearchResultItem));
                                    countPerLoop++;
                                }

                                html.Replace(matchCollection[i].Value, string.Empty);
                            }

                            // currentPage advances only when the pattern found matches. A page
                            // without matches ends the loop through the match_count check below.
                            loopCounter = loopCounter - countPerLoop;
                            countPerLoop = 0;
                            currentPage++;
                        }
                    }

                    // end the search if there are no more vids
                    if (match_count == 0)
                        loopCounter = 0;

                } while (loopCounter > 0);                
            }
            catch (Exception ex)
            {
                // Any failure, including the validation exceptions, is stored rather than thrown.
                // Videos collected before it are still returned.
                videoSearchResult.Exception = ex;
            }

            videoSearchResult.Duration = DateTime.Now - startTime;

            //fire event for extern tools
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
        /// The active check comes first, so a deactivated portal reports PortalDeactivatedException
        /// rather than the unsupported-playlist exception.
        /// </summary>
        public override PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount)
        {
            if (!ParserInformation.Active && !IsCheckMode) { throw new PortalDeactivatedException(); }

            //this parser dont support search for playlists
            throw new PlaylistNotSupportException();
        }

        public override PlaylistResult2 getPlaylist(string url)
        {
            if (!ParserInformation.Active && !IsCheckMode) { throw new PortalDeactivatedException(); }

            //this parser dont support playlists
            throw new PlaylistNotSupportException();
        }

        /// <summary>
        /// Returns a single pattern for a result entry. It captures the thumbnail, the page URL and
        /// the title, and optionally a parenthesised duration and the description. The search loop
        /// reads these through the named groups built from the local names.
        /// </summary>
        protected override string[] getVideoSearchRegexPattern()
        {
            List<string> tmp = new List<string>();

            string vp = "VideoPageUrl";
            string tn = "ThumbnailUrl";
            string t = "Title";
            string d = "Description";
            string dur = "Duration";

            tmp.Add("<div[^>]*>\\s*<div[^>]*>\\s*<a[^>]*>\\s*<img.*src=\"(?<" + tn + ">[^\"]*)\"[^>]*>\\s*<span[^>]*>[^<]*</span>\\s*</a>\\s*</div>\\s*<div[^>]*>\\s*<h[\\d]*>\\s*<a\\s*href=\"(?<" + vp + ">[^\"]*)\">(?<" + t + ">[^<]*)</a>\\s*(<span>\\((?<" + dur + ">[^\\)]*)\\)[^<]*</span>\\s*)?\\s*</h[\\d]*>\\s*<div[^>]*>(?<" + d + ">[^<]*)</div>\\s*<strong[^>]*>[^<]*<a[^>]*>[^<]*</a>\\s*</strong>\\s*</div>");

            return tmp.ToArray();
        }

        /// <summary>
        /// Returns an empty array, since this portal has no playlist search.
        /// </summary>
        protected override string[] getPlaylistSearchRegexPattern()
        {
            List<string> tmp = new List<string>();
            return tmp.ToArray();
        }

        /// <summary>
        /// Builds "&lt;BaseAddress&gt;/videos/tag/" with "term=...&amp;page=n". For example, "cats
        /// dogs" on page 2 gives "term=cats+dogs&amp;page=2". The results and SearchHDOnly
        /// arguments do not change the URL.
        /// </summary>
        protected override QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly)
        {
            //construct the url query
            string baseAddress = string.Format("{0}/videos/tag/", base.ParserInformation.BaseAddress);            
            string queryString = string.Format("term={0}&page={1}"
                , System.Web.HttpUtility.UrlEncode(searchTerm), pageNumberOrOffset);

            QueryString query = new QueryString(baseAddress, queryString);
            return query;
        }

        protected override QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results)
        {
            //this parser dont support search for playlists
            throw new PlaylistNotSupportException();
        }

        /// <summary>
        /// Returns an empty list when the tags container is missing. Otherwise it splits the
        /// container text only on tabs and line breaks, so a tag that contains spaces stays whole.
        /// Empty pieces are dropped, and each remaining tag passes through prepareString.
        /// </summary>
        private ComparableBindingList<string> getTagList(string html)
        {
            ComparableBindingList<string> list = new ComparableBindingList<string>();

            Match match = Regex.Match(html, videoItemTagPattern);

            if (match.Success)
            {
                string[] tag_array = match.Groups["Tags"].Value.Split(new char[] { '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string tag in tag_array)
                {
                    list.Add(prepareString(tag));
                }
            }

            return list;
        }

        /// <summary>
        /// Stops at the first URL that contains "rtmp" in any letter case, anywhere in the string,
        /// and returns true. An empty list gives false.
        /// </summary>
        private bool HasRtmpStreamURL(List<VideoInfo2> Infos)
        {
            bool IsContainingRtmpStreamURL = false;
            foreach (VideoInfo2 info in Infos)
            {
                if (info.Url.ToLower().Contains("rtmp"))
                {
                    IsContainingRtmpStreamURL = true;
                    break;
                }
            }
            return IsContainingRtmpStreamURL;
        }

        /// <summary>
        /// Playlist URLs are never recognised, which matches the unsupported playlist methods.
        /// </summary>
        public override bool IsPlaylistQueryString(string url)
        {
            return false;
        }

        /// <summary>
        /// A URL qualifies only if its host is one of the configured addresses and its text
        /// contains "/video-clips/". A relative or malformed string makes the Uri constructor
        /// throw, and that is reported as false.
        /// </summary>
        public override bool IsVideoQueryString(string queryString)
        {
            try
            {
                Uri uri = new Uri(queryString);
                return ParserInformation.Addresses.Contains(uri.Host)
                    && Regex.IsMatch(queryString, "/video-clips/");
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
