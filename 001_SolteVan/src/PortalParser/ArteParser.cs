/*
 * Scrapes a video portal through regular expressions over its HTML pages, turning search result
 * pages into VideoSearchResultItem2 entries and a single video page into a VideoItem2 with its
 * stream URLs. A search posts form data for numbered pages of 50 results and matches each page
 * against one large entry pattern until enough items are gathered, a page yields nothing, or an
 * item repeats. Extracting a video takes three requests in a chain: the HTML page supplies a
 * player file URL, that file names an XML document, and the XML lists thumbnail, rating and stream
 * URLs. Errors are not thrown to the caller but recorded on the returned result objects and, for
 * searches, reported through the base class events. Playlists are not supported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using SolteVan.Representations;
using SolteVan.VideoSites2;

namespace SolteVan.PortalParser
{
    [Parser(Name = "Arte")]
    class ArteParser : VideoSiteParserBase2
    {
        #region Constructors

        public ArteParser()
            : base()
        {
        }

        public ArteParser(ParserInformation2 ParserInfo)
            : base(ParserInfo)
        {
        }

        #endregion

        #region Properties
        #endregion

        #region Patterns For Getting A Video

        /// <summary>
        /// Title text is the content of any heading level directly inside the playerTitle div; text
        /// containing a nested tag does not match, because the group stops at the first '&lt;'.
        /// </summary>
        private const string videoItemTitlePattern = "<div\\s*class=\"playerTitle\">\\s*<h[\\d]*>(?<Title>[^<]*)</h[\\d]*>\\s*</div>";
        /// <summary>
        /// Captures the add date and view count together from one list.
        /// </summary>
        private const string videoItemVideoDataPattern = "<ul>\\s*<li\\s*class=\"firstLi\">(?<AddDate>[^<]*)</li>\\s*<li>\\s*<span>(?<Views>[^<]*)</span>[^<]*</li>\\s*</ul>";
        private const string videoItemDescriptionPattern = "<div\\s*class=\"recentTracksCont\">\\s*<div>\\s*<p>(?<Description>[^<]*)</p>";
        private const string videoItemAuthorPattern = "<a\\s*href=\"[^\"]*\"\\s*title=\"(?<Author>[^\"]*)\">\\s*<img[^>]*>";
        /// <summary>
        /// The capture runs up to the first quote, which must be followed directly by '/&gt;'.
        /// </summary>
        private const string videoItemXmlUrlPattern = "videorefFileUrl=(?<XmlFileUrl>[^\"]*)\"/>";
        /// <summary>
        /// Captures the language and the ref URL of a video element whose attributes appear in
        /// exactly this order.
        /// </summary>
        private const string videoItemPlayerInformationUrlPattern = "<video\\s*lang=\"(?<Language>[^\"]*)\"\\s*ref=\"(?<PlayerInformationXml>[^\"]*)\"\\s*/>";

        /// <summary>
        /// The date is the first list item inside the first list that follows a closing &lt;/ul&gt;
        /// and an opening div, whatever class that item carries.
        /// </summary>
        private const string videoItemAddDatePattern = "</ul>\\s*<div[^>]*>\\s*<ul>\\s*<li\\s*class=\"[^\"]*\">(?<AddDate>[^<]*)</li>\\s*<li>";
        /// <summary>
        /// The first span in a list item that closes its list is taken as the view count, raw and
        /// unparsed.
        /// </summary>
        private const string videoItemViewsPattern = "<li>\\s*<span>(?<Views>[^<]*)</span>[^<]*</li>\\s*</ul>";

        #endregion

        #region VideoSearch / VideoPlaylist

        protected override string[] getVideoSearchRegexPattern()
        {
            string VideoPageUrl = "VideoPageUrl";
            string Title = "Title";
            string AddDate = "AddDate";
            string Views = "Views";
            string Duration = "Duration";
            string ThumbnailUrl = "ThumbnailUrl";
            string Description = "Description";
            string VideoID = "VideoID";

            // The Views group keeps only the first run of non-blank characters, so "1.234 views"
            // yields "1.234". A link without .html, such as "/x/abc", gives VideoID "abc".
            List<string> patterns = new List<string>();
            // One pattern matches the complete markup of a result entry. Any change in the
            // portal's layout between the heading and the teaser text makes the whole entry fail
            // to match. The video ID for the embedded player is the last part of the page's file
            // name, after its last '-'.
            patterns.Add("<h[\\d]*>\\s*<a\\s*href=\"(?<" + VideoPageUrl + ">[^\"]*?(?<" + VideoID + ">[^\"/.\\-]*)(\\.html)?)\">(?<" + Title + ">[^<]*)</a>\\s*</h2>\\s*<p>\\s*(?<" + AddDate + ">[^<]*)</p>\\s*<p\\s*class=\"views\">(?<" + Views + ">[^\\s]*)[^<]*</p>\\s*<div\\s*class=\"rateContainer\">\\s*(<div\\s*class=\"[^\"]*\">\\s*<a>\\s*</a>\\s*</div>\\s*)*</div>\\s*</div>\\s*<div\\s*class=\"video\">\\s*<div\\s*class=\"thumbnailContainer\">\\s*<div[^>]*>\\s*<img[^>]*>\\s*<img[^>]*>\\s*</div>\\s*<div\\s*class=\"duration_thumbnail\">(?<" + Duration + ">[^<]*)</div>\\s*<a\\s*href=\"[^\"]*\">\\s*<img\\s*alt=\"[^\"]*\"\\s*class=\"thumbnail\"\\s*width=\"[^\"]*\"\\s*height=\"[^\"]*\"\\s*src=\"(?<" + ThumbnailUrl + ">[^\"]*)\"\\s*/>\\s*</a>\\s*<div\\s*class=\"videoHover\">\\s*<p\\s*class=\"teaserText\">(?<" + Description + ">[^<]*)</p>\\s*</div>\\s*</div>");
            return patterns.ToArray();
        }

        protected override string[] getPlaylistSearchRegexPattern()
        {
            // No playlist patterns exist, so an empty array is returned.
            List<string> patterns = new List<string>();
            return patterns.ToArray();
        }

        protected override QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly)
        {
            QueryString queryString = new QueryString();
            // BaseAddress is joined with a leading '/', so a BaseAddress ending in '/' would
            // produce a double slash.
            queryString.Address = String.Format("{0}/de/do_search/videos/suche/index-3188352,view,searchResult.html", ParserInformation.BaseAddress);
            // The search term is URL-encoded before it is inserted into the form data.
            queryString.Data = String.Format("ajaxRequest=true&itemsPerPage=50&pageNr={1}&q={0}", HttpUtility.UrlEncode(searchTerm), pageNumberOrOffset);
            return queryString;
        }

        protected override QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results)
        {
            throw new PlaylistNotSupportException();
        }

        #endregion

        #region Parser Core

        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult)
        {
            VideoItemResult2 result = new VideoItemResult2();
            result.SearchResultItem = searchResult;
            result.ParserName = ParserInformation.ParserName;

            try
            {
                // IsCheckMode lets a check run reach a deactivated portal.
                if (!ParserInformation.Active && !IsCheckMode)
                    throw new PortalDeactivatedException();

                VideoItem2 video = new VideoItem2();
                video.VideoPageUrl = searchResult.VideoPageURL;
                video.Protocols = ParserInformation.Protocols;
                // The item is attached before any request, so partial fields survive when a later
                // step fails.
                result.VideoItem = video;

                // A null or empty response falls through to UnknownError below.
                string output = MakeRequestAndGetResponseText(searchResult.VideoPageURL, null, "Get", "text/html", ParserInformation.Encoding);
                if (!String.IsNullOrEmpty(output))
                {
                    // Line breaks are removed because every capture group stops at '<'; a
                    // description "a<br/>b" becomes "ab" instead of being cut off at "a".
                    output = Regex.Replace(output, "<br>", "");
                    output = Regex.Replace(output, "<br\\s*/>", "");

                    // Title

                    Match titleMatch = Regex.Match(output, videoItemTitlePattern);
                    if (titleMatch.Success)
                    {
                        // Only the title passes through prepareString; the date and views are
                        // stored exactly as captured.
                        video.Title = prepareString(titleMatch.Groups["Title"].Value);
                    }

                    // Publish Date
                    Match publishDateMatch = Regex.Match(output, videoItemAddDatePattern);
                    if (publishDateMatch.Success)
                    {
                        video.PublishDate = publishDateMatch.Groups["AddDate"].Value;
                    }

                    // Views
                    Match viewsMatch = Regex.Match(output, videoItemViewsPattern);
                    if (viewsMatch.Success)
                    {
                        video.Views = viewsMatch.Groups["Views"].Value;
                    }

                    // Thumbnail, Rating, Videos
                    Match videoXmlFileMatch = Regex.Match(output, videoItemXmlUrlPattern);
                    if (videoXmlFileMatch.Success)
                    {
                        // The captured value is URL-decoded before it is requested as the player
                        // file.
                        string outputPlayerInfo = MakeRequestAndGetResponseText(HttpUtility.UrlDecode(videoXmlFileMatch.Groups["XmlFileUrl"].Value), null, "Get", "text/html", ParserInformation.Encoding);
                        if (!String.IsNullOrEmpty(outputPlayerInfo))
                        {
                            // Only the first matching video element is used; its ref attribute is
                            // the URL of the XML document.
                            Match playerInfoMatch = Regex.Match(outputPlayerInfo, videoItemPlayerInformationUrlPattern);
                            if (playerInfoMatch.Success)
                            {
                                string playerInfoPath = playerInfoMatch.Groups["PlayerInformationXml"].Value;
                                XmlDocument xmlInfo = new XmlDocument();
                                XmlReaderSettings readerSettings = new XmlReaderSettings();
                                // With Ignore, a DOCTYPE in the XML is skipped; the default
                                // setting, Prohibit, would make Load throw.
                                readerSettings.DtdProcessing = DtdProcessing.Ignore;
                                // XmlReader.Create with a string fetches the document from that
                                // URI itself, outside MakeRequestAndGetResponseText.
                                using (XmlReader reader = XmlReader.Create(playerInfoPath, readerSettings))
                                {
                                    xmlInfo.Load(reader);
                                }
                                XmlNode node;
                                // Thumbnail and rating are looked up relative to the root element
                                // and are optional; a missing node leaves the field unset without
                                // an error.
                                node = xmlInfo.DocumentElement.SelectSingleNode("./firstThumbnailUrl");
                                if (node != null)
                                {
                                    video.ThumbnailUrl = node.InnerText;
                                }

                                node = xmlInfo.DocumentElement.SelectSingleNode("./rating");
                                if (node != null)
                                {
                                    video.Rating = node.InnerText;
                                }

                                // This path is absolute, so the root element must be named video;
                                // a missing or empty urls node is the one XML case that counts as
                                // a parsing error.
                                node = xmlInfo.DocumentElement.SelectSingleNode("/video/urls");
                                if (node != null && node.ChildNodes.Count > 0)
                                {
                                    VideoInfo2 vInfo;
                                    foreach (XmlNode urlNode in node.ChildNodes)
                                    {
                                        vInfo = new VideoInfo2();
                                        // Each child of urls becomes one stream, and its text is
                                        // taken as the URL; the extension is always set to ".flv"
                                        // whatever the URL says.
                                        vInfo.Url = urlNode.InnerText;
                                        vInfo.Extension = ".flv";
                                        video.Videos.Add(vInfo);
                                    }
                                }
                                else
                                {
                                    result.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                                }
                            }
                            else
                            {
                                result.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                            }
                        }
                        else
                        {
                            // An empty player file response counts as UnknownError, while a
                            // response lacking the expected element counts as ParsingError.
                            result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                        }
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
            catch (Exception ex)
            {
                // Any exception, including PortalDeactivatedException, is stored on the result
                // instead of propagating.
                result.Exception = ex;
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }

            if (result.VideoItem == null)
            {
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }
            else if (result.ExtractionResult == VideoItemExtractionResult2.Count)
            {
                result.ExtractionResult = VideoItemExtractionResult2.ContentFound;
            }

            return result;
        }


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

                // Zero or negative counts are rejected here and reported through the catch block.
                if (wantedResultCount <= 0)
                    throw new Exception("The amount of results must be greater than 0.");

                int currentPageNumber = 1;
                // wResults counts how many items are still wanted; it decides whether another page
                // is requested.
                int wResults = wantedResultCount;

                string output;
                string[] patterns = getVideoSearchRegexPattern();

                int addedCount = 0;
                // urlCount holds the match count of the last pattern tried on the current page.
                int urlCount = 0;

                OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2());

                do
                {
                    urlCount = 0;
                    // The page size is fixed in the query, so wantedResultCount does not change
                    // how many entries one request returns.
                    QueryString queryString = getVideoSearchQueryString(searchTerm, currentPageNumber, wantedResultCount, SearchHDOnly);
                    output = MakeRequestAndGetResponseText(queryString, "Get", "text/html", ParserInformation.Encoding);

                    foreach (string pattern in patterns)
                    {
                        // Reading matches.Count makes the regex scan the whole page at once.
                        System.Text.RegularExpressions.MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(output, pattern);
                        urlCount = matches.Count;
                        if (urlCount != 0)
                        {
                            for (int i = 0; i < matches.Count; i++)
                            {
                                result.Duration = DateTime.Now - StartTime;
                                // Only a special count of results were wanted
                                if (result.Videos.Count == wantedResultCount)
                                {
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));
                                    return result;
                                }

                                ParserVideoSearchProgressEventArgs2 progressArgs = new ParserVideoSearchProgressEventArgs2(result.Videos.Count);
                                OnVideoSearchProgress(progressArgs);
                                // Either the CancelVideoSearch flag or a handler setting Cancel
                                // stops the search; the flag is reset so the next search starts
                                // uncancelled.
                                if (CancelVideoSearch || progressArgs.Cancel)
                                {
                                    CancelVideoSearch = false;
                                    OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(result));
                                    return result;
                                }

                                VideoSearchResultItem2 item = new VideoSearchResultItem2();
                                item.ParserName = base.ParserInformation.ParserName;

                                item.Duration = matches[i].Groups["Duration"].Value;
                                // Thumbnail and page paths are appended to BaseAddress as
                                // captured, so the portal must deliver paths starting with '/'.
                                item.ThumbnailUrl = String.Format("{0}{1}", ParserInformation.BaseAddress, matches[i].Groups["ThumbnailUrl"].Value);
                                item.Title = prepareString(matches[i].Groups["Title"].Value);
                                item.Views = matches[i].Groups["Views"].Value;
                                item.VideoPageURL = String.Format("{0}{1}", base.ParserInformation.BaseAddress, matches[i].Groups["VideoPageUrl"].Value);
                                // The embed URL is built from the ID taken from the page link,
                                // under the /v/ path of the base address.
                                item.EmbeddedCode = GenerateEmbeddedCode(String.Format("{0}/v/{1}", base.ParserInformation.BaseAddress, matches[i].Groups["VideoID"].Value));
                                item.Description = prepareString(matches[i].Groups["Description"].Value);

                                // An item equal to one already collected ends the search with what
                                // has been found so far.
                                if (result.Videos.Contains(item))
                                {
                                    result.Duration = DateTime.Now - StartTime;
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));
                                    return result;
                                }

                                // Handlers can veto an item; a vetoed item is neither added nor
                                // counted in addedCount, so wResults is not reduced for it.
                                BeforeParserVideoSearchItemAddedEventArgs2 bpviaea = new BeforeParserVideoSearchItemAddedEventArgs2(item, result.Videos.Count);
                                OnBeforeVideoSearchItemAdded(bpviaea);
                                if (!bpviaea.Cancel)
                                {
                                    result.Videos.Add(item);
                                    OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(item));
                                    addedCount++;
                                }
                                output.Replace(matches[i].Value, string.Empty);

                            }
                            // Only items accepted on this page are subtracted before the next page
                            // number is used.
                            wResults -= addedCount;
                            addedCount = 0;
                            currentPageNumber++;
                        }
                    }
                    // A page with no matches ends the loop, even when fewer results than wanted
                    // were found.
                    if(urlCount == 0)
                        wResults = 0;
                }
                while (wResults > 0);
            }
            catch (Exception ex)
            {
                // The exception is kept on the result; the error event below fires instead of the
                // success event.
                result.Exception = ex;
            }

            // The early returns inside the loop raise their own events and skip this block.
            result.Duration = DateTime.Now - StartTime;
            if (result.Exception == null)
            {
                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));
            }
            else
            {
                OnVideoSearchError(new ParserVideoSearchErrorEventArgs2(result.Exception));
            }
            return result;
        }

        public override PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount)
        {
            // The deactivation check comes first, so a deactivated portal reports that rather than
            // missing playlist support.
            if (!ParserInformation.Active && !IsCheckMode)
                throw new PortalDeactivatedException();

            throw new PlaylistNotSupportException();
        }

        public override PlaylistResult2 getPlaylist(string playlistUrl)
        {
            throw new PlaylistNotSupportException();
        }
        #endregion

        #region Misc

        public override bool IsPlaylistQueryString(string url)
        {
            // No URL is recognised as a playlist.
            return false;
        }

        public override bool IsVideoQueryString(string queryString)
        {
            try
            {
                // A relative or malformed string makes the Uri constructor throw, which is turned
                // into false.
                Uri uri = new Uri(queryString);
                // Two conditions must both hold: the host must appear in Addresses, and "/videos/"
                // must occur anywhere in the full string, query part included.
                return (ParserInformation.Addresses.Contains(uri.Host) && Regex.IsMatch(queryString, @"/videos/"));
            }
            catch (Exception)
            {
                return false;
            }

        }

        #endregion
    }
}
