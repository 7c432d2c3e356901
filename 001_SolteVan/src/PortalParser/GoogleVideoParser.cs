/*
 * Scrapes one video portal in two stages. getVideoSearchResult fetches a results page, matches
 * each entry with the pattern from getVideoSearchRegexPattern, and turns every entry that carries
 * a docid into a VideoSearchResultItem2. getVideoItem later takes one such item, downloads its
 * page, and pulls out metadata, a thumbnail, optional freeze frames and the video address.
 * getDocIDFromPageUrl is the gate both stages share: an entry or page with no docid is skipped or
 * reported as UnknownError. Every public entry point first refuses to run when the portal is
 * inactive and IsCheckMode is off, and the playlist members only throw.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SolteVan.VideoSites2;
using System.Text.RegularExpressions;
using System.Web;
using SolteVan.Representations;
using SolteVan.Common;
using SolteVan.VideoSites1;

namespace SolteVan.PortalParser
{
    /// <summary>
    /// ParserInformation, IsCheckMode, CancelVideoSearch, MakeRequestAndGetResponseText and the
    /// On... event raisers used below all come from the base class.
    /// </summary>
    [Parser(Name="GoogleVideo")]
    internal class GoogleVideoParser : VideoSiteParserBase2
    {
        /// <summary>
        /// Accepts an optional minus sign followed by any run of digits, including none. From
        /// "videoplay?docid=-42&amp;hl=en" it captures "-42", while "docid=x" still matches with an
        /// empty DocID.
        /// </summary>
        const string docIdFromPageUrlPattern =      @"docid=(?<DocID>(-)?[\d]*)";
        const string rawUrlFromVideoPagePattern =   @"videoUrl\\u003d(?<RowUrl>.*)";
        /// <summary>
        /// Duration stops at the first '&amp;', so an entity such as &amp;nbsp; after the value is
        /// left out of the capture.
        /// </summary>
        const string videoItemDurationPattern =     @"<span\s*class=[^\s]*\s*id=video-duration>(?<Duration>[^&]*)[^<]*</span>";
        const string videoItemAddDatePattern =      @"<span\s*class=[^\s]*\s*id=video-date>(?<AddDate>[^<]*)</span>";
        const string videoItemDescriptionPattern =  @"<span id=video-description>(?<Description>[^<]*)</span>";
        const string videoItemUserNamePattern =     @"<span id=video-description>[^\n]*\n([^ ]* ){2}(?<UserName>[^<]*)</span>";
        const string videoItemTitlePattern =        @"<div\s*class=""[^""]*""\s*id=video-title>(?<Title>[^<]*)</div>";
        /// <summary>
        /// Both filmstrip values are read from script text in the video page, and the duration is
        /// appended as dur= when the strip page address is built.
        /// </summary>
        const string videoItemFilmStripUrlPattern = @"filmstrip_url:'(?<StripUrl>[^']*)'," ;
        const string videoItemFilmStripDurationPattern = @"duration:'(?<StripDuration>[^']*)'," ;
        /// <summary>
        /// Each match is one frame: Second comes from the seconds attribute of the outer div,
        /// ImageUrl from the img src, and Time from the caption div. Only Second and ImageUrl are
        /// copied into a FreezeFrame2.
        /// </summary>
        const string freezeImagePattern =           @"<div\s*class=[^\s]*\s*seconds=(?<Second>[^>]*)>\s*<div[^>]*>\s*<img\s*src=(?<ImageUrl>[^>]*)>\s*</div>\s*<div[^>]*>(?<Time>[^<]*)</div>\s*</div>";

        #region Constructor
        public GoogleVideoParser() : base() { }

        public GoogleVideoParser(ParserInformation2 ParserInfo) : base(ParserInfo) { }
        #endregion

        #region Video Site Parser Base Implementation

        /// <summary>
        /// Failures inside the try are recorded in the returned VideoItemResult2 as
        /// ExtractionResult and, for exceptions, as Exception instead of propagating. The result
        /// carries the search item and parser name even when the portal is inactive.
        /// </summary>
        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2  searchResult)
        {
            VideoItemResult2 vir2 = new VideoItemResult2();
            vir2.SearchResultItem = searchResult;
            vir2.ParserName = ParserInformation.ParserName;
            try
            {
                // Thrown so that the catch below records the exception and sets UnknownError;
                // VideoItem stays null in that case.
                if (!ParserInformation.Active && !IsCheckMode)
                {
                    throw new PortalDeactivatedException();
                }
                
                VideoItem2 vItem = new VideoItem2();
                vItem.VideoPageUrl = searchResult.VideoPageURL;
                vItem.Protocols = ParserInformation.Protocols;
                // The item is attached before any parsing, so fields found before a later failure
                // are still returned.
                vir2.VideoItem = vItem;

                // getDocIDFromPageUrl throws on a null or empty address, and the outer catch turns
                // that into UnknownError. An address without a docid returns empty and skips the
                // download.
                string docID = getDocIDFromPageUrl(searchResult.VideoPageURL);

                if (!string.IsNullOrEmpty(docID))
                {
                    string responseText = MakeRequestAndGetResponseText(searchResult.VideoPageURL, null, "Get", "text/html", ParserInformation.Encoding);

                    if (!string.IsNullOrEmpty(responseText))
                    {
                        Match m;
                        // Each metadata pattern is optional: a field that does not match keeps the
                        // value VideoItem2 was created with.
                        m = Regex.Match(responseText, videoItemAddDatePattern);
                        if (m.Success)
                        {
                            vItem.PublishDate = m.Groups["AddDate"].Value;
                        }

                        m = Regex.Match(responseText, videoItemDescriptionPattern);
                        if (m.Success)
                        {
                            vItem.Description = prepareString(m.Groups["Description"].Value);
                        }

                        m = Regex.Match(responseText, videoItemTitlePattern);
                        if (m.Success)
                        {
                            vItem.Title = prepareString(m.Groups["Title"].Value);
                        }
                        // The thumbnail is best effort: any exception in this block is swallowed,
                        // leaving ThumbnailUrl unchanged and ExtractionResult untouched.
                        try
                        {

                            string strSearchFor = @"thumbnailUrl\x3d";
                            int nIndex = responseText.IndexOf(strSearchFor);

                            string End = @"\x26docid";
                            string thumbnailUrl = responseText.Remove(0, nIndex + strSearchFor.Length);
                            thumbnailUrl = thumbnailUrl.Substring(0, thumbnailUrl.IndexOf(End));
                            thumbnailUrl = HttpUtility.UrlDecode(thumbnailUrl);

                            vItem.ThumbnailUrl = thumbnailUrl;
                        }
                        catch
                        { }

                        m = Regex.Match(responseText, videoItemFilmStripUrlPattern);
                        if (m.Success)
                        {
                            Match duration = Regex.Match(responseText, videoItemFilmStripDurationPattern);
                            vItem.FreezeFrames = GetFreezFramesFromStripPage(string.Format("{0}{1}&dur={2}&scrolltype=1", ParserInformation.BaseAddress,m.Groups["StripUrl"].Value,duration.Groups["StripDuration"].Value));
                        }

                        string duration2 = null;
                        m = Regex.Match(responseText, videoItemDurationPattern);
                        if (m.Success)
                        {
                            duration2 = m.Groups["Duration"].Value;
                        }

                        // If any marker is missing, IndexOf returns -1 and Remove throws on the
                        // negative index or count. The catch then marks ParsingError, and no
                        // VideoInfo2 is added.
                        try
                        {

                            VideoInfo2 vInfo = new VideoInfo2();
                            vInfo.Duration = duration2;

                            string tmp = responseText;

                            tmp = responseText.Remove(0, tmp.IndexOf(@"/googleplayer.swf?videoUrl"));
                            tmp = tmp.Remove(0, tmp.IndexOf("http"));
                            tmp = tmp.Remove(tmp.IndexOf(@"\x26thumbnailUrl"));
                            tmp = HttpUtility.UrlDecode(tmp);

                            vInfo.Url = tmp;

                            vInfo.Extension = ".flv";

                            vItem.Videos.Add(vInfo);
                        }
                        catch
                        {
                            vir2.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                        }

                    }
                    else
                    {
                        // An empty page body is reported as UnknownError, not ParsingError.
                        vir2.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                    }
                }
                else
                {
                    vir2.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                }


            }
            catch (Exception ex)
            {
                vir2.Exception = ex;
                vir2.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }

            // The branches above assign ParsingError or UnknownError. A result still at Count
            // becomes ContentFound, and any other value is kept; a null VideoItem means the
            // failure happened before the item was attached.
            if (vir2.VideoItem == null)
            {
                vir2.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }
            else
            {
                if (vir2.ExtractionResult == VideoItemExtractionResult2.Count)
                {
                    vir2.ExtractionResult = VideoItemExtractionResult2.ContentFound;
                }
            }

            return vir2;
        }

        /// <summary>
        /// Requests only the first results page and walks its matches in order. It returns as soon
        /// as wantedResultCount items are collected, a cancel is requested, or a duplicate item
        /// appears. Exceptions, including the check on wantedResultCount, are stored on the result
        /// and reported through OnVideoSearchError rather than thrown.
        /// </summary>
        public override VideoSearchResult2 getVideoSearchResult(string searchTerm, int wantedResultCount, bool SearchHDOnly)
        {
            VideoSearchResult2 vsr2 = new VideoSearchResult2();            
            vsr2.SearchTerm = searchTerm;
            vsr2.SearchHQOnly = SearchHDOnly;
            DateTime dtStartSearch = DateTime.Now;
            string responseText;
            int currentPageNumber = 0;
            int remainingResultCount = wantedResultCount;
            int i = 0;
            int matches = 0;

            try {
                if (!ParserInformation.Active && !IsCheckMode)
                {
                    throw new PortalDeactivatedException();
                }

                if (!ParserInformation.CanSearch && !IsCheckMode)
                {
                    throw new PortalNotSearchableException();
                }

                // Zero or a negative count is rejected, and the catch below turns this into an
                // error event rather than an empty success.
                if (wantedResultCount <= 0)
                {
                    throw new Exception("The amount of results must be greater than 0.");
                }

                string[] regexPattern = getVideoSearchRegexPattern();
                OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2());

                SolteVan.Representations.QueryString qs = getVideoSearchQueryString(searchTerm, currentPageNumber, wantedResultCount, SearchHDOnly);
                responseText = MakeRequestAndGetResponseText(qs, "Get", "text/html", ParserInformation.Encoding);

                // Highlight tags are stripped first because the Title group only takes text up to
                // the next '<' and would otherwise stop at the first highlighted word.
                responseText = responseText.Replace("<em>", "");
                responseText = responseText.Replace("</em>", "");
                responseText = responseText.Replace("<b>", "");
                responseText = responseText.Replace("</b>", "");

                foreach(string pattern in regexPattern){
                    MatchCollection mCollection = Regex.Matches(responseText, pattern);
                    matches = mCollection.Count;

                    if (matches == 0)
                        continue;
                    
                    for (int j = 0; j < mCollection.Count; j++)
                    {
                        vsr2.Duration = DateTime.Now - dtStartSearch;
                        
                        // The limit is checked before adding, at the start of the next match. If
                        // the page runs out of matches right after the last wanted item, control
                        // reaches the common success event at the end instead.
                        if (vsr2.Videos.Count == wantedResultCount)
                        {
                            OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(vsr2));
                            return vsr2;
                        }

                        ParserVideoSearchProgressEventArgs2 parserEA = new ParserVideoSearchProgressEventArgs2(vsr2.Videos.Count);
                        OnVideoSearchProgress(parserEA);

                        // Either the instance flag or a progress handler setting Cancel stops the
                        // search. The flag is reset before returning so that the next search on
                        // this parser is not cancelled at once.
                        if (CancelVideoSearch == true || parserEA.Cancel == true)
                        {
                            CancelVideoSearch = false;
                            OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(vsr2));
                            return vsr2;
                        }

                        VideoSearchResultItem2 VidResItem = new VideoSearchResultItem2();
                        VidResItem.ParserName = base.ParserInformation.ParserName;
                        // The search pattern has no Publisher or Description group, and Groups
                        // with an unknown name yields an empty value, so these fields get whatever
                        // prepareString returns for empty text.
                        VidResItem.Publisher = prepareString(prepareString(mCollection[j].Groups["Publisher"].Value.Trim()));
                        VidResItem.Duration = mCollection[j].Groups["Duration"].Value.Trim();
                        VidResItem.ThumbnailUrl = mCollection[j].Groups["ThumbnailUrl"].Value.Trim();

                        VidResItem.Title = prepareString(mCollection[j].Groups["Title"].Value.Trim());

                        VidResItem.VideoPageURL = HttpUtility.UrlDecode(mCollection[j].Groups["VideoPageUrl"].Value.Trim());
                        VidResItem.Description = prepareString(mCollection[j].Groups["Description"].Value.Trim());

                        // Entries whose address has no docid are skipped without being counted. An
                        // empty address group makes getDocIDFromPageUrl throw, which ends the
                        // whole search through the catch.
                        string docID = getDocIDFromPageUrl(mCollection[j].Groups["VideoPageUrl"].Value);
                        
                        if (!string.IsNullOrEmpty(docID))
                        {

                            // The embed code points the player at the docid rather than at the
                            // page address.
                            VidResItem.EmbeddedCode = base.GenerateEmbeddedCodeForPortal(string.Format("{0}/googleplayer.swf?docid={1}", base.ParserInformation.BaseAddress, docID));
                            VidResItem.ThumbnailUrl = base.removeHtmlSpecialChars(mCollection[j].Groups["ThumbnailUrl"].Value.Trim());

                            // Meeting an item that is already in the list ends the search as a
                            // success and keeps what was collected.
                            if (vsr2.Videos.Contains(VidResItem))
                            {
                                vsr2.Duration = DateTime.Now - dtStartSearch;
                                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(vsr2));
                                return vsr2;
                            }

                            // A handler can veto the item by setting Cancel; a vetoed item is
                            // neither added nor counted, and the loop moves on.
                            BeforeParserVideoSearchItemAddedEventArgs2 bpVidSeaIAEA2 = new BeforeParserVideoSearchItemAddedEventArgs2(VidResItem, vsr2.Videos.Count);
                            OnBeforeVideoSearchItemAdded(bpVidSeaIAEA2);
                            if (!bpVidSeaIAEA2.Cancel)
                            {
                                vsr2.Videos.Add(VidResItem);
                                OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(VidResItem));
                                
                                i++;
                            }

                            responseText.Replace(mCollection[j].Value, string.Empty);
                        }
                        else
                        { 
                            continue;
                        }
                    }

                    remainingResultCount -= i;
                    currentPageNumber += matches;
                }
                if (matches == 0)
                {
                    remainingResultCount = 0;
                }
            }
            catch (Exception ex) {
                vsr2.Exception = ex;
            }

            // Reached after the loops finish or after an exception. The early returns above raise
            // their own ended or stopped events and skip this.
            vsr2.Duration = DateTime.Now - dtStartSearch;
            if (vsr2.Exception == null)
            {
                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(vsr2));
            }
            else
            {
                OnVideoSearchError(new ParserVideoSearchErrorEventArgs2(vsr2.Exception));
            }
            return vsr2;
        }

        /// <summary>
        /// The activity check comes first, so an inactive portal reports PortalDeactivatedException
        /// instead of the playlist exception.
        /// </summary>
        public override PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount)
        {
            if (!ParserInformation.Active && !IsCheckMode)
            {
                throw new PortalDeactivatedException();
            }

            throw new PlaylistNotSupportException();
        }

        public override PlaylistResult2 getPlaylist(string url)
        {
            if (!ParserInformation.Active && !IsCheckMode)
            {
                throw new PortalDeactivatedException();
            }

            throw new PlaylistNotSupportException();
        }

        #endregion

        #region Not Public Methods
        protected override string[] getVideoSearchRegexPattern()
        {
            List<string> output = new List<string>();

            // One pattern per results entry: a nested table holding a /url?q= link with the page
            // address and thumbnail, a title link, and a span with an optional duration before a
            // dash followed by the publish date. Example: span text "3:12 - yesterday" gives
            // Duration "3:12 ", which is trimmed later, and PublishDate "yesterday".
            output.Add(@"<li[^>]*>\s*<table[^>]*>\s*<tr>\s*<td[^>]*>\s*<table[^>]*>\s*<tr>\s*<td[^>]*>\s*<a\s*href=""/url\?q=(?<VideoPageUrl>[^""]*)""[^>]*>\s*<img\s*src=""(?<ThumbnailUrl>[^""]*)""[^>]*>\s*</a>\s*</td>\s*<td[^>]*>\s*<a[^>]*>(?<Title>[^<]*)</a>\s*<br>\s*<span[^>]*>((?<Duration>[^-]*)-\s*)?(?<PublishDate>[^<]*)</span>\s*<br[^>]*>[^<]*<br[^>]*>\s*<cite[^>]*>[^<]*</cite>\s*</td>\s*</tr>\s*</table>\s*</td>\s*</tr>\s*</table>\s*</li>");
            
            return output.ToArray();
        }

        /// <summary>
        /// Empty, because this parser defines no playlist patterns.
        /// </summary>
        protected override string[] getPlaylistSearchRegexPattern()
        {
            List<string> output = new List<string>();

            return output.ToArray();
        }

        protected override SolteVan.Representations.QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly)
        {
            SolteVan.Representations.QueryString qs = new SolteVan.Representations.QueryString();
            qs.Address = string.Format("http://www.google.com/search", this.ParserInformation.BaseAddress);

            // The offset appears only after the '#', and the part before it always asks for ten
            // results. Example: "cat videos" with offset 0 gives
            // "q=cat+videos+site%3Agoogle.com&tbm=vid&tbo=p&num=10#q=cat+videos+site:google.com&tbm=vid&start=0".
            qs.Data = string.Format("q={0}+site%3Agoogle.com&tbm=vid&tbo=p&num=10#q={0}+site:google.com&tbm=vid&start={1}", HttpUtility.UrlEncode(searchTerm), pageNumberOrOffset.ToString());
            
            return qs;
        }

        protected override SolteVan.Representations.QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results)
        {
           throw new PlaylistNotSupportException();
        }

        private string getDocIDFromPageUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new Exception("url is null or empty");
            }
            
            // Decoding first means a docid inside an encoded address, such as "docid%3D42", is
            // still found as "42".
            url = HttpUtility.UrlDecode(url);

            Match matchDocId = Regex.Match(url, docIdFromPageUrlPattern);
            if (matchDocId.Success)
            {
                return matchDocId.Groups["DocID"].Value;
            }

            return string.Empty;
        }


        #endregion

        #region Methods aren't needed for GoogleVideo

        /// <summary>
        /// Always false, so no address is treated as a playlist.
        /// </summary>
        public override bool IsPlaylistQueryString(string url)
        {
            return false;
        }

        #endregion

        #region FreezeFrames

        /// <summary>
        /// Downloads the strip page and turns each freezeImagePattern match into a FreezeFrame2, in
        /// page order. An empty address or a page with no matches gives an empty list.
        /// </summary>
        private ComparableBindingList<FreezeFrame2> GetFreezFramesFromStripPage(string stripPageUrl)
        {
            ComparableBindingList<FreezeFrame2> output = new ComparableBindingList<FreezeFrame2>();
            if (!string.IsNullOrEmpty(stripPageUrl))
            {
                SolteVan.Representations.QueryString qs = new SolteVan.Representations.QueryString();
                qs.Address = stripPageUrl;

                string htmlCode = MakeRequestAndGetResponseText(qs, "Get", "text/html", this.ParserInformation.Encoding);

                MatchCollection mCollection = Regex.Matches(htmlCode, freezeImagePattern);

                foreach (Match m in mCollection)
                {
                    FreezeFrame2 freezFrame = new FreezeFrame2();
                    freezFrame.Url = m.Groups["ImageUrl"].Value;
                    freezFrame.Time = m.Groups["Second"].Value;
                    output.Add(freezFrame);
                }
            }

            return output;
        }

        #endregion

        public override bool IsVideoQueryString(string queryString)
        {
            try
            {
                Uri myUri = new Uri(queryString);

                if (!ParserInformation.Addresses.Contains(myUri.Host))
                {
                    return false;
                }

                Match match = Regex.Match(queryString, @"videoplay\?docid=");
                if (!match.Success)
                {
                    return false;
                }

                return true;

            }
            catch (Exception)
            {

                return false;
            }
        }
    }
}
