/*
 * Scrapes YouTube HTML with regular expressions to answer video searches, playlist searches,
 * playlist listings and single-video lookups for the VideoSiteParserBase2 framework. The search
 * methods build a QueryString for each page and fetch the HTML with MakeRequestAndGetResponseText.
 * They run every pattern from getVideoSearchRegexPattern or getPlaylistSearchRegexPattern over
 * that HTML and turn named groups into result items, raising progress, item-added, stopped, ended
 * and error events along the way. Playlist search calls getPlaylist for each hit, which fetches
 * that playlist page and parses its videos. getVideoItem reads metadata and the stream map from a
 * watch page and maps each itag number to an extension and a resolution.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using SolteVan.Common;
using SolteVan.Representations;
using SolteVan.VideoSites2;

namespace SolteVan.PortalParser
{
    /// <summary>
    /// YouTube parser class which defines methods and properties to return YouTube search and video items.
    /// </summary>
    [Parser(Name = "YouTube")]
    class YouTubeParser : VideoSiteParserBase2
    {
        /// <summary>
        /// Format string with three placeholders: the base address, the search term and the page
        /// number.
        /// </summary>
        private const string searchLinkRaw = "{0}/results?search_query={1}&search_type=videos&search=Search&page={2}";
        /// <summary>
        /// Captures the stream map from its first "url" to the last "url" and on to the next
        /// '&amp;', stopping at the HTML-escaped "&amp;amp;" that follows it in the page source.
        /// </summary>
        private const string fmtUrlMapPattern = "url_encoded_fmt_stream_map=(?<FmtStreamMap>url.*url[^&]*)&amp;";
        /// <summary>
        /// Captures the digits before a '|' as Fmt and everything after it up to the next comma as
        /// Url.
        /// </summary>
        private const string fmtUrlPattern = @"(?<Fmt>[\d]*)\|(?<Url>[^,]*)";
        /// <summary>
        /// Captures the leading run of text up to the first '&amp;'; getFmtMapUrlString applies it.
        /// </summary>
        private const string videoUrlDataPattern = @"(?<VideoUrlData>[^&]*)";
        /// <summary>
        /// The title, description and thumbnail patterns read the Open Graph meta tags and capture
        /// each content attribute up to its closing quote.
        /// </summary>
        private const string videoItemTitlePattern = @"<meta\s*property=""og:title""\s*content=""(?<Title>[^""]*)"">";
        private const string videoItemDescriptionPattern = @"<meta\s*property=""og:description""\s*content=""(?<Description>[^""]*)"">";
        private const string videoItemThumbnailUrlPattern = @"<meta\s*property=""og:image""\s*content=""(?<ThumbnailUrl>[^""]*)"">";
        /// <summary>
        /// Captures the link text of the author anchor, whatever its href.
        /// </summary>
        private const string videoItemUploaderPattern = @"<a\s*class=""author""\s*rel=""author""\s*href=""[^""]*"">(?<Uploader>[^<]*)</a>";
        private const string videoItemAddDatePattern = @"<span\s*id=""eow-date""\s*class=""watch-video-date""\s*>(?<AddDate>[^<]*)</span>";
        /// <summary>
        /// Matches tag links whose href ends in ";search=tag", which is how the tail of an escaped
        /// "&amp;amp;search=tag" appears in the HTML.
        /// </summary>
        private const string videoItemTagPattern = @"<li><a\s*href=""[^""]*;search=tag"">(?<Value>[^<]*)</a></li>";
        /// <summary>
        /// Views is taken as the raw text inside the strong element and is not converted to a
        /// number.
        /// </summary>
        private const string videoItemViewsPattern = @"<span\s*class=""watch-view-count"">\s*<strong>(?<Views>[^<]*)</strong>\s*</span>";
        /// <summary>
        /// Captures the first heading text that sits inside two nested divs and is followed by a
        /// span holding one link; getPlaylist uses it as the playlist title.
        /// </summary>
        private const string playListTitlePattern = @"<div[^>]*>\s*<div[^>]*>\s*<h[\d]*>(?<PlayListTitle>[^<]*)</h[\d]*>\s*<span[^>]*>\s*[^<]*<a[^>]*>[^<]*</a>\s*</span>\s*</div>";

        /// <summary>Initializes a new YouTubeParser instance.</summary>
        public YouTubeParser()
            : base() { }

        /// <summary>Initializes a new YouTubeParser instance.</summary>
        /// <param name="ParserInfo">The parser information object.</param>
        public YouTubeParser(ParserInformation2 ParserInfo)
            : base(ParserInfo) { }

        /// <summary>Gets the target video item.</summary>
        /// <param name="searchResult">The search result item which we want to get a VideoItem.</param>
        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult)
        {
            // The result is created before the try block, so any failure, including the
            // deactivation check, comes back inside the result instead of propagating to the
            // caller.
            VideoItemResult2 result = new VideoItemResult2();
            result.SearchResultItem = searchResult;
            result.ParserName = this.ParserInformation.ParserName;
            try
            {
                // IsCheckMode bypasses the Active flag so a deactivated portal can still be
                // probed; otherwise the PortalDeactivatedException is caught below and recorded as
                // UnknownError.
                if (!ParserInformation.Active && !IsCheckMode)
                    throw new PortalDeactivatedException();

                // One GET request fetches the watch page in the portal's configured encoding;
                // every field below is cut from this single string.
                string html = MakeRequestAndGetResponseText(searchResult.VideoPageURL, null, "Get", "text/html", ParserInformation.Encoding);

                VideoItem2 video = new VideoItem2();
                video.VideoPageUrl = searchResult.VideoPageURL;
                video.Protocols = this.ParserInformation.Protocols;
                // VideoItem is attached before any parsing, so an exception thrown later still
                // leaves a non-null item, and the final status check keeps the UnknownError set by
                // the catch.
                result.VideoItem = video;

                Match match;

                // Each metadata field takes only the first match; a missing tag leaves that
                // property unset instead of failing the lookup.
                match = Regex.Match(html, videoItemTitlePattern);
                if (match.Success)
                    video.Title = prepareString(match.Groups["Title"].Value);

                match = Regex.Match(html, videoItemDescriptionPattern);
                if (match.Success)
                    video.Description = prepareString(match.Groups["Description"].Value);

                match = Regex.Match(html, videoItemThumbnailUrlPattern);
                if (match.Success)
                    video.ThumbnailUrl = match.Groups["ThumbnailUrl"].Value;

                match = Regex.Match(html, videoItemUploaderPattern);
                if (match.Success)
                    video.Publisher = prepareString(match.Groups["Uploader"].Value);

                match = Regex.Match(html, videoItemAddDatePattern);
                if (match.Success)
                    video.PublishDate = match.Groups["AddDate"].Value;

                // Tags come from every matching tag link, in page order.
                video.Tags = getTagList(html);

                match = Regex.Match(html, videoItemViewsPattern);
                if (match.Success)
                    video.Views = match.Groups["Views"].Value;

                // An empty string means the page had no stream map; this is reported as
                // ProtectedContent, while the metadata parsed above is kept.
                string FmtMapString = getFmtMapData(html);

                if (!String.IsNullOrEmpty(FmtMapString))
                {
                    // Splitting on "url=" gives one piece per stream entry. For example,
                    // "url=A&id=1&itag=22,url=B&id=2&itag=18," yields "A&id=1&itag=22," and
                    // "B&id=2&itag=18,"; empty pieces are dropped.
                    string[] map = FmtMapString.Split(new[] { "url=" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string fmt in map)
                    {
                        // VideoUrl keeps everything through the id parameter's value and Fmt takes
                        // the itag digits; a piece matches only when those digits are directly
                        // followed by a comma.
                        Match FmtMatch = Regex.Match(fmt, @"(?<VideoUrl>.*&id=[^&]*).*&itag=(?<Fmt>[\d]*)\,");
                        if (FmtMatch.Success)
                        {
                            VideoInfo2 vi = new VideoInfo2();
                            vi.Url = FmtMatch.Groups["VideoUrl"].Value;
                            vi.Extension = getFormat(FmtMatch.Groups["Fmt"].Value);
                            vi.Resolution = getMaxResolutionForFmt(FmtMatch.Groups["Fmt"].Value);
                            // Streams whose itag maps to .webm (43, 44 and 45) are left out of
                            // Videos.
                            if (vi.Extension != ".webm")
                                video.Videos.Add(vi);
                        }
                    }
                }
                else
                    result.ExtractionResult = VideoItemExtractionResult2.ProtectedContent;

            }
            catch (Exception ex)
            {
                result.Exception = ex;
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }

            // No VideoItem means the failure happened before the page was parsed. Otherwise only a
            // status still equal to Count here becomes ContentFound, so ProtectedContent and
            // UnknownError set above are kept.
            if (result.VideoItem == null)
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            else if (result.ExtractionResult == VideoItemExtractionResult2.Count)
                result.ExtractionResult = VideoItemExtractionResult2.ContentFound;

            return result;
        }

        /// <summary>
        /// Maps an itag string to a file extension using the switch table. For example, "22" gives
        /// ".mp4" and "17" gives ".3gp"; a number not in the table falls back to ".flv".
        /// </summary>
        private string getFormat(string fmt)
        {
            int fmtValue;
            string ext;

            try
            {
                // An empty, non-numeric or out-of-range string makes int.Parse throw, which sends
                // control to the catch.
                fmtValue = int.Parse(fmt);

                switch (fmtValue)
                {
                    case 5:
                    case 34:
                    case 35:
                    case 36:
                    case 39:
                    case 40:
                    case 41:
                    case 42:
                        ext = ".flv";
                        break;
                    case 17:
                        ext = ".3gp";
                        break;
                    case 18:
                    case 22:
                    case 37:
                    case 38:
                        ext = ".mp4";
                        break;
                    case 43:
                    case 44:
                    case 45:
                        ext = ".webm";
                        break;
                    default:
                        ext = ".flv";
                        break;
                }
            }
            catch
            {
                ext = "flv";
            }

            return ext;
        }

        /// <summary>
        /// Returns the width and height this table pairs with an itag. For example, "22" gives
        /// 1280x720 and "37" gives 1920x1080; numbers without a size in the table get 0x0.
        /// </summary>
        private Resolution2 getMaxResolutionForFmt(string fmt)
        {
            int fmtValue;
            Resolution2 resolution;

            try
            {
                fmtValue = int.Parse(fmt);

                switch (fmtValue)
                {
                    case 5:
                        resolution = new Resolution2(320, 240);
                        break;
                    case 17:
                        resolution = new Resolution2(176, 144);
                        break;
                    case 18:
                        resolution = new Resolution2(640, 360);
                        break;
                    case 22:
                        resolution = new Resolution2(1280, 720);
                        break;
                    case 34:
                        resolution = new Resolution2(640, 360);
                        break;
                    case 35:
                        resolution = new Resolution2(854, 480);
                        break;
                    case 37:
                        resolution = new Resolution2(1920, 1080);
                        break;
                    case 38:
                        resolution = new Resolution2(4096, 3072);
                        break;
                    case 43:
                        resolution = new Resolution2(640, 360);
                        break;
                    case 44:
                        resolution = new Resolution2(854, 480);
                        break;
                    case 45:
                        resolution = new Resolution2(1280, 720);
                        break;
                    // 36 and 39 to 42 share the default branch, so they carry a 0x0 size like any
                    // unlisted number.
                    case 36:
                    case 39:
                    case 40:
                    case 41:
                    case 42:
                    default:
                        resolution = new Resolution2(0, 0);
                        break;
                }
            }
            catch
            {
                // Parse failures use the parameterless Resolution2 constructor rather than the
                // explicit 0x0 given to unknown numbers.
                resolution = new Resolution2();
            }

            return resolution;
        }

        /// <summary>
        /// Extracts the stream map from the watch page HTML and URL-decodes it, or returns an empty
        /// string when the pattern finds nothing.
        /// </summary>
        private string getFmtMapData(string html)
        {
            Regex rgx = new Regex(fmtUrlMapPattern);
            Match match = rgx.Match(html);
            // The captured map is URL-decoded twice because its values are encoded twice: "%2526"
            // first becomes "%26" and then "&", so the split and the id/itag matching in
            // getVideoItem see plain separators.
            if (match.Success)
                return HttpUtility.UrlDecode(HttpUtility.UrlDecode(match.Groups["FmtStreamMap"].Value));
            else
                return String.Empty;
        }

        private string getFmtMapUrlString(string fmtMapData)
        {
            Regex rgx = new Regex(videoUrlDataPattern);
            Match match = rgx.Match(fmtMapData);
            if (match.Success)
                return match.Groups["VideoUrlData"].Value;
            else
                return String.Empty;
        }

        /// <summary>
        /// Builds the search request as a separate address and query data. The results argument is
        /// not written into the query.
        /// </summary>
        protected override QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly)
        {
            string address = String.Format("{0}/results", ParserInformation.BaseAddress);
            // The high_definition filter is inserted only when SearchHDOnly is true; the two
            // placeholders left for String.Format are the term and the page.
            string preData = "search_query={0}&search_type=videos&" + (SearchHDOnly ? "high_definition=1&" : String.Empty) + "search=Search&page={1}";
            // Example: "cats dogs", page 2 and HD on give
            // "search_query=cats+dogs&search_type=videos&high_definition=1&search=Search&page=2",
            // because UrlEncode turns spaces into '+'.
            string data = String.Format(preData, HttpUtility.UrlEncode(searchTerm), pageNumberOrOffset);
            var query = new QueryString(address, data);
            return query;
        }

        /// <summary>
        /// Same results endpoint as the video search, with search_type=search_playlists; the page
        /// counter is sent unchanged and starts at 1 in getPlaylistSearchResult.
        /// </summary>
        protected override QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results)
        {
            QueryString query = new QueryString();
            query.Address = String.Format("{0}/results", ParserInformation.BaseAddress);
            query.Data = String.Format("search_type=search_playlists&search_query={0}&page={1}", HttpUtility.UrlEncode(searchTerm), pageNumberOrOffset.ToString());
            return query;
        }

        /// <summary>
        /// Pages through search results until wantedResultCount items are collected, the pattern
        /// finds nothing on a page, or a handler cancels. All exceptions, including the argument
        /// and flag checks, are stored in result.Exception and reported through OnVideoSearchError
        /// rather than thrown.
        /// </summary>
        public override VideoSearchResult2 getVideoSearchResult(string searchTerm, int wantedResultCount, bool SearchHDOnly)
        {
            VideoSearchResult2 result = new VideoSearchResult2();
            result.SearchTerm = searchTerm;
            result.SearchHQOnly = SearchHDOnly;
            DateTime StartTime = DateTime.Now;

            try
            {
                if (!ParserInformation.Active && !IsCheckMode)
                    throw new PortalDeactivatedException();

                if (!ParserInformation.CanSearch && !IsCheckMode)
                    throw new PortalNotSearchableException();

                // Zero or a negative count is rejected inside the try, so the caller receives it
                // as result.Exception, not as a thrown exception.
                if (wantedResultCount <= 0)
                    throw new Exception("The amount of results must be greater than 0.");

                int page = 1;
                int remainingResultCount = wantedResultCount;
                int addedItemsCountPerPage = 0;
                // The patterns are fetched once and reused for every page.
                string[] regPatternArray = getVideoSearchRegexPattern();

                OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2());
                do
                {
                    int matchCount = 0;
                    // Page numbers start at 1 and rise by one for each page that produced matches.
                    QueryString query = getVideoSearchQueryString(searchTerm, page, wantedResultCount, SearchHDOnly);

                    string html = MakeRequestAndGetResponseText(query, "Get", "text/html", ParserInformation.Encoding);

                    //remove bold tag
                    html = html.Replace("<b>", "");
                    // Both bold tags are stripped because highlighted search terms would otherwise
                    // put markup inside text the pattern captures with [^<]*, and the match would
                    // fail.
                    html = html.Replace("</b>", "");

                    foreach (string regPattern in regPatternArray)
                    {
                        MatchCollection matches = Regex.Matches(html, regPattern);
                        // matchCount is overwritten for each pattern, so the last pattern tried
                        // decides whether the search stops after this page.
                        matchCount = matches.Count;

                        // A pattern with no matches skips the page++ at the end of the block; if
                        // none match, the check after the loop ends the search.
                        if (matchCount == 0)
                            continue;

                        for (int i = 0; i < matches.Count; i++)
                        {
                            // The target is checked before each further match. For example, with
                            // 25 wanted and 20 per page, page 2 returns as soon as its 6th match
                            // comes up; if the target is reached on a page's last match, the loop
                            // instead ends through remainingResultCount.
                            if (result.Videos.Count == wantedResultCount)
                            {
                                result.Duration = DateTime.Now - StartTime;
                                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));

                                return result;
                            }

                            // Handlers receive the number of items collected so far and can stop
                            // the search by setting Cancel.
                            ParserVideoSearchProgressEventArgs2 progArg = new ParserVideoSearchProgressEventArgs2(result.Videos.Count);
                            OnVideoSearchProgress(progArg);

                            if (CancelVideoSearch || progArg.Cancel)
                            {
                                result.Duration = DateTime.Now - StartTime;
                                // The shared cancel flag is cleared here, so the next search does
                                // not stop immediately.
                                CancelVideoSearch = false;
                                OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(result));

                                return result;
                            }

                            VideoSearchResultItem2 vsri = new VideoSearchResultItem2();
                            vsri.ParserName = this.ParserInformation.ParserName;
                            vsri.Publisher = prepareString(matches[i].Groups["Publisher"].Value);
                            vsri.Duration = matches[i].Groups["Duration"].Value;
                            // The captured thumbnail is prefixed with "http:", so a value
                            // beginning with "//" becomes a full URL.
                            vsri.ThumbnailUrl = "http:" + matches[i].Groups["ThumbnailUrl"].Value;
                            vsri.Title = prepareString(matches[i].Groups["Title"].Value);
                            vsri.Views = matches[i].Groups["Views"].Value;
                            // The matched page URL is relative and is appended directly to
                            // BaseAddress.
                            vsri.VideoPageURL = String.Format("{0}{1}", ParserInformation.BaseAddress, matches[i].Groups["VideoPageUrl"].Value);
                            vsri.EmbeddedCode = GenerateEmbeddedCodeForPortal(String.Format("{0}/v/{1}", ParserInformation.BaseAddress, matches[i].Groups["ID"].Value));
                            vsri.Description = prepareString(matches[i].Groups["Description"].Value);
                            // IsHQ is true only when one of the item's badge links reads exactly
                            // "HD".
                            vsri.IsHQ = (matches[i].Groups["HQIndicator"].Value == "HD");

                            // A handler can veto each item; vetoed items are not counted toward
                            // the target, so the search keeps fetching pages until matches run
                            // out.
                            BeforeParserVideoSearchItemAddedEventArgs2 args = new BeforeParserVideoSearchItemAddedEventArgs2(vsri, result.Videos.Count);
                            OnBeforeVideoSearchItemAdded(args);
                            if (!args.Cancel)
                            {
                                result.Videos.Add(vsri);
                                OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(vsri));
                                addedItemsCountPerPage++;
                            }

                            html.Replace(matches[i].Value, string.Empty);
                        }

                        // Only items actually added reduce the remaining count; for example, 25
                        // wanted with 20 added on page 1 leaves 5.
                        remainingResultCount -= addedItemsCountPerPage;
                        addedItemsCountPerPage = 0;
                        page++;
                    }

                    // A page where the last pattern found nothing ends the loop, even if fewer
                    // results than wanted were collected.
                    if (matchCount == 0)
                        remainingResultCount = 0;

                } while (remainingResultCount > 0);
            }
            catch (Exception Exception)
            {
                result.Exception = Exception;
            }

            // This tail runs only when the loop ended on its own or an exception was caught; the
            // early returns above raise their own events.
            result.Duration = DateTime.Now - StartTime;
            if (result.Exception == null)
                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));
            else
                OnVideoSearchError(new ParserVideoSearchErrorEventArgs2(result.Exception));

            return result;
        }

        /// <summary>
        /// Collects up to resultCount playlists by paging through playlist search results and
        /// loading each hit through getPlaylist. The Active, SupportsPlaylists and CanSearch checks
        /// sit outside the try block, so they throw to the caller, while later errors are stored in
        /// result.Exception.
        /// </summary>
        public override PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount)
        {
            if (!ParserInformation.Active && !IsCheckMode)
                throw new PortalDeactivatedException();

            if (!ParserInformation.SupportsPlaylists && !IsCheckMode)
                throw new PlaylistNotSupportException();

            if (!ParserInformation.CanSearch && !IsCheckMode)
                throw new PortalNotSearchableException();

            PlaylistSearchResult2 result = new PlaylistSearchResult2();
            result.SearchTerm = searchTerm;
            DateTime StartTime = DateTime.Now;

            try
            {
                // The count check is inside the try, so unlike the flag checks above it is
                // reported through result.Exception and OnPlaylistSearchError.
                if (resultCount <= 0)
                    throw new Exception("The amount of results must be greater than 0.");

                int page = 1;
                int foundedItemsCount = 0;
                int remainingResultCount = resultCount;
                int addedItemsCountPerPage = 0;
                string[] regPatternArray = getPlaylistSearchRegexPattern();

                OnPlaylistSearchStarted(new ParserPlaylistSearchStartedEventArgs2());
                do
                {
                    int matchCount = 0;
                    QueryString ps = getPlaylistSearchQueryString(searchTerm, page, resultCount);
                    string text = MakeRequestAndGetResponseText(ps, "Get", "text/html", ParserInformation.Encoding);

                    foreach (string regPattern in regPatternArray)
                    {
                        MatchCollection matches = Regex.Matches(text, regPattern);
                        matchCount = matches.Count;

                        if (matchCount == 0)
                            continue;

                        for (int i = 0; i < matches.Count; i++)
                        {
                            // Each hit is rewritten as a "/playlist?p=" URL on BaseAddress from
                            // the captured list id.
                            string url = String.Format("{0}/playlist?p={1}", ParserInformation.BaseAddress, matches[i].Groups["PlaylistID"].Value);
                            // Hits are kept only if the built URL passes IsPlaylistQueryString, so
                            // BaseAddress's host must appear in ParserInformation.Addresses or
                            // every hit is skipped.
                            if (IsPlaylistQueryString(url))
                            {
                                // As in the video search, the target is checked before each
                                // further hit, so a full result returns here with the success
                                // event.
                                if (result.Playlists.Count == resultCount)
                                {
                                    result.Duration = DateTime.Now - StartTime;
                                    OnPlaylistSearchSuccessfullEnded(new ParserPlaylistSearchSuccessfullEndedEventArgs2(result));

                                    return result;
                                }

                                ParserPlaylistSearchProgressEventArgs2 progArg = new ParserPlaylistSearchProgressEventArgs2(result.Playlists.Count);
                                OnPlaylistSearchProgress(progArg);
                                // Either the shared flag or a handler's Cancel stops the search;
                                // the flag is cleared so later searches are not affected.
                                if (CancelPlaylistSearch || progArg.Cancel)
                                {
                                    CancelPlaylistSearch = false;
                                    result.Duration = DateTime.Now - StartTime;
                                    OnPlaylistSearchStopped(new ParserPlaylistSearchStoppedEventArgs2(result));

                                    return result;
                                }

                                // Every accepted hit costs one extra request, because getPlaylist
                                // downloads and parses the playlist page itself.
                                PlaylistResult2 playlist = getPlaylist(url);
                                playlist.PlaylistUrl = url;
                                // Meeting a playlist already in the list, by PlaylistResult2's
                                // equality, ends the whole search as a success rather than
                                // skipping that entry.
                                if (result.Playlists.Contains(playlist))
                                {
                                    result.Duration = DateTime.Now - StartTime;
                                    OnPlaylistSearchSuccessfullEnded(new ParserPlaylistSearchSuccessfullEndedEventArgs2(result));

                                    return result;
                                }

                                if (playlist != null)
                                {
                                    // Handlers can veto the playlist; only added playlists count
                                    // toward addedItemsCountPerPage.
                                    BeforeParserPlaylistSearchItemAddedEventArgs2 args = new BeforeParserPlaylistSearchItemAddedEventArgs2(playlist, result.Playlists.Count);
                                    OnBeforePlaylistSearchItemAdded(args);
                                    if (!args.Cancel)
                                    {
                                        result.Playlists.Add(playlist);
                                        OnPlaylistSearchItemAdded(new ParserPlaylistSearchItemAddedEventArgs2(playlist));
                                        addedItemsCountPerPage++;
                                    }

                                    text.Replace(matches[i].Value, string.Empty);

                                    foundedItemsCount++;
                                }
                            }
                        }

                        // The remaining count drops only by playlists actually added on this page.
                        remainingResultCount -= addedItemsCountPerPage;
                        addedItemsCountPerPage = 0;
                        page++;
                    }

                    // The loop ends when the last pattern found nothing on the fetched page.
                    if (matchCount == 0)
                        remainingResultCount = 0;

                } while (remainingResultCount > 0);

            }
            catch (Exception Exception)
            {
                result.Exception = Exception;
            }

            if (result.Exception == null)
                OnPlaylistSearchSuccessfullEnded(new ParserPlaylistSearchSuccessfullEndedEventArgs2(result));
            else
                OnPlaylistSearchError(new ParserPlaylistSearchErrorEventArgs2(result.Exception));

            result.Duration = DateTime.Now - StartTime;

            return result;
        }

        /// <summary>
        /// Loads a playlist page, reads its title and turns each list entry into a
        /// VideoSearchResultItem2. It throws PortalDeactivatedException or
        /// PlaylistNotSupportException unless IsCheckMode is set, and request failures are not
        /// caught here.
        /// </summary>
        public override PlaylistResult2 getPlaylist(string url)
        {
            // One list entry per match, with groups VideoPageUrl, ThumbnailUrl, Duration, VideoID,
            // Title, Publisher and Views. The run of non-space characters just before Publisher
            // drops a leading word from the captured name.
            var regPattern = @"<li[^>]*>\s*<a\s*href=""(?<VideoPageUrl>[^""]*)""[^>]*>\s*<span[^>]*>[^<]*</span>\s*<span[^>]*>\s*<span[^>]*>\s*<span[^>]*>\s*<span[^>]*>\s*<span[^>]*>\s*<img\s*src=""(?<ThumbnailUrl>[^""]*)""[^>]*>\s*</span>\s*</span>\s*<span[^>]*>(?<Duration>[^<]*)</span>\s*<button\s*type=""[^""]*""\s*class=""[^""]*""\s*onclick=""[^""]*""\s*data-button-menu-id=""[^""]*""\s*data-video-ids=""(?<VideoID>[^""]*)[^>]*>\s*<img[^>]*>\s*<span[^>]*>\s*<span[^>]*>[^<]*</span>\s*</span>\s*<img[^>]*>\s*</button>\s*</span>\s*</span>\s*<span[^>]*>\s*<span[^>]*>\s*<span[^>]*>(?<Title>[^<]*)</span>\s*<span[^>]*>\s*<span[^>]*>[^\s]*(?<Publisher>[^<]*)</span>\s*</span>\s*</span>\s*<span[^>]*>\s*<strong[^>]*>(?<Views>[^<]*)</strong>[^<]*</span>\s*</span>\s*</span>\s*</a>\s*</li>";

            if (!ParserInformation.Active && !IsCheckMode)
                throw new PortalDeactivatedException();

            if (!ParserInformation.SupportsPlaylists && !IsCheckMode)
                throw new PlaylistNotSupportException();

            PlaylistResult2 result = new PlaylistResult2();
            result.ParserName = this.ParserInformation.ParserName;
            result.PlaylistUrl = url;

            // The address is the part before the first '?' and the data is the part between it and
            // any second '?'; a URL with no '?' makes text[1] throw IndexOutOfRangeException.
            string[] text = url.Split('?');
            QueryString q = new QueryString();
            q.Address = text[0];
            q.Data = text[1];
            string html = MakeRequestAndGetResponseText(q, "Get", "text/html", ParserInformation.Encoding);

            // The title is optional; without a match it stays unset.
            Match match = Regex.Match(html, playListTitlePattern);
            if (match.Success)
                result.Title = prepareString(match.Groups["PlayListTitle"].Value);

            MatchCollection matches = Regex.Matches(html, regPattern);
            foreach (Match theMatch in matches)
            {
                VideoSearchResultItem2 item = new VideoSearchResultItem2();
                item.ParserName = this.ParserInformation.ParserName;
                item.VideoPageURL = String.Format("{0}{1}", ParserInformation.BaseAddress, theMatch.Groups["VideoPageUrl"].Value);
                // Everything from the first '&' on is cut, so "/watch?v=abc&list=XYZ" becomes
                // "/watch?v=abc".
                if (item.VideoPageURL.Contains("&"))
                    item.VideoPageURL = item.VideoPageURL.Remove(item.VideoPageURL.IndexOf("&"));
                item.ThumbnailUrl = theMatch.Groups["ThumbnailUrl"].Value;
                item.Title = prepareString(theMatch.Groups["Title"].Value);
                item.Duration = theMatch.Groups["Duration"].Value;
                item.Publisher = theMatch.Groups["Publisher"].Value;
                item.Views = theMatch.Groups["Views"].Value;
                // The embed code points to "/v/" plus the id from the entry's data-video-ids
                // attribute.
                item.EmbeddedCode = GenerateEmbeddedCodeForPortal(String.Format("{0}/v/{1}", ParserInformation.BaseAddress, theMatch.Groups["VideoID"].Value));
                result.Videos.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Looks for the first pagination link with a data-page number. If that number is above
        /// page, page is advanced to it and true is returned; otherwise page is left unchanged. For
        /// example, with page 2, data-page "3" gives page 3 and true, and "1" gives false with page
        /// still 2.
        /// </summary>
        protected virtual bool HasNextPlaylistPage(string html, ref int page)
        {
            try
            {
                const string pagePattern = @"<a\s*href=""[^""]*""\s*class=""[^""]*""\s*data-page=""(?<NextPageCount>[\d]*)""[^>]*>[^<]*</a>";
                Match match = Regex.Match(html, pagePattern);
                if (match.Success)
                {
                    int p = int.Parse(match.Groups["NextPageCount"].Value);
                    bool result = p > page;

                    if (result)
                        page = p;

                    return result;
                }
                else
                {
                    // With no pagination link or an unparsable number, page is set to -1 and false
                    // is returned, so callers can tell this apart from "no later page".
                    page = -1;
                    return false;
                }
            }
            catch (Exception)
            {
                page = -1;
                return false;
            }
        }

        /// <summary>
        /// Returns a single pattern for one search result block; getVideoSearchResult reads the
        /// groups named by the constants below.
        /// </summary>
        protected override string[] getVideoSearchRegexPattern()
        {
            List<string> pattern = new List<string>();

            // These constants are only the group names spliced into the pattern, so renaming one
            // here must match the Groups[...] lookups in getVideoSearchResult.
            const string VideoPageUrlPattern = "VideoPageUrl";
            const string ThumbnailUrlPattern = "ThumbnailUrl";
            const string DurationPattern = "Duration";
            const string IDPattern = "ID";
            const string TitlePattern = "Title";
            const string DescriptionPattern = "Description";
            const string PublisherPattern = "Publisher";
            const string PublishDatePattern = "PublishDate";
            const string ViewsPattern = "Views";
            const string HQIndicatorPattern = "HQIndicator";

            // The thumbnail may come from data-thumb or src, and the optional blocks tolerate
            // results with or without a badge panel, a second channel link or a publish date. ".*"
            // never crosses a newline because no Singleline option is used, and Views takes only
            // the text before the first whitespace.
            pattern.Add("<div[^>]*>\\s*<div[^>]*>\\s*" +
                                      "<a\\s*href=\"(?<" + VideoPageUrlPattern + ">[^\"]*)[^>]*>\\s*" +
                                    "<span[^>]*>\\s*" +
                                        "<span[^>]*>\\s*" +
                                            "<img\\s*onload=\"[^\"]*\"\\s*alt=\"[^\"]*\"\\s*(data-thumb|src)=\"(?<" + ThumbnailUrlPattern + ">[^\"]*)\"\\s*(src=\"[^\"]*\"\\s*)?>\\s*" +
                                        "</span>\\s*" +
                                    "</span>\\s*" +
                                    "<span[^>]*>(?<" + DurationPattern + ">[^<]*)</span>\\s*" +
                                    "<button.*data-video-ids=\"(?<" + IDPattern + ">[^\"]*)\"[^>]*>\\s*" +
                                        "<img[^>]*>\\s*" +
                                        "<span[^>]*>\\s*" +
                                            "<span[^>]*>[^<]*</span>\\s*" +
                                        "</span>\\s*" +
                                        "<img[^>]*>\\s*" +
                                    "</button>\\s*" +
                                "</a>\\s*" +
                              "</div>\\s*" +
                              "<div[^>]*>\\s*" +
                                  "(" +
                                    "<div[^>]*>\\s*" +
                                        "<div[^>]*>[^<]*</div>\\s*" +
                                        "(<div[^>]*>\\s*<a[^>]*>[^<]*</a>\\s*</div>\\s*)*\\s*" +
                                        "<div[^>]*>[^<]*</div>\\s*" +
                                    "</div>\\s*" +
                                ")?" +
                                "<h[\\d]*[^>]*>\\s*" +
                                    "<a.*title=\"(?<" + TitlePattern + ">[^\"]*)\"\\s*>[^<]*</a>\\s*" +
                                "</h[\\d]*>\\s*" +
                                "<p[^>]*>(?<" + DescriptionPattern + ">[^<]*)</p>\\s*" +
                                "<p[^>]*>\\s*" +
                                    "(<span[^>]*>[^<]*</span>\\s*<span[^>]*>[^<]*</span>\\s*)?\\s*" +
                                    "<span[^>]*>[^<]*</span>\\s*" +
                                    "<a[^>]*>(?<" + PublisherPattern + ">[^<]*)</a>\\s*" +
                                    "(<span[^>]*>[^<]*</span>\\s*<span[^>]*>\\s*<a[^>]*>[^<]*</a>\\s*</span>\\s*)?\\s*" +
                                    "(<span[^>]*>[^<]*</span>\\s*<span[^>]*>(?<" + PublishDatePattern + ">[^<]*)</span>\\s*)?\\s*" +
                                    "<span[^>]*>[^<]*</span>\\s*<span[^>]*>(?<" + ViewsPattern + ">[^\\s]*)[^<]*</span>\\s*" +
                                "</p>\\s*" +
                                "(<ul[^>]*>\\s*(<li[^>]*><a[^>]*>((?<" + HQIndicatorPattern + ">HD)|[^<]*)</a>\\s*</li>\\s*)*</ul>\\s*)?" +
                              "</div>\\s*" +
                          "</div>");

            return pattern.ToArray();
        }

        /// <summary>
        /// Returns a single pattern for one playlist result block; getPlaylistSearchResult reads
        /// PlaylistID from it.
        /// </summary>
        protected override string[] getPlaylistSearchRegexPattern()
        {
            List<string> pattern = new List<string>();

            const string PlaylistIDPattern = "PlaylistID";
            const string ThumbnailUrlPattern = "ThumbnailUrl";
            const string TitlePattern = "Title";
            const string PublisherPattern = "Publisher";

            // PlaylistID is everything after the last ";list=" in the first link, which is the
            // tail of an escaped "&amp;list=". The Title and Publisher groups are captured, but
            // only PlaylistID is read by the search.
            pattern.Add("<div[^>]*>\\s*<div[^>]*>\\s*<div[^>]*>\\s*<div[^>]*>\\s*" +
                            "<a\\s*href=\".*;list=(?<" + PlaylistIDPattern + ">[^\"]*)\"[^>]*>\\s*" +
                              "<span[^>]*>\\s*" +
                                "<span[^>]*>\\s*" +
                                  "<img\\s*onload=\"[^\"]*\"\\s*alt=\"[^\"]*\"\\s*src=\"(?<" + ThumbnailUrlPattern + ">[^\"]*)\"[^>]*>\\s*" +
                                "</span>\\s*" +
                              "</span>\\s*" +
                            "</a>\\s*" +
                        "</div>\\s*" +
                        "</div>\\s*" +
                        "</div>\\s*" +
                        "<div[^>]*>\\s*" +
                            "<h[\\d]*>\\s*" +
                              "<a\\s*href=\"[^\"]*\"\\s*dir=\"[^\"]*\"\\s*title=\"(?<" + TitlePattern + ">[^\"]*)\"[^>]*>[^<]*</a>\\s*" +
                            "</h[\\d]*>\\s*" +
                            "<ul[^>]*>\\s*" +
                              "(<li[^>]*>\\s*<img[^>]*>\\s*<a[^>]*>[^<]*</a>\\s*</li>\\s*)*" +
                            "</ul>\\s*" +
                            "<[^>]*>\\s*" +
                              "<span[^>]*>[^<]*</span>\\s*" +
                              "<a[^>]*>(?<" + PublisherPattern + ">[^<]*)</a>\\s*" +
                              "<span[^>]*>[^<]*</span>\\s*" +
                              "<span[^>]*>[^<]*</span>\\s*" +
                            "</p>\\s*" +
                            "(<ul[^>]*>\\s*(<li>\\s*<a[^>]*>[^<]*</a>\\s*</li>\\s*)*</ul>\\s*)?" +
                         "</div>\\s*" +
                        "</div>");

            return pattern.ToArray();
        }

        /// <summary>
        /// Collects the text of every tag link on the watch page in page order; a page without tags
        /// yields an empty list, never null.
        /// </summary>
        private ComparableBindingList<string> getTagList(string html)
        {
            ComparableBindingList<string> taglist = new ComparableBindingList<string>();

            MatchCollection matchs = Regex.Matches(html, videoItemTagPattern);
            foreach (Match match in matchs)
                taglist.Add(match.Groups["Value"].Value);

            return taglist;
        }

        /// <summary>
        /// Returns true only for an absolute URL whose host is in ParserInformation.Addresses and
        /// whose text contains "/playlist?p=", "/playlist?list=", "/view_play_list?p=" or
        /// "/view_play_list?list=". A relative or malformed URL makes the Uri constructor throw,
        /// and the catch turns that into false.
        /// </summary>
        public override bool IsPlaylistQueryString(string url)
        {
            try
            {
                Uri u = new Uri(url);
                bool rslt = ParserInformation.Addresses.Contains(u.Host);
                bool rslt2 = Regex.IsMatch(url, "/(playlist|view_play_list)\\?(p|list)=");

                if (!rslt)
                    return false;

                return rslt2;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only for an absolute URL whose host is in ParserInformation.Addresses and
        /// which contains "/watch?v="; for example, a watch URL on a host not in the list gives
        /// false, and an unparsable string gives false through the catch.
        /// </summary>
        public override bool IsVideoQueryString(string queryString)
        {
            try
            {
                Uri u = new Uri(queryString);
                bool rslt = ParserInformation.Addresses.Contains(u.Host);
                bool rslt2 = Regex.IsMatch(queryString, "/watch\\?v=");

                if (!rslt)
                    return false;

                return rslt2;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
