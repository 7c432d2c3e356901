/*
 * Scrapes one video portal's HTML. getVideoSearchResult requests numbered topic pages built by
 * getVideoSearchQueryString, matches each page against the patterns from
 * getVideoSearchRegexPattern, and raises progress and item events until enough items are
 * collected. getVideoItem downloads a single video page and fills a VideoItem2 with metadata and
 * direct download addresses. Both methods check ParserInformation.Active first (skipped when
 * IsCheckMode is set), catch exceptions raised during the work and store them in their result
 * objects. The shared CancelVideoSearch flag stops a running search and is cleared once honoured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Diagnostics;
using SolteVan.Representations;
using SolteVan.VideoSites2;
using SolteVan.Common;
using System.Web;

namespace SolteVan.PortalParser { 
    /// <summary>
    /// <para>Parserklasse für die Videoseite www.metacafe.com</para>
    /// </summary>
    [Parser(Name = "Metacafe")]
    class MetacafeParser : VideoSiteParserBase2 {
        private const String flashVarPattern = @"<param id=""flashVars"" name=""flashvars"" value=""(?<VarValue>[^""]*)"" />";
        /// <summary>
        /// Matches one entry per format in the decoded flash variables. Url is the media address
        /// with JSON-escaped slashes and Key is the token appended as the __gda__ query parameter.
        /// The boolean and the two numeric fields before mediaURL are skipped by position, so their
        /// order must stay as written.
        /// </summary>
        private const String mediaUrlPattern = @"""(?<Format>[^""]*)"":{""[^""]*"":(true|false),""[^""]*"":[\d]*,""[^""]*"":[\d]*,""mediaURL"":""(?<Url>[^""]*)"",""key"":""(?<Key>[^""]*)""";
        private const String videoItemTagPattern = @"<meta\s*name=""keywords""\s*content=""(?<Tags>[^""]*)""\s*/>";
        private const String videoItemTitlePattern = @"<meta\s*name=""title""\s*content=""(?<Title>[^""]*)""\s*/>";
        private const String videoItemDescriptionPattern = @"<p><p>(?<Description>[^<]*)</p>\s*</p>";
        private const String videoItemVideoStatPattern = @"<a\s*href=""[^""]*""\s*class=""ga CategoryClick""\s*title=""[^""]*"">[^<]*</a>\s*<li>\s*<strong>[^<]*</strong>(?<Views>[^\|]*)\|[^<]*<strong>[^<]*</strong>(?<Rating>[^\|]*)[^<]*<strong>[^<]*</strong>(?<AddDate>[^<]*)";
        private const String videoItemUserNamePattern = @"<li>[^<]*<a\s*class=""ga SubmitterClick""\s*href=""[^""]*""\s*title=""(?<UserName>[^""]*)"">[^<]*</a>";
        private const String videoItemThumbnailUrlPattern = @"<link\s*rel=""image_src""\s*href=""(?<ThumbnailUrl>[^""]*)""\s*/>";
        /// <summary>
        /// The view count is read up to the first whitespace and must be followed by an ampersand,
        /// as in an &amp;nbsp; entity. Without one there is no match and Views keeps VideoItem2's
        /// not-found marker.
        /// </summary>
        private const String videoItemViewsPattern = @"</a>\s*<li>\s*<strong>[^<]*</strong>\s*(?<Views>[^\s]*)\s*&";
        private const String videoItemRatingsPattern = @"&nbsp;\s*<strong>[^<]*</strong>\s*(?<Rating>[^\s]*)\s*&";
        private const String videoItemAddDatePattern = @"<strong>[^<]*</strong>\s*(?<AddDate>[^<]*)</li>";

        public MetacafeParser() {
        }

        public MetacafeParser(ParserInformation2 ParserInfo) : base(ParserInfo) {          
        }

        /// <summary>
        /// Metadata fields are set only when their pattern matches. The outcome is UnknownError for
        /// an empty page, a caught exception or a missing VideoItem, and ParsingError when no
        /// flashvars parameter exists. Otherwise it is ContentFound.
        /// </summary>
        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult) {            
            VideoItemResult2 ItemResult = new VideoItemResult2();
            ItemResult.SearchResultItem = searchResult;
            ItemResult.ParserName = ParserInformation.ParserName;
                       
            try {
                // Outside check mode the exception is caught below. Because VideoItem is still
                // null at that point, the result becomes UnknownError.
                if (!ParserInformation.Active && !IsCheckMode) {
                    throw new PortalDeactivatedException();
                }

                VideoItem2 Item = new VideoItem2();
                Item.VideoPageUrl = searchResult.VideoPageURL;
                Item.Protocols = ParserInformation.Protocols;
                // Attaching the item before the request means a later failure still returns the
                // partly filled item alongside the error.
                ItemResult.VideoItem = Item;
                String videoPage = MakeRequestAndGetResponseText(searchResult.VideoPageURL, null, "Get", "text/html", ParserInformation.Encoding);
                if (!String.IsNullOrEmpty(videoPage)) {
                    Match match = Regex.Match(videoPage, videoItemTitlePattern);
                    if (match.Success) {
                        Item.Title = prepareString(match.Groups["Title"].Value);
                    }
                    match = Regex.Match(videoPage, videoItemDescriptionPattern);
                    if (match.Success) {
                        Item.Description = prepareString(match.Groups["Description"].Value);
                    }
                    match = Regex.Match(videoPage, videoItemViewsPattern);
                    if (match.Success) {
                        Item.Views = match.Groups["Views"].Value;
                    }
                    match = Regex.Match(videoPage, videoItemRatingsPattern);
                    if (match.Success) {
                        Item.Rating = match.Groups["Rating"].Value;
                    }
                    match = Regex.Match(videoPage, videoItemAddDatePattern);
                    if (match.Success) {
                        Item.PublishDate = prepareString(match.Groups["AddDate"].Value);
                    }
                    match = Regex.Match(videoPage, videoItemUserNamePattern);
                    if (match.Success) {
                        Item.Publisher = match.Groups["UserName"].Value;
                    }
                    match = Regex.Match(videoPage, videoItemThumbnailUrlPattern);
                    if (match.Success) {
                        Item.ThumbnailUrl = match.Groups["ThumbnailUrl"].Value;
                    }
                    Item.Tags = getTagList(videoPage);

                    // Only the first flashvars parameter is used. A page without one is a
                    // ParsingError even though its title and other metadata were already read.
                    MatchCollection mc = Regex.Matches(videoPage,flashVarPattern);
                    if (mc.Count > 0) {                        
                        string url = HttpUtility.UrlDecode(mc[0].Groups["VarValue"].Value);
                        MatchCollection mc2 = Regex.Matches(url, mediaUrlPattern);
                        if (mc2.Count > 0) {
                            foreach (Match m in mc2) {
                                String key = m.Groups["Key"].Value;
                                // Removing backslashes undoes the JSON slash escaping. For
                                // example, Url a\/b\/clip.flv with Key k1 becomes
                                // a/b/clip.flv?__gda__=k1.
                                String downloadUrl = m.Groups["Url"].Value.Replace(@"\","");
                                String finalUrl = String.Format("{0}?__gda__={1}",downloadUrl, key);
                                VideoInfo2 vi = new VideoInfo2();
                                vi.Url = finalUrl;
                                // The format string always inserts a question mark, so IndexOf
                                // finds one here. The extension comes from the part before it,
                                // giving .flv in the example above.
                                vi.Extension=Path.GetExtension(vi.Url.Substring(0,vi.Url.IndexOf("?")));
                                Item.Videos.Add(vi);
                            }
                        }
                    }
                    else {
                        ItemResult.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                    }
                }
                else {
                    ItemResult.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                }
            }
            catch (Exception e) {
                ItemResult.Exception = e;                
                ItemResult.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }
            
            // ExtractionResult still equal to Count means no branch above chose an outcome, since
            // VideoItemResult2 starts with that value. A null VideoItem overrides any earlier
            // outcome.
            if (ItemResult.VideoItem == null) {
                ItemResult.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }
            else if (ItemResult.ExtractionResult == VideoItemExtractionResult2.Count) {
                ItemResult.ExtractionResult = VideoItemExtractionResult2.ContentFound;
            }
            return ItemResult;
        }

        /// <summary>
        /// restResults holds how many items are still missing after each processed page. Items
        /// refused through the before-added event do not reduce it, so further pages are requested
        /// to replace them. For example, wanting 5 with 3 hits on page 1 leaves restResults at 2;
        /// page 2 is then read, and at its third hit the limit check returns the five items.
        /// </summary>
        public override VideoSearchResult2 getVideoSearchResult(string searchTerm, int wantedResultCount, bool SearchHDOnly) {            
            VideoSearchResult2 Results = new VideoSearchResult2();
            Results.SearchTerm = searchTerm;
            Results.SearchHQOnly = SearchHDOnly;
            DateTime TimeBeforeSearch = DateTime.Now;
            try {
                if (!ParserInformation.Active && !IsCheckMode) {
                    throw new PortalDeactivatedException();
                }
                else if (!ParserInformation.CanSearch && !IsCheckMode) {
                    throw new PortalNotSearchableException();
                }
                // This is thrown inside the try, so a non-positive count reaches the caller as
                // Results.Exception plus an error event.
                if (wantedResultCount <= 0) {
                    throw new Exception("The amount of results must be greater than 0.");
                }
                int SearchPage = 1;
                int restResults = wantedResultCount;
                String[] RegexPattern = getVideoSearchRegexPattern();
                int SuccessfulItemsAddedCount = 0;
                OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2());
                do {
                    int matchesCount = 0;
                    QueryString qs = getVideoSearchQueryString(searchTerm, SearchPage, wantedResultCount, SearchHDOnly);
                    String HTMLString = MakeRequestAndGetResponseText(qs, "Get", "text/html", ParserInformation.Encoding);
                    
                    foreach (String searchPattern in RegexPattern) {
                        MatchCollection matchResult = Regex.Matches(HTMLString, searchPattern);
                        matchesCount = matchResult.Count;
                        if (matchesCount != 0) {
                            for (int i = 0; i < matchResult.Count; i++) {
                                Results.Duration = DateTime.Now - TimeBeforeSearch;
                                // The limit is checked before adding, so after the last wanted
                                // item is added the method returns on the next hit. If the page
                                // runs out first, restResults reaches 0 and the final success
                                // event below fires instead.
                                if (Results.Videos.Count == wantedResultCount) {
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(Results));
                                    return Results;
                                }
                                else {
                                    ParserVideoSearchProgressEventArgs2 e = new ParserVideoSearchProgressEventArgs2(Results.Videos.Count);
                                    OnVideoSearchProgress(e);
                                    // Clearing the flag before returning keeps the next search
                                    // from stopping at once.
                                    if (CancelVideoSearch || e.Cancel) {
                                        CancelVideoSearch = false;
                                        OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(Results));
                                        return Results;
                                    }
                                    else {                                        
                                        VideoSearchResultItem2 Item = new VideoSearchResultItem2();
                                        Item.ParserName = this.ParserInformation.ParserName;
                                        Item.Publisher = prepareString(matchResult[i].Groups["UserName"].Value.Trim());
                                        Item.Duration = matchResult[i].Groups["Duration"].Value.Trim();

                                        Item.ThumbnailUrl = matchResult[i].Groups["ThumbnailUrl"].Value.Trim();
                                        Item.Title = prepareString(matchResult[i].Groups["Title"].Value.Trim());
                                        Item.Views = matchResult[i].Groups["Views"].Value.Trim();
                                        // The captured href is appended directly to BaseAddress
                                        // with no separator inserted.
                                        Item.VideoPageURL = String.Format("{0}{1}",this.ParserInformation.BaseAddress,matchResult[i].Groups["VideoPageUrl"].Value.Trim());
                                        Item.Description = prepareString(matchResult[i].Groups["Description"].Value.Trim());
                                        // Group names the pattern does not define read as empty
                                        // strings. IsHQ is therefore true only when a pattern
                                        // supplies a non-empty HD group, and the same applies to
                                        // UserName, Views and Description.
                                        Item.IsHQ = !String.IsNullOrEmpty(matchResult[i].Groups["HD"].Value);
                                        // Meeting an item already in the list ends the search
                                        // successfully instead of adding a duplicate. How items
                                        // compare depends on the list and item types.
                                        if (Results.Videos.Contains(Item)) {
                                            Results.Duration = DateTime.Now - TimeBeforeSearch;
                                            OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(Results));
                                            return Results;
                                        }
                                        else {
                                            BeforeParserVideoSearchItemAddedEventArgs2 e1 = new BeforeParserVideoSearchItemAddedEventArgs2(Item, Results.Videos.Count);
                                            OnBeforeVideoSearchItemAdded(e1);
                                            if (!e1.Cancel) {
                                                Results.Videos.Add(Item);
                                                OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(Item));
                                                SuccessfulItemsAddedCount++;
                                            }                                                                                      
                                        }
                                    }
                                }
                            }
                            restResults -= SuccessfulItemsAddedCount;
                            SuccessfulItemsAddedCount = 0;
                            SearchPage++;
                        }
                    }
                    // A page without matches ends the loop even if fewer items than wanted were
                    // found.
                    if (matchesCount == 0) {
                        restResults = 0;
                    }
                } while (restResults > 0);
            }
            catch (Exception ex) {
                Results.Exception = ex;
            }
            // This is reached after the loop or a caught exception. The early returns above raise
            // their own end event and skip it.
            Results.Duration = DateTime.Now - TimeBeforeSearch;
            if (Results.Exception == null) {
                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(Results));
            }
            else {
                OnVideoSearchError(new ParserVideoSearchErrorEventArgs2(Results.Exception));
            }
            return Results;
        }

        public override PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount) {
            // The deactivation check comes first, so a deactivated portal outside check mode
            // reports PortalDeactivatedException rather than the not-supported one.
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

        protected override string[] getVideoSearchRegexPattern() {
            List<String> PatternList = new List<String>();
            const String VideoPageUrl = "VideoPageUrl";
            const String Title = "Title";
            const String ID = "ID";
            const String ThumbnailUrl = "ThumbnailUrl";
            const String Duration = "Duration";
            // Each hit is an li whose link gives VideoPageUrl and Title and whose class holds the
            // numeric ID after its first hyphen. For example, class thumb-4711 big gives 4711. An
            // img for ThumbnailUrl and a span for Duration must follow in this order.
            PatternList.Add(@"<li[^>]*>\s*<a\s*href=""(?<" + VideoPageUrl + @">[^""]*)""\s*title=""(?<" + Title + @">[^""]*)""\s*class=""[^-]*-(?<" + ID + @">[\d]*)[^""]*""[^>]*>\s*<img\s*src=""(?<" + ThumbnailUrl + @">[^""]*)""[^>]*>\s*<span>(?<" + Duration + @">[^<]*)</span>");
            return PatternList.ToArray();
        }

        protected override string[] getPlaylistSearchRegexPattern() {
            List<String> PatternList = new List<String>();
            return PatternList.ToArray();
        }

        protected override QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly) {
            QueryString qs = new QueryString();
            // Only the term and page number shape the address. For example, term cat videos on
            // page 2 gives BaseAddress/f/topics/cat+videos/all/page-2/, because UrlEncode turns
            // spaces into plus signs.
            qs.Address = String.Format(@"{0}/f/topics/{1}/all/page-{2}/", ParserInformation.BaseAddress, HttpUtility.UrlEncode(searchTerm), pageNumberOrOffset);
            return qs;
        }

        protected override QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results) {
            throw new PlaylistNotSupportException();
        }     

        private ComparableBindingList<String> getTagList(String html) {
            ComparableBindingList<String> TagList = new ComparableBindingList<string>();
            Match matchResult = Regex.Match(html, videoItemTagPattern);
            if (matchResult.Success) {
                String tags = matchResult.Groups["Tags"].Value;
                // Empty entries from doubled or trailing commas are dropped, so news,,sport,
                // yields two tags. A page without the keywords meta tag gives an empty list.
                String[] list = tags.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (String s in list) {
                    TagList.Add(prepareString(s));
                }
            }
            return TagList;
        }

        #region IsQueryString

        public override bool IsPlaylistQueryString(String url) {
            return false;
        }

        public override bool IsVideoQueryString(String queryString) {
            try {
                Uri url = new Uri(queryString);
                // The host must be listed in ParserInformation.Addresses and the text must contain
                // /watch/. Relative or malformed input makes the Uri constructor throw, which
                // returns false.
                return ParserInformation.Addresses.Contains(url.Host) && Regex.IsMatch(queryString, "/watch/");
            }
            catch (Exception) {
                return false;
            }
        }
        #endregion
    }
}
