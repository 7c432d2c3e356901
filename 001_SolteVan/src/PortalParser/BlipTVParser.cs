/*
 * Scrapes a video portal for the parser framework. getVideoSearchResult requests HTML search pages
 * one by one and turns each match of the search pattern into a search item, raising the base
 * class's progress, cancel and item events along the way. getVideoItem takes a video page URL,
 * cuts the numeric ID off its end, fetches that ID's RSS feed and fills the item and its media
 * entries from the field patterns. ParserInformation supplies the base address, the encoding and
 * the active and searchable flags, and check mode bypasses those flags. Playlist operations are
 * refused with exceptions, and IsVideoQueryString decides by host whether a URL belongs here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel;
using SolteVan.Common;
using SolteVan.Representations;
using SolteVan.VideoSites2;

namespace SolteVan.PortalParser
{
	/// <summary>
	/// A parser for <c>Blips TV.com</c>
	/// </summary>
    [Parser(Name="BlipTV")]
    class BlipTVParser : VideoSiteParserBase2
    {
        private const string videoFormatUrlPattern = @"{""name"" : "".*Video[^(]* \(.(?<VideoFormat>[^)]*)\)"", ""attribute"" : ""(?<VideoUrl>[^""]*)""";
        /// <summary>
        /// Only the first thumbnail element in the feed is used, and the url attribute must be
        /// followed directly by '/&gt;' with no space.
        /// </summary>
        private const string videoItemThumbnailUrlPattern = @"<media:thumbnail\s*url=""(?<ThumbnailUrl>[^""]*)""/>";
        private const string videoItemTagPattern = @"<media:keywords>(?<Tags>[^<]*)</media:keywords>";
        private const string videoItemAddDatePattern = @"<pubDate>(?<AddDate>[^<]*)</pubDate>";
        /// <summary>
        /// Anchored at an &lt;item&gt; that opens with guid, link and title in that order, so a
        /// title outside such an item block is never matched and the first item's title wins.
        /// </summary>
        private const string videoItemTitlePattern = @"<item>\s*<guid[^>]*>[^<]*</guid>\s*<link>[^<]*</link>\s*<title>(?<Title>[^<]*)</title>";
        private const string videoItemUserNamePattern = @"<blip:user>(?<UserName>[^<]*)</blip:user>";
        private const string videoItemDecriptionPattern = @"<blip:puredescription>(?<Description>[^<]*)</blip:puredescription>";
        /// <summary>
        /// Each match gives the URL, height and width for one VideoInfo2 in getVideoItem. Height
        /// must come before width on the same line as the url, because '.' stops at line breaks
        /// without RegexOptions.Singleline.
        /// </summary>
        private const string videoItemMediaInformationPattern = @"<media:content\s*url=""(?<VideoUrl>[^""]*)"".*height=""(?<VideoHeight>[^""]*)"".*width=""(?<VideoWidth>[^""]*)""/>";
        
		/// <summary>
		/// Initializes a new instance of the <see cref="BlipTVParser"/> class.
		/// </summary>
        public BlipTVParser()
            : base()
        {
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="BlipTVParser"/> class.
		/// </summary>
		/// <param name="ParserInfo">The parser info.</param>
        public BlipTVParser(ParserInformation2 ParserInfo)
            : base(ParserInfo)
        {
        }

        /// <summary>
        /// Builds the item result from the page URL by reading the feed of the ID found there. No
        /// hyphen in the URL gives ParsingError and an empty feed gives UnknownError. A feed
        /// without media entries gives ParsingError, with the other fields still filled. Any
        /// exception is stored in the result as UnknownError.
        /// </summary>
        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult)
        {
            VideoItemResult2 result = new VideoItemResult2();
            result.SearchResultItem = searchResult;
            result.ParserName = ParserInformation.ParserName;
			
            try
            {
				// Check mode lets a deactivated portal still be queried. Otherwise the exception
				// is caught below, and because VideoItem is still null the result ends as
				// UnknownError.
				if (!ParserInformation.Active && !IsCheckMode)
					throw new PortalDeactivatedException();

                VideoItem2 item = new VideoItem2();
                item.VideoPageUrl = searchResult.VideoPageURL;
                item.Protocols = ParserInformation.Protocols;
				
                // The item is attached before any parsing, so a later failure still returns the
                // partly filled item. Only failures before this line leave VideoItem null.
                result.VideoItem = item;
                // The greedy .* backs off to the last hyphen, so '.../some-show-title-4711' gives
                // ID '4711'. A URL with a hyphen but no digits after it still matches, with an
                // empty ID.
                Match m = Regex.Match(searchResult.VideoPageURL, ".*-(?<ID>[\\d]*)");
                if (m.Success)
                {
                    string ID = m.Groups["ID"].Value;
                    // With ID '4711' this requests BaseAddress + '/rss/flash/4711', decoded with
                    // the portal's configured encoding.
                    string actionUrl = string.Format("{0}/rss/flash/{1}", base.ParserInformation.BaseAddress, ID);
                    string feed = MakeRequestAndGetResponseText(actionUrl, null, "Get", "text/html", ParserInformation.Encoding);
                    if (!string.IsNullOrEmpty(feed))
                    {
                        // Every field is optional: a pattern that fails leaves that property as
                        // the new VideoItem2 had it.
                        Match matchThumbnail = Regex.Match(feed, videoItemThumbnailUrlPattern);
                        if (matchThumbnail.Success)
                        {
                            item.ThumbnailUrl = matchThumbnail.Groups["ThumbnailUrl"].Value;
                        }
                        Match matchAddDate = Regex.Match(feed, videoItemAddDatePattern);
                        if (matchAddDate.Success)
                        {
                            item.PublishDate = matchAddDate.Groups["AddDate"].Value;
                        }
                        Match matchTitle = Regex.Match(feed, videoItemTitlePattern);
                        if (matchTitle.Success)
                        {
                            // Title, publisher, description and tags pass through prepareString.
                            // The thumbnail URL and the publish date text are stored exactly as
                            // matched.
                            item.Title = prepareString(matchTitle.Groups["Title"].Value);
                        }
                        Match matchUser = Regex.Match(feed, videoItemUserNamePattern);
                        if (matchUser.Success)
                        {
                            item.Publisher = prepareString(matchUser.Groups["UserName"].Value);
                        }
                        Match matchDescription = Regex.Match(feed, videoItemDecriptionPattern);
                        if (matchDescription.Success)
                        {
                            item.Description = prepareString(matchDescription.Groups["Description"].Value);
                        }
                        item.Tags = getTagList(feed);
                        MatchCollection matchMediaInformation = Regex.Matches(feed, videoItemMediaInformationPattern);
                        if (matchMediaInformation.Count > 0)
                        {
                            foreach (Match matchMedia in matchMediaInformation)
                            {
                                VideoInfo2 info = new VideoInfo2();
                                info.Url = matchMedia.Groups["VideoUrl"].Value;
                                // The extension is taken from the URL, so '.../clip.mp4' gives
                                // '.mp4'.
                                info.Extension = System.IO.Path.GetExtension(info.Url);
                                // A width or height that does not parse as int drops only this
                                // entry. Videos can therefore stay empty while the result still
                                // becomes ContentFound.
                                try
                                {
                                    int width = int.Parse(matchMedia.Groups["VideoWidth"].Value);
                                    int height = int.Parse(matchMedia.Groups["VideoHeight"].Value);
                                    info.Resolution = new Resolution2(width, height);
                                    item.Videos.Add(info);
                                }
                                catch (Exception) { }
                            }
                        }
                        else
                            result.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                    }
                    else
                        result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                }
                else
                    result.ExtractionResult = VideoItemExtractionResult2.ParsingError;
            }
            catch (Exception ex)
            {
                result.Exception = ex;
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }

            // Count marks an outcome that was never recorded: if the item exists and no branch set
            // a result, it becomes ContentFound. A null item always ends as UnknownError.
            if (result.VideoItem == null)
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            else if (result.ExtractionResult == VideoItemExtractionResult2.Count)
                result.ExtractionResult = VideoItemExtractionResult2.ContentFound;
            return result;
        }

        /// <summary>
        /// Pages through search results until wantedResultCount items are collected, a page yields
        /// no matches, a repeated item appears or a handler cancels. Errors inside the try are
        /// stored in result.Exception and reported through VideoSearchError. Normal ends raise
        /// VideoSearchSuccessfullEnded instead.
        /// </summary>
        public override VideoSearchResult2 getVideoSearchResult(string searchTerm, int wantedResultCount, bool SearchHDOnly)
        {
            VideoSearchResult2 result = new VideoSearchResult2();
            result.SearchTerm = searchTerm;
            result.SearchHQOnly = SearchHDOnly;
            DateTime start = DateTime.Now;
            string responseString;

            try
            {
				// Check mode skips both the active and the searchable checks. These checks and the
				// count check all throw before VideoSearchStarted, so the caller then sees only
				// VideoSearchError.
				if (!ParserInformation.Active && !IsCheckMode)
					throw new PortalDeactivatedException();

				if (!ParserInformation.CanSearch && !IsCheckMode)
					throw new PortalNotSearchableException();

				if (wantedResultCount <= 0)
					throw new Exception("The amount of results must be greater than 0.");

                int page = 1;
                // numberOfResults counts what is still missing. It drops only by the items
                // actually added on each page, so items rejected by BeforeVideoSearchItemAdded are
                // sought on later pages.
                int numberOfResults = wantedResultCount;
                string[] patterns = getVideoSearchRegexPattern();

                int resultCount = 0;
				OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2(ParserInformation));
                do
                {
                    int matchCount = 0;
                    // wantedResultCount is passed along, but only the page number reaches the URL.
                    QueryString qstrQuery = getVideoSearchQueryString(searchTerm, page, wantedResultCount, SearchHDOnly);
                    responseString = MakeRequestAndGetResponseText(qstrQuery, "Get", "text/html", ParserInformation.Encoding);
                    foreach (string pattern in patterns)
                    {
                        
                        MatchCollection collection = Regex.Matches(responseString, pattern);
                        matchCount = collection.Count;
                        if (collection.Count != 0)
                        {
                            for (int i = 0; i < collection.Count; i++)
                            {
                                result.Duration = DateTime.Now - start;
                                // The target check runs before each match becomes an item. With 25
                                // wanted and 20 taken from page 1, page 2 returns on its sixth
                                // match. If page 2 has only five matches, the loop ends because
                                // numberOfResults reaches 0.
                                if (result.Videos.Count == wantedResultCount)
                                {
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));
                                    return result;
                                }
                                ParserVideoSearchProgressEventArgs2 progressArgs = new ParserVideoSearchProgressEventArgs2(result.Videos.Count);
                                OnVideoSearchProgress(progressArgs);

                                // The shared CancelVideoSearch flag or a progress handler's Cancel
                                // stops the search. The flag is reset so the next search on this
                                // instance does not stop at once.
                                if (CancelVideoSearch || progressArgs.Cancel)
                                {
                                    CancelVideoSearch = false;
                                    OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(result));
                                    return result;
                                }

                                VideoSearchResultItem2 item = new VideoSearchResultItem2();
                                item.ParserName = base.ParserInformation.ParserName;
                                item.Publisher = prepareString(collection[i].Groups["UserName"].Value);
                                item.ThumbnailUrl = collection[i].Groups["VideoThumbnail"].Value;
                                item.Title = prepareString(collection[i].Groups["Title"].Value);
                                // The card's href is relative and gets BaseAddress prepended. The
                                // embed code points at BaseAddress + '/play/' + ID.
                                item.VideoPageURL = string.Format("{0}{1}", base.ParserInformation.BaseAddress, collection[i].Groups["VideoPageUrl"].Value);
                                item.EmbeddedCode = base.GenerateEmbeddedCodeForPortal(string.Format("{0}/play/{1}", base.ParserInformation.BaseAddress, collection[i].Groups["ID"].Value));
                                // An item that the list's Contains already finds ends the whole
                                // search as a success, rather than skipping to the next match.
                                if (result.Videos.Contains(item))
                                {
                                    result.Duration = DateTime.Now - start;
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));
                                    return result;
                                }
                                BeforeParserVideoSearchItemAddedEventArgs2 e = new BeforeParserVideoSearchItemAddedEventArgs2(item, result.Videos.Count);
                                OnBeforeVideoSearchItemAdded(e);
                                // Only items that a BeforeVideoSearchItemAdded handler did not
                                // cancel are stored, counted and announced.
                                if (!e.Cancel)
                                {
                                    result.Videos.Add(item);
                                    OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(item));
                                    resultCount++;
                                }
                                responseString.Replace(collection[i].Value, string.Empty);
                            }
                            numberOfResults -= resultCount;
                            resultCount = 0;
                            page++;
                        }
                    }
                    // A page without matches ends paging, including when the markup no longer fits
                    // the pattern. The search then ends as a success with whatever was collected.
                    if (matchCount == 0)
                        numberOfResults = 0;
                } while (numberOfResults > 0);
            }
            catch (Exception ex)
            {
                result.Exception = ex;
            }
            result.Duration = DateTime.Now - start;
            if (result.Exception == null)
                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));
            else
            {
                OnVideoSearchError(new ParserVideoSearchErrorEventArgs2(result.Exception));
            }
            return result;
        }

        public override PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount)
        {
            if (!ParserInformation.Active && !IsCheckMode)
                throw new PortalDeactivatedException();
            // Deactivation is reported ahead of the missing playlist support, and both exceptions
            // reach the caller directly.
            throw new PlaylistNotSupportException();
        }

        public override PlaylistResult2 getPlaylist(string url)
        {
            if (!ParserInformation.Active && !IsCheckMode)
                throw new PortalDeactivatedException();
            throw new PlaylistNotSupportException();
        }

        /// <summary>
        /// Returns one pattern that walks a result card's markup element by element. It tolerates
        /// whitespace but not reordered or extra elements. Its group names must match those read in
        /// getVideoSearchResult, because a renamed group gives empty strings there, not an error.
        /// </summary>
        protected override string[] getVideoSearchRegexPattern()
        {
            List<string> lstRegex = new List<string>();
            string groupID = "ID";
            string groupVideoPageUrl = "VideoPageUrl";
            string groupVideoThumbnail = "VideoThumbnail";
            string groupPublisher = "UserName";
            string groupTitle = "Title";
            string groupAddDate = "AddDate";
            string groupDescription = "Description";
            lstRegex.Add(@"<li>\s*<div\s*class=""EpisodeCard[^""]*""\s*data-episode=""(?<" + groupID +
                @">[^""]*)"">\s*<!--[^-]*-->\s*<a\s*class=""EpisodeThumb""\s*href=""(?<" + groupVideoPageUrl + @">[^""]*)"">\s*" +
                @"<span[^>]*>[^<]*</span>\s*<img\s*src=""(?<" + groupVideoThumbnail + @">[^""]*)""[^>]*>\s*</a>\s*<div[^>]*>\s*<a[^>]*>\s*<img[^>]*>\s*[^<]*" +
                @"</a>\s*<div[^>]*>\s*<div[^>]*>\s*<h[\d]*\s*title=""(?<" + groupTitle + @">[^""]*)"">\s*<a[^>]*>[^<]*</a>\s*</h[\d]*>\s*<h[\d]*>\s*<a[^>]*>" +
                @"(?<" + groupPublisher + @">[^<]*)</a>\s*</h[\d]*>\s*<div[^>]*>(?<" + groupAddDate + @">[^<]*)</div>\s*<div[^>]*>\s*<p[^>]*>(?<" + groupDescription + 
                @">[^<]*)</p>\s*</div>\s*</div>\s*</div>\s*</div>\s*</div>\s*</li>");
            return lstRegex.ToArray();
        }
        
        /// <summary>
        /// There are no playlist patterns, so the returned array is empty.
        /// </summary>
        protected override string[] getPlaylistSearchRegexPattern()
        {
            List<string> lstRegex = new List<string>();
            return lstRegex.ToArray();
        }

        protected override QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly)
        {
            // For 'cats dogs' on page 2 this yields BaseAddress + '/search/get_episode_results'
            // with 'q=cats%20dogs&page=2&no_wrap=1'. The results argument is not used.
            string actionUrl = string.Format("{0}/search/get_episode_results", base.ParserInformation.BaseAddress);
            // The term is inserted URL encoded; page is 1-based from the caller.
            string queryString = string.Format("q={0}&page={1}&no_wrap=1", Uri.EscapeDataString(searchTerm), pageNumberOrOffset.ToString());
            QueryString qstr = new QueryString(actionUrl, queryString);
            return qstr;
        }

        protected override QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results)
        {
            // Always throws, because this parser has no playlist search.
            throw new PlaylistNotSupportException();
        }

        /// <summary>
        /// Splits the first media:keywords text on commas and drops empty pieces. 'a, b,,c' gives
        /// 'a', ' b' and 'c' before prepareString. If there is no keywords element, the list is
        /// empty.
        /// </summary>
        private ComparableBindingList<string> getTagList(string html)
        {
            ComparableBindingList<string> list = new ComparableBindingList<string>();
            Match tags = Regex.Match(html, videoItemTagPattern);
            if(tags.Success  )
            {
                string str = tags.Groups["Tags"].Value;
                string[] collection = str.Split( new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
                foreach (string tagstring in collection)
                    list.Add(prepareString(tagstring));
            }
            return list;
        }

        public override bool IsPlaylistQueryString(string url)
        {
            // This parser recognises no URL as a playlist.
            return false;
        }

        public override bool IsVideoQueryString(string queryString)
        {
            try
            {
                // A relative or malformed URL makes the Uri constructor throw, which is reported
                // as false. Otherwise the URL's host must be contained in
                // ParserInformation.Addresses.
                Uri queryUri = new Uri(queryString);
                return ParserInformation.Addresses.Contains(queryUri.Host) && Regex.IsMatch(queryString, @"/([^-]*-)*[\d]*");
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
