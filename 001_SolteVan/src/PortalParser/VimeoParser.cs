/*
 * Scrapes a video site with regular expressions. Searches read HTML result pages, while a single
 * video is resolved by loading its clip XML, building a signed play URL and following that URL to
 * its final address. A search token is fetched once from the base page, kept in searchTokenCookie
 * and added to the shared Cookies. getVideoSearchQueryString reads that field, so
 * getVideoSearchResult obtains the token before it builds any query. getVideoItem combines
 * metadata from the clip XML (title, thumbnail, views, uploader) with metadata from the video page
 * HTML (description, date, tags). Playlists are not supported, and those methods throw
 * PlaylistNotSupportException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

using SolteVan.Common;
using SolteVan.Representations;
using SolteVan.VideoSites2;

namespace SolteVan.PortalParser
{
    [Parser(Name = "Vimeo")]
    class VimeoParser : VideoSiteParserBase2
    {
        /// <summary>
        /// Matches an input element whose name is "token" and captures its id and value. The
        /// attributes must appear in exactly the order type, id, class, name, value, or
        /// getTokenFormHtml fails.
        /// </summary>
        private const string tokenPattern = @"<input\s*type=""[^""]*""\s*id=""(?<ID>[^""]*)\""\s*class=""[^""]*""\s*name=""token""\s*value=""(?<Token>[^""]*)""\s*/>";

        private const string videoIdFromPageUrlPattern = "[^.]*.[^/]*/(?<VideoID>.*)";

        /// <summary>
        /// Together with the expiry pattern below, reads the request signature from the clip XML.
        /// getVideoItem treats a miss on either one as ParsingError.
        /// </summary>
        private const string requestSignaturePattern = @"<request_signature>(?<RequestSignature>[^<]*)</request_signature>";

        private const string requestSignatureExpiresPattern = @"<request_signature_expires>(?<RequestSignatureExpires>[^<]*)</request_signature_expires>";

        /// <summary>
        /// Only the exact text "1" counts as HD. Any other value, or a missing element, leaves the
        /// request at SD.
        /// </summary>
        private const string isHdPattern = @"<isHD>(?<IsHD>[^<]*)</isHD>";

        private const string videoItemTitlePattern = @"<caption>(?<Title>[^<]*)</caption>";

        /// <summary>
        /// The thumbnail is found only when it follows a duration element, with nothing but
        /// whitespace between them.
        /// </summary>
        private const string videoItemThumbnailPattern = @"<duration>[^<]*</duration>\s*<thumbnail>(?<ThumbnailUrl>[^<]*)</thumbnail>";

        private const string videoItemViewsPattern = @"<totalPlays>(?<Views>[^<]*)</totalPlays>";

        /// <summary>
        /// The pattern has no closing tag, so the name runs up to the next '&lt;'.
        /// </summary>
        private const string videoItemUserNamePattern = @"<uploader_display_name>(?<UserName>[^<]*)";

        /// <summary>
        /// Captures the description text and lets &lt;br&gt; tags through. Capture stops at the
        /// first other tag.
        /// </summary>
        private const string videoItemDescriptionPattern = @"<div\s*id=""description"">(?<Description>([^<]*((<br\s*>\s*)?)*)*)";

        private const string videoItemAddDatePattern = @"<span\s*id=""clip-date""\s*style=""[^""]*"">(?<AddDate>[^<]*)</span>";

        /// <summary>
        /// Captures the comma-separated content of the keywords meta tag, which getTagList then
        /// splits.
        /// </summary>
        private const string videoItemTagPattern = @"<meta\s*name=""keywords""\s*content=""(?<Tags>[^""]*)""\s*/>";

        /// <summary>
        /// Null until the first search. If fetching the token fails it stays null, and the next
        /// search tries again.
        /// </summary>
        private Cookie searchTokenCookie;

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="VimeoParser"/>-Klasse.
        /// </summary>
        public VimeoParser() { }

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="VimeoParser"/>-Klasse.
        /// </summary>
        public VimeoParser(ParserInformation2 ParserInfo) : base(ParserInfo) { }


        /// <summary>
        /// Builds one pattern that matches a whole result block of the search page. Its named
        /// groups are read by getVideoSearchResult, so a renamed group there must be renamed here
        /// too.
        /// </summary>
        protected override string[] getVideoSearchRegexPattern()
        {
            List<string> pattern = new List<string>();

            const string thumbnailUrlGroup = "ThumbnailUrl";
            const string videoIdGroup = "VideoID";
            const string titleGroup = "Title";
            const string addDateGroup = "AddDate";
            const string descriptionGroup = "Description";
            const string userNameGroup = "UserName";
            const string videoPageUrlGroup = "VideoPageUrl";
            const string hdGroup = "HD";

            // Groups in document order are AddDate, VideoPageUrl (a relative href), Title, VideoID
            // (the text after "player_" up to the next underscore), ThumbnailUrl (from
            // data-thumb), Duration, Views, HD, Description, UserImage and UserName. HD captures
            // only when the button text is exactly "HD". The uploader block may repeat, and a
            // group captured several times reports its last capture as Value.
            pattern.Add(@"<div[^>]*>\s*<div[^>]*>"
                + @"(?<" + addDateGroup + @">[^<]*)" //Add Date
                + @"</div>\s*<div[^>]*>\s*"

                + @"<a\s*href=""(?<" + videoPageUrlGroup + @">[^""]*)""[^>]*>"
                + @"(?<" + titleGroup + @">[^<]*)" //Title
                + @"</a>\s*</div>\s*"

                + @"<div[^>]*>\s*<div\s*id=""player_(?<" + videoIdGroup + @">[^_]*)[^>]*>\s*"
                + @"<div[^>]*>\s*<div[^>]*>\s*<div\s*class=""[^""]*""\s*style=""[^""]*""\s*data-thumb=""(?<" + thumbnailUrlGroup + @">[^""]*)""[^>]*>"
                + @"\s*</div>\s*</div>\s*"

                + @"<div[^>]*>\s*<header[^>]*>\s*<hgroup[^>]*>\s*</hgroup>\s*</header>\s*<aside[^>]*>\s*(<button[^>]*>\s*"
                + @"<canvas[^>]*>\s*</canvas>[^<]*</button>\s*)*<button[^>]*>[^<]*</button>\s*</aside>\s*</div>\s*"

                + @"<div[^>]*>\s*<button[^>]*>\s*<canvas[^>]*>\s*</canvas>\s*</button>\s*<div[^>]*>\s*<div[^>]*>\s*"
                + @"<canvas[^>]*>\s*</canvas>\s*<div[^>]*>\s*</div>\s*<div[^>]*>\s*</div>\s*<div[^>]*>\s*<div[^>]*>\s*"

                + @"<span[^>]*>(?<Duration>[^<]*)</span>" //Duration
                + @"\s*<div[^>]*>\s*</div>\s*<div[^>]*>\s*</div>\s*</div>\s*</div>\s*<div[^>]*>\s*<div[^>]*>\s*"
                + @"<span[^>]*>" //Views
                + @"(?<" + "Views" + @">[^<]*)"
                + @"</span>\s*<div[^>]*>\s*</div>\s*<div[^>]*>\s*</div>\s*</div>\s*</div>\s*</div>\s*"

                + @"<div[^>]*><canvas[^>]*>\s*</canvas>\s*</div>\s*"
                + @"(<div[^>]*>\s*<button[^>]*>" + @"(?<" + hdGroup + @">HD)?"
                + @"</button>\s*</div>\s*)?" //HD
                + @"<div[^>]*>\s*<canvas[^>]*>\s*</canvas>\s*</div>\s*</div>\s*</div>\s*<div[^>]*>\s*</div>\s*<div[^>]*>\s*</div>\s*</div>\s*</div>\s*</div>\s*"

                + @"<div[^>]*>" + @"(?<" + descriptionGroup + @">[^<]*)" //Description
                + @"\s*(<span[^>]*>[^<]*</span>\s*)?</div>\s*"

                + @"<div[^>]*>\s*(<div[^>]*>\s*"
                + @"<img\s*src=""" + @"(?<UserImage>[^""]*)" + @"""" //UserImage
                + @"[^>]*>\s*"

                + @"<div[^>]*>\s*<a[^>]*>"
                + @"(?<" + userNameGroup + @">[^<]*)" //UserName
                + @"</a>\s*<span[^>]*>[^<]*</span>\s*</div>\s*</div>"

                + @"\s*(<div[^>]*>[^<]*</div>\s*)?)*</div>\s*");

            return pattern.ToArray();
        }


        /// <summary>
        /// Playlist search is unsupported, so no patterns are returned.
        /// </summary>
        protected override string[] getPlaylistSearchRegexPattern()
        {
            List<string> pattern = new List<string>();

            return pattern.ToArray();
        }


        /// <summary>
        /// The results and SearchHDOnly arguments are not used in the URL.
        /// </summary>
        protected override QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly)
        {
            // The placeholders are filled out of order: {1} is the search term, {2} the page
            // number and {3} the token.
            const string url = "{0}/search/videos/search:{1}/st/{3}/page:{2}/sort:relevant/format:video";
            // The search term is URL-encoded. The token comes from searchTokenCookie, which
            // getVideoSearchResult fills before calling this method.
            string result = string.Format(url, base.ParserInformation.BaseAddress, HttpUtility.UrlEncode(searchTerm), pageNumberOrOffset, searchTokenCookie.Value);

            string data = string.Empty;
            QueryString qs = new QueryString(result, data);
            return qs;
        }

        protected override QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results)
        {
            throw new PlaylistNotSupportException();
        }

        /// <summary>
        /// Both failure cases throw, and GetSearchTokenCookie catches them and returns null.
        /// </summary>
        private static string getTokenFormHtml(string html)
        {
            if (string.IsNullOrEmpty(html))
                throw new Exception("Html-Code konnte nicht gefunden werden.");

            Match m = Regex.Match(html, tokenPattern);
            if (!m.Success)
                throw new Exception("Token konnte nicht gefunden werden.");

            return m.Groups["Token"].Value;
        }

        /// <summary>
        /// Returns an empty list when the keywords tag is missing. Empty entries between commas are
        /// dropped, and each remaining tag goes through prepareString.
        /// </summary>
        private ComparableBindingList<string> getTagList(string html)
        {
            ComparableBindingList<string> tagList = new ComparableBindingList<string>();
            Match m = Regex.Match(html, videoItemTagPattern);
            if (m.Success) {
                string tags = m.Groups["Tags"].Value;
                string[] splittedTags = tags.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string tag in splittedTags) {
                    tagList.Add(prepareString(tag));
                }
            }
            return tagList;
        }

        public override bool IsPlaylistQueryString(string url)
        {
            return false;
        }

        /// <summary>
        /// Loads the base page, extracts the token and keeps its first eight characters as a cookie
        /// valid for one year. Any failure returns null, including a token shorter than eight
        /// characters, which makes Substring throw.
        /// </summary>
        private Cookie GetSearchTokenCookie()
        {
            try {
                string html = MakeRequestAndGetResponseText(ParserInformation.BaseAddress, null, "Get", "text/html", ParserInformation.Encoding);
                string token = getTokenFormHtml(html);
                string subTokenValue = token.Substring(0, 8);
                Cookie c = new Cookie("searchtoken", subTokenValue, "/", "vimeo.com") { Expired = false, Expires = DateTime.Now.AddYears(1) };
                return c;
            }
            catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// The host must be one of ParserInformation.Addresses. The path test needs only a slash
        /// followed by any number of digits, including none. A string that is not an absolute URI
        /// makes the Uri constructor throw, and the method then returns false.
        /// </summary>
        public override bool IsVideoQueryString(string queryString)
        {
            try {
                Uri uri = new Uri(queryString);
                return ParserInformation.Addresses.Contains(uri.Host) && Regex.IsMatch(queryString, "/[\\d]*");
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Makes three requests in order: the clip load XML, the video page, and finally the signed
        /// play URL, whose address after redirects becomes the video URL. A parsing miss before the
        /// play request returns ParsingError with VideoItem set to null. Later failures are
        /// reported as UnknownError.
        /// </summary>
        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult)
        {
            VideoItemResult2 result = new VideoItemResult2();
            result.SearchResultItem = searchResult;
            result.ParserName = ParserInformation.ParserName;

            VideoItem2 videoItem = new VideoItem2();
            videoItem.VideoPageUrl = searchResult.VideoPageURL;
            videoItem.Protocols = ParserInformation.Protocols;
            result.VideoItem = videoItem;

            Match m = Regex.Match(searchResult.VideoPageURL, videoIdFromPageUrlPattern);
            if (!m.Success) {
                result.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                result.VideoItem = null;
                return result;
            }
            string VideoID = m.Groups["VideoID"].Value;

            string loadingUrl = string.Format("{0}/moogaloop/load/clip:{1}", base.ParserInformation.BaseAddress, VideoID);
            QueryString qs = new QueryString { Address = loadingUrl, Data = string.Empty };
            // This response supplies the signature, its expiry, the HD flag, and later the title,
            // thumbnail, views and uploader.
            string loadingResponseText = MakeRequestAndGetResponseText(qs, "Get", "text/html", ParserInformation.Encoding);


            m = Regex.Match(loadingResponseText, requestSignaturePattern);
            if (!m.Success) {
                result.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                result.VideoItem = null;
                return result;
            }
            string requestSignature = m.Groups["RequestSignature"].Value;


            m = Regex.Match(loadingResponseText, requestSignatureExpiresPattern);
            if (!m.Success) {
                result.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                result.VideoItem = null;
                return result;
            }
            string requestSignatureExpires = m.Groups["RequestSignatureExpires"].Value;


            // Defaults to SD when the isHD element is absent.
            bool hd = false;
            m = Regex.Match(loadingResponseText, isHdPattern);
            if (m.Success) {
                hd = m.Groups["IsHD"].Value == "1" ? true : false;
            }


            const string videoUrl = "{0}/moogaloop/play/clip:{1}/{2}/{3}/?q={4}&type=local&embed_location=";
            // Example: base address B, id 123, signature S, expiry E and HD flag "1" give
            // "B/moogaloop/play/clip:123/S/E/?q=hd&type=local&embed_location=".
            string newUrl = string.Format(videoUrl, base.ParserInformation.BaseAddress, VideoID, requestSignature, requestSignatureExpires, hd ? "hd" : "sd");



            string html = string.Empty;
            QueryString query = new QueryString { Address = searchResult.VideoPageURL, Data = string.Empty };
            // The page HTML is used only for the description, the date and the tags.
            html = MakeRequestAndGetResponseText(query, "Get", "text/html", ParserInformation.Encoding);


            HttpWebRequest newReq = (HttpWebRequest)WebRequest.Create(newUrl);
            newReq.UserAgent = UserAgend;
            // Shares the parser's cookie container, so cookies set by earlier requests go along
            // with the play request.
            newReq.CookieContainer = this.Cookies;

            try {
                // The check is inside the try, so a deactivated portal is recorded in
                // result.Exception as UnknownError instead of being thrown to the caller.
                if (!ParserInformation.Active && !IsCheckMode) {
                    throw new PortalDeactivatedException();
                }

                // The response body is never read. Only ResponseUri is used, which holds the final
                // address after HttpWebRequest follows any redirects.
                using (HttpWebResponse newResp = (HttpWebResponse)newReq.GetResponse()) {

                    //Title
                    m = Regex.Match(loadingResponseText, videoItemTitlePattern);
                    // Any field whose pattern does not match keeps its default value.
                    if (m.Success) {
                        videoItem.Title = prepareString(m.Groups["Title"].Value);
                    }

                    //Thumbnail
                    m = Regex.Match(loadingResponseText, videoItemThumbnailPattern);
                    if (m.Success) {
                        videoItem.ThumbnailUrl = m.Groups["ThumbnailUrl"].Value;
                    }

                    //Views
                    m = Regex.Match(loadingResponseText, videoItemViewsPattern);
                    if (m.Success) {
                        videoItem.Views = m.Groups["Views"].Value;
                    }

                    //User Name
                    m = Regex.Match(loadingResponseText, videoItemUserNamePattern);
                    if (m.Success) {
                        videoItem.Publisher = prepareString(m.Groups["UserName"].Value);
                    }

                    //Description
                    m = Regex.Match(html, videoItemDescriptionPattern);
                    if (m.Success) {
                        videoItem.Description = prepareString(m.Groups["Description"].Value);
                    }

                    //Adding Date
                    m = Regex.Match(html, videoItemAddDatePattern);
                    if (m.Success) {
                        videoItem.PublishDate = m.Groups["AddDate"].Value;
                    }

                    //Tags
                    videoItem.Tags = getTagList(html);

                    //Url
                    string actualUrl = newResp.ResponseUri.ToString();

                    // An empty URL marks the result as UnknownError, but the video entry is still
                    // built and added below.
                    if (String.IsNullOrEmpty(actualUrl)) {
                        result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                    }


                    VideoInfo2 video = new VideoInfo2();
                    video.Url = actualUrl;
                    // The extension is taken from the path before the query string. If the URL has
                    // no '?', the whole URL is used.
                    int queryStart = video.Url.IndexOf("?");
                    video.Extension = Path.GetExtension(queryStart < 0 ? video.Url : video.Url.Substring(0, queryStart));
                    videoItem.Videos.Add(video);
                }
            }
            catch (Exception ex) {
                // Any failure inside the block lands here. VideoItem stays set and keeps whatever
                // fields were filled before the failure.
                result.Exception = ex;
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }

            // VideoItem is null only after a parsing miss, and those paths already returned, so
            // this branch covers any other null.
            if (result.VideoItem == null) {
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }
            else if (result.ExtractionResult == VideoItemExtractionResult2.Count) {
                result.ExtractionResult = VideoItemExtractionResult2.ContentFound;
            }
            return result;
        }

        /// <summary>
        /// Requests result pages one after another and adds matches until the wanted count is
        /// reached, a page yields no match, a duplicate appears, or a listener cancels. Exceptions
        /// are stored in the result rather than thrown, and exactly one closing event is raised on
        /// each path.
        /// </summary>
        public override VideoSearchResult2 getVideoSearchResult(string searchTerm, int wantedResultCount, bool SearchHDOnly)
        {
            VideoSearchResult2 resultList = new VideoSearchResult2();
            resultList.SearchTerm = searchTerm;
            resultList.SearchHQOnly = SearchHDOnly;

            // Every recorded Duration is measured from the start time.
            DateTime startTime = DateTime.Now;

            try {
                if (!ParserInformation.Active && !IsCheckMode) {
                    throw new PortalDeactivatedException();
                }
                if (!ParserInformation.CanSearch && !IsCheckMode) {
                    throw new PortalNotSearchableException();
                }

                // A zero or negative count becomes an exception stored in the result. Because the
                // started event has not yet been raised, listeners then receive only the error
                // event.
                if (wantedResultCount <= 0) {
                    throw new Exception("The amount of results must be greater than 0.");
                }

                // The token is fetched lazily and only once per parser instance. A failed fetch
                // leaves the field null and adds nothing to Cookies.
                if (searchTokenCookie == null) {
                    searchTokenCookie = GetSearchTokenCookie();
                    if (searchTokenCookie != null) {
                        Cookies.Add(searchTokenCookie);
                    }
                }

                int pageNumberOrOffset = 1;
                // Counts how many results are still missing. Example: wanting 25 with 10 matches
                // per page leaves 15 after page 1 and 5 after page 2. Page 3 then reaches 25, and
                // the check at the top of the match loop returns.
                int wantedResultCountCpy = wantedResultCount;
                string responseText;
                string[] patterns = getVideoSearchRegexPattern();

                int countAdded = 0;

                OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2());
                do {
                    int mainPatternMatchingCount = 0;
                    // The count passed here is not used in the URL; only the page number changes
                    // between iterations.
                    QueryString qs = getVideoSearchQueryString(searchTerm, pageNumberOrOffset, wantedResultCount, SearchHDOnly);
                    responseText = MakeRequestAndGetResponseText(qs, "Get", "text/html", ParserInformation.Encoding);

                    foreach (string pattern in patterns) {
                        MatchCollection matches = Regex.Matches(responseText, pattern);
                        mainPatternMatchingCount = matches.Count;
                        if (mainPatternMatchingCount == 0)
                            continue;

                        for (int i = 0; i < matches.Count; i++) {
                            // The check runs before an item is added. When the last match on a
                            // page reaches the count, the loop ends through the remaining-count
                            // test instead.
                            if (resultList.Videos.Count == wantedResultCount) {
                                resultList.Duration = DateTime.Now - startTime;
                                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(resultList));
                                return resultList;
                            }

                            // Progress reports the number of items collected so far. Either the
                            // CancelVideoSearch flag or the args can stop the search, and the flag
                            // is reset so the next search starts uncancelled.
                            var searchArgs = new ParserVideoSearchProgressEventArgs2(resultList.Videos.Count);
                            OnVideoSearchProgress(searchArgs);
                            if (CancelVideoSearch || searchArgs.Cancel) {
                                resultList.Duration = DateTime.Now - startTime;
                                CancelVideoSearch = false;
                                OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(resultList));
                                return resultList;
                            }

                            VideoSearchResultItem2 searchResult = new VideoSearchResultItem2();
                            searchResult.ParserName = base.ParserInformation.ParserName;
                            searchResult.Publisher = matches[i].Groups["UserName"].Value;
                            // The captured href is relative, so it is appended to the base
                            // address.
                            searchResult.VideoPageURL = string.Format("{0}{1}", base.ParserInformation.BaseAddress, matches[i].Groups["VideoPageUrl"].Value);
                            searchResult.ThumbnailUrl = matches[i].Groups["ThumbnailUrl"].Value;
                            searchResult.Title = prepareString(matches[i].Groups["Title"].Value);
                            searchResult.Description = prepareString(matches[i].Groups["Description"].Value);
                            searchResult.Duration = matches[i].Groups["Duration"].Value;
                            searchResult.Views = matches[i].Groups["Views"].Value;
                            searchResult.IsHQ = !string.IsNullOrEmpty(matches[i].Groups["HD"].Value);

                            // Equality is decided by the VideoSearchResultItem2 type. A repeated
                            // item ends the search as a success with the results collected so far.
                            if (resultList.Videos.Contains(searchResult)) {
                                resultList.Duration = DateTime.Now - startTime;
                                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(resultList));
                                return resultList;
                            }

                            BeforeParserVideoSearchItemAddedEventArgs2 beforeVideoSearchItemAddeArgs = new BeforeParserVideoSearchItemAddedEventArgs2(searchResult, resultList.Videos.Count);
                            OnBeforeVideoSearchItemAdded(beforeVideoSearchItemAddeArgs);
                            // A listener can veto an item. Vetoed items are neither added nor
                            // counted, so more pages may be requested to make up the difference.
                            if (!beforeVideoSearchItemAddeArgs.Cancel) {
                                resultList.Videos.Add(searchResult);
                                this.OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(searchResult));
                                countAdded++;
                            }

                            responseText.Replace(matches[i].Value, string.Empty);
                        }


                        // Subtracts only the items actually added on this page. With the single
                        // pattern, the page number advances once per page.
                        wantedResultCountCpy -= countAdded;
                        countAdded = 0;
                        pageNumberOrOffset++;
                    }
                    // A page without matches stops the loop even when fewer results than wanted
                    // were found.
                    if (mainPatternMatchingCount == 0) {
                        wantedResultCountCpy = 0;
                    }
                } while (wantedResultCountCpy > 0);
            }
            catch (Exception ex) {
                // Caught exceptions, including the deactivation and not-searchable checks, are
                // stored rather than rethrown.
                resultList.Exception = ex;
            }

            resultList.Duration = DateTime.Now - startTime;

            // Reached only when the loop ends without an early return. The error event replaces
            // the success event when an exception was stored.
            if (resultList.Exception == null) {
                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(resultList));
            }
            else {
                OnVideoSearchError(new ParserVideoSearchErrorEventArgs2(resultList.Exception));
            }

            return resultList;
        }

        public override PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount)
        {
            // The activation check comes first, so a deactivated portal reports
            // PortalDeactivatedException rather than the unsupported-playlist exception.
            if (!ParserInformation.Active && !IsCheckMode) {
                throw new PortalDeactivatedException();
            }


            throw new PlaylistNotSupportException();
        }

        public override PlaylistResult2 getPlaylist(string url)
        {
            // As in playlist search, deactivation is reported before the unsupported-playlist
            // exception.
            if (!ParserInformation.Active && !IsCheckMode) {
                throw new PortalDeactivatedException();
            }

            throw new PlaylistNotSupportException();
        }


    }
}
