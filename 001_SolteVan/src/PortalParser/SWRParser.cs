/*
 * Implements a video-portal parser that searches by posting the term to the portal's search page
 * and reading result rows out of the returned HTML with one regular expression.
 * getVideoSearchResult builds the query through getVideoSearchQueryString, applies the patterns
 * from getVideoSearchRegexPattern, and raises start, progress, item-added, stopped, success or
 * error events as it goes. getVideoItem loads a single video page and fills a VideoItem2 from
 * separate patterns for title, description, duration, channel, publish date and video URL. Both
 * paths read portal settings from the shared ParserInformation and refuse to run on a deactivated
 * portal unless IsCheckMode is set. Playlists are not supported.
 */
namespace SolteVan.PortalParser {
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.IO;
    using System.Text.RegularExpressions;

    using SolteVan.Representations;
    using SolteVan.VideoSites2;

    /// <summary>
    /// Parser for one portal; every method reads its base address, encoding, protocols and activity
    /// flags from ParserInformation supplied by the base class.
    /// </summary>
    [Parser(Name = "SWR")]
    class SWRParser : VideoSiteParserBase2 {

        /// <summary>
        /// Captures the href of the anchor with class a_entry_media; getVideoItem uses it as the
        /// downloadable video URL.
        /// </summary>
        const string videoItemVideoUrlPattern = @"<a\s*href=""(?<VideoUrl>[^""]*)""\s*class=""a_entry_media"">";

        /// <summary>
        /// Matches a heading of any level holding an image and then a span with class entry_title,
        /// and captures the span's text as the title.
        /// </summary>
        const string videoItemTitlePattern = @"<h[\d]*>\s*<img[^>]*>\s*<span\s*class=""entry_title"">(?<Title>[^<]*)</span>\s*</h[\d]*>";

        const string videoItemDescriptionPattern = @"<p\s*class=""entry_descl"">(?<Description>[^<]*)</p>";

        const string videoItemDurationPattern = @"<span\s*class=""entry_durat"">(?<Duration>[^<]*)</span>";

        const string videoItemChannelPattern = @"<p\s*class=""channel_title"">(?<Channel>[^<]*)</p>";

        /// <summary>
        /// Captures date and time from two adjacent spans separated by a pipe; getVideoItem joins
        /// them with a space.
        /// </summary>
        const string videoItemPubDatePattern = @"<span\s*class=""entry_pdatehd"">\s*(?<PubDate>[^<]*)</span>\s*\|\s*<span\s*class=""entry_pdateht"">(?<PubTime>[^<]*)</span>";

        #region ctor

        public SWRParser() { }

        /// <summary>
        /// Passes the parser settings to the base class, which exposes them as ParserInformation.
        /// </summary>
        public SWRParser(ParserInformation2 ParserInfo)
            : base(ParserInfo) {
            ;
                }

        #endregion ctor

        #region video
        
        /// <summary>
        /// These local names are the regex group names; getVideoSearchResult reads the groups back
        /// by the same strings, so renaming one here without changing the reader leaves that field
        /// empty.
        /// </summary>
        protected override string[] getVideoSearchRegexPattern() {
            string ID = "ID";
            string Date = "AddDate";
            string Time = "AddTime";
            string Duration = "Duration";
            string VideoPageUrl = "VideoPageUrl";
            string Thumbnail = "ThumbnailUrl";
            string Title = "Title";
            string Description = "Description";

            var tmp = new List<string>();

            // Matches one result table row of class mStData and captures the date and time before
            // the first pipe, the duration after the second pipe, the page link, thumbnail, title
            // and description; whitespace between tags is optional throughout, but attribute order
            // is fixed, so a reordered attribute makes the whole row fail to match.
            tmp.Add(@"<tr\s*class=""mStData"">\s*<td\s*class=""[^""]*"">\s*<ul>\s*<li>\s*<a\s*class=""plLink""\s*href=""[^""]*""\s*title=""[^""]*"">\s*<img\s*src=""[^""]*""\s*alt=""[^""]*""\s*/>\s*</a>\s*</li>\s*<li>\s*<a\s*href=""[^""]*""\s*title=""[^""]*""\s*class=""[^""]*""\s*entry_etype=""Video""\s*entry_idkey=""(?<" + ID + @">[^""]*)""\s*entry_title='[^']*'>\s*<img\s*src=""[^""]*""\s*alt=""[^""]*""\s*/>\s*</a>\s*</li>\s*</ul>\s*</td>\s*<td\s*class=""[^""]*"">\s*(<!-- -->)?\s*</td>\s*<td\s*class=""[^""]*"">\s*<span\s*class=""[^""]*"">[^<]*(<br\s*/>)?\s*</span>\s*<span\s*class=""mClipInfos"">\s*(?<" + Date + @">[^\s]*)\s*\|\s*(?<" + Time + @">[^\s]*)[^\|]*\|\s*(?<" + Duration + @">[^<]*)</span>\s*</td>\s*<td\s*class=""[^""]*"">(<!-- -->)?\s*</td>\s*<td\s*class=""[^""]*"">\s*<a\s*class=""plLink""\s*href=""(?<" + VideoPageUrl + @">[^""]*)"">\s*<img\s*src=""(?<" + Thumbnail + @">[^""]*)""\s*alt=""[^""]*""\s*title=""[^""]*""\s*/>\s*<span\s*class=""mTitle"">(?<" + Title + @">[^<]*)</span>\s*<br\s*/>\s*<span\s*class=""mDesc"">\s*(?<" + Description + @">[^<]*)</span>\s*</a>\s*</td>\s*</tr>");

            return tmp.ToArray();
        }

        /// <summary>
        /// Only searchTerm is used; page number, result count and the HD flag do not change the
        /// request.
        /// </summary>
        protected override QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly) {
            var tmp = new QueryString();
            // The request goes to suche.htm under the portal's base address, with fixed
            // image-button coordinates in the data.
            tmp.Address = string.Format("{0}/suche.htm", ParserInformation.BaseAddress);
            // The search term is inserted URL encoded, so spaces or ampersands stay part of it.
            tmp.Data = string.Format("Suchen.x=0&Suchen.y=0&econt={0}", Uri.EscapeDataString(searchTerm));
            return tmp;
        }

        /// <summary>
        /// Each field pattern is matched once against the whole page and only its first match is
        /// used; a field whose pattern fails stays unset without failing the call.
        /// </summary>
        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult) {
            var ret = new VideoItemResult2();
            ret.SearchResultItem = searchResult;
            ret.ParserName = ParserInformation.ParserName;
            try {
                // Thrown before VideoItem is assigned, so the check after the catch turns it into
                // UnknownError.
                if (!ParserInformation.Active && !IsCheckMode)
                    // Portal is deactivated and we are not in check mode
                    throw new PortalDeactivatedException();
                var item = new VideoItem2();
                item.VideoPageUrl = searchResult.VideoPageURL;
                item.Protocols = ParserInformation.Protocols;
                item.ThumbnailUrl = searchResult.ThumbnailUrl;

                ret.VideoItem = item;

                var resp = this.MakeRequestAndGetResponseText(searchResult.VideoPageURL, null, "Get", "text/html", ParserInformation.Encoding);
                // Retrieve title:
                var title = Regex.Match(resp, videoItemTitlePattern);
                if (title.Success) item.Title = title.Groups["Title"].Value;
                // Retrieve description:
                var description = Regex.Match(resp, videoItemDescriptionPattern);
                // Only the description is passed through prepareString; the title and channel are
                // stored as matched.
                if (description.Success) item.Description = this.prepareString(description.Groups["Description"].Value);
                // Retrieve duration:
                string duration = string.Empty;
                var d = Regex.Match(resp, videoItemDurationPattern);
                if (d.Success) duration = d.Groups["Duration"].Value;
                // Retrieve channle:
                var channel = Regex.Match(resp, videoItemChannelPattern);
                if (channel.Success) item.Publisher = channel.Groups["Channel"].Value;
                // Retrieve date and time:
                var pubDate = Regex.Match(resp, videoItemPubDatePattern);
                // For a PubDate group A and PubTime group B the stored value is "A B".
                if (pubDate.Success) item.PublishDate = string.Format("{0} {1}", pubDate.Groups["PubDate"].Value, pubDate.Groups["PubTime"].Value);
                // Retrieve video:
                var video = Regex.Match(resp, videoItemVideoUrlPattern);
                if (video.Success) {
                        var vi = new VideoInfo2();
                        vi.Duration = duration;
                        vi.Url = video.Groups["VideoUrl"].Value;
                        // The extension is taken from the URL path, for example ".mp4" from a name
                        // ending in that, and ".mp4" is then stored as ".flv".
                        vi.Extension = Path.GetExtension(vi.Url);
                        if (vi.Extension == ".mp4") vi.Extension = ".flv";
                        item.Videos.Add(vi);
                } else
                    ret.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                // An empty video list sets UnknownError, which overrides the ParsingError set just
                // above.
                if (item.Videos.Count == 0) {
                    // Could not find a suitable video
                    ret.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                }

            } catch (Exception ex) {
                ret.Exception = ex;
                ret.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }
            // A result still holding Count, which no branch above assigns, is reported as
            // ContentFound.
            if (ret.VideoItem == null)
                ret.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            else if (ret.ExtractionResult == VideoItemExtractionResult2.Count)
                ret.ExtractionResult = VideoItemExtractionResult2.ContentFound;
            return ret;
        }

        /// <summary>
        /// Returns a result in every case; exceptions, including a non-positive wantedResultCount,
        /// are stored in ret.Exception and reported through the error event instead of being
        /// thrown.
        /// </summary>
        public override VideoSearchResult2 getVideoSearchResult(string searchTerm, int wantedResultCount, bool SearchHDOnly) {
            var ret = new VideoSearchResult2();
            ret.SearchTerm = searchTerm;
            ret.SearchHQOnly = SearchHDOnly;

            // Search duration
            DateTime st = DateTime.Now;

            try {
                if (!ParserInformation.Active && !IsCheckMode)
                    // Portal is not enabled and we are not in check mode
                    throw new PortalDeactivatedException();
                if (!ParserInformation.CanSearch && !IsCheckMode)
                    // Portal is not searchable and we are not in check mode
                    throw new PortalNotSearchableException();
                if (wantedResultCount <= 0)
                    throw new Exception("The amount of results must be greater than 0.");


                // resultCount counts down the results still wanted; when it reaches zero or below
                // the loop stops.
                int pageCount = 1;
                int resultCount = wantedResultCount;
                string[] regexs = this.getVideoSearchRegexPattern();
                string sb;

                int curResultCount = 0;
                int matchCount;

                // Send OnSearchStarted Event
                this.OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2(ParserInformation));

                do {
                    matchCount = 0;
                    int videosBefore = ret.Videos.Count;
                    // The query ignores the page number and result count, so every iteration sends
                    // the same request; the loop only ends through the count, a duplicate, an
                    // empty page or a page that adds no item.
                    QueryString qry = this.getVideoSearchQueryString(searchTerm, pageCount, wantedResultCount, SearchHDOnly);
                    sb = this.MakeRequestAndGetResponseText(qry, "Get", "text/html", ParserInformation.Encoding);

                    foreach (string regex in regexs) {
                        var matches = Regex.Matches(sb, regex);
                        // With several patterns only the last pattern's count survives into the
                        // empty-page check after the loop.
                        matchCount = matches.Count;
                        
                        if (matchCount == 0) continue;
                        // We found at least 1 video item in the source-code

                        for (int i = 0; i < matches.Count; i++) {
                            // Buld Ergebnis
                            ret.Duration = DateTime.Now - st;

                            // The limit is checked before a match is turned into an item, so with
                            // wantedResultCount 3 the fourth match triggers the return; a page
                            // with exactly three matches ends the inner loop instead and leaves
                            // the stop to the outer checks.
                            if (ret.Videos.Count == wantedResultCount) {
                                //check if we have enough results
                                // We already have what we want
                                this.OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(ret));
                                return ret;
                            }
                            #region Cancel?

                            //Fire Progress Changed Event
                            var eProgress = new ParserVideoSearchProgressEventArgs2(ret.Videos.Count);
                            this.OnVideoSearchProgress(eProgress);
                            // The flag is cleared before returning so the next search does not
                            // start already cancelled.
                            if (CancelVideoSearch || eProgress.Cancel) {
                                //Check if BackGroundWorker should be stopped
                                CancelVideoSearch = false;
                                this.OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(ret));
                                return ret;
                            }

                            #endregion Cancel?

                            var item = new VideoSearchResultItem2();
                            item.ParserName = ParserInformation.ParserName;

                            item.Duration = matches[i].Groups["Duration"].Value;
                            // The thumbnail path is appended directly to the base address while
                            // the page link gets a slash between them, so a base address B and
                            // groups "img.jpg" and "show.htm" give "Bimg.jpg" and "B/show.htm".
                            item.ThumbnailUrl = string.Format("{0}{1}", this.ParserInformation.BaseAddress, matches[i].Groups["ThumbnailUrl"].Value);
                            item.Title = this.prepareString(matches[i].Groups["Title"].Value);
                            item.VideoPageURL = string.Format("{0}/{1}", this.ParserInformation.BaseAddress, matches[i].Groups["VideoPageUrl"].Value);
                            item.Description = this.prepareString(matches[i].Groups["Description"].Value);

                            // Uses whatever equality VideoSearchResultItem2 defines; since every
                            // iteration repeats the same request, a repeated page normally stops
                            // here on its first row.
                            if (ret.Videos.Contains(item)) {
                                // avoid duplicates
                                ret.Duration = DateTime.Now - st;
                                this.OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(ret));
                                return ret;
                            }

                            //Fire Before Video Added Event
                            var eBefore = new BeforeParserVideoSearchItemAddedEventArgs2(item, ret.Videos.Count);
                            this.OnBeforeVideoSearchItemAdded(eBefore);
                            // A handler can veto the item; vetoed items are not counted, and if
                            // all items on a page are vetoed the check after the loop ends the
                            // search.
                            if (!eBefore.Cancel) {
                                // Add Videoitem to List
                                ret.Videos.Add(item);
                                //Fire Video Added Event
                                this.OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(item));
                                curResultCount++;
                            }

                            sb.Replace(matches[i].Value, string.Empty);
                        }

                        // Count the remaining results
                        resultCount -= curResultCount;


                        // Set variabes for the next page
                        curResultCount = 0;
                        pageCount++;
                    }
                        
                    // Ends the search when nothing matched or the page added nothing, so an
                    // unchanged or vetoed page cannot loop forever.
                    if (matchCount == 0 || ret.Videos.Count == videosBefore) {
                        // there was no info. prevent OoM's
                        resultCount = 0;
                    }

                } while (resultCount > 0);
            }
            catch (Exception ex) {
                ret.Exception = ex;
            }

            // Reached only when no early return happened; the early returns raise their own
            // success or stopped event and skip this one.
            ret.Duration = DateTime.Now - st;
            if (ret.Exception == null) {
                // Successfull ended
                this.OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(ret));
            }
            else {
                // Error
                this.OnVideoSearchError(new ParserVideoSearchErrorEventArgs2(ret.Exception));
            }

            return ret;
        }

        #endregion video

        #region playlist

        /// <summary>
        /// No playlist patterns exist, so an empty array is returned.
        /// </summary>
        protected override string[] getPlaylistSearchRegexPattern() {
            var tmp = new List<string>();
            return tmp.ToArray();
        }

        /// <summary>
        /// The activity check comes first, so a deactivated portal reports
        /// PortalDeactivatedException rather than PlaylistNotSupportException.
        /// </summary>
        public override PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount) {
            if (!ParserInformation.Active && !IsCheckMode)
                // Portal is deactivated and we are not in check mode
                throw new PortalDeactivatedException();
            throw new PlaylistNotSupportException();
        }

        public override PlaylistResult2 getPlaylist(string playlistUrl) {
            throw new PlaylistNotSupportException();
        }

        protected override QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results) {
            throw new PlaylistNotSupportException();
        }

        #endregion playlist

        #region querystring

        public override bool IsPlaylistQueryString(string url) {
            return false;
        }

        /// <summary>
        /// A relative or malformed string makes the Uri constructor throw, which yields false;
        /// otherwise the host must be one of the portal's addresses and the text must contain
        /// "?show=".
        /// </summary>
        public override bool IsVideoQueryString(string queryString) {
            try {
                Uri url = new Uri(queryString);
                return ParserInformation.Addresses.Contains(url.Host) &&
                    Regex.IsMatch(queryString, @"\?show=");
            }
            catch (Exception) {
                return false;
            }
        }

        #endregion querystring

    }
}
