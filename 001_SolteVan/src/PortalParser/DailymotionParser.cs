/*
 * Scrapes Dailymotion pages for video metadata and stream URLs, and runs paged keyword searches
 * over the site's result listings. getVideoItem fetches one video page and reads the title,
 * thumbnail, description, publisher, views and tags from meta tags and markup. It then URL-decodes
 * the player's sequence variable and pulls up to four quality URLs out of it. getVideoSearchResult
 * builds page addresses with getVideoSearchQueryString, matches listings with the single pattern
 * from getVideoSearchRegexPattern and raises progress, item and end events until enough results
 * are gathered. Playlist requests are refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using SolteVan.Common;
using SolteVan.Representations;
using SolteVan.VideoSites2;

namespace SolteVan.PortalParser
{
    /* JSON URLS
     * sdURL
     * hqURL
     * hdURL
     */

    /// <summary>
    /// The Videosite Parser for www.dailymotion.com.
    /// </summary>
    [Parser(Name = "Dailymotion")]
    internal class DailymotionParser : VideoSiteParserBase2
    {
        #region Private Const Fields

        private const string searchQueryAddressFormat = "";
        private const string searchQueryDataFormat = "";

        /// <summary>
        /// Captures the player's sequence variable from its opening quote up to the next raw quote;
        /// the captured text is still URL-encoded, which is why it can hold the JSON quotes that
        /// the quality patterns below look for.
        /// </summary>
        private const string flashPlayerPartPattern = "addVariable\\(\"sequence\",\\s*\"[^\"]*";

        /// <summary>
        /// Each quality pattern captures the first JSON "key":"value" pair for its key, so each
        /// pattern adds at most one stream entry.
        /// </summary>
        private const string sdUrlPattern = "\"(?<QualityUrlTitle>sdURL)\":\"(?<Url>[^\"]*)\"";
        private const string hqUrlPattern = "\"(?<QualityUrlTitle>hqURL)\":\"(?<Url>[^\"]*)\"";
        private const string hdUrlPattern = "\"(?<QualityUrlTitle>hdURL)\":\"(?<Url>[^\"]*)\"";
        private const string urlPattern = "\"(?<QualityUrlTitle>url)\":\"(?<Url>[^\"]*)\"";

        private const string videoItemTitlePattern = "<meta\\s*property=\"og:title\"\\s*content=\"(?<Title>[^\"]*)\"\\s*/>";
        private const string videoItemThumbnailUrlPattern = "<meta\\s*property=\"og:image\"\\s*content=\"(?<ThumbnailUrl>[^\"]*)\"\\s*/>";
        private const string videoItemTagPattern = "<meta\\s*name=\"keywords\"\\s*content=\"(?<Tags>[^\"]*)\"\\s*/>";
        private const string videoItemDescriptionPattern = "<meta\\s*name=\"description\"\\s*lang=\"[^\"]*\"\\s*content=\"(?<Description>[^\"]*)\"\\s*/>";
        private const string videoItemUserNamePattern = "<div\\sclass=\"user_container\">\\s*<a\\s*href=\"[^\"]*\">\\s*<img\\s*alt=\"(?<UserName>[^\"]*)\"\\s*src=\"[^\"]*\"\\s*/>";
        private const string videoItemViewsPattern = "<b\\s*class=\"video_views_value\">(?<Views>[^<]*)</b>";
        /// <summary>
        /// For a URL containing "-848x480/", this yields width 848 and height 480; the first
        /// hyphen-led run that reaches an "x" and then a "/" is the one taken.
        /// </summary>
        private const string videoItemResolutionFromVideoUrlPattern = "-(?<VideoWidth>[^x]*)x(?<VideoHeight>[^/]*)/";

        #endregion

        #region Public Constructors

        public DailymotionParser()
	    {
	    }

        public DailymotionParser(ParserInformation2 ParserInfo)
            : base(ParserInfo)
        {
        }

        #endregion

        #region Public Methods

        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult)
        {
            VideoItemResult2 result = new VideoItemResult2();
            result.SearchResultItem = searchResult;
            result.ParserName = this.ParserInformation.ParserName;
            try
            {
                // An inactive portal is still parsed when IsCheckMode is set; otherwise the
                // exception is caught below and the item reports UnknownError.
                if(!this.ParserInformation.Active && !this.IsCheckMode)
                {
                    throw new PortalDeactivatedException();
                }

                VideoItem2 videoItem = new VideoItem2();
                videoItem.VideoPageUrl = searchResult.VideoPageURL;
                videoItem.Protocols = ParserInformation.Protocols;
                // The item is attached before any request, so metadata found before a later
                // failure is still returned with the result.
                result.VideoItem = videoItem;

                String response = this.MakeRequestAndGetResponseText(
                    searchResult.VideoPageURL, null, "Get", "text/html", this.ParserInformation.Encoding);

                if(!String.IsNullOrEmpty(response))
                {
                    List<String> qualityPatterns = new List<string>();
                    qualityPatterns.Add(DailymotionParser.sdUrlPattern);
                    qualityPatterns.Add(DailymotionParser.hqUrlPattern);
                    qualityPatterns.Add(DailymotionParser.hdUrlPattern);
                    // Checked in this order, so Videos lists sd, hq, hd and then plain url
                    // entries, skipping any key the player data lacks.
                    qualityPatterns.Add(DailymotionParser.urlPattern);

                    Match m = Regex.Match(response, DailymotionParser.videoItemTitlePattern);
                    if(m.Success)
                    {
                        // Each metadata field is optional: a pattern that does not match leaves
                        // that property at its default and does not fail the extraction.
                        videoItem.Title = this.prepareString(m.Groups["Title"].Value);
                    }

                    m = Regex.Match(response, DailymotionParser.videoItemThumbnailUrlPattern);
                    if(m.Success)
                    {
                        videoItem.ThumbnailUrl = m.Groups["ThumbnailUrl"].Value;
                    }

                    m = Regex.Match(response, DailymotionParser.videoItemDescriptionPattern);
                    if(m.Success)
                    {
                        videoItem.Description = this.prepareString(m.Groups["Description"].Value);
                    }

                    m = Regex.Match(response, DailymotionParser.videoItemUserNamePattern);
                    if(m.Success)
                    {
                        videoItem.Publisher = this.prepareString(m.Groups["UserName"].Value);
                    }

                    m = Regex.Match(response, DailymotionParser.videoItemViewsPattern);
                    if(m.Success)
                    {
                        videoItem.Views = m.Groups["Views"].Value;
                    }

                    videoItem.Tags = this.getTagList(response);

                    m = Regex.Match(response, DailymotionParser.flashPlayerPartPattern);
                    if(m.Success)
                    {
                        // Decoding turns the encoded JSON back into readable quotes and keys;
                        // without it none of the quality patterns could match.
                        String flashPlayerData = HttpUtility.UrlDecode(m.Value);
                        List<VideoInfo2> lVideos = null;

                        foreach(String sPattern in qualityPatterns)
                        {
                            Match resolutionMatch = Regex.Match(
                                flashPlayerData, sPattern);
                            if(resolutionMatch.Success)
                            {
                                if(lVideos == null)
                                {
                                    lVideos = new List<VideoInfo2>();
                                }
                                VideoInfo2 vi = new VideoInfo2();

                                // Strips the JSON escape backslashes, so an escaped "\/" becomes
                                // "/".
                                vi.Url = resolutionMatch.Groups["Url"].Value.Replace("\\", "");
                                int queryStart = vi.Url.IndexOf("?");
                                // Cuts off any query before taking the extension, so
                                // ".../clip.mp4?auth=x" gives ".mp4" rather than an extension
                                // polluted by the query.
                                vi.Extension = Path.GetExtension(queryStart >= 0 ? vi.Url.Substring(0, queryStart) : vi.Url);
                                Match resolutionMatch2 = Regex.Match(vi.Url, DailymotionParser.videoItemResolutionFromVideoUrlPattern);
                                if(resolutionMatch2.Success)
                                {
                                    // int.Parse throws if the captured text is not a plain number;
                                    // the outer catch then reports UnknownError for the whole
                                    // item.
                                    int VideoWidth = int.Parse(resolutionMatch2.Groups["VideoWidth"].Value);
                                    int VideoHeight = int.Parse(resolutionMatch2.Groups["VideoHeight"].Value);

                                    vi.Resolution = new Resolution2(VideoWidth, VideoHeight);
                                }

                                videoItem.Videos.Add(vi);
                            }
                        }
                    }
                    else
                    {
                        // Without the sequence variable there is no stream data at all.
                        result.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                    }

                    // Also covers the case where the sequence variable was found but none of the
                    // four keys matched inside it.
                    if(videoItem.Videos.Count == 0)
                    {
                        result.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                    }
                }
                else
                {
                    result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                }
            }
            catch(Exception e)
            {
                result.Exception = e;
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }

            if(result.VideoItem == null)
            {
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }
            else if(result.ExtractionResult == VideoItemExtractionResult2.Count)
            {
                result.ExtractionResult = VideoItemExtractionResult2.ContentFound;
            }

            return result;
        }

        public override VideoSearchResult2 getVideoSearchResult(String searchTerm, Int32 wantedResultCount, Boolean SearchHDOnly)
        {
            VideoSearchResult2 result = new VideoSearchResult2();
            result.SearchTerm = searchTerm;
            result.SearchHQOnly = SearchHDOnly;
            DateTime startTime = DateTime.Now;

            try
            {
                if(!this.ParserInformation.Active && !this.IsCheckMode)
                {
                    throw new PortalDeactivatedException();
                }
                if(!this.ParserInformation.CanSearch && !this.IsCheckMode)
                {
                    throw new PortalNotSearchableException();
                }

                // Thrown inside the try, so a zero or negative count comes back as
                // result.Exception with the error event, not as a thrown exception.
                if(wantedResultCount <= 0)
                {
                    throw new Exception("The amount of results must be greater than 0.");
                }

                Int32 nextPage = 1;
                Int32 remainingResultCount = wantedResultCount;
                String[] regexPattern = this.getVideoSearchRegexPattern();
                String response;
                Int32 addedResults = 0;

                // The started event is raised only after the activity, search and count checks
                // pass, so a rejected search raises the error event without a started event.
                OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2());

                do
                {
                    Int32 patternWithResultsFound = 0;

                    QueryString queryString = this.getVideoSearchQueryString(
                        searchTerm, nextPage, wantedResultCount, SearchHDOnly);

                    response = this.MakeRequestAndGetResponseText(
                        queryString,
                        "Get",
                        "text/html",
                        this.ParserInformation.Encoding);

                    foreach(String pattern in regexPattern)
                    {
                        // Find *all* video items on the current page.
                        MatchCollection videoItems = Regex.Matches(response, pattern);
                        // Holds the match count of the last pattern tried; with a single pattern
                        // it is simply this page's match count.
                        patternWithResultsFound = videoItems.Count;
                        if(patternWithResultsFound != 0)
                        {
                            for(int i = 0; i < videoItems.Count; i++)
                            {
                                result.Duration = (DateTime.Now - startTime);
                                // The limit is checked before each new item is built, so a full
                                // result returns from inside the loop with the success event.
                                if(result.Videos.Count == wantedResultCount)
                                {
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));
                                    return result;
                                }
                                else
                                {
                                    /* report progress */
                                    ParserVideoSearchProgressEventArgs2 e = new ParserVideoSearchProgressEventArgs2(result.Videos.Count);
                                    OnVideoSearchProgress(e);
                                    if(this.CancelVideoSearch || e.Cancel)
                                    {
                                        // The flag is reset so that the next search does not start
                                        // out cancelled.
                                        this.CancelVideoSearch = false;
                                        OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(result));
                                        return result;
                                    }
                                }

                                VideoSearchResultItem2 VideoItem = new VideoSearchResultItem2();
                                VideoItem.ParserName = this.ParserInformation.ParserName;
                                VideoItem.Publisher = this.prepareString(videoItems[i].Groups["UserName"].Value);
                                VideoItem.Duration = videoItems[i].Groups["Duration"].Value;
                                VideoItem.ThumbnailUrl = videoItems[i].Groups["Thumbnail"].Value;
                                VideoItem.Title = this.prepareString(videoItems[i].Groups["Title"].Value);
                                VideoItem.Views = videoItems[i].Groups["Views"].Value;
                                // Listing hrefs are relative, so the base address is prepended to
                                // form the full video page URL.
                                VideoItem.VideoPageURL = String.Format(
                                "{0}{1}",
                                    this.ParserInformation.BaseAddress,
                                    videoItems[i].Groups["VideoPageUrl"].Value);
                                VideoItem.Description = this.prepareString(videoItems[i].Groups["Description"].Value);
                                // HDLogo only captures when an inner span starts with the hd_logo
                                // class, so a non-empty group marks the item as HQ.
                                VideoItem.IsHQ = !String.IsNullOrEmpty(videoItems[i].Groups["HDLogo"].Value);

                                // A listing already in the result is taken as a sign that the site
                                // is repeating pages, and the search ends successfully with what
                                // it has.
                                if(result.Videos.Contains(VideoItem))
                                {
                                    result.Duration = (DateTime.Now - startTime);
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));
                                    return result;
                                }

                                BeforeParserVideoSearchItemAddedEventArgs2 beforeVideoSearchItemAddedEventArgs =
                                    new BeforeParserVideoSearchItemAddedEventArgs2(VideoItem, result.Videos.Count);
                                OnBeforeVideoSearchItemAdded(beforeVideoSearchItemAddedEventArgs);
                                // A handler can veto an item; it is skipped but still removed from
                                // the response text below.
                                if(!beforeVideoSearchItemAddedEventArgs.Cancel)
                                {
                                    result.Videos.Add(VideoItem);
                                    OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(VideoItem));
                                    addedResults++;
                                }

                                /* remove searched items to improve following regex searches */
                                response = response.Replace(videoItems[i].Value, String.Empty);
                            }

                            // Only items that were actually added count toward the wanted total;
                            // for example, with 20 wanted and 18 added, 2 remain and the next page
                            // is requested.
                            remainingResultCount -= addedResults;
                            addedResults = 0;
                            nextPage++;
                        }
                    }

                    // A page with no matches ends the loop, because there is nothing more to page
                    // through.
                    if(patternWithResultsFound == 0)
                    {
                        remainingResultCount = 0;
                    }
                }
                while(remainingResultCount > 0);
            }
            catch(Exception e)
            {
                result.Exception = e;
            }

            // Reached after a normal loop end or an exception; the early returns above raise their
            // own end events instead.
            result.Duration = (DateTime.Now - startTime);
            if(result.Exception == null)
            {
                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));
            }
            else
            {
                OnVideoSearchError(new ParserVideoSearchErrorEventArgs2(result.Exception));
            }

            return result;
        }

        public override PlaylistSearchResult2 getPlaylistSearchResult(String searchTerm, int resultCount)
        {
            if(!this.ParserInformation.Active && !this.IsCheckMode)
            {
                // Activity is checked first, so an inactive portal reports deactivation rather
                // than missing playlist support.
                throw new PortalDeactivatedException();
            }

            throw new PlaylistNotSupportException();
        }

        public override PlaylistResult2 getPlaylist(String url)
        {
            if(!this.ParserInformation.Active && !this.IsCheckMode)
            {
                throw new PortalDeactivatedException();
            }

            throw new PlaylistNotSupportException();
        }

        #endregion

        #region Protected Methods

        protected override String[] getVideoSearchRegexPattern()
        {
            List<String> regexPattern = new List<String>();

            String Thumbnail = "Thumbnail", Title = "Title", Duration = "Duration",
                VideoPageUrl = "VideoPageUrl", Views = "Views", UserName = "UserName",
                AddDate = "AddDate", Description = "Description", VideoID = "VideoID",
                HDLogo = "HDLogo";

            // Matches one result tile as a whole, from the anchor carrying the video id and page
            // href, through the thumbnail, duration, optional HD badge, description and view
            // count, to the user name and add date. Only the named groups are read by the search
            // loop; VideoID and AddDate are captured but not used there.
            String videoPatternFormat = String.Concat(
                "<div[^>]*>\\s*<div[^>]*>\\s*<a\\s*class=\"[^\"]*\"\\s*id=\"(?<", VideoID, ">[^\"]*)\"\\s*href=\"(?<", VideoPageUrl, ">[^\"]*)\"[^>]*>\\s*",
                "<img\\s*src=\"[^\"]*\"\\s*data-lg=\"[^\"]*\"\\s*data-src=\"(?<", Thumbnail, ">[^\"]*)\"\\s*alt=\"(?<", Title, ">[^\"]*)\"[^>]*>\\s*",
                "(<div[^>]*>\\s*</div>\\s*)?<span[^>]*>\\s*</span>\\s*</a>\\s*<div[^>]*>\\s*</div>\\s*",
                "<div[^>]*>(?<", Duration, ">[^<]*)</div>\\s*</div>\\s*",
                "<h[\\d]*[^>]*>\\s*<a[^>]*>[^<]*</a>\\s*(<span[^>]*>\\s*(<span\\s*(?<", HDLogo, ">class=\"hd_logo)?[^>]*>\\s*</span>\\s*)*\\s*</span>\\s*)?",
                "</h[\\d]*>\\s*<div[^>]*>\\s*<div[^>]*>(?<", Description, ">[^<]*)</div>\\s*</div>\\s*",
                "(<div[^>]*>\\s*(<span[^>]*>[^<]*</span>\\s*)*\\s*</div>\\s*)?",
                "<div[^>]*>\\s*<div[^>]*>\\s*<div[^>]*>\\s*<div[^>]*>\\s*<div[^>]*>\\s*</div>\\s*</div>\\s*</div>\\s*",
                "<div[^>]*>\\s*<b[^>]*>(?<", Views, ">[^<]*)</b>[^<]*</div>\\s*</div>\\s*<div[^>]*>\\s*",
                "<span[^>]*>[^<]*</span>\\s*<span[^>]*>\\s*<span[^>]*>[^<]*</span>\\s*</span>\\s*",
                "<a[^>]*>(?<", UserName, ">[^<]*)</a>\\s*</div>\\s*<div[^>]*>(?<", AddDate, ">[^<]*)</div>\\s*</div>\\s*</div>");

            regexPattern.Add(videoPatternFormat);

            return regexPattern.ToArray();
        }

        protected override String[] getPlaylistSearchRegexPattern()
        {
            List<String> regexPattern = new List<String>();

            // Empty, because this parser has no playlist search.
            return regexPattern.ToArray();
        }

        protected override QueryString getVideoSearchQueryString(String searchTerm, Int32 pageNumberOrOffset, Int32 results, Boolean SearchHDOnly)
        {
            QueryString videoSearchQueryString = new QueryString();

            // Search term "cats dogs", page 2 and HD only gives BaseAddress +
            // "/relevance/hd/search/cats+dogs/2"; without HD the "hd/" segment is left out.
            videoSearchQueryString.Address = String.Format("{0}/relevance/{1}search/{2}/{3}", ParserInformation.BaseAddress, SearchHDOnly ? "hd/" : String.Empty, HttpUtility.UrlEncode(searchTerm), pageNumberOrOffset.ToString());
            videoSearchQueryString.Data = String.Format("af=1");

            return videoSearchQueryString;
        }

        protected override QueryString getPlaylistSearchQueryString(String searchTerm, Int32 pageNumberOrOffset, Int32 results)
        {
            throw new PlaylistNotSupportException();
        }

        #endregion

        #region Private Methods

        private ComparableBindingList<String> getTagList(String html)
        {
            ComparableBindingList<String> tagNames = new ComparableBindingList<String>();
            Match m = Regex.Match(html, DailymotionParser.videoItemTagPattern);
            if(m.Success)
            {
                String tags = m.Groups["Tags"].Value;
                // Empty entries are dropped, so "a,,b" gives two tags; a page without the keywords
                // meta tag gives an empty list.
                String[] ts = tags.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach(String tag in ts)
                {
                    tagNames.Add(this.prepareString(tag));
                }
            }

            return tagNames;
        }

        #endregion

        #region IVideoSiteParser2 Members

        public override Boolean IsPlaylistQueryString(String url)
        {
            return false;
        }

        public override Boolean IsVideoQueryString(String queryString)
        {
            try
            {
                Uri url = new Uri(queryString);
                // A string that is not an absolute URI makes the Uri constructor throw, which is
                // turned into false; otherwise the host must be a configured address and the URL
                // must contain "/video/".
                return ParserInformation.Addresses.Contains(url.Host) && Regex.IsMatch(queryString, "/video/");
            }
            catch(Exception)
            {
                return false;
            }
        }

        #endregion
    }




}
