/*
 * Extracts video details and search results from one video portal by fetching its HTML and RSS
 * pages and pulling fields out with regular expressions and XPath. Search builds a page URL from
 * the term and page number, fetches it, and runs every search pattern over the response. Each
 * match becomes a result item, and events report progress, additions, cancellation, completion and
 * errors along the way. For a single video, the page's video_src link supplies two ids, which are
 * used to request an RSS feed. That feed fills the item's metadata and its one playable video
 * entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

using SolteVan.VideoSites2;
using SolteVan.Representations;

namespace SolteVan.PortalParser {
    /// <summary>
    /// Registered under the parser name given in the attribute; the base class supplies request
    /// helpers, search events, ParserInformation and IsCheckMode.
    /// </summary>
    [Parser(Name = "MySpace")]
    class MySpaceParser : VideoSiteParserBase2 {

        /// <summary>
        /// Captures the m= value as VideoID and the mr= value as VideoID2 from the video_src link,
        /// e.g. href "...?m=123,mr=456,t=1" gives "123" and "456"; the trailing [^"]* absorbs
        /// ",t=1".
        /// </summary>
        private const string videoIdPattern = @"<link rel=""video_src"" href="".*m=(?<VideoID>[^,]*),mr=(?<VideoID2>[^,]*)[^""]*"" />";

        public MySpaceParser() {
        }

        public MySpaceParser(ParserInformation2 ParserInfo)
            : base(ParserInfo) {
        }

        /// <summary>
        /// Turns a search hit into a full VideoItemResult2. Every failure path is recorded in
        /// ExtractionResult instead of thrown, because the catch below stores any exception on the
        /// result.
        /// </summary>
        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult) {
            VideoItemResult2 videoItemResult = new VideoItemResult2();
            videoItemResult.SearchResultItem = searchResult;
            videoItemResult.ParserName = ParserInformation.ParserName;

            try {
                // An inactive parser refuses work unless running in check mode; the exception
                // lands in the catch and yields UnknownError.
                if (!ParserInformation.Active && !IsCheckMode) {
                    throw new PortalDeactivatedException();
                }

                VideoItem2 item = new VideoItem2();
                item.VideoPageUrl = searchResult.VideoPageURL;
                item.Protocols = ParserInformation.Protocols;

                // The item is attached before any request, so later parsing failures leave a
                // non-null VideoItem and keep their ParsingError status through the final mapping
                // below.
                videoItemResult.VideoItem = item;
                string responseText = base.MakeRequestAndGetResponseText(searchResult.VideoPageURL, null, "Get", "text/html", ParserInformation.Encoding);

                // An empty page means no data at all, reported as UnknownError further down.
                if (!String.IsNullOrEmpty(responseText)) {
                    Match match = Regex.Match(responseText, videoIdPattern);
                    if (match.Success) {
                        // The ids go into the query swapped relative to their group order:
                        // VideoID2 fills the videoId inside the encoded el parameter, VideoID
                        // fills videoID.
                        string query = String.Format("http://mediaservices.myspace.com/services/rss.ashx?type=video&cb=926391&el=http%3A%2F%2Fwww%2Emyspace%2Ecom%2Fmodules%2Fvideos%2Fpages%2Fvideodetail%2Easpx%3FvideoId%3D{1}&videoID={0}", match.Groups["VideoID"].Value, match.Groups["VideoID2"].Value);
                        responseText = base.MakeRequestAndGetResponseText(query, null, "Get", "text/html", ParserInformation.Encoding);

                        XmlDocument document = new XmlDocument();
                        // Malformed feed XML throws here and is reported as UnknownError with the
                        // exception kept.
                        document.LoadXml(responseText);

                        // Prefixes media and myspace must be registered because the feed's item
                        // fields live in those namespaces and XPath cannot match them unprefixed.
                        XmlNamespaceManager namespaceManager = new XmlNamespaceManager(document.NameTable);
                        namespaceManager.AddNamespace("media", "http://search.yahoo.com/mrss/");
                        namespaceManager.AddNamespace("myspace", "http://myspace.com/");

                        XmlNode nodeStatus = document.DocumentElement.SelectSingleNode("./channel/item/statusMsg", namespaceManager);
                        // A statusMsg element marks a removed video; the method returns
                        // immediately, so the status mapping at the end never sees this result.
                        if (nodeStatus != null) {
                            videoItemResult.ExtractionResult = VideoItemExtractionResult2.VideoRemoved;
                            videoItemResult.VideoItem = null;
                            return videoItemResult;
                        }

                        XmlNode nodeChannel = document.DocumentElement.SelectSingleNode("./channel", namespaceManager);
                        if (nodeChannel != null) {
                            XmlNode nodeItem = nodeChannel.SelectSingleNode("./item", namespaceManager);
                            if (nodeItem != null) {
                                XmlNode nodeDate = nodeItem.SelectSingleNode("./pubDate", namespaceManager);
                                if (nodeDate != null) {
                                    item.PublishDate = nodeDate.InnerText;
                                }

                                XmlNode nodePublisher = nodeItem.SelectSingleNode("./myspace:artistName", namespaceManager);
                                if (nodePublisher != null) {
                                    item.Publisher = prepareString(nodePublisher.InnerText);
                                }

                                XmlNode nodeViews = nodeItem.SelectSingleNode("./myspace:videoplays", namespaceManager);
                                if (nodeViews != null) {
                                    item.Views = nodeViews.InnerText;
                                }

                                XmlNode nodeRating = nodeItem.SelectSingleNode("./myspace:videoratings", namespaceManager);
                                if (nodeRating != null) {
                                    item.Rating = nodeRating.InnerText;
                                }

                                // Missing media:content is treated as a parse failure, because the
                                // playable URL and duration come only from this element.
                                XmlNode nodeContent = nodeItem.SelectSingleNode("./media:content", namespaceManager);
                                if (nodeContent != null) {
                                    XmlNode nodeDescription = nodeContent.SelectSingleNode("./media:description", namespaceManager);
                                    if (nodeDescription != null) {
                                        item.Description = prepareString(nodeDescription.InnerText);
                                    }

                                    XmlNode nodeThumbnail = nodeContent.SelectSingleNode("./media:thumbnail", namespaceManager);
                                    if (nodeThumbnail != null) {
                                        // A thumbnail node without a url attribute makes the
                                        // indexer return null, so .Value throws and the whole
                                        // result becomes UnknownError.
                                        item.ThumbnailUrl = nodeThumbnail.Attributes["url"].Value;
                                    }

                                    XmlNode nodeTitle = nodeContent.SelectSingleNode("./media:title", namespaceManager);
                                    if (nodeTitle != null) {
                                        item.Title = prepareString(nodeTitle.InnerText);
                                    }

                                    VideoInfo2 videoInfo = new VideoInfo2();
                                    // Both duration and url attributes are required; either one
                                    // missing throws and ends as UnknownError.
                                    videoInfo.Duration = nodeContent.Attributes["duration"].InnerText;
                                    videoInfo.Url = nodeContent.Attributes["url"].InnerText;
                                    int queryIndex = videoInfo.Url.IndexOf("?");
                                    string url = queryIndex >= 0 ? videoInfo.Url.Remove(queryIndex) : videoInfo.Url;
                                    videoInfo.Extension = Path.GetExtension(url);

                                    item.Videos.Add(videoInfo);
                                } else {
                                    videoItemResult.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                                }
                            } else {
                                videoItemResult.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                            }
                        } else {
                            videoItemResult.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                        }
                    } else {
                        // No video_src link on the page is reported as protected content.
                        videoItemResult.ExtractionResult = VideoItemExtractionResult2.ProtectedContent;
                    }
                } else {
                    videoItemResult.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                }
            } catch (Exception e) {
                videoItemResult.Exception = e;
                videoItemResult.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }

            // Count is the value this mapping treats as not yet decided. Not decided with no item
            // becomes UnknownError, and any other status except UnknownError with no item becomes
            // ProtectedContent. Not decided with an item means every step succeeded, so it becomes
            // ContentFound.
            if (videoItemResult.VideoItem == null && videoItemResult.ExtractionResult == VideoItemExtractionResult2.Count) {
                videoItemResult.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            } else if (videoItemResult.VideoItem == null && videoItemResult.ExtractionResult != VideoItemExtractionResult2.Count && videoItemResult.ExtractionResult != VideoItemExtractionResult2.UnknownError) {
                videoItemResult.ExtractionResult = VideoItemExtractionResult2.ProtectedContent;
            } else if (videoItemResult.ExtractionResult == VideoItemExtractionResult2.Count) {
                videoItemResult.ExtractionResult = VideoItemExtractionResult2.ContentFound;
            }

            return videoItemResult;
        }

        /// <summary>
        /// Pages through search results until wantedResultCount items are collected, the page
        /// yields no matches, a repeat item appears, or a listener cancels. Each exit raises
        /// exactly one ending event.
        /// </summary>
        public override VideoSearchResult2 getVideoSearchResult(string searchTerm, int wantedResultCount, bool SearchHDOnly) {
            VideoSearchResult2 videoSearchResult = new VideoSearchResult2();
            videoSearchResult.SearchTerm = searchTerm;
            videoSearchResult.SearchHQOnly = SearchHDOnly;

            DateTime start = DateTime.Now;

            try {
                if (!ParserInformation.Active && !IsCheckMode) {
                    throw new PortalDeactivatedException();
                }

                if (!ParserInformation.CanSearch && !IsCheckMode) {
                    throw new PortalNotSearchableException();
                }

                // Zero or negative counts are rejected; the message is stored on the result and
                // raised through the error event, not thrown to the caller.
                if (wantedResultCount <= 0) {
                    throw new Exception("The amount of results must be greater than 0.");
                }

                int currentPage = 1;

                int remainingResultCount = wantedResultCount;
                string responseText;

                string[] pattern = getVideoSearchRegexPattern();
                int newItems = 0;

                // Each pass of the do-loop fetches one page, and the page number advances once per
                // pattern pass.
                OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2());
                do {

                    int count = 0;

                    QueryString url = getVideoSearchQueryString(searchTerm, currentPage, wantedResultCount, SearchHDOnly);
                    responseText = MakeRequestAndGetResponseText(url, "Get", "text/html", ParserInformation.Encoding);
                    // Highlight tags, with or without attributes, are stripped first because the
                    // Title and Publisher groups use [^<]* and would stop at a <mark> inside the
                    // text.
                    responseText = Regex.Replace(responseText, @"<(/)?mark[^>]*>", String.Empty);

                    foreach (string exp in pattern) {
                        MatchCollection matches = Regex.Matches(responseText, exp);
                        // count keeps the last pattern's match count, and the page-exhausted check
                        // after the foreach relies on it.
                        count = matches.Count;
                        if (count == 0) {
                            continue;
                        }
                        for (int i = 0; i < matches.Count; i++) {
                            videoSearchResult.Duration = DateTime.Now - start;
                            // The target is checked before building the next item, e.g. wanted 25
                            // with 20 from page one: page two adds 5, then the sixth match finds
                            // Count == 25 and returns.
                            if (videoSearchResult.Videos.Count == wantedResultCount) {
                                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(videoSearchResult));
                                return videoSearchResult;
                            }

                            ParserVideoSearchProgressEventArgs2 progressArgs = new ParserVideoSearchProgressEventArgs2(videoSearchResult.Videos.Count);
                            OnVideoSearchProgress(progressArgs);
                            // Either the shared flag or the listener's Cancel stops the search;
                            // the flag is reset so the next search does not stop at once.
                            if (CancelVideoSearch || progressArgs.Cancel) {
                                CancelVideoSearch = false;
                                OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(videoSearchResult));
                                return videoSearchResult;
                            }

                            VideoSearchResultItem2 item = new VideoSearchResultItem2();

                            item.ParserName = ParserInformation.ParserName;
                            item.Publisher = prepareString(matches[i].Groups["Publisher"].Value.Trim());
                            item.ThumbnailUrl = matches[i].Groups["ThumbnailUrl"].Value.Trim();
                            item.Title = prepareString(matches[i].Groups["Title"].Value.Trim());
                            item.Views = matches[i].Groups["Views"].Value.Trim();
                            // The captured page path is relative and is joined to BaseAddress.
                            item.VideoPageURL = String.Format("{0}{1}", ParserInformation.BaseAddress, matches[i].Groups["VideoPageUrl"].Value.Trim());
                            item.EmbeddedCode = GenerateEmbeddedCodeForPortal(String.Format("http://mediaservices.myspace.com/services/media/embed.aspx/m={0},t=1,mt=video", matches[i].Groups["ID"].Value));

                            // Equality depends on VideoSearchResultItem2; a repeat ends the search
                            // as successful with the items already gathered.
                            if (videoSearchResult.Videos.Contains(item)) {
                                videoSearchResult.Duration = DateTime.Now - start;
                                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(videoSearchResult));
                                return videoSearchResult;
                            }

                            BeforeParserVideoSearchItemAddedEventArgs2 beforeAddedArgs = new BeforeParserVideoSearchItemAddedEventArgs2(item, videoSearchResult.Videos.Count);
                            OnBeforeVideoSearchItemAdded(beforeAddedArgs);

                            // A listener can veto a single item; vetoed items are not counted in
                            // newItems, so they do not reduce remainingResultCount.
                            if (!beforeAddedArgs.Cancel) {
                                videoSearchResult.Videos.Add(item);
                                OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(item));
                                newItems++;
                            }
                            responseText.Replace(matches[i].Value, String.Empty);
                        }
                        // Only accepted items count toward the target, so a page full of vetoed
                        // items leads to another page being requested.
                        remainingResultCount -= newItems;
                        newItems = 0;
                        currentPage++;
                    }
                    // A page whose last pattern found nothing ends the loop, even when fewer than
                    // the wanted items were found.
                    if (count == 0) {
                        remainingResultCount = 0;
                    }
                } while (remainingResultCount > 0);
            } catch (Exception e) {
                videoSearchResult.Exception = e;
            }

            // Only the normal loop exit and the exception path reach here; early returns already
            // raised their own event.
            videoSearchResult.Duration = DateTime.Now - start;

            if (videoSearchResult.Exception == null) {
                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(videoSearchResult));
            } else {
                OnVideoSearchError(new ParserVideoSearchErrorEventArgs2(videoSearchResult.Exception));
            }

            return videoSearchResult;
        }

        /// <summary>
        /// Playlists are not offered by this parser; the deactivation check comes first so an
        /// inactive parser reports that instead.
        /// </summary>
        public override PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount) {
            if (!ParserInformation.Active && !IsCheckMode) {
                throw new PortalDeactivatedException();
            }

            throw new PlaylistNotSupportException();
        }

        public override PlaylistResult2 getPlaylist(string url) {
            if (!ParserInformation.Active && !IsCheckMode) {
                throw new PortalDeactivatedException();
            }

            throw new PlaylistNotSupportException();
        }

        /// <summary>
        /// Returns a single pattern matching one result list entry, capturing ID, page URL and
        /// thumbnail, then title, publisher and views from the inner list. Two optional li blocks
        /// allow entries with and without extra span rows.
        /// </summary>
        protected override string[] getVideoSearchRegexPattern() {
            List<string> searchPatterns = new List<string>();

            string VideoID     = "ID"; // The ID of the video
            string ThumbnailUrl = "ThumbnailUrl"; // The thumbnail of the video
            string Title        = "Title"; // The title of the video
            string VideoPageUrl = "VideoPageUrl"; // The url to the video page
            string Publisher    = "Publisher"; // The name of the publisher
            string Views        = "Views"; // The number of views

            searchPatterns.Add(@"<li\s*class=""[^""]*""\s*data-row=""[^""]*""\s*data-id=""(?<" + VideoID + @">[^""]*)""[^>]*>\s*" +
                                     @"<div[^>]*>\s*<a\s*href=""(?<" + VideoPageUrl + @">[^""]*)""[^>]*>\s*<span[^>]*>[^<]*</span>\s*" +
                                     @"<img\s*src=""(?<" + ThumbnailUrl + @">[^""]*)""[^>]*>\s*" +
                                     @"</a>\s*</div>\s*" +
                                     @"<ul[^>]*>\s*" +
                                     @"<li[^>]*>\s*" +
                                     @"<a[^>]*>(?<" + Title + @">[^<]*)</a>\s*</li>\s*" +
                                     @"<li[^>]*>[^<]*<a[^>]*>(?<" + Publisher + @">[^<]*)</a>\s*</li>\s*" +
                                     @"(<li[^>]*>\s*<span[^>]*>[^<]*</span>\s*<span[^>]*>[^<]*</span>\s*</li>\s*)?" +
                                     @"<li[^>]*>\s*(?<" + Views + @">[^\s]*)[^<]*</li>\s*" +
                                     @"(<li[^>]*>\s*<span[^>]*>[^<]*</span>\s*</li>\s*)?" +
                                     @"</ul>\s*</li>");

            return searchPatterns.ToArray();
        }

        protected override string[] getPlaylistSearchRegexPattern() {
            List<string> searchPatterns = new List<string>();
            return searchPatterns.ToArray();
        }

        /// <summary>
        /// Builds the search URL from BaseAddress plus "/search/videos", e.g. term "cats dogs" on
        /// page 2 gives parameters "q=cats+dogs&amp;sl=tp&amp;slpf=&amp;page=2".
        /// </summary>
        protected override QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly) {
            string baseUrl = String.Format("{0}/search/videos", ParserInformation.BaseAddress);

            string param   = String.Format("q={0}&sl=tp&slpf=&page={1}",
                                    HttpUtility.UrlEncode(searchTerm), // The search term
                                    pageNumberOrOffset); // The page number

            QueryString url = new QueryString(baseUrl, param);
            return url;
        }
        protected override QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results) {
            throw new PlaylistNotSupportException();
        }

        /// <summary>
        /// Runs the base cleanup first, then removes bare &lt;mark&gt; and &lt;/mark&gt; tags; tags
        /// carrying attributes are left by this step.
        /// </summary>
        protected override string prepareString(string Text) {
            string replaced = base.prepareString(Text);
            replaced = RemoveMarkTags(replaced);

            return replaced;
        }

        private string RemoveMarkTags(string Text) {
            Text = Text.Replace("<mark>", "");
            Text = Text.Replace("</mark>", "");
            return Text;
        }

        public override bool IsPlaylistQueryString(string url) {
            return false;
        }

        /// <summary>
        /// A string counts as a video link only if it parses as an absolute URI, its host is in
        /// ParserInformation.Addresses, and it contains "/video/" anywhere. A relative or malformed
        /// string makes the Uri constructor throw, which is caught and answered with false.
        /// </summary>
        public override bool IsVideoQueryString(string queryString) {
            try {
                Uri url = new Uri(queryString);
                return (ParserInformation.Addresses.Contains(url.Host) && Regex.IsMatch(queryString, @"/video/"));
            } catch (Exception) {
                return false;
            }
        }
    }
}
