/*
 * Scrapes one video portal over HTTP. Search builds a query for the portal's search page, fetches
 * result pages and turns regex matches into result items, paging by an offset until enough items,
 * an empty page, a repeated item or a cancel. getVideoItem fetches a single video page, reads
 * metadata from meta tags and a span, and builds an RTMP stream URL with resolution from the
 * player settings script. Playlist operations are not supported and throw. Both main methods
 * refuse a deactivated portal unless IsCheckMode is set, and store caught exceptions in their
 * result instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SolteVan.VideoSites2;
using System.IO;
using SolteVan.Representations;


namespace SolteVan.PortalParser
{
    [Parser(Name = "NTV")]
    public class NTVParser : VideoSiteParserBase2
    {
        #region Fields and Constants

        /// <summary>
        /// Matches only when video, width and height appear in that order inside the settings
        /// object, each quoted and followed by a comma, with no ';' between "settings = {" and
        /// video.
        /// </summary>
        private const string videoDataPattern = @"var\s*settings\s*=\s*\{[^;]*video:\s*""(?<VideoPath>[^""]*)""\,\s*width:\s*""(?<Width>[^""]*)""\,\s*height:\s*""(?<Height>[^""]*)""\,";

        private const string titlePattern = @"<meta\s*property=""og:title""\s*content=""(?<Title>[^""]*)""\s*/>";

        private const string thumbnailUrlPattern = @"<meta\s*property=""og:image""\s*content=""(?<ThumbnailUrl>[^""]*)""\s*/>";

        private const string descriptionPattern = @"<meta\s*name=""description""\s*content=""(?<Description>[^""]*)""\s*/>";

        private const string publisherPattern = @"<meta\s*name=""author""\s*content=""(?<Publisher>[^""]*)""\s*/>";

        /// <summary>
        /// PublishDate takes the text up to the first '&amp;', the rest up to ';' is skipped, and
        /// Duration is what follows up to '&lt;'; for "X&amp;amp;Y" this gives PublishDate "X" and
        /// Duration "Y". The span must directly follow a closing script tag and precede a heading
        /// tag.
        /// </summary>
        private const string publishDateAndDurationPattern = @"</script>\s*<span\s*class=""date"">(?<PublishDate>[^\&]*)[^\;]*;(?<Duration>[^<]*)</span>\s*<h[\d]*[^>]*>";
        #endregion

        #region Ctor

        public NTVParser()
            : base()
        {
        }

        public NTVParser(ParserInformation2 parserInfo)
            : base(parserInfo)
        {
        }

        #endregion

        #region Override Search

        /// <summary>
        /// The group names built here must equal the names getVideoSearchResult reads
        /// ("VideoPageUrl", "Title", "Description"); only one pattern is returned.
        /// </summary>
        protected override string[] getVideoSearchRegexPattern()
        {
            List<string> results = new List<string>();
            const string VIDEO_PAGE_URL = "VideoPageUrl";
            const string TITLE = "Title";
            const string PUBLISH_DATE = "PublishDate";
            const string DESCRIPTION = "Description";

            // Expects a result block of an outer div, a div whose link gives page URL, title and
            // link text, then a div with two headings, where the second heading's link text
            // becomes the description, and an empty paragraph.
            results.Add(
                @"<div[^>]*>\s*" +
                @"<div[^>]*>\s*" +
                @"<a\s*href=""(?<" + VIDEO_PAGE_URL + @">[^""]*)""\s*title=""(?<" + TITLE + @">[^""]*)""[^>]*>(?<" + PUBLISH_DATE + @">[^<]*)</a>\s*" +
                @"</div>\s*" +
                @"<div[^>]*>\s*" +
                @"<h[\d]*>\s*" +
                @"<a[^>]*><em>[^<]*</em>[^<]*</a>\s*" +
                @"</h[\d]*>\s*" +
                @"<h[\d]*>\s*" +
                @"<a[^>]*>(?<" + DESCRIPTION + @">[^<]*)</a>\s*" +
                @"</h[\d]*>\s*" +
                @"<p[^>]*>\s*</p>\s*" +
                @"</div>\s*" +
                @"</div>");

            return results.ToArray();
        }

        protected override string[] getPlaylistSearchRegexPattern()
        {
            throw new PlaylistNotSupportException();
        }

        /// <summary>
        /// The offset goes into the s parameter and the term is escaped with Uri.EscapeDataString,
        /// so "a b" at offset 20 yields "q=a%20b&amp;...&amp;s=20".
        /// </summary>
        protected override QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly)
        {
            QueryString qs = new QueryString();
            qs.Address = String.Format("{0}/suche/", ParserInformation.BaseAddress);
            qs.Data = String.Format("q={0}&a=search&sdd=&sdm=&sdy=&edd=&edm=&edy=&qwg=&qw=&qa=&at=v&s={1}", Uri.EscapeDataString(searchTerm), pageNumberOrOffset.ToString());
            
            return qs;
        }

        protected override QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results)
        {
            throw new PlaylistNotSupportException();
        }
        #endregion

        #region Implementing Methods
        /// <summary>
        /// Every regex runs independently on the same page text; a pattern that does not match just
        /// leaves its field unset. A caught exception sets UnknownError; otherwise an unchanged
        /// result of Count becomes ContentFound.
        /// </summary>
        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult)
        {
            // Reads the modus value written directly before the video field of the player
            // settings.
            String modusPattern = @"modus:\s*""(?<Modus>[^""]*)"",\s*video:";

            VideoItemResult2 results = new VideoItemResult2() { SearchResultItem = searchResult, ParserName = ParserInformation.ParserName };
            try
            {
                // Thrown here, this is caught below, so the result carries the exception,
                // VideoItem stays null and the extraction result is UnknownError.
                if (!ParserInformation.Active && !IsCheckMode)
                {
                    throw new PortalDeactivatedException();
                }

                // VideoItem is attached before the request, so a later failure returns a partially
                // filled item together with the exception.
                VideoItem2 videoItem = new VideoItem2() { VideoPageUrl = searchResult.VideoPageURL, Protocols = ParserInformation.Protocols };
                results.VideoItem = videoItem;

                string playerContent = MakeRequestAndGetResponseText(searchResult.VideoPageURL, null, "Get", "text/html", ParserInformation.Encoding);

                Match titleMatch = Regex.Match(playerContent, titlePattern);
                if (titleMatch.Success)
                {
                    videoItem.Title = prepareString(titleMatch.Groups["Title"].Value);
                }

                Match thumbnailUrlMatch = Regex.Match(playerContent, thumbnailUrlPattern);
                if (thumbnailUrlMatch.Success)
                {
                    videoItem.ThumbnailUrl = thumbnailUrlMatch.Groups["ThumbnailUrl"].Value;
                }

                Match descriptionMatch = Regex.Match(playerContent, descriptionPattern);
                if (descriptionMatch.Success)
                {
                    videoItem.Description = prepareString(descriptionMatch.Groups["Description"].Value);
                }

                Match publisherMatch = Regex.Match(playerContent, publisherPattern);
                if (publisherMatch.Success)
                {
                    videoItem.Publisher = prepareString(publisherMatch.Groups["Publisher"].Value);
                }

                // Kept outside the match so it can be given to the stream entry only when the
                // video settings are also found.
                string duration = null;
                Match publishDateAndDurationMatch = Regex.Match(playerContent, publishDateAndDurationPattern);
                if (publishDateAndDurationMatch.Success)
                {
                    videoItem.PublishDate = publishDateAndDurationMatch.Groups["PublishDate"].Value;
                    duration = publishDateAndDurationMatch.Groups["Duration"].Value;
                }

                Match videoDataMatch = Regex.Match(playerContent, videoDataPattern);
                if (videoDataMatch.Success)
                {
                    // The template keeps a {0}; for modes other than "live" and "eventfeed" the
                    // first Format inserts "/ntv{0}", so VideoPath "/a.flv" ends in
                    // ".../ntv/ntv/a.flv" for vod but ".../ntv/a.flv" for live.
                    string rtmpServerPath = @"rtmp://fms.n-tv.de/ntv{0}";
                    VideoInfo2 videoInfo = new VideoInfo2();
                    videoInfo.Duration = duration;
                    // Defaults to "vod" when the page has no modus field, which selects the
                    // doubled path.
                    string modus = "vod";
                    Match modusMatch = Regex.Match(playerContent, modusPattern);
                    if (modusMatch.Success)
                    {
                        modus = modusMatch.Groups["Modus"].Value;
                    }
                    if (modus != "live" && modus != "eventfeed")
                    {
                        rtmpServerPath = String.Format(rtmpServerPath, "/ntv{0}");
                    }

                    videoInfo.Url = String.Format(
                    rtmpServerPath,
                    videoDataMatch.Groups["VideoPath"].Value);
                    // Path.GetExtension takes the text from the last dot, e.g. ".flv", or an empty
                    // string when there is none.
                    videoInfo.Extension = Path.GetExtension(videoInfo.Url);

                    // int.Parse throws FormatException on a non-numeric width or height; the catch
                    // turns that into UnknownError while the metadata already read stays on the
                    // item.
                    videoInfo.Resolution = new Resolution2
                        (int.Parse(videoDataMatch.Groups["Width"].Value),
                        int.Parse(videoDataMatch.Groups["Height"].Value));

                    videoItem.Videos.Add(videoInfo);
                }
            }
            catch (Exception ex)
            {
                results.Exception = ex;
                results.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }

            if (results.VideoItem == null)
            {
                results.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }
            else if (results.ExtractionResult == VideoItemExtractionResult2.Count)
            {
                results.ExtractionResult = VideoItemExtractionResult2.ContentFound;
            }
            return results;
        }

        /// <summary>
        /// Raises the started event once, then either success, stopped or error at the end; the
        /// checks that throw before the started event still end in OnVideoSearchError via the
        /// catch.
        /// </summary>
        public override VideoSearchResult2 getVideoSearchResult(string searchTerm, int wantedResultCount, bool SearchHDOnly)
        {
            VideoSearchResult2 results = new VideoSearchResult2();
            results.SearchTerm = searchTerm;
            results.SearchHQOnly = SearchHDOnly;

            DateTime startTime = DateTime.Now;

            try
            {
                if (!ParserInformation.Active && !IsCheckMode)
                {
                    throw new PortalDeactivatedException();
                }

                if (!ParserInformation.CanSearch && !IsCheckMode)
                {
                    throw new PortalNotSearchableException();
                }

                if (wantedResultCount <= 0)
                {
                    throw new Exception("The amount of results must be greater than 0.");
                }

                // This is an item offset, not a page number: it grows by the number of matches on
                // each page, so a page with 10 matches makes the next request use s=10.
                int nextPageNumberOrOffset = 0;
                string html;
                int wantedResultsForNextPagination = wantedResultCount;

                // Regex
                String[] searchPattern = getVideoSearchRegexPattern();

                OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2());    

                do
                {
                    int pageResultCount = 0;
                    int currentMatchCount;

                    currentMatchCount = 0;
                    pageResultCount = 0;

                    // The full wanted count is passed on every request, not the remaining count.
                    QueryString query = getVideoSearchQueryString(searchTerm, nextPageNumberOrOffset, wantedResultCount, SearchHDOnly);
                    html = MakeRequestAndGetResponseText(query, "Get", "text/html", ParserInformation.Encoding);

                    // currentMatchCount is overwritten per pattern, so the empty-page test after
                    // this loop sees only the last pattern's count.
                    foreach (String regex in searchPattern)
                    {
                        MatchCollection mc = Regex.Matches(html, regex);
                        currentMatchCount = mc.Count;

                        if (currentMatchCount > 0)
                        {
                            for (int currentMatch = 0; currentMatch < mc.Count; currentMatch++)
                            {
                                // Refreshed on each item so the early returns below carry the
                                // elapsed time.
                                results.Duration = (DateTime.Now - startTime);
                                // Checked before adding, so the stop comes with the next match:
                                // wanting 5 from a 10-match page returns on the sixth. A page
                                // giving exactly 5 instead drops the remaining count to 0 and
                                // leaves the loop normally.
                                if (results.Videos.Count == wantedResultCount)
                                {
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(results));
                                    return results;
                                }

                                ParserVideoSearchProgressEventArgs2 progressEvArgs = new ParserVideoSearchProgressEventArgs2(results.Videos.Count);
                                OnVideoSearchProgress(progressEvArgs);
                                // Either the shared flag or the event args can cancel; the flag is
                                // reset so a later search is not cancelled at once, and the
                                // stopped event replaces the success event.
                                if (CancelVideoSearch || progressEvArgs.Cancel)
                                {
                                    CancelVideoSearch = false;
                                    OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(results));
                                    return results;
                                }

                                VideoSearchResultItem2 vsrt = new VideoSearchResultItem2();
                                vsrt.ParserName = base.ParserInformation.ParserName;
                                vsrt.Title = prepareString(mc[currentMatch].Groups["Title"].Value);
                                vsrt.VideoPageURL = mc[currentMatch].Groups["VideoPageUrl"].Value;
                                vsrt.Description = prepareString(mc[currentMatch].Groups["Description"].Value);

                                // Depends on the equality of VideoSearchResultItem2; an item
                                // already collected ends the whole search as successful, which
                                // stops paging when a page repeats earlier results.
                                if (results.Videos.Contains(vsrt))
                                {
                                    results.Duration = (DateTime.Now - startTime);
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(results));
                                    return results;
                                }

                                // A subscriber can veto the item; vetoed items are not counted in
                                // pageResultCount, so more pages are fetched to make up for them.
                                BeforeParserVideoSearchItemAddedEventArgs2 beforeParserVideoSearchItemAdded = new BeforeParserVideoSearchItemAddedEventArgs2(vsrt, results.Videos.Count);
                                OnBeforeVideoSearchItemAdded(beforeParserVideoSearchItemAdded);
                                if (!beforeParserVideoSearchItemAdded.Cancel)
                                {
                                    results.Videos.Add(vsrt);
                                    OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(vsrt));
                                    pageResultCount++;
                                }
                                // Remove parsed result so we wont find it again"
                                html.Replace(mc[currentMatch].Value, string.Empty);
                            }
                            // Remaining count drops only by added items while the offset advances
                            // by all matches, vetoed ones included; a page with no matches sets
                            // the remaining count to 0 and ends the loop.
                            wantedResultsForNextPagination -= pageResultCount;
                            nextPageNumberOrOffset += currentMatchCount;
                        }
                    }

                    // Last else
                    if (currentMatchCount == 0)
                        wantedResultsForNextPagination = 0;

                } while (wantedResultsForNextPagination > 0);


            }
            catch (Exception ex)
            {
                // Any failure, including a failed request, ends paging; the items collected so far
                // stay in the result.
                results.Exception = ex;
            }

            results.Duration = (DateTime.Now - startTime);
            if (results.Exception == null)
            {
                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(results));
            }
            else
            {
                OnVideoSearchError(new ParserVideoSearchErrorEventArgs2(results.Exception));
            }

            return results;
        }

        public override PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount)
        {
            // Checked first, so a deactivated portal reports PortalDeactivatedException rather
            // than the playlist exception.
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
        /// True only when the URL parses, its host appears in Addresses exactly as listed, and
        /// "/videos/" occurs anywhere in it; an unparsable or null string raises an exception that
        /// the catch turns into false.
        /// </summary>
        public override bool IsVideoQueryString(string queryString)
        {
            try
            {
                System.Uri uri = new System.Uri(queryString);
                return ParserInformation.Addresses.Contains(uri.Host) &&
                        Regex.IsMatch(queryString, @"/videos/");
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }

}
