using System;
using System.IO;
using System.Web;
using System.Text.RegularExpressions;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using SolteVan.Representations;
using SolteVan.Common;
using SolteVan.VideoSites2;

namespace SolteVan.PortalParser
{
    /// <summary>
    /// The Parser attribute gives the name this parser is listed under; the suppression covers the
    /// class's coupling to the representation, common and VideoSites2 types.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    [Parser(Name = "Sevenload")]
    internal class SevenloadParser : VideoSiteParserBase2
    {

        #region RegEx-Pattern

        /// <summary>
        /// Captures the configPath value from the player's flashVars param tag, whose attributes
        /// must appear exactly in this order and spacing. The captured value is URL-encoded;
        /// getVideoItem decodes it before using it both as the XML address and as the source of the
        /// item id.
        /// </summary>
        private const string xmlUrlPattern = "<param name=\"flashVars\" value=\"configPath=(?<XmlUrl>[^\"]*)\" />";
        /// <summary>
        /// Matches one stream element whose quality, codec, length, width and height attributes
        /// appear in that order, followed by a locations block holding zero or more location
        /// elements.
        /// </summary>
        private const string videoInformationPattern = "<stream\\s*quality=\"(?<Quality>[^\"]*)\"\\s*codec=\"(?<Codec>[^\"]*)\"\\s*length=\"(?<Length>[^\"]*)\"\\s*width=\"(?<VideoWidth>[^\"]*)\"\\s*height=\"(?<VideoHeight>[^\"]*)\">\\s*<locations>\\s*(<location[^>]*>\\s*[^<]*</location>\\s*)*</locations>\\s*</stream>";
        /// <summary>
        /// Captures the text of a location element that carries at least one attribute; text
        /// containing a tag cannot match.
        /// </summary>
        private const string videoLocationPattern = "<location\\s[^>]*>(?<VideoUrl>[^<]*)</location>";
        /// <summary>
        /// Applied to the HTML page, not to the XML: captures the text of the first div with class
        /// slCode whose content contains no tag, and getVideoItem uses it as the description.
        /// </summary>
        private const string videoItemDescriptionPattern = "<div\\s*class=\"slCode\">(?<Description>[^<]*)</div>";
        /// <summary>
        /// Captures the title that directly follows an item element with an id attribute.
        /// </summary>
        private const string videoItemTitlePattern = "<item\\s*id=\"[^\"]*\">\\s*<title>(?<Title>[^<]*)</title>";
        /// <summary>
        /// Captures the url of an image element that is directly followed by the closing images
        /// tag, with width and height in between.
        /// </summary>
        private const string videoItemThumbnailPattern = "<image\\s*url=\"(?<ThumbnailUrl>[^\"]*)\"\\s*width=\"[^\"]*\"\\s*height=\"[^\"]*\"/>\\s*</images>";
        /// <summary>
        /// Captures the text of one tag element.
        /// </summary>
        private const string videoItemTagPattern = "<tag>(?<TagValue>[^<]*)</tag>";
        /// <summary>
        /// Captures the owner name only when owner and name follow each other with no whitespace
        /// between them.
        /// </summary>
        private const string videoItemAuthorPattern = "<owner><name>(?<Author>[^<]*)</name></owner>";
        /// <summary>
        /// Used by getPlaylist to match one video entry of a playlist page, capturing ID,
        /// VideoPageUrl, ThumbnailUrl, Title, Views (the first non-whitespace run of the paragraph)
        /// and Rank. Every element, attribute and its order is spelled out, so a single change in
        /// the page markup makes the entry fail to match and it is dropped without any error.
        /// </summary>
        private const string playlistItemPattern = "<div\\s*class=\"[^\"]*\">\\s*<p>[^<]*</p>\\s*</div>\\s*<div\\s*class=\"[^\"]*\">\\s*<p>[^<]*</p>\\s*</div>\\s*<div\\s*class=\"mediaItemAdd\">\\s*<a\\s*href=\"[^\"]*\"\\s*class=\"[^\"]*\"\\s*id=\"[^\"]*\">[^<]*</a>\\s*</div>\\s*<div\\s*class=\"[^\"]*\"\\s*id=\"[^\"]*\">\\s*<div\\s*class=\"metaInfos\">\\s*<span\\s*class=\"itemId\">(?<ID>[^<]*)</span>\\s*<span\\s*class=\"itemType\">[^<]*</span>\\s*</div>\\s*<div\\s*class=\"[^\"]*\">\\s*<ul>\\s*<li\\s*class=\"[^\"]*\">\\s*<a\\s*href=\"[^\"]*\"\\s*class=\"[^\"]*\"\\s*onclick=\"[^\"]*\">[^<]*</a>\\s*</li>\\s*<li\\s*class=\"[^\"]*\">\\s*<a\\s*href=\"[^\"]*\"\\s*class=\"[^\"]*\"\\s*onclick=\"[^\"]*\">[^<]*</a>\\s*</li>\\s*</ul>\\s*</div>\\s*</div>\\s*<div\\s*class=\"mediaItem\">\\s*<div>\\s*<a\\s*href=\"(?<VideoPageUrl>[^\"]*)\">\\s*<img\\s*src=\"(?<ThumbnailUrl>[^\"]*)\"\\s*width=\"[^\"]*\"\\s*height=\"[^\"]*\"\\s*alt=\"[^\"]*\"\\s*longdesc=\"[^\"]*\"\\s*/>\\s*</a>\\s*</div>\\s*</div>\\s*<div\\s*class=\"[^\"]*\">[^<]*</div>\\s*((<div\\s*class=\"[^\"]*\"\\s*title=\"[^\"]*\">[^<]*</div>)*)?\\s*</div>\\s*</div>\\s*<div\\s*class=\"[^\"]*\">\\s*<div\\s*class=\"mediaItemDescr\">\\s*<div\\s*class=\"[^\"]*\">\\s*<a\\s*href=\"[^\"]*\">(?<Title>[^<]*)</a>\\s*</div>\\s*<div\\s*class=\"[^\"]*\">\\s*</div>\\s*<p\\s*class=\"[^\"]*\">\\s*(?<Views>[^\\s]*)[^<]*<br\\s*/>[^<]*<br\\s*/>[^<]*<br\\s*/>\\s*</p>\\s*</div>\\s*</div>\\s*<div\\s*class=\"[^\"]*\">\\s*<div\\s*class=\"[^\"]*\">\\s*<a\\s*href=\"[^\"]*\">\\s*<span\\s*class=\"[^\"]*\">(?<Rank>[^<]*)</span>\\s*</a>\\s*</div>\\s*</div>\\s*</li>";
        /// <summary>
        /// Captures the heading text of any level that follows an img tag and precedes a p tag,
        /// which getPlaylist uses as the playlist title.
        /// </summary>
        private const string playlistItemTitlePattern = "<img[^>]*>\\s*<h[\\d]*>(?<PlaylistTitle>[^<]*)</h[\\d]*>\\s*<p>";

        #endregion


        #region Construktor

        public SevenloadParser() : base() { }
        public SevenloadParser(ParserInformation2 ParserInfo) : base(ParserInfo) { }

        #endregion


        /// <summary>
        /// Never throws: every exception is stored in result.Exception and reported as
        /// UnknownError. UnknownError also means that no flashVars config path was found.
        /// ParsingError means that the item node, the streams node, a stream location or the owner
        /// name was missing. A result whose ExtractionResult still holds Count at the end becomes
        /// ContentFound, so an error code assigned earlier is kept.
        /// </summary>
        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult)
        {
            var result = new VideoItemResult2();
            result.SearchResultItem = searchResult;
            result.ParserName = this.ParserInformation.ParserName;
            try
            {
                // A deactivated portal throws here, and the catch below turns that into
                // UnknownError with the exception attached; IsCheckMode bypasses the check.
                if(!ParserInformation.Active && !IsCheckMode)
                {
                    throw new PortalDeactivatedException();
                }

                // The item is attached to the result before any request, so a later failure still
                // returns the partial item, and the final check sees a non-null VideoItem.
                VideoItem2 videoItem = new VideoItem2();
                videoItem.VideoPageUrl = searchResult.VideoPageURL;
                videoItem.Protocols = this.ParserInformation.Protocols;
                result.VideoItem = videoItem;

                var pageText = MakeRequestAndGetResponseText(searchResult.VideoPageURL, null, "Get", "text/html", ParserInformation.Encoding);
                var xmlUrlMatch = Regex.Match(pageText, SevenloadParser.xmlUrlPattern);
                if (xmlUrlMatch.Success)
                {
                    // The item id comes from the itemId parameter of the decoded config URL. The
                    // playlist id comes from the /playlists/ segment of the page URL and is empty
                    // when the page URL has none, so the XML lookup then searches for a playlist
                    // whose id is empty.
                    string VideoID = GetVideoItemID(HttpUtility.UrlDecode(xmlUrlMatch.Groups["XmlUrl"].Value));
                    string PlaylistID = GetPlaylistID(searchResult.VideoPageURL);
                    string xmlFileText = MakeRequestAndGetResponseText(HttpUtility.UrlDecode(xmlUrlMatch.Groups["XmlUrl"].Value), null, "Get", "text/html", ParserInformation.Encoding);
                    XmlDocument Xml = new XmlDocument();
                    // With a null XmlResolver, LoadXml does not fetch external DTDs or entities
                    // that the downloaded XML refers to.
                    Xml.XmlResolver = null;
                    Xml.LoadXml(xmlFileText);
                    // GetItemNode throws when GetPlaylistNode finds no playlist, so a config
                    // without the playlist ends in the catch with UnknownError. Only a playlist
                    // that exists but lacks the item reaches the ParsingError branch below.
                    XmlNode PlaylistNode = GetPlaylistNode(Xml, PlaylistID);
                    XmlNode ItemNode = GetItemNode(PlaylistNode, VideoID);

                    if (ItemNode != null)
                    {
                        XmlNode TitleNode = ItemNode.SelectSingleNode("title");
                        if (TitleNode != null)
                        {
                            videoItem.Title = this.prepareString(TitleNode.InnerText);
                        }

                        XmlNode AuthorNode = ItemNode.SelectSingleNode("./owner/name");
                        if (AuthorNode != null)
                        {
                            videoItem.Publisher = this.prepareString(AuthorNode.InnerText);
                        }

                        // When a link element is present, its text replaces the page URL copied
                        // from the search result.
                        XmlNode PageUrl = ItemNode.SelectSingleNode("./link");
                        if (PageUrl != null)
                        {
                            videoItem.VideoPageUrl = string.Format("{0}", PageUrl.InnerText);
                        }

                        // The description is taken from the HTML page fetched first, not from the
                        // XML.
                        Match descriptionMatch = Regex.Match(pageText, SevenloadParser.videoItemDescriptionPattern);
                        if (descriptionMatch.Success)
                        {
                            videoItem.Description = this.prepareString(descriptionMatch.Groups["Description"].Value);
                        }

                        //<images>
                        //    <image url="http://img.sevenload.com/thumbnails/55059981_jRnhK_preview.jpg" width="151" height="106"/>
                        //</images>
                        XmlNode ImageNode = ItemNode.SelectSingleNode("./images/image");
                        // An image element without a url attribute makes the indexer return null,
                        // and the access throws, ending the call with UnknownError.
                        if (ImageNode != null)
                        {
                            videoItem.ThumbnailUrl = ImageNode.Attributes["url"].Value;
                        }

                        XmlNode RatingNode = ItemNode.SelectSingleNode("./rating");
                        if (RatingNode != null)
                        {
                            // The rating is kept as the raw element text, without any parsing.
                            videoItem.Rating = RatingNode.InnerText;
                        }

                        videoItem.Tags = this.GetTagsFromItem(ItemNode);
                        // Reads the same owner name as above once more; only this lookup sets
                        // ParsingError when it is missing, and parsing then goes on with freeze
                        // frames and streams.
                        XmlNode PublisherNode = ItemNode.SelectSingleNode("owner/name");
                        if (PublisherNode != null)
                        {
                            videoItem.Publisher = this.prepareString(PublisherNode.InnerText);
                        }
                        else
                        {
                            result.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                        }

                        //<freezeframes>
                        //    <freezeframe url="http://www.sevenload.com/pl/55059981/jRnhK/frame/1/250x170_leading/png" time="1"/>
                        //    <freezeframe url="http://www.sevenload.com/pl/55059981/jRnhK/frame/2/250x170_leading/png" time="2"/>
                        //    <freezeframe url="http://www.sevenload.com/pl/55059981/jRnhK/frame/3/250x170_leading/png" time="3"/>
                        //</freezeframes>
                        XmlNode FreezeFramesNode;
                        FreezeFrame2 freezeFrame;
                        if (ItemNode != null)
                        {
                            FreezeFramesNode = ItemNode.SelectSingleNode("./freezeframes");
                            // Every child of freezeframes is read as a frame. A child without a
                            // url or time attribute, or a non-element child such as a comment,
                            // whose Attributes is null, throws, and the whole call ends with
                            // UnknownError.
                            if (FreezeFramesNode != null && FreezeFramesNode != null && FreezeFramesNode.ChildNodes.Count > 0)
                            {
                                foreach (XmlNode FreezeFrameNode in FreezeFramesNode.ChildNodes)
                                {
                                    freezeFrame = new FreezeFrame2();
                                    freezeFrame.Url = FreezeFrameNode.Attributes["url"].InnerText;
                                    freezeFrame.Time = FreezeFrameNode.Attributes["time"].InnerText;
                                    videoItem.FreezeFrames.Add(freezeFrame);
                                }
                            }
                        }

                        // Only the streams of the first video element under the item are read.
                        XmlNode StreamsNode = this.GetStreamsNode(ItemNode);
                        if (StreamsNode != null)
                        {
                            if (StreamsNode.HasChildNodes)
                            {
                                foreach (XmlNode StreamNode in StreamsNode.ChildNodes)
                                {
                                    VideoInfo2 videoInf = new VideoInfo2();
                                    // Width and height stay 0 when the attribute is missing or is
                                    // not an integer, because TryParse writes 0 on failure; for
                                    // example width "640" gives 640, and "auto" gives 0.
                                    int Width = 0;
                                    int Height = 0;

                                    XmlAttribute WidthAttr = StreamNode.Attributes["width"];
                                    if (WidthAttr != null)
                                    {
                                        int.TryParse(WidthAttr.Value, out Width);
                                    }

                                    XmlAttribute HeightAttr = StreamNode.Attributes["height"];
                                    if (HeightAttr != null)
                                    {
                                        int.TryParse(HeightAttr.Value, out Height);
                                    }

                                    videoInf.Resolution = new Resolution2(Width, Height);

                                    // Only the first location of each stream is used as its URL.
                                    XmlNode LocationNode = StreamNode.SelectSingleNode("locations/location");
                                    if (LocationNode != null)
                                    {
                                        videoInf.Url = LocationNode.InnerText;
                                    }
                                    else
                                    {
                                        // A stream without a location marks ParsingError, but it
                                        // is still added below with no URL and no extension.
                                        result.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                                    }

                                    try
                                    {
                                        // The extension is taken from the part of the URL before
                                        // '?', or from the whole URL when it has none. With no
                                        // location, Url is unset and the call fails; that is
                                        // swallowed and the stream is still added without an
                                        // extension.
                                        int queryStart = videoInf.Url.IndexOf("?");
                                        // For example, a URL ending in /clip.mp4?t=1 gives ".mp4",
                                        // and a URL with no dot in its last path segment gives an
                                        // empty extension.
                                        videoInf.Extension = Path.GetExtension(queryStart < 0 ? videoInf.Url : videoInf.Url.Substring(0, queryStart));
                                    }
                                    catch (Exception) { }
                                    videoItem.Videos.Add(videoInf);
                                }
                            }
                        }
                        else
                        {
                            // A found item without a streams node counts as a parsing error,
                            // although its other fields have already been filled in.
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
                    // A page without the flashVars config path yields UnknownError with no
                    // exception and only the page URL set on the item.
                    result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                }
            }
            catch (Exception exception)
            {
                result.Exception = exception;
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }

            // VideoItem is set before the first request, so the null branch only applies if it is
            // cleared; a result still at Count becomes ContentFound.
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
        /// <summary>
        /// Collects up to wantedResultCount items, starting at page 1 and moving on one page for
        /// each pattern that matched. Errors from the activation, search-capability and count
        /// checks, as well as request failures, are caught into videoProfile.Exception, so the
        /// method returns normally. Worked example: if 25 items are wanted and page 1 yields 20
        /// accepted items, 5 remain and page 2 is fetched. There, after 5 more items are added, the
        /// next match sees 25 items collected and returns with the success event.
        /// </summary>
        public override VideoSearchResult2 getVideoSearchResult(string searchTerm, int wantedResultCount, bool SearchHDOnly)
        {
            VideoSearchResult2 videoProfile = new VideoSearchResult2();
            videoProfile.SearchTerm = searchTerm;
            videoProfile.SearchHQOnly = SearchHDOnly;
            // Duration is measured from this point, and every return path sets it before its event
            // is raised.
            DateTime started = DateTime.Now;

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

                // A zero or negative count throws inside the try, so the caller gets a result with
                // Exception set and the error event, not a thrown exception.
                if (wantedResultCount <= 0)
                {
                    throw new Exception("The amount of results must be greater than 0.");
                }

                int currentPage = 1;
                // How many results are still wanted. Only accepted items reduce it.
                int remainingResultCount = wantedResultCount;
                string html;
                // The patterns are built once and reused for every page.
                string[] VideoSearchRegexPattern = this.getVideoSearchRegexPattern();
                int validHits = 0;

                this.OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2());
                do
                {
                    // Reset for each page; after the pattern loop it holds the match count of the
                    // last pattern, and a zero count ends the search below.
                    int count = 0;

                    // The query string carries the current page number; page numbering starts at
                    // 1.
                    var queryString = this.getVideoSearchQueryString(searchTerm, currentPage, wantedResultCount, SearchHDOnly);
                    html = this.MakeRequestAndGetResponseText(queryString, "Get", "text/html", ParserInformation.Encoding);
                    foreach (string regexPattern in VideoSearchRegexPattern)
                    {
                        MatchCollection matches = Regex.Matches(html, regexPattern);

                        count = matches.Count;

                        if (count == 0)
                        {
                            continue;
                        }

                        for (int i = 0; i < matches.Count; i++)
                        {
                            // The target is checked before each match is handled, so once the
                            // count is reached the search ends with the success event even in the
                            // middle of a page.
                            if (videoProfile.Videos.Count == wantedResultCount)
                            {
                                videoProfile.Duration = DateTime.Now - started;
                                this.OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(videoProfile));
                                return videoProfile;
                            }

                            ParserVideoSearchProgressEventArgs2 progressEventArgs = new ParserVideoSearchProgressEventArgs2(videoProfile.Videos.Count);
                            this.OnVideoSearchProgress(progressEventArgs);
                            // Cancellation comes either from the CancelVideoSearch flag or from a
                            // listener setting Cancel on the progress args. The flag is reset so
                            // that the next search does not start out cancelled, and the stopped
                            // event is raised instead of the success event.
                            if (this.CancelVideoSearch || progressEventArgs.Cancel)
                            {
                                this.CancelVideoSearch = false;
                                videoProfile.Duration = DateTime.Now - started;
                                this.OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(videoProfile));
                                return videoProfile;
                            }

                            var videoSearchItem = new VideoSearchResultItem2();
                            videoSearchItem.ParserName = base.ParserInformation.ParserName;

                            // Set Thumbnail
                            videoSearchItem.ThumbnailUrl = matches[i].Groups["ThumbnailUrl"].Value;

                            // Put Videoname
                            videoSearchItem.Title = this.prepareString(matches[i].Groups["Title"].Value);

                            // Put count of Views
                            videoSearchItem.Views = matches[i].Groups["Views"].Value;

                            // Set VideoURL
                            string WatchPage = matches[i].Groups["VideoPageUrl"].Value;
                            // Relative links get BaseAddress prepended; for example "/videos/abc"
                            // becomes BaseAddress followed by "/videos/abc". Any link containing
                            // "http" anywhere is taken as absolute.
                            if (!WatchPage.Contains(@"http"))
                            {
                                WatchPage = string.Format("{0}{1}", base.ParserInformation.BaseAddress, WatchPage);
                            }

                            videoSearchItem.VideoPageURL = WatchPage;
                            // The embed code needs a video id taken from the page URL; if
                            // getVideoIdFromPageURL throws, the whole search ends with Exception
                            // set and the error event.
                            videoSearchItem.EmbeddedCode = base.GenerateEmbeddedCodeForPortal(videoSearchItem.VideoPageURL);
                            // An item counts as HQ only when its mediaItemType text is exactly "HD
                            // Video".
                            videoSearchItem.IsHQ = matches[i].Groups["MediaItemType"].Value == "HD Video";

                            // An item equal to one already collected, by the item type's own
                            // equality, ends the whole search with the success event instead of
                            // just being skipped.
                            if (videoProfile.Videos.Contains(videoSearchItem))
                            {
                                videoProfile.Duration = DateTime.Now - started;
                                this.OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(videoProfile));
                                return videoProfile;
                            }

                            // A listener may veto an item. Vetoed items are skipped and do not
                            // count toward remainingResultCount.
                            var beforeItemAddedEventArgs = new BeforeParserVideoSearchItemAddedEventArgs2(videoSearchItem, videoProfile.Videos.Count);
                            this.OnBeforeVideoSearchItemAdded(beforeItemAddedEventArgs);
                            if (!beforeItemAddedEventArgs.Cancel)
                            {
                                videoProfile.Videos.Add(videoSearchItem);
                                this.OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(videoSearchItem));
                                validHits++;
                            }
                            html.Replace(matches[i].Value, string.Empty);
                        }
                        // Only items the listeners accepted reduce the remaining count; vetoed
                        // items therefore cause more pages to be fetched.
                        remainingResultCount -= validHits;
                        validHits = 0;
                        currentPage++;

                    }

                    // A page on which the last pattern found nothing ends the loop, even if fewer
                    // items than wanted were collected.
                    if (count == 0)
                    {
                        remainingResultCount = 0;
                    }

                } while (remainingResultCount > 0);
            }
            catch (Exception exception)
            {
                // Items collected before the failure stay in the result next to the exception.
                videoProfile.Exception = exception;
            }

            videoProfile.Duration = DateTime.Now - started;

            // This success event only fires when the loop ends normally; the early returns above
            // raise their own success or stopped events.
            if (videoProfile.Exception == null)
            {
                this.OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(videoProfile));
            }
            else
            {
                this.OnVideoSearchError(new ParserVideoSearchErrorEventArgs2(videoProfile.Exception));
            }

            return videoProfile;
        }

        /// <summary>
        /// Unlike the video search, the activation, playlist-support and search-capability checks
        /// throw directly to the caller because they sit outside the try; only the count check and
        /// later failures are caught into the result. Paging, cancelling, stopping at an item
        /// already collected and counting accepted items work as in getVideoSearchResult.
        /// </summary>
        public override PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount)
        {
            if (!ParserInformation.Active && !IsCheckMode)
            {
                throw new PortalDeactivatedException();
            }

            if (!ParserInformation.SupportsPlaylists && !IsCheckMode)
            {
                throw new PlaylistNotSupportException();
            }

            if (!ParserInformation.CanSearch && !IsCheckMode)
            {
                throw new PortalNotSearchableException();
            }

            PlaylistSearchResult2 playlistSearchResult = new PlaylistSearchResult2();
            playlistSearchResult.SearchTerm = searchTerm;
            DateTime started = DateTime.Now;

            try
            {
                if (resultCount <= 0)
                {
                    throw new Exception("The amount of results must be greater than 0.");
                }

                int currentPage = 1;
                int playlistCount = 0;
                int remainingResultCount = resultCount;
                string html;
                string[] playlistSearchPatterns = this.getPlaylistSearchRegexPattern();
                int playlistPerRegex = 0;

                this.OnPlaylistSearchStarted(new ParserPlaylistSearchStartedEventArgs2());
                do
                {
                    int count = 0;

                    // The results argument is passed along, but the address built below uses only
                    // the term and the page number.
                    var queryString = this.getPlaylistSearchQueryString(searchTerm, currentPage, resultCount);
                    html = this.MakeRequestAndGetResponseText(queryString, "Get", "text/html", ParserInformation.Encoding);
                    foreach (string regexPattern in playlistSearchPatterns)
                    {
                        MatchCollection matches = Regex.Matches(html, regexPattern);

                        count = matches.Count;

                        if (count == 0)
                        {
                            continue;
                        }

                        for (int i = 0; i < matches.Count; i++)
                        {
                            // Each captured href is made absolute by prefixing BaseAddress and
                            // then filtered by IsPlaylistQueryString; links that fail the filter
                            // are skipped before the count check and do not trigger events.
                            string playlistUrl = String.Format("{0}{1}", ParserInformation.BaseAddress, matches[i].Groups["PlaylistUrl"].Value);

                            if (!IsPlaylistQueryString(playlistUrl))
                                continue;

                            if (playlistSearchResult.Playlists.Count == resultCount)
                            {
                                playlistSearchResult.Duration = DateTime.Now - started;
                                this.OnPlaylistSearchSuccessfullEnded(new ParserPlaylistSearchSuccessfullEndedEventArgs2(playlistSearchResult));
                                return playlistSearchResult;
                            }

                            ParserPlaylistSearchProgressEventArgs2 progressEventArgs = new ParserPlaylistSearchProgressEventArgs2(playlistSearchResult.Playlists.Count);
                            this.OnPlaylistSearchProgress(progressEventArgs);
                            if (this.CancelPlaylistSearch || progressEventArgs.Cancel)
                            {
                                this.CancelPlaylistSearch = false;
                                playlistSearchResult.Duration = DateTime.Now - started;
                                this.OnPlaylistSearchStopped(new ParserPlaylistSearchStoppedEventArgs2(playlistSearchResult));
                                return playlistSearchResult;
                            }

                            // Every accepted hit costs one more request, because getPlaylist
                            // fetches the playlist page for its title and videos. An exception
                            // from that request is caught below and ends the whole search with the
                            // error event. Thumbnail and description then come from the search
                            // match rather than from the playlist page.
                            var playlistSearchItem = getPlaylist(playlistUrl);
                            playlistSearchItem.PlaylistUrl = playlistUrl;
                            playlistSearchItem.ThumbnailUrl = matches[i].Groups["ThumbnailUrl"].Value;
                            playlistSearchItem.Description = this.prepareString(matches[i].Groups["Description"].Value);

                            if (playlistSearchResult.Playlists.Contains(playlistSearchItem))
                            {
                                playlistSearchResult.Duration = DateTime.Now - started;
                                this.OnPlaylistSearchSuccessfullEnded(new ParserPlaylistSearchSuccessfullEndedEventArgs2(playlistSearchResult));
                                return playlistSearchResult;
                            }

                            if (playlistSearchItem != null)
                            {
                                var beforeItemAddedEventArgs = new BeforeParserPlaylistSearchItemAddedEventArgs2(playlistSearchItem, playlistSearchResult.Playlists.Count);
                                this.OnBeforePlaylistSearchItemAdded(beforeItemAddedEventArgs);
                                if (!beforeItemAddedEventArgs.Cancel)
                                {
                                    playlistSearchResult.Playlists.Add(playlistSearchItem);
                                    this.OnPlaylistSearchItemAdded(new ParserPlaylistSearchItemAddedEventArgs2(playlistSearchItem));
                                    playlistPerRegex++;
                                }
                                html.Replace(matches[i].Value, string.Empty);
                                playlistCount++;
                            }
                        }
                        // Only playlists the listeners accepted reduce the remaining count, and
                        // the page advances once per pattern that matched.
                        remainingResultCount -= playlistPerRegex;
                        playlistPerRegex = 0;
                        currentPage++;
                    }
                    if (count == 0)
                    {
                        remainingResultCount = 0;
                    }
                } while (remainingResultCount > 0);
            }
            catch (Exception exception)
            {
                playlistSearchResult.Exception = exception;
            }

            if (playlistSearchResult.Exception == null)
            {
                this.OnPlaylistSearchSuccessfullEnded(new ParserPlaylistSearchSuccessfullEndedEventArgs2(playlistSearchResult));
            }
            else
            {
                this.OnPlaylistSearchError(new ParserPlaylistSearchErrorEventArgs2(playlistSearchResult.Exception));
            }

            playlistSearchResult.Duration = DateTime.Now - started;

            return playlistSearchResult;
        }
        /// <summary>
        /// Fetches one playlist page and returns its title and video entries. Request and
        /// activation errors propagate to the caller, because there is no try block here. The URL
        /// is split at '?': for example "a?b=1" gives address "a" and data "b=1", a URL without '?'
        /// gives empty data, and any text after a second '?' is dropped. Split always returns at
        /// least one element, so split[0] is always present.
        /// </summary>
        public override PlaylistResult2 getPlaylist(string url)
        {
            //http://www.sevenload.com/playlists/87437/jSnRMuBg

            if (!ParserInformation.Active && !IsCheckMode)
            {
                throw new PortalDeactivatedException();
            }

            if (!ParserInformation.SupportsPlaylists && !IsCheckMode)
            {
                throw new PlaylistNotSupportException();
            }

            var Result = new PlaylistResult2();
            Result.ParserName = this.ParserInformation.ParserName;

            string[] split = url.Split('?');
            QueryString queryString = new QueryString();
            queryString.Address = split.Length >= 1 ? split[0] : string.Empty;
            queryString.Data = split.Length >= 2 ? split[1] : string.Empty;

            string sourceCode = this.MakeRequestAndGetResponseText(queryString, "Get", "text/html", ParserInformation.Encoding);

            Match titleMatch = Regex.Match(sourceCode, SevenloadParser.playlistItemTitlePattern);
            // A page without a matching heading leaves the title unset, and the videos are still
            // collected.
            if (titleMatch.Success)
            {
                Result.Title = this.prepareString(titleMatch.Groups["PlaylistTitle"].Value);
            }


            MatchCollection playlistItemMatches = Regex.Matches(sourceCode, SevenloadParser.playlistItemPattern);
            foreach (Match playlistItemMatch in playlistItemMatches)
            {
                VideoSearchResultItem2 item = new VideoSearchResultItem2();
                item.ParserName = base.ParserInformation.ParserName;
                // Every video link is prefixed with BaseAddress without checking whether it is
                // already absolute.
                item.VideoPageURL = String.Format("{0}{1}", base.ParserInformation.BaseAddress, playlistItemMatch.Groups["VideoPageUrl"].Value);
                item.ThumbnailUrl = playlistItemMatch.Groups["ThumbnailUrl"].Value;
                item.Title = this.prepareString(playlistItemMatch.Groups["Title"].Value);
                item.Views = playlistItemMatch.Groups["Views"].Value;
                Result.Videos.Add(item);
            }

            return Result;
        }

        /// <summary>
        /// Builds the single pattern for one grid entry of a video search page. It captures
        /// VideoID, VideoPageUrl, ThumbnailUrl, Title (from the img title attribute), MediaItemType
        /// and Views. The group names must match the strings that getVideoSearchResult reads; if
        /// one is renamed, the lookup returns an empty value instead of failing. Views is the first
        /// non-whitespace run of the last paragraph, for example "1.234" from "1.234 views".
        /// </summary>
        protected override string[] getVideoSearchRegexPattern()
        {
            List<string> pattern = new List<string>();

            string VideoIDGroup = "VideoID";
            string MediaItemTypeGroup = "MediaItemType";
            string VideoPageUrlGroup = "VideoPageUrl";
            string ThumbnailUrlGroup = "ThumbnailUrl";
            string TitleGroup = "Title";
            string ViewsGroup = "Views";

            pattern.Add("<li>\\s*"
            + "<div[^>]*>\\s*"
            + "<script[^>]*>[^<]*</script>\\s*"
            + "<div[^>]*><p>[^<]*</p>\\s*</div>\\s*"
            + "<div[^>]*>\\s*"
            + "<p>[^<]*</p>\\s*"
            + "</div>\\s*"
            + "<div[^>]*>\\s*"
            + "<a[^>]*>[^<]*</a>\\s*"
            + "</div>\\s*"
            + "<div[^>]*>\\s*"
            + "<div[^>]*>\\s*"
            + "<span\\s*class=\"itemId\">(?<" /*This is the VideoID*/ + VideoIDGroup + ">[^<]*)</span>\\s*"
            + "<span[^>]*>[^<]*</span>\\s*"
            + "</div>\\s*"
            + "<div[^>]*>\\s*"
            + "<ul>(<li[^>]*>\\s*<a[^>]*>[^<]*</a>\\s*</li>\\s*)*</ul>\\s*"
            + "</div>\\s*"
            + "</div>\\s*"
            + "<div[^>]*>\\s*"
            + "<div>\\s*<a\\s*href=\""
            + "(?<" + VideoPageUrlGroup + ">[^\"]*)\">\\s*"
            + "<img\\s*src=\"(?<" + ThumbnailUrlGroup + ">[^\"]*)\"\\s*width=\"[^\"]*\"\\s*height=\"[^\"]*\"\\s*alt=\"[^\"]*\"\\s*title=\"(?<" + TitleGroup + ">[^\"]*)\"[^>]*>\\s*"
            + "</a>\\s*"
            + "</div>\\s*"
            + "</div>\\s*"
            + "<div\\s*class=\"mediaItemType[^\"]*\">(?<" + MediaItemTypeGroup + ">[^<]*)</div>\\s*"
            + "(<div[^>]*>[^<]*</div>\\s*)?\\s*"
            + "</div>\\s*" //Ende MediaItem Div
            + "<div[^>]*>\\s*"
            + "<div[^>]*>\\s*"
            + "<a[^>]*>\\s*(<abbr[^>]*>[^<]*</abbr>\\s*|[^<]*)?</a>\\s*"
            + "</div>\\s*"
            + "<div[^>]*>\\s*"
            + "</div>\\s*"
            + "<p[^>]*>(?<" + ViewsGroup + ">[^\\s]*)[^<]*</p>\\s*"
            + "</div>\\s*"
            + "</li>");

            return pattern.ToArray();
        }
        /// <summary>
        /// Builds the single pattern for one entry of a playlist search page, capturing
        /// PlaylistUrl, ThumbnailUrl, Title, Description, VideoCount and Views. From a counts
        /// paragraph such as "12 videos, 345 views", VideoCount takes "12" and Views takes "345".
        /// getPlaylistSearchResult reads PlaylistUrl, ThumbnailUrl and Description from each match.
        /// </summary>
        protected override string[] getPlaylistSearchRegexPattern()
        {
            List<string> pattern = new List<string>();

            string PlaylistUrlGroup = "PlaylistUrl";
            string ThumbnailUrlGroup = "ThumbnailUrl";
            string TitleGroup = "Title";
            string DescriptionGroup = "Description";
            string VideoCountGroup = "VideoCount";
            string ViewsGroup = "Views";

            pattern.Add("<li>\\s*"
            + "<div[^>]*>\\s*"
            + "<div[^>]*>\\s*"
            + "<div[^>]*>\\s*"
            + "<div>\\s*"
            + "<a\\s*href=\"(?<" + PlaylistUrlGroup + ">[^\"]*)\">\\s*"
            + "<img\\s*src=\"(?<" + ThumbnailUrlGroup + ">[^\"]*)\"[^>]*>\\s*"
            + "</a>\\s*"
            + "</div>\\s*"
            + "</div>\\s*"
            + "</div>\\s*"
            + "</div>\\s*"
            + "<div[^>]*>\\s*"
            + "<p>\\s*"
            + "<a[^>]*>(?<" + TitleGroup + ">[^<]*)</a>\\s*"
            + "<br[^>]*>\\s*"
            + "<span[^>]*>(?<" + DescriptionGroup + ">[^<]*)</span>\\s*"
            + "</p>\\s*"
            + "<div[^>]*>\\s*"
            + "<p>\\s*"
            + "(?<" + VideoCountGroup + ">[^\\s]*)[^\\,]*,\\s*"
            + "(?<" + ViewsGroup + ">[^\\s]*)[^<]*"
            + "</p>\\s*"
            + "</div>\\s*"
            + "<p[^>]*>\\s*"
            + "<a[^>]*>[^<]*</a>\\s*"
            + "</p>\\s*"
            + "</div>\\s*"
            + "</li>");

            return pattern.ToArray();
        }
        /// <summary>
        /// Replaces the page URL with the player address built from BaseAddress, the video id and
        /// the fixed 500x408 swf path, and passes that to the base implementation; it throws
        /// whenever the id cannot be extracted.
        /// </summary>
        protected override string GenerateEmbeddedCodeForPortal(string videoUrl)
        {
            var id = this.getVideoIdFromPageURL(videoUrl);
            videoUrl = string.Format("{0}/pl/{1}/500x408/swf", base.ParserInformation.BaseAddress, id);
            return  base.GenerateEmbeddedCodeForPortal(videoUrl);
        }

        /// <summary>
        /// Builds the address from BaseAddress, the URL-encoded term and the page number, and adds
        /// "hdOnly=1" as data when SearchHDOnly is set. For example, "cat video" on page 2 gives
        /// /search/cat+video/videos/grid/most-relevant/2 after the base address. The results
        /// argument is not used.
        /// </summary>
        protected override QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly)
        {
            var firstAddress = string.Format("{0}/search/{1}/videos/grid/most-relevant/{2}", base.ParserInformation.BaseAddress, HttpUtility.UrlEncode(searchTerm), pageNumberOrOffset);

            var data = SearchHDOnly ? "hdOnly=1" : "";

            var queryString = new QueryString(firstAddress, data);

            return queryString;
        }
        /// <summary>
        /// Builds the playlist grid address from BaseAddress, the term as given and the page
        /// number, with no data part. For example, "cat" on page 3 gives
        /// /search/cat/playlists/grid/most-relevant/3 after the base address.
        /// </summary>
        protected override QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results)
        {
            QueryString queryString = new QueryString();
            queryString.Address = string.Format("{0}/search/{1}/playlists/grid/most-relevant/{2}",
                ParserInformation.BaseAddress,
                (searchTerm),
                pageNumberOrOffset.ToString()
                );
            return queryString;
        }

        /// <summary>
        /// Throws for a null or empty URL and when the pattern does not match. The pattern skips
        /// the scheme, then two chunks each ended by any single character, then four chunks each
        /// ended by an optional slash, and captures what follows up to the next '-'.
        /// </summary>
        private string getVideoIdFromPageURL(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new Exception("Parameter url ist null oder leer.");
            }

            string pattern = "[^/]*//([^.]*(.)?){2}([^/]*(/)?){4}(?<VideoID>[^-]*)[^\"]*";
            Match m = Regex.Match(url, pattern);
            if (m.Success)
            {
                return m.Groups["VideoID"].Value;
            }
            else
            {
                throw new Exception("Keine VideoID im Link zur Seite gefunden.");
            }
        }
        /// <summary>
        /// Returns true only when the URL's host appears in ParserInformation.Addresses and the URL
        /// contains "playlists" but nowhere contains "item". A string that Uri cannot parse returns
        /// false instead of throwing.
        /// </summary>
        public override bool IsPlaylistQueryString(string url)
        {
            /*
             * http://www.sevenload.com/playlists/87437/
             * http://www.sevenload.com/playlists/86349/jd6dB9bS
             * http://www.sevenload.com/playlists/81042898/jzvjP0Fl/0
             */
            try
            {
                var uri = new Uri(url);
                bool hostFound = ParserInformation.Addresses.Contains(uri.Host);
                bool isPlaylistPath = url.Contains("playlists") && !url.Contains("item");
                return hostFound && isPlaylistPath;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Returns the id from the first /playlists/{id}/ segment, or an empty string when there is
        /// none. For example, "/playlists/87437/jSnRMuBg" gives "87437", while "/playlists/87437"
        /// without a trailing slash gives an empty string.
        /// </summary>
        private string GetPlaylistID(string Text)
        {
            string Ret = string.Empty;
            MatchCollection playlistIdMatches = Regex.Matches(Text, "/playlists/(?<PlaylistID>[^/]*)/");
            if (playlistIdMatches.Count > 0)
            {
                Ret = playlistIdMatches[0].Groups["PlaylistID"].Value;
            }
            return Ret;
        }
        /// <summary>
        /// Returns the itemId value only when an '&amp;' follows it. For example,
        /// "itemId=ab12&amp;x=1" gives "ab12", while itemId as the last parameter gives an empty
        /// string.
        /// </summary>
        private string GetVideoItemID(string Text)
        {
            string Ret = string.Empty;
            Match VideoItemIDMatch = Regex.Match(Text, "itemId=(?<ItemID>[^&]*)&");
            if (VideoItemIDMatch.Success)
            {
                Ret = VideoItemIDMatch.Groups["ItemID"].Value;
            }
            return Ret;
        }
        /// <summary>
        /// Throws on a null item, which getVideoItem treats as UnknownError; otherwise returns the
        /// streams of the first video element, or null when there are none.
        /// </summary>
        private XmlNode GetStreamsNode(XmlNode ItemNode)
        {
            if (ItemNode == null)
            {
                throw new Exception("ItemNode is null.");
            }
            return ItemNode.SelectSingleNode("./videos/video/streams");
        }
        /// <summary>
        /// A null id is treated as empty, so the lookup then searches for a playlist whose id
        /// attribute is empty. The id is placed inside a quoted XPath literal, so an id containing
        /// an apostrophe makes SelectSingleNode throw. Returns null when no playlist matches, and
        /// GetItemNode turns that null into an exception.
        /// </summary>
        private XmlNode GetPlaylistNode(XmlDocument Xml, string PlaylistID)
        {
            if (Xml == null)
            {
                throw new Exception("Xml-Document is null.");
            }

            if (PlaylistID == null)
            {
                PlaylistID = string.Empty;
            }
            return Xml.DocumentElement.SelectSingleNode("./playlists/playlist[@id='" + PlaylistID + "']");
        }
        /// <summary>
        /// Throws when the playlist is null; otherwise returns the item with the given id, or null,
        /// which getVideoItem reports as ParsingError. As with the playlist id, the item id is
        /// placed inside a quoted XPath literal.
        /// </summary>
        private XmlNode GetItemNode(XmlNode PlaylistNode, string ItemID)
        {
            if (PlaylistNode == null)
            {
                throw new Exception("PlaylistNode is null.");
            }
            return PlaylistNode.SelectSingleNode("./items/item[@id='" + ItemID + "']");
        }
        /// <summary>
        /// Adds the inner text of every child of the tags element, in document order, without
        /// removing duplicates. The result is an empty list when the item has no tags element.
        /// </summary>
        private ComparableBindingList<string> GetTagsFromItem(XmlNode ItemNode)
        {
            ComparableBindingList<string> TagList = new ComparableBindingList<string>();
            XmlNode TagsNode = ItemNode.SelectSingleNode("./tags");
            if (TagsNode != null)
            {
                foreach (XmlNode TagNode in TagsNode)
                {
                    TagList.Add(TagNode.InnerText);
                }
            }
            return TagList;
        }

        /// <summary>
        /// Returns true when the host is listed in ParserInformation.Addresses and the string
        /// contains "/videos/" anywhere. A string that Uri cannot parse returns false instead of
        /// throwing.
        /// </summary>
        public override bool IsVideoQueryString(string queryString)
        {
            try
            {
                var uri = new Uri(queryString);
                return ParserInformation.Addresses.Contains(uri.Host) && Regex.IsMatch(queryString, "/videos/");
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
