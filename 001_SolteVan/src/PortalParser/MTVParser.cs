/*
 * Scrapes the MTV video portal for the search and single-video extraction that
 * VideoSiteParserBase2 defines. getVideoSearchResult requests search pages built by
 * getVideoSearchQueryString one page at a time, applies the patterns from
 * getVideoSearchRegexPattern and raises progress and item events until enough items are collected,
 * a page yields nothing or a hit repeats. getVideoItem loads one video page, reads title,
 * thumbnail, date and views from its meta tags, then uses the page's player video ID to fetch an
 * XML rendition list whose entries become the downloadable videos. Playlists are not supported:
 * those members throw, and IsPlaylistQueryString returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using SolteVan.VideoSites2;
using SolteVan.Representations;

namespace SolteVan.PortalParser {
    [Parser(Name = "MTV")]
    public class MTVParser : VideoSiteParserBase2 {
        #region Constructor(s)
        public MTVParser()
            : base() { }
        public MTVParser(ParserInformation2 parserInfo)
            : base(parserInfo) { }
        #endregion

        #region Properties
        #endregion

        #region Methods
        /// <summary>
        /// Captures everything after the equals sign of the MTVN.Player.vid assignment up to the
        /// next semicolon, including any quotes or trailing spaces; getVideoItem sends this raw
        /// text as the vid value without escaping it.
        /// </summary>
        private const string videoIDPattern = @"MTVN\.Player\.vid\s*=\s*(?<VideoID>[^\;]*)\;";
        /// <summary>
        /// The meta-tag patterns expect name before content, both in double quotes; the date and
        /// views patterns also require the closing /&gt; right after the content attribute, with no
        /// whitespace before it.
        /// </summary>
        private const string titlePattern = @"<meta\s*name=""mtvn_title""\s*content=""(?<Title>[^""]*)""\s*/>";
        private const string thumbnailUrlPattern = @"<meta\s*name=""thumbnail""\s*content=""(?<ThumbnailUrl>[^""]*)""\s*/>";
        private const string publishDatePattern = @"<meta\s*name=""mtvn_date""\s*content=""(?<PublishDate>[^""]*)""/>";
        private const string viewsPattern = @"<meta\s*name=""mtvn_views""\s*content=""(?<Views>[^""]*)""/>";
        /// <summary>
        /// One match per rendition element: duration, width and height must appear in that order,
        /// separated only by whitespace, and src must be the only element inside. Width and Height
        /// go to Int32.Parse, so a non-numeric value throws and getVideoItem reports UnknownError.
        /// </summary>
        private const string videoUrlPattern = @"<rendition.*duration=""(?<Duration>[^""]*)""\s*width=""(?<Width>[^""]*)""\s*height=""(?<Height>[^""]*)""[^>]*>\s*<src>(?<VideoUrl>[^<]*)</src>\s*</rendition>";

        /// <summary>
        /// Returns a one-element array; the pattern matches one result li block and captures the
        /// page link, the img title and src, then the two em values in order: publish date first,
        /// views second.
        /// </summary>
        protected override string[] getVideoSearchRegexPattern() {
            List<string> patterns = new List<string>();
            const string videoPageUrlGroupName = "VideoPageUrl";
            const string titleGroupName = "Title";
            const string thumbnailUrlGroupName = "ThumbnailUrl";
            const string publishDateGroupName = "PublishDate";
            const string viewsGroupName = "Views";
            patterns.Add(@"<li[^>]*>\s*<div[^>]*>\s*<a\s*href=""(?<" + videoPageUrlGroupName + @">[^""]*)"">\s*<span[^>]*>\s*<img\s*title=""(?<" + titleGroupName + @">[^""]*)"".*src=""(?<" + thumbnailUrlGroupName + @">[^""]*)"">\s*</span>\s*</a>\s*</div>\s*<div[^>]*>\s*<div[^>]*>\s*<a[^>]*>[^<]*</a>\s*</div>\s*<p[^>]*>\s*<span>[^<]*<em>(?<" + publishDateGroupName + @">[^<]*)</em>\s*</span>\s*<span>[^<]*<em>(?<" + viewsGroupName + @">[^<]*)</em>\s*</span>\s*</p>\s*</div>\s*</li>");
            return patterns.ToArray();
        }

        protected override string[] getPlaylistSearchRegexPattern() { throw new PlaylistNotSupportException(); }

        /// <summary>
        /// Builds the GET request for one page of the video search; results and SearchHDOnly do not
        /// change it. Example: term "a b" and page 2 give Data "q=a%20b&amp;page=2" sent to
        /// {BaseAddress}/search/video/.
        /// </summary>
        protected override QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly) {
            QueryString qs = new QueryString();
            // The search term is escaped before it goes into the query, so spaces or ampersands
            // stay part of the term.
            qs.Address = string.Format("{0}/search/video/", ParserInformation.BaseAddress);
            qs.Data = string.Format("q={0}&page={1}", Uri.EscapeDataString(searchTerm), pageNumberOrOffset.ToString());
            return qs;
        }

        protected override QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results) { throw new PlaylistNotSupportException(); }

        /// <summary>
        /// Builds the result for one search hit and never throws. Missing meta tags only leave
        /// fields unset; a missing video ID or an empty rendition list gives ParsingError, and any
        /// exception, including a deactivated portal outside check mode, is stored on the result as
        /// UnknownError.
        /// </summary>
        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult) {
            VideoItemResult2 result = new VideoItemResult2();
            result.SearchResultItem = searchResult;
            result.ParserName = ParserInformation.ParserName;

            try {
                // In check mode the parser runs even while the portal is marked inactive.
                if (!ParserInformation.Active && !IsCheckMode)
                    throw new PortalDeactivatedException();

                VideoItem2 item = new VideoItem2();
                item.VideoPageUrl = searchResult.VideoPageURL;
                item.Protocols = ParserInformation.Protocols;
                // VideoItem is attached before any request, so a later failure still returns the
                // partly filled item; the null test at the end handles failures that happen before
                // this point.
                result.VideoItem = item;

                // First request: the HTML video page, from which everything except the rendition
                // list is read.
                string ergebnisString = this.MakeRequestAndGetResponseText (searchResult.VideoPageURL, null, "Get", "text/html", ParserInformation.Encoding);

                Match videoIDMatch = Regex.Match(ergebnisString, videoIDPattern);
                // Without the player video ID the rendition request cannot be built, so the item
                // is a ParsingError even when its meta tags were found.
                if (videoIDMatch.Success) {
                    Match titleMatch = Regex.Match(ergebnisString, titlePattern);
                    if (titleMatch.Success) {
                        item.Title = this.prepareString(titleMatch.Groups["Title"].Value);
                    }

                    Match thumbnailUrlMatch = Regex.Match(ergebnisString, thumbnailUrlPattern);
                    if (thumbnailUrlMatch.Success) {
                        item.ThumbnailUrl = thumbnailUrlMatch.Groups["ThumbnailUrl"].Value;
                    }

                    Match publishDateMatch = Regex.Match(ergebnisString, publishDatePattern);
                    if (publishDateMatch.Success) {
                        item.PublishDate = publishDateMatch.Groups["PublishDate"].Value;
                    }

                    Match viewsMatch = Regex.Match(ergebnisString, viewsPattern);
                    if (viewsMatch.Success) {
                        item.Views= viewsMatch.Groups["Views"].Value;
                    }

                    // Second request: the rendition list for this video ID, requested as XML.
                    QueryString qs = new QueryString();
                    qs.Address = string.Format("{0}/player/includes/mediaGen.jhtml", ParserInformation.BaseAddress);
                    qs.Data = string.Format("vid={0}", videoIDMatch.Groups["VideoID"].Value);
                    ergebnisString = this.MakeRequestAndGetResponseText(qs, "Get", "text/xml", ParserInformation.Encoding);
                    MatchCollection videoUrlMatches = Regex.Matches(ergebnisString, videoUrlPattern);
                    // Each rendition becomes one VideoInfo2; the extension is taken from the URL,
                    // e.g. ".../clip.mp4" gives ".mp4", and Duration keeps the raw attribute text.
                    foreach (Match m in videoUrlMatches) {
                        VideoInfo2 info = new VideoInfo2();
                        info.Resolution = new Resolution2(Int32.Parse(m.Groups["Width"].Value), Int32.Parse(m.Groups["Height"].Value));
                        info.Url = m.Groups["VideoUrl"].Value;
                        info.Extension = Path.GetExtension(info.Url);
                        info.Duration = m.Groups["Duration"].Value;
                        item.Videos.Add(info);
                    }

                    // Title and meta data alone are not enough: an item with no rendition to
                    // download counts as a ParsingError.
                    if (item.Videos.Count == 0)
                        result.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                } else {
                    result.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                }
            }
            catch (Exception ex) {
                // The exception is kept on the result instead of being rethrown, so callers must
                // check ExtractionResult and Exception.
                result.Exception = ex;
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }
            // A null VideoItem means the failure came before line-level parsing started; otherwise
            // a result still equal to Count becomes ContentFound, while ParsingError or
            // UnknownError set above are kept.
            if (result.VideoItem == null)
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            else if (result.ExtractionResult == VideoItemExtractionResult2.Count)
                result.ExtractionResult = VideoItemExtractionResult2.ContentFound;
            return result;
        }

        /// <summary>
        /// Collects up to wantedResultCount items across successive search pages and returns a
        /// result instead of throwing; errors go into result.Exception and are reported through
        /// OnVideoSearchError. A full list, a repeated hit or a page without matches ends with
        /// SuccessfullEnded, and cancellation ends with Stopped.
        /// </summary>
        public override VideoSearchResult2 getVideoSearchResult(string searchTerm, int wantedResultCount, bool SearchHDOnly) {
            VideoSearchResult2 result = new VideoSearchResult2();
            result.SearchTerm = searchTerm;
            result.SearchHQOnly = SearchHDOnly;
            DateTime startTime = DateTime.Now;
            try {
                if (!ParserInformation.Active && !IsCheckMode)
                    throw new PortalDeactivatedException();

                if (!ParserInformation.CanSearch && !IsCheckMode)
                    throw new PortalNotSearchableException();

                // A zero or negative count is reported as an error through the result and the
                // error event, not thrown to the caller; the started event is not raised in that
                // case.
                if (wantedResultCount <= 0)
                    throw new Exception("The amount of results must be greater than 0.");

                // Pages are numbered from 1. specialResultCount is how many items are still
                // missing; counter counts items added from the current page.
                int pageNumberOrOffset = 1;
                int specialResultCount = wantedResultCount;

                string[] regexPatternArray = getVideoSearchRegexPattern();
                int counter = 0;
                string ergebnisString;
                OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2());
                do {
                    int foundResults = 0;
                    // wantedResultCount is passed as the results argument, but
                    // getVideoSearchQueryString ignores it, so each page has the site's own size.
                    QueryString qs = getVideoSearchQueryString(searchTerm, pageNumberOrOffset, wantedResultCount, SearchHDOnly);
                    ergebnisString = this.MakeRequestAndGetResponseText(qs, "Get", "text/html", ParserInformation.Encoding);
                    // With the single pattern, foundResults ends up as that pattern's match count
                    // for this page.
                    foreach (string pattern in regexPatternArray) {
                        MatchCollection matches = Regex.Matches(ergebnisString, pattern);
                        foundResults = matches.Count;
                        if (foundResults != 0) {
                            for (int i = 0; i < matches.Count; i++) {
                                // The count is checked before each match, so once the list is full
                                // the rest of the page is dropped. Example: 5 wanted and 20 hits
                                // on page 1: five items are added and the sixth iteration returns.
                                if (result.Videos.Count == wantedResultCount) {
                                    result.Duration = DateTime.Now - startTime;
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));
                                    return result;
                                } else {
                                    ParserVideoSearchProgressEventArgs2 args = new ParserVideoSearchProgressEventArgs2(result.Videos.Count);
                                    OnVideoSearchProgress(args);
                                    // Either the CancelVideoSearch flag or a handler setting
                                    // args.Cancel stops the search; the flag is reset so the next
                                    // search does not stop at once.
                                    if (CancelVideoSearch || args.Cancel) {
                                        CancelVideoSearch = false;
                                        result.Duration = DateTime.Now - startTime;
                                        OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(result));
                                        return result;
                                    } else {
                                        VideoSearchResultItem2 si = new VideoSearchResultItem2();
                                        si.ParserName = base.ParserInformation.ParserName;
                                        si.ThumbnailUrl = matches[i].Groups["ThumbnailUrl"].Value;
                                        si.Title = this.prepareString(matches[i].Groups["Title"].Value);
                                        si.Views = matches[i].Groups["Views"].Value;
                                        si.VideoPageURL = matches[i].Groups["VideoPageUrl"].Value;
                                        // A hit equal to one already collected, as Contains judges
                                        // it, ends the search successfully; this stops the loop
                                        // when a later page repeats earlier hits.
                                        if (result.Videos.Contains(si)) {
                                            result.Duration = DateTime.Now - startTime;
                                            OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));
                                            return result;
                                        } else {
                                            BeforeParserVideoSearchItemAddedEventArgs2 before = new BeforeParserVideoSearchItemAddedEventArgs2(si, result.Videos.Count);
                                            OnBeforeVideoSearchItemAdded(before);
                                            // A handler that cancels here skips only this item;
                                            // counter is not raised, so more pages are fetched to
                                            // make up for it.
                                            if (!before.Cancel) {
                                                result.Videos.Add(si);
                                                OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(si));
                                                counter++;
                                            }
                                            ergebnisString.Replace(matches[i].Value, string.Empty);
                                        }
                                    }
                                }
                            }
                            // Example: 5 wanted and page 1 adds 3: specialResultCount becomes 2,
                            // counter restarts at 0 and page 2 is requested.
                            specialResultCount -= counter;
                            counter = 0;
                            pageNumberOrOffset++;
                        }
                    }
                    // A page with no matches is taken as the end of the results, so the loop stops
                    // even with fewer items than wanted.
                    if (foundResults == 0)
                        specialResultCount = 0;
                } while (specialResultCount > 0);
            }
            catch (Exception ex) {
                result.Exception = ex;
            }
            // Reached when the loop runs out of pages or an exception was caught; the early
            // returns above raise their own ending events.
            result.Duration = DateTime.Now - startTime;
            if (result.Exception == null)
                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));
            else
                OnVideoSearchError(new ParserVideoSearchErrorEventArgs2(result.Exception));
            return result;
        }

        public override PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount) {
            if (!ParserInformation.Active && !IsCheckMode)
                throw new PortalDeactivatedException();

            throw new PlaylistNotSupportException();
        }

        public override PlaylistResult2 getPlaylist(string playlistUrl) { throw new PlaylistNotSupportException(); }

        public override bool IsPlaylistQueryString(string url) { return false; }

        /// <summary>
        /// Accepts a URL only if it is absolute, its host is in the configured Addresses list and
        /// "/videos/" occurs anywhere in the string. Relative or malformed input makes the Uri
        /// constructor throw, which yields false.
        /// </summary>
        public override bool IsVideoQueryString(string queryString) {
            try {
                Uri uri = new Uri(queryString);
                return ParserInformation.Addresses.Contains(uri.Host) && Regex.IsMatch(queryString, @"/videos/");
            }
            catch (Exception) { return false; } // check for uri is only successfull with complete querystring then it is a videosite
        }
        #endregion
    }
}
