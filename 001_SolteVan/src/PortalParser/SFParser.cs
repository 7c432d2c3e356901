/*
 * Scrapes one video portal: a search turns HTML result pages into search items with a regular
 * expression, and a video lookup reads the video's page HTML plus a JSON segment document to
 * collect title, thumbnail, description, publish date and one stream entry per matched quality.
 * Searching requests page after page through getVideoSearchQueryString and raises the base class's
 * started, progress, item-added, stopped, ended or error events along the way. getVideoItem needs
 * the id parameter of the page URL, which becomes the tracking code in the JSON address. Playlist
 * calls either throw PlaylistNotSupportException or report that nothing is a playlist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SolteVan.Representations;
using SolteVan.VideoSites2;

namespace SolteVan.PortalParser
{
    [Parser(Name = "SF")]
    class SFParser : VideoSiteParserBase2
    {
        #region Constants

        private const string videoItemHtmlTitlePattern = "<h[\\d]*\\s*class=\"video_detail\">(?<Title>[^<]*)</h[\\d]*>";
        private const string videoItemHtmlThumbnailUrlPattern = "<meta\\s*property=\"og:image\"\\s*content=\"(?<ThumbnailUrl>[^\"]*)\"\\s*/>";
        private const string videoItemHtmlDescriptionPattern = "<p\\s*class=\"video_detail\">(?<Description>[^<]*)</p>";
        /// <summary>
        /// Only the first match is used, and its groups require the keys in exactly this order; if
        /// the JSON lists them differently the match fails and getVideoItem reports UnknownError.
        /// </summary>
        private const string videoItemJSONVideoMetaInformationPattern = "\"http_code\":[^,]*,\"id\":\"[^\"]*\",\"description_title\":\"(?<Title>[^\"]*)\",\"description_lead\":\"(?<Description>[^\"]*)\",\"mark_in\":[^,]*,\"mark_out\":[^,]*,\"valid_from\":[^,]*,\"valid_to\":[^,]*,\"video_id\":\"(?<VideoID>[^\"]*)\",\"time_published\":\"(?<AddDate>[^\"]*)\"";
        /// <summary>
        /// Matched once per stream object, whose keys must appear in this order; getVideoItem reads
        /// only Url, FrameWidth and FrameHeight.
        /// </summary>
        private const string videoItemJSONVideoInformationPattern = "\\{\"codec_video\":\"(?<VideoCodec>[^\"]*)\",\"codec_audio\"\\:\"(?<AudioCodec>[^\"]*)\",\"bitrate\":(?<BitRate>[^,]*)\\,\"frame_width\":(?<FrameWidth>[^,]*)\\,\"frame_height\":(?<FrameHeight>[^,]*),\"url\":\"(?<Url>[^\"]*)\"\\}";

        #endregion Constants


        #region Constructors

        public SFParser()
            : base()
        {
        }

        public SFParser(ParserInformation2 ParserInfo)
            : base(ParserInfo)
        {
        }

        #endregion Constructors


        #region Parser abstract methods' implementation

        /// <summary>
        /// Each returned pattern is run against every result page by getVideoSearchResult, which
        /// reads the match groups back under the names held in these local strings.
        /// </summary>
        protected override string[] getVideoSearchRegexPattern()
        {
            string VideoPageUrl = "VideoPageUrl";
            string ThumbnailUrl = "ThumbnailUrl";
            string Title = "Title";
            string Description = "Description";
            string Category = "Category";
            string Duration = "Duration";
            string AddDate = "AddDate";
            string Rating = "Rating";

            // The single pattern walks one result row: link and thumbnail, title and description,
            // then an info block whose category is either a span or a link (both alternatives
            // capture into Category), duration, add date, and a stars image whose alt text starts
            // with the rating digits, so alt="4 stars" gives Rating "4". Category and AddDate are
            // captured but not copied into search items.
            List<string> Result = new List<string>();

            //Video-Link | Thumbnail-URL | Dauer | Beschreibung | Kategorie | Bewertung | AddDate
            Result.Add("<div\\s*class=\"result_video_row\">\\s*" +
                           "<a\\s*class=\"[^\"]*\"\\s*href=\"(?<" + VideoPageUrl + ">[^\"]*)\">\\s*" +
                            "<img\\s*src=\"(?<" + ThumbnailUrl + ">[^\"]*)\"[^>]*>\\s*" +
                            "<img[^>]*>\\s*" +
                       "</a>\\s*" +
                        "<div\\s*class=\"description_text\">\\s*" +
                            "<h[\\d]*>\\s*" +
                                "<a\\s*class=\"video_title\"\\s*href=\"[^\"]*\">(?<" + Title + ">[^<]*)</a>\\s*" +
                            "</h[\\d]*>\\s*" +
                            "<p\\s*class=\"video_description\">(?<" + Description + ">[^<]*)</p>\\s*" +
                        "</div>\\s*" +
                        "<div\\s*class=\"info_block\">\\s*" +
                            "(<span\\s*class=\"[^\"]*\">(?<" + Category + ">[^<]*)</span>" +
                                "|<a\\s*class=\"[^\"]*\"\\s*href=\"[^\"]*\">(?<" + Category + ">[^<]*)</a>)\\s*" +
                            "<p\\s*class=\"duration\">(?<" + Duration + ">[^<]*)</p>\\s*" +
                            "<div\\s*class=\"[^\"]*\">\\s*" +
                                "<img\\s*class=\"[^\"]*\"\\s*src=\"[^\"]*\"\\s*width=\"[^\"]*\"\\s*height=\"[^\"]*\"\\s*alt=\"[^\"]*\"\\s*/>\\s*" +
                                "<p>(?<" + AddDate + ">[^<]*)</p>\\s*" +
                                "<img\\s*class=\"stars\"\\s*src=\"[^\"]*\"\\s*width=\"[^\"]*\"\\s*height=\"[^\"]*\"\\s*alt=\"(?<" + Rating + ">[\\d]*)[^\"]*\"\\s*/>\\s*" +
                            "</div>\\s*" +
                        "</div>\\s*" +
                    "</div>"); 
            
            return Result.ToArray();
        }

        /// <summary>
        /// An empty array, so no playlist result pattern exists for this portal.
        /// </summary>
        protected override string[] getPlaylistSearchRegexPattern()
        {
            List<string> Result = new List<string>();

            return Result.ToArray();
        }

        /// <summary>
        /// For searchTerm "a b" and page 2 this gives Address BaseAddress + "/suche" and Data
        /// "query=a%20b;sort=re&amp;page=2"; only the term and page number reach the request.
        /// </summary>
        protected override QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly)
        {                
            QueryString Result = new QueryString();

            Result.Address = String.Format("{0}/suche", this.ParserInformation.BaseAddress);
            Result.Data = String.Format("query={0};sort=re&page={1}", Uri.EscapeDataString(searchTerm), pageNumberOrOffset);

            return Result;
        }

        protected override QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results)
        {
            throw new PlaylistNotSupportException();
        }

        #endregion Parser abstract methods' implementation


        #region Parser methods' implementation

        /// <summary>
        /// Fetches the page HTML for the three text fields, then the JSON segment for publish date
        /// and streams; every failure is folded into ExtractionResult rather than thrown.
        /// </summary>
        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult)
        {
            VideoItemResult2 Result = new VideoItemResult2();
            Result.SearchResultItem = searchResult;
            Result.ParserName = this.ParserInformation.ParserName;

            try
            {
                // IsCheckMode lets a deactivated portal still be queried; otherwise the thrown
                // exception is caught below and reported as UnknownError with a null VideoItem.
                if (!this.ParserInformation.Active && !IsCheckMode)
                    throw new PortalDeactivatedException();

                VideoItem2 Video = new VideoItem2();
                Video.VideoPageUrl = searchResult.VideoPageURL;
                Video.Protocols = this.ParserInformation.Protocols;
                // VideoItem is attached before any request, so after this point the closing null
                // check no longer catches failures and the outcome rests on ExtractionResult
                // alone.
                Result.VideoItem = Video;

                //Get trackingCode from url
                Match mVideoId = Regex.Match(searchResult.VideoPageURL, @"id=(?<ID>[^&]*)");
                // For a page URL ending in "?id=abc&x=1" the tracking code is "abc"; a URL without
                // id= never triggers a request and ends as UnknownError.
                if (mVideoId.Success)
                {
                    string trackingCode = mVideoId.Groups["ID"].Value;

                    QueryString request = new QueryString();
                    request.Address = searchResult.VideoPageURL;
                    string HtmlResponse = MakeRequestAndGetResponseText(request, "Get", "text/html", this.ParserInformation.Encoding);

                    //Title
                    Match mTitle = Regex.Match(HtmlResponse, videoItemHtmlTitlePattern);
                    if (mTitle.Success)
                        Video.Title = mTitle.Groups["Title"].Value;

                    //Thumbnail
                    Match mImageUrl = Regex.Match(HtmlResponse, videoItemHtmlThumbnailUrlPattern);
                    if (mImageUrl.Success)
                        Video.ThumbnailUrl = mImageUrl.Groups["ThumbnailUrl"].Value;

                    //Description
                    Match mDescription = Regex.Match(HtmlResponse, videoItemHtmlDescriptionPattern);
                    if (mDescription.Success)
                        Video.Description = prepareString(mDescription.Groups["Description"].Value);

                    QueryString jsonRequest = new QueryString();
                    // The tracking code from the page URL is the only per-video part of this
                    // address.
                    jsonRequest.Address = String.Format("{0}/cvis/segment/{1}/.json?nohttperr=1;omit_video_segments_validity=1;omit_related_segments=1;nearline_data=1", this.ParserInformation.BaseAddress, trackingCode);
                    jsonRequest.Data = String.Empty;
                    
                    string JSonResponse = MakeRequestAndGetResponseText(jsonRequest, "Get", "text/html", this.ParserInformation.Encoding);
                    // An empty JSON response marks UnknownError, but fields already read from the
                    // HTML stay on the item.
                    if (!String.IsNullOrEmpty(JSonResponse))
                    {
                        //Add Date
                        Match mVideoMetaInformation = Regex.Match(JSonResponse, videoItemJSONVideoMetaInformationPattern);
                        if (mVideoMetaInformation.Success)
                        {
                            // PublishDate keeps the raw time_published text; nothing parses it
                            // into a date.
                            Video.PublishDate = mVideoMetaInformation.Groups["AddDate"].Value;

                            //fetch all Quality-URLs
                            MatchCollection matches = Regex.Matches(JSonResponse, videoItemJSONVideoInformationPattern);
                            // Metadata found but no stream objects is reported as
                            // LocationBasedContent rather than an error.
                            if (matches.Count > 0)
                            {
                                foreach (Match m in matches)
                                {
                                    VideoInfo2 Info = new VideoInfo2();
                                    Info.Url = m.Groups["Url"].Value.Replace("\\", "");
                                    string[] tmp = Info.Url.Split(new char[] { '?' });
                                    Info.Extension = Path.GetExtension(tmp[0]);

                                    
                                    // A width or height that is not an integer leaves Resolution
                                    // unset, yet the entry is still added with its URL and
                                    // extension.
                                    try
                                    {
                                        int width = int.Parse(m.Groups["FrameWidth"].Value);
                                        int height = int.Parse(m.Groups["FrameHeight"].Value);
                                        Info.Resolution = new VideoSites2.Resolution2 (width, height);
                                    }
                                    catch (Exception)
                                    { }
                                    
                                    Video.Videos.Add(Info);
                                }
                            }
                            else
                                Result.ExtractionResult = VideoItemExtractionResult2.LocationBasedContent;
                        }
                        else
                            Result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                    }
                    else
                        Result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                }
                else
                    Result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }
            catch (Exception ex)
            {
                // The exception is kept on the result for the caller; the item may already hold
                // partly filled fields.
                Result.Exception = ex;
                Result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }

            // A result still equal to Count after all branches is turned into ContentFound; any
            // value set earlier is kept.
            if (Result.VideoItem == null)
                Result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            else if (Result.ExtractionResult == VideoItemExtractionResult2.Count)
                Result.ExtractionResult = VideoItemExtractionResult2.ContentFound;

            return Result;
        }

        /// <summary>
        /// Walks result pages until enough items are added, a page yields no matches, a repeated
        /// item appears, or a handler cancels.
        /// </summary>
        public override VideoSearchResult2 getVideoSearchResult(string searchTerm, int wantedResultCount, bool SearchHDOnly)
        {
            VideoSearchResult2 Result = new VideoSearchResult2();
            Result.SearchTerm = searchTerm;
            Result.SearchHQOnly = SearchHDOnly;

            DateTime StartDateTime = DateTime.Now;

            try
            {
                if (!this.ParserInformation.Active && !IsCheckMode)
                    throw new PortalDeactivatedException();
                if (!this.ParserInformation.CanSearch && !IsCheckMode)
                    throw new PortalNotSearchableException();
                // Caught by the handler below like any other error, so the caller gets an empty
                // result with this exception.
                if (wantedResultCount <= 0)
                    throw new Exception("The amount of results must be greater than 0.");

                // restCount is how many items are still wanted; addedCount counts additions on the
                // current page and is subtracted once the page is done.
                int pageNo = 1;
                int restCount = wantedResultCount;
                int addedCount = 0;
                string[] Patterns = getVideoSearchRegexPattern();

                string Message = String.Empty;

                OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2());
                do
                {
                    int searchResultLength = 0;

                    // The page number rises by one per processed pattern that produced matches, so
                    // the next iteration asks for the following page.
                    QueryString queryString = getVideoSearchQueryString(searchTerm, pageNo, wantedResultCount, SearchHDOnly);
                    Message = MakeRequestAndGetResponseText(queryString, "Get", "text/html", this.ParserInformation.Encoding);

                    //Check every pattern if it is true
                    foreach (string Pattern in Patterns)
                    {
                        MatchCollection Matches = Regex.Matches(Message, Pattern);
                        // After the loop this holds the match count of the last pattern, and zero
                        // there ends the search.
                        searchResultLength = Matches.Count;

                        //if there are any matches
                        if (searchResultLength != 0)
                        {
                            for (int MatchCounter = 0; MatchCounter < Matches.Count; MatchCounter++)
                            {
                                Result.Duration = DateTime.Now - StartDateTime;

                                // Checked before building each item, so surplus matches on the
                                // final page are skipped and the method returns with exactly
                                // wantedResultCount items.
                                if (Result.Videos.Count == wantedResultCount)
                                {
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(Result));
                                    return Result;
                                }

                                ParserVideoSearchProgressEventArgs2 args = new ParserVideoSearchProgressEventArgs2(Result.Videos.Count);
                                OnVideoSearchProgress(args);

                                // The flag is reset before returning so the next search does not
                                // start out cancelled.
                                if (CancelVideoSearch || args.Cancel)
                                {
                                    CancelVideoSearch = false;
                                    OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(Result));
                                    return Result;
                                }

                                VideoSearchResultItem2 Video = new VideoSearchResultItem2();
                                Video.ParserName = this.ParserInformation.ParserName;
                                Video.Duration = Matches[MatchCounter].Groups["Duration"].Value;
                                Video.ThumbnailUrl = Matches[MatchCounter].Groups["ThumbnailUrl"].Value;
                                Video.Title = prepareString(Matches[MatchCounter].Groups["Title"].Value);
                                // The matched link is appended to BaseAddress, so the pattern must
                                // capture a path relative to it.
                                Video.VideoPageURL = String.Format("{0}{1}", this.ParserInformation.BaseAddress, Matches[MatchCounter].Groups["VideoPageUrl"].Value);
                                Video.Description = prepareString(Matches[MatchCounter].Groups["Description"].Value);
                                Video.Rating = Matches[MatchCounter].Groups["Rating"].Value;

                                // An item equal to one already collected, under
                                // VideoSearchResultItem2's own equality, ends the whole search as
                                // successful instead of being skipped.
                                if (Result.Videos.Contains(Video))
                                {
                                    Result.Duration = (DateTime.Now - StartDateTime);

                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(Result));
                                    return Result;
                                }

                                BeforeParserVideoSearchItemAddedEventArgs2 beforeArgs = new BeforeParserVideoSearchItemAddedEventArgs2(Video, Result.Videos.Count);
                                OnBeforeVideoSearchItemAdded(beforeArgs);

                                // A handler can veto an item; vetoed items do not reduce
                                // restCount, so more pages may be fetched to make up for them.
                                if (!beforeArgs.Cancel)
                                {
                                    Result.Videos.Add(Video);
                                    OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(Video));
                                    addedCount++;
                                }

                                Message.Replace(Matches[MatchCounter].Value, String.Empty);
                            }

                            // For 25 wanted items and 20 added on page 1, restCount drops to 5 and
                            // page 2 is requested next.
                            restCount -= addedCount;
                            addedCount = 0;
                            pageNo++;
                        }
                    }

                    // A page without matches ends the loop even if fewer items than wanted were
                    // found.
                    if (searchResultLength == 0)
                        restCount = 0;
                } while (restCount > 0);

            }
            catch (Exception ex) //exception handling
            {
                // Errors are not rethrown; they leave Result.Exception set, which routes to the
                // error event below.
                Result.Exception = ex;
            }

            //Calculate the search time
            Result.Duration = DateTime.Now - StartDateTime;

            // Reached only when the loop ends normally or by exception; the early returns above
            // raise their own ended or stopped events.
            if (Result.Exception == null)
                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(Result));
            else
                OnVideoSearchError(new ParserVideoSearchErrorEventArgs2(Result.Exception));

            return Result;
        }

        /// <summary>
        /// The active check comes first, so a deactivated portal reports PortalDeactivatedException
        /// instead of the unsupported-playlist exception.
        /// </summary>
        public override PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount)
        {
            if (!this.ParserInformation.Active && !IsCheckMode)
                throw new PortalDeactivatedException();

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

        public override bool IsVideoQueryString(string queryString)
        {
            try
            {
                Uri uri = new Uri(queryString);
                return (ParserInformation.Addresses.Contains(uri.Host) && Regex.IsMatch(queryString, @"/video\?id="));
            }
            catch(Exception)
            {
                return false;
            }
        }

        #endregion Parser methods' implementation
    }
}
