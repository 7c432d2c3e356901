/*
 * Scrapes a video portal's HTML with regular expressions to fill the framework's result objects: a
 * single video, paged video searches, paged playlist searches and one playlist page. getVideoItem
 * downloads a watch page, reads its metadata with the constant patterns, and builds one .flv URL
 * from the thumbnail link's path plus the video ID. Both search methods run the same loop. They
 * build a paged query, apply each pattern from the matching table, turn matches into items and
 * raise the base class's progress, before-added, added, stopped, ended and error events. Playlist
 * search calls getPlaylist for each hit that IsPlaylistQueryString accepts.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using SolteVan.Common;
using SolteVan.Representations;
using SolteVan.VideoSites2;

#endregion

namespace SolteVan.PortalParser
{
    [Representations.Parser(Name="MyVideo")]
    class MyVideoParser : VideoSiteParserBase2
    {
        #region Relative expression

        /// <summary>
        /// VideoID is the path segment right after "watch/" in the video_src link. getVideoItem
        /// puts it between the download path and the extension.
        /// </summary>
        private const string videoSourcePattern = "<link rel='video_src' href='.*watch/(?<VideoID>[^/]*)/[^']*' />";
        private const string downloadPathPattern = "<link rel='image_src' href='(?<Path>[^/]*[/]*[^.]*.[^.]*.[^/]*/[^/]*/[^/]*/[^/]*/)[^']*' />";
        /// <summary>
        /// The next three patterns read the text of Attribute elements by their name attribute:
        /// ratingcount becomes Views, name becomes Title and date becomes AddDate. The values are
        /// kept as the raw strings.
        /// </summary>
        private const string videoItemViewsPattern = "<Attribute\\s*name=\"ratingcount\">(?<Views>[^<]*)</Attribute>";
        private const string videoItemTitlePattern = "<Attribute\\s*name=\"name\">(?<Title>[^<]*)</Attribute>";
        private const string videoItemAddDatePattern = "<Attribute\\s*name=\"date\">(?<AddDate>[^<]*)</Attribute>";
        /// <summary>
        /// Tags is the content div that directly follows a details-name div. Only the first such
        /// pair on the page is used, and getTagList splits its text into separate tags.
        /// </summary>
        private const string videoItemTagPattern = "<div\\s*class='floatLeft\\s*vds_video_details_name'>[^<]*</div><div\\s*class='floatLeft\\s*vds_video_details_content'>(?<Tags>[^<]*)</div>\\s*<div\\s*class='clear'>\\s*</div>";
        /// <summary>
        /// The publisher is the link text of the anchor inside a floatLeft div that carries the
        /// three mouse handlers. The title attribute is skipped.
        /// </summary>
        private const string videoItemUserNamePattern = "<div\\s*class='floatLeft'>[^<]*<a\\s*href='[^']*'\\s*title='[^']*\\s*'\\s*onmouseover=\"[^\"]*\"\\s*onmouseout=\"[^\"]*\"\\s*onmousemove=\"[^\"]*\">(?<UserName>[^<]*)</a>";
        /// <summary>
        /// This reads the same image_src link as downloadPathPattern, but it keeps the whole href
        /// as the thumbnail.
        /// </summary>
        private const string videoItemThumbnailUrlPattern = "<link\\s*rel='image_src'\\s*href='(?<ThumbnailUrl>[^']*)'\\s*/>";
        /// <summary>
        /// Two alternatives share the group name Duration, so Groups["Duration"] returns whichever
        /// span matched. The [^\d]* before the group skips leading non-digit text, so the capture
        /// starts at the first digit.
        /// </summary>
        private const string videoItemDurationPattern = "(<span\\s*id='[^']*'\\s*style='[^']*'>[^\\d]*(?<Duration>[^<]*)</span>|<span\\s*id='[^']*'\\s*class='hidden length'>[^\\d]*(?<Duration>[^<]*)</span>)";

        private const string playListSearchItemPattern = "<div\\s*class='[^']*'>\\s*<div\\s*class='[^']*'>\\s*<div\\s*class='pVLTitle'>\\s*<a\\s*href='[^']*'\\s*class='[^']*'\\s*title='(?<Title>[^']*)'>[^<]*</a>\\s*</div>\\s*<div\\s*class='pVLNick'>\\s*<span\\s*class='[^']*'>[^<]*</span>\\s*<a\\s*href='[^']*'\\s*title='(?<UserName>[^']*)'>[^<]*</a>\\s*</div>\\s*<div\\s*class='pVLDesc'>\\s*<span\\s*class='[^']*'>[^<]*</span>\\s*<br/>(?<Description>[^<]*)</div>\\s*(<div>\\s*<span\\s*class='[^']*'>[^<]*</span>(<br/>[^<]*)*</div>)?\\s*</div>\\s*<div\\s*class='[^']*'>\\s*(<div\\s*class='[^']*'><div\\s*class='[^']*'>\\s*<a\\s*href='[^']*'\\s*class='[^']*'\\s*title='[^']*'>\\s*<img\\s*src='[^']*'\\s*class='[^']*'\\s*alt='[^']*'/>\\s*</a>\\s*</div>\\s*</div>)*</div>\\s*<div\\s*class='[^']*'>\\s*<div\\s*class='[^']*'>\\s*<img\\s*style='[^']*'\\s*src='[^']*'\\s*title='[^']*'\\s*alt='[^']*'\\s*onmouseover=\"[^\"]*\"\\s*onmouseout=\"[^\"]*\"\\s*onmousemove=\"[^\"]*\"/>(?<VideoCount>[^<]*)</div>\\s*<div\\s*class='[^']*'>[^<]*</div>\\s*<div\\s*class='[^']*'>\\s*<a\\s*id='[^']*'\\s*href='[^']*'\\s*title='[^']*'>[^<]*</a>\\s*</div>\\s*</div>\\s*</div>";

        /// <summary>
        /// This pattern and the next three are applied by getPlaylist to the text of one entry
        /// matched by playListItemFromVideoPagePattern, not to the whole page. A miss leaves that
        /// field unset.
        /// </summary>
        private const string playListVideoPageUrlPattern = "<a\\s*href='(?<VideoPageUrl>[^']*)'\\s*target='[^']*";
        private const string playListThumbnailUrlPattern = "<img\\s*src='(?<ThumbnailUrl>[^']*)'\\s*class=";
        private const string playListVideoTitlePattern = "<a\\s*href='[^']*'\\s*target='[^']*'\\s*title='(?<Title>[^']*)'";
        private const string playListDurationPattern = "<span\\s*class='vViews'\\s*id='[^']*'>(?<Duration>[^<]*)</span>";

        /// <summary>
        /// Each match is one video entry on a playlist page. The duration span is optional, so
        /// entries without it still match and are added.
        /// </summary>
        private const string playListItemFromVideoPagePattern = "<div\\s*class='[^']*'\\s*id='[^']*'>\\s*<div\\s*class='[^']*'>\\s*<a\\s*href='(?<VideoPageUrl>[^']*)'\\s*class='[^']*'\\s*target='[^']*'\\s*title='[^']*'>\\s*<img\\s*src='(?<ThumbnailUrl>[^']*)'\\s*class='[^']*'\\s*alt='[^']*'\\s*/>\\s*(<span\\s*class='vViews'\\s*id='[^']*'>(?<Duration>[^<]*)</span>\\s*)?</a>\\s*</div>\\s*<div>\\s*<a\\s*href='[^']*'\\s*target='[^']*'\\s*title='(?<Title>[^']*)'\\s*class='[^']*'>[^<]*</a>\\s*</div>\\s*</div>";
        /// <summary>
        /// The playlist title is the first span inside the first td of a classed table. If nothing
        /// matches, the group value is empty rather than an exception.
        /// </summary>
        private const string playListTitleFromVideoPagePattern = "<table\\s*class='[^']*'>\\s*<tr>\\s*<td>[^<]*<span\\s*class='[^']*'>(?<PlayListTitle>[^<]*)</span>\\s*</td>";

        #endregion

        #region constructor

        public MyVideoParser()
            : base()
        { }

        public MyVideoParser(ParserInformation2 ParserInfo)
            : base(ParserInfo)
        { }
        #endregion

        #region Getter

        /// <summary>
        /// Errors inside the try do not reach the caller. They are reported through
        /// result.ExtractionResult, which ends as ProtectedContent, ParsingError, UnknownError or
        /// ContentFound. The VideoItem is filled field by field, so a partial item can be returned
        /// next to an error status.
        /// </summary>
        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult)
        {
            var result = new VideoItemResult2();
            result.SearchResultItem = searchResult;
            result.ParserName = ParserInformation.ParserName;
            try
            {
                //check status
                if (!ParserInformation.Active && !IsCheckMode)
                {
                    // This is thrown inside the try, so a deactivated portal ends as UnknownError
                    // instead of propagating.
                    throw new PortalDeactivatedException();
                }

                var item = new VideoItem2();
                item.VideoPageUrl = searchResult.VideoPageURL;
                item.Protocols = ParserInformation.Protocols;
                // The item is attached before any request. Because of that, a later failure does
                // not leave VideoItem null, and the check after the try does not override the
                // status set here.
                result.VideoItem = item;

                var html = MakeRequestAndGetResponseText(searchResult.VideoPageURL, null, "Get", "text/html", ParserInformation.Encoding);
                if (!string.IsNullOrEmpty(html))
                {
                    // An error_top div marks the page as protected. Parsing still continues, and a
                    // later ParsingError overwrites ProtectedContent.
                    var protectedMatch = Regex.Match(html, "<div\\s*class='[^']*'\\s*id='error_top'>");
                    if (protectedMatch.Success)
                    {
                        result.ExtractionResult = VideoItemExtractionResult2.ProtectedContent;
                    }

                    string videoId = null;
                    Match videoIdMatch = Regex.Match(html, videoSourcePattern);
                    if (videoIdMatch.Success)
                    {
                        videoId = videoIdMatch.Groups["VideoID"].Value;
                    }
                    else
                    {
                        // A missing video ID sets ParsingError, but the metadata below is still
                        // read.
                        result.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                    }

                    //get Views
                    var viewsMatch = Regex.Match(html, videoItemViewsPattern);
                    // Views, title, date, publisher and thumbnail are each optional. A failed
                    // match leaves that property unset and does not change ExtractionResult.
                    if (viewsMatch.Success)
                    {
                        item.Views = viewsMatch.Groups["Views"].Value;
                    }

                    //get Title
                    var titleMatch = Regex.Match(html, videoItemTitlePattern);
                    if (titleMatch.Success)
                    {
                        item.Title = prepareString(titleMatch.Groups["Title"].Value);
                    }

                    //get Uploaded Date
                    var publishDateMatch = Regex.Match(html, videoItemAddDatePattern);
                    if (publishDateMatch.Success)
                    {
                        item.PublishDate = publishDateMatch.Groups["AddDate"].Value;
                    }

                    //get UserName
                    var userNameMatch = Regex.Match(html, videoItemUserNamePattern);
                    if (userNameMatch.Success)
                    {
                        item.Publisher = prepareString(userNameMatch.Groups["UserName"].Value);
                    }

                    //get ThumbnailUrl
                    var thumbnailUrlMatch = Regex.Match(html, videoItemThumbnailUrlPattern);
                    if (thumbnailUrlMatch.Success)
                    {
                        item.ThumbnailUrl = thumbnailUrlMatch.Groups["ThumbnailUrl"].Value;
                    }

                    //get Duration
                    string duration = null;
                    // Duration is kept in a local because it goes on the VideoInfo2 built below,
                    // not on the item.
                    var durationMatch = Regex.Match(html, videoItemDurationPattern);
                    if (durationMatch.Success)
                    {
                        duration = durationMatch.Groups["Duration"].Value;
                    }

                    //get all Tags
                    item.Tags = getTagList(html);

                    //get video location
                    var downloadPath = Regex.Match(html, downloadPathPattern);
                    // The download location comes from the thumbnail link's directory. Without
                    // that link no video entry is added.
                    if (downloadPath.Success)
                    {
                        VideoInfo2 videoInfo = new VideoInfo2();
                        videoInfo.Duration = duration;
                        string extension = ".flv";
                        videoInfo.Url = string.Format(downloadPath.Groups["Path"].Value + "{0}{1}", videoId, extension);
                        videoInfo.Extension = extension;
                        item.Videos.Add(videoInfo);
                    }
                    else
                    {
                        result.ExtractionResult = VideoItemExtractionResult2.ParsingError;
                    }
                }
                else
                {
                    // A null or empty response counts as UnknownError, and no field of the item is
                    // filled.
                    result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                }
            }
            catch (Exception)
            {
                // This catches request failures, regex errors and the deactivation exception
                // alike. All of them become UnknownError.
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }
            // VideoItem is null only when something threw before the item was attached.
            if (result.VideoItem == null)
            {
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }
            else if (result.ExtractionResult == VideoItemExtractionResult2.Count)
            {
                // A status still equal to Count means no branch above set one, so the page is
                // reported as ContentFound.
                result.ExtractionResult = VideoItemExtractionResult2.ContentFound;
            }
            return result;
        }

        /// <summary>
        /// Errors, including the activation, search and count checks, are caught into
        /// result.Exception and reported through OnVideoSearchError instead of being thrown. Pages
        /// are fetched until enough videos are collected, a page has no matches, a duplicate
        /// appears, or a handler cancels. Each early return raises its own ended or stopped event
        /// and skips the reporting at the end.
        /// </summary>
        public override VideoSearchResult2 getVideoSearchResult(string searchTerm, int wantedResultCount, bool SearchHDOnly)
        {
            var result = new VideoSearchResult2();
            result.SearchTerm = searchTerm;
            result.SearchHQOnly = SearchHDOnly;
            var searchStart = DateTime.Now;
            try
            {
                //check status
                if (!ParserInformation.Active && !IsCheckMode)
                {
                    throw new PortalDeactivatedException();
                }
                if (!ParserInformation.CanSearch && !IsCheckMode)
                {
                    throw new PortalNotSearchableException();
                }
                // This is thrown inside the try, so a zero or negative count comes back as
                // result.Exception with an error event.
                if (wantedResultCount <= 0)
                {
                    throw new Exception("The amount of results must be greater than 0.");
                }

                //Auxiliary Variables for paging D:<
                int pageCounter = 1;
                // This counts the videos still needed. It drops by the number actually added per
                // page, so items vetoed by a handler cause more pages to be fetched.
                int wantedResultCountAux = wantedResultCount;

                //Gets the RegEx for search
                var RegExTable = getVideoSearchRegexPattern();

                //Auxiliary Variable for videocount per page
                int videosOnProgressPage = 0;

                //Starts the event that the search has started.
                OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2());

                do
                {
                    // This is reset per page. After the pattern loop it holds the match count of
                    // the last pattern, which decides below whether paging stops.
                    int matchesCount = 0;
                    //Gets the query string (The HTTP-Request query string should like:
                    //                      http://www.site.example/?search=term […])
                    var queryString = getVideoSearchQueryString(searchTerm, pageCounter, wantedResultCount, SearchHDOnly);

                    //Makes request and gets response html
                    var html = MakeRequestAndGetResponseText(queryString, "Get", "text/html", ParserInformation.Encoding);

                    //Do till the amount of videos reached the wanted result amount
                    foreach (var regEx in RegExTable)
                    {
                        //Checks all results after RegEx filtering
                        var filteredSet = Regex.Matches(html, regEx);
                        //Update Match Count!!!!
                        matchesCount = filteredSet.Count;

                        // The page counter only advances inside this branch. A page with no
                        // matches therefore never leads to a request for a further page.
                        if (matchesCount != 0)
                        {
                            //Loop thru all the result items after RegEx filtering...
                            for (int i = 0; i < filteredSet.Count; i++)
                            {
                                // Duration is refreshed before each possible return, so the events
                                // raised on early exit carry the elapsed time.
                                result.Duration = DateTime.Now - searchStart;
                                //Check if you have reached the amount of wantedResult...
                                if (result.Videos.Count == wantedResultCount)
                                {
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));
                                    return result;
                                }

                                //Else continue on search
                                ParserVideoSearchProgressEventArgs2 args = new ParserVideoSearchProgressEventArgs2(result.Videos.Count);
                                OnVideoSearchProgress(args);
                                // Either the shared CancelVideoSearch flag or a progress handler
                                // setting args.Cancel stops the search. The videos collected so
                                // far are returned.
                                if (CancelVideoSearch || args.Cancel)
                                {
                                    // The flag is cleared so the next search on this parser does
                                    // not stop at once.
                                    CancelVideoSearch = false;
                                    OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(result));
                                    return result;
                                }
                                // Search item creation
                                var item = new VideoSearchResultItem2();

                                //The name of the parser
                                item.ParserName = this.ParserInformation.ParserName;

                                //The Name of the Uploader
                                item.Publisher = prepareString(filteredSet[i].Groups["ProfileName"].Value.Trim());

                                //The Url of the Thumbnail
                                item.ThumbnailUrl = filteredSet[i].Groups["ThumnailUrl"].Value.Trim();

                                //The Title of the resulting media
                                item.Title = prepareString(filteredSet[i].Groups["Title"].Value.Trim());

                                //The Views of the resulting medias
                                item.Views = filteredSet[i].Groups["Views"].Value.Trim();

                                //The Duration of the Video
                                item.Duration = filteredSet[i].Groups["Duration"].Value.Trim();

                                //The Whole Video Page URL
                                item.VideoPageURL = string.Format("{0}{1}", this.ParserInformation.BaseAddress, filteredSet[i].Groups["VideoPageUrl"].Value.Trim());

                                item.EmbeddedCode = GenerateEmbeddedCodeForPortal(string.Format("{0}/movie/{1}", this.ParserInformation.BaseAddress, filteredSet[i].Groups["VideoID"].Value));

                                // When Contains finds an equal item already collected, the search
                                // ends as successful with what it has, rather than moving to the
                                // next page.
                                if (result.Videos.Contains(item))
                                {
                                    result.Duration = DateTime.Now - searchStart;
                                    OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(result));
                                    return result;
                                }

                                // The index passed is the position the item would take. A handler
                                // that cancels keeps the item out of the result and out of the
                                // per-page count.
                                var beforeEventArgs = new BeforeParserVideoSearchItemAddedEventArgs2(item, result.Videos.Count);
                                OnBeforeVideoSearchItemAdded(beforeEventArgs);

                                if (!beforeEventArgs.Cancel)
                                {
                                    //Adding of the result
                                    result.Videos.Add(item);
                                    OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(item));
                                    //Videoproducing for that rotation finished....
                                    videosOnProgressPage++;
                                }

                                //No dublicates!!!
                                html.Replace(filteredSet[i].Value, string.Empty);
                            }

                            //The amount of videos still needed to produce
                            wantedResultCountAux -= videosOnProgressPage;
                            //Ofcourse reste the progress counter
                            videosOnProgressPage = 0;
                            //Goto next hit page
                            pageCounter++;

                        }
                    }
                    // With no matches, the remaining need is cleared so the loop ends. For
                    // example, if 30 are wanted and page 1 adds 20, page 2 is requested; if it has
                    // no matches, 20 videos are returned.
                    if (matchesCount == 0)
                    {
                        wantedResultCountAux = 0;
                    }
                    //if not enough videos are extracted, continue on searching
                }
                while (wantedResultCountAux > 0);
            }
            catch (Exception ex)
            {
                result.Exception = ex;
            }
            result.Duration = DateTime.Now - searchStart;
            // Reaching this point without an early return raises exactly one of the ended or error
            // events.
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

        /// <summary>Gets the PlaylistSearchResult for the passed search term.</summary>
        /// <param name="searchTerm">the term to search for</param>
        /// <param name="resultCount">the wanted amount of playlists</param>
        public override PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount)
        {
            //check status
            if (!ParserInformation.Active && !IsCheckMode)
            {
                // These three checks are outside the try, so unlike the video search they throw
                // straight to the caller.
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
            PlaylistSearchResult2 result = new PlaylistSearchResult2();
            result.SearchTerm = searchTerm;

            DateTime searchStart = DateTime.Now;
            try
            {
                // This check is inside the try, so a non-positive count comes back as
                // result.Exception with an error event.
                if (resultCount <= 0)
                {
                    throw new Exception("The amount of results must be greater than 0.");
                }

                //Auxiliary Variables for paging D:<
                int pageCounter = 1;
                int playlistsGottenCount = 0;
                int wantedResultCountAux = resultCount;

                //Gets the RegEx for search
                var RegExTable = getPlaylistSearchRegexPattern();

                //Auxiliary Variable for playlistcount per page
                int playlistsOnProgressPage = 0;

                //Starts the event that the search has started.
                OnPlaylistSearchStarted(new ParserPlaylistSearchStartedEventArgs2());

                // Paging follows the same scheme as getVideoSearchResult. The remaining need drops
                // by playlists added per page, and a page whose last pattern has no matches ends
                // the loop.
                do
                {
                    int matchesCount = 0;
                    //Gets the query string (The HTTP-Request query string should like:
                    //                      http://www.site.example/?search=term […])
                    var queryString = getPlaylistSearchQueryString(searchTerm, pageCounter, resultCount);

                    //Makes request and gets response html
                    var html = MakeRequestAndGetResponseText(queryString, "Get", "text/html", ParserInformation.Encoding);

                    //Do till the amount of videos reached the wanted result amount
                    foreach (var regEx in RegExTable)
                    {
                        //Checks all results after RegEx filtering
                        var filteredSet = Regex.Matches(html, regEx);
                        //Update Match Count!!!!
                        matchesCount = filteredSet.Count;

                        if (matchesCount != 0)
                        {
                            //Loop thru all the result items after RegEx filtering...
                            for (int i = 0; i < filteredSet.Count; i++)
                            {
                                //Check if you have reached the amount of wantedResult...
                                if (result.Playlists.Count == resultCount)
                                {
                                    result.Duration = DateTime.Now - searchStart;
                                    OnPlaylistSearchSuccessfullEnded(new ParserPlaylistSearchSuccessfullEndedEventArgs2(result));
                                    return result;
                                }

                                //Else continue on search
                                ParserPlaylistSearchProgressEventArgs2 args = new ParserPlaylistSearchProgressEventArgs2(result.Playlists.Count);
                                OnPlaylistSearchProgress(args);
                                if (CancelPlaylistSearch || args.Cancel)
                                {
                                    CancelPlaylistSearch = false;
                                    result.Duration = DateTime.Now - searchStart;
                                    OnPlaylistSearchStopped(new ParserPlaylistSearchStoppedEventArgs2(result));
                                    return result;
                                }

                                // The relative href captured as PlaylistUrl is appended to
                                // BaseAddress. The result must be an absolute URL for
                                // IsPlaylistQueryString to accept it.
                                var playlistUrl = string.Format("{0}{1}", ParserInformation.BaseAddress, filteredSet[i].Groups["PlaylistUrl"].Value);
                                // Hits whose URL is on an unlisted host or lacks "/playlist/" are
                                // skipped silently. They are neither fetched nor counted.
                                if (IsPlaylistQueryString(playlistUrl))
                                {
                                    // This makes one extra request per playlist. Any exception it
                                    // throws, including deactivation, lands in result.Exception.
                                    var playlist = getPlaylist(playlistUrl);
                                    playlist.PlaylistUrl = playlistUrl;
                                    // Description and publisher come from the search page and
                                    // overwrite whatever getPlaylist left, because the playlist
                                    // page is not read for them.
                                    playlist.Description = prepareString(filteredSet[i].Groups["Description"].Value);
                                    playlist.Publisher = prepareString(filteredSet[i].Groups["Publisher"].Value);
                                    // As in the video search, an equal playlist already in the
                                    // list ends the search as successful.
                                    if (result.Playlists.Contains(playlist))
                                    {
                                        result.Duration = DateTime.Now - searchStart;
                                        OnPlaylistSearchSuccessfullEnded(new ParserPlaylistSearchSuccessfullEndedEventArgs2(result));
                                        return result;
                                    }

                                    // A handler that cancels keeps the playlist out of the result
                                    // and out of the per-page count, so more pages may be fetched.
                                    var beforeEventArgs = new BeforeParserPlaylistSearchItemAddedEventArgs2(playlist, result.Playlists.Count);
                                    OnBeforePlaylistSearchItemAdded(beforeEventArgs);

                                    if (!beforeEventArgs.Cancel)
                                    {
                                        //Adding of the result
                                        result.Playlists.Add(playlist);
                                        OnPlaylistSearchItemAdded(new ParserPlaylistSearchItemAddedEventArgs2(playlist));
                                        playlistsOnProgressPage++;
                                    }

                                    //No dublicates!!!
                                    html.Replace(filteredSet[i].Value, string.Empty);

                                    playlistsGottenCount++;
                                }
                            }
                            //The amount of playlists still needed to produce
                            wantedResultCountAux -= playlistsOnProgressPage;
                            //Ofcourse reste the progress counter
                            playlistsOnProgressPage = 0;
                            //Goto next hit page
                            pageCounter++;
                        }
                    }
                    if (matchesCount == 0)
                    {
                        wantedResultCountAux = 0;
                    }
                }
                //if not enough videos are extracted, continue on searching
                while (wantedResultCountAux > 0);
            }
            catch (Exception ex)
            {
                result.Exception = ex;
            }
            if (result.Exception == null)
            {
                OnPlaylistSearchSuccessfullEnded(new ParserPlaylistSearchSuccessfullEndedEventArgs2(result));
            }
            else
            {
                OnPlaylistSearchError(new ParserPlaylistSearchErrorEventArgs2(result.Exception));
            }
            result.Duration = DateTime.Now - searchStart;
            return result;
        }

        /// <summary>Gets the playlist found at the passed url.</summary>
        /// <param name="url">the url of the playlist</param>
        public override PlaylistResult2 getPlaylist(string url)
        {
            //check status
            if (!ParserInformation.Active && !IsCheckMode)
            {
                // Both checks are outside any try, so they and request failures below throw to the
                // caller.
                throw new PortalDeactivatedException();
            }
            if (!ParserInformation.SupportsPlaylists && !IsCheckMode)
            {
                throw new PlaylistNotSupportException();
            }
            PlaylistResult2 result = new PlaylistResult2();
            result.ParserName = this.ParserInformation.ParserName;
            var queryString = url.Split('?');
            var query = new QueryString();
            query.Address = queryString.Length >= 1 ? queryString[0] : string.Empty;
            query.Data = queryString.Length >= 2 ? queryString[1] : string.Empty;

            var webpage = MakeRequestAndGetResponseText(query, "Get", "text/html", ParserInformation.Encoding);
            // A missing title match gives an empty group value, which is passed to prepareString
            // without an error.
            result.Title = prepareString(Regex.Match(webpage, playListTitleFromVideoPagePattern).Groups["PlayListTitle"].Value);

            var playlistsToHandle = Regex.Matches(webpage, playListItemFromVideoPagePattern);
            // Every matched entry is added, even when some of its sub-patterns fail and leave
            // fields unset.
            foreach (Match item in playlistsToHandle)
            {
                var searchItem = new VideoSearchResultItem2();
                searchItem.ParserName = this.ParserInformation.ParserName;

                var urlMatch = Regex.Match(item.Value, playListVideoPageUrlPattern);
                if (urlMatch.Success)
                {
                    // The entry's href is relative, so it is prefixed with BaseAddress to form the
                    // video page URL.
                    searchItem.VideoPageURL = string.Format("{0}{1}", ParserInformation.BaseAddress, urlMatch.Groups["VideoPageUrl"].Value);
                }

                var thumbnailMatch = Regex.Match(item.Value, playListThumbnailUrlPattern);
                if (thumbnailMatch.Success)
                {
                    searchItem.ThumbnailUrl = thumbnailMatch.Groups["ThumbnailUrl"].Value;
                }

                var titleMatch = Regex.Match(item.Value, playListVideoTitlePattern);
                if (titleMatch.Success)
                {
                    searchItem.Title = prepareString(titleMatch.Groups["Title"].Value);
                }

                var durationMatch = Regex.Match(item.Value, playListDurationPattern);
                if (durationMatch.Success)
                {
                    searchItem.Duration = durationMatch.Groups["Duration"].Value;
                }
                result.Videos.Add(searchItem);
            }
            return result;
        }

        /// <summary>Returns a table of regular expressions that helps filtering a video information.</summary>
        protected override string[] getVideoSearchRegexPattern()
        {
            // The group names set below are the ones getVideoSearchResult reads by name. Renaming
            // one here leaves that field empty there.
            var result = new List<string>();

            string VideoID = "VideoID";
            string VideoPageURL = "VideoPageUrl";
            string ThumbnailURL = "ThumnailUrl";
            string Title = "Title";
            string ProfileName = "ProfileName";
            string Duration = "Duration";
            string Views = "Views";
            string CommentsCount = "CommentCount";
            string AddedDate = "AddDate";

            // The pattern matches one td result cell. VideoID is the anchor id after its leading
            // non-digit prefix, and VideoPageUrl is its href. Thumbnail, title and duration come
            // from the nested spans, followed by the profile link text, views, comment count and
            // added date. The first segment is a regular string with doubled backslashes and the
            // rest are verbatim strings.
            result.Add("<td[^>]*>\\s*(<a[^>]*>[^<]*</a>)*\\s*<div[^>]*>\\s*<a\\s*id='[^\\d]*(?<" + VideoID + @">[^']*)'\s*href='(?<" + VideoPageURL + @">[^']*)'\s*class='[^']*'\s*title='[^']*'[^>]*>\s*<span[^>]*>\s*<img\s*id='[^']*'\s*src='(?<" + ThumbnailURL + @">[^']*)[^>]*>\s*</span>\s*<span[^>]*>\s*<span[^>]*>(?<" + Title + @">[^<]*)</span>\s*</span>\s*<span[^>]*>(?<" + Duration + @">[^<]*)</span>\s*</a>\s*</div>\s*<a[^>]*>[^<]*</a>\s*<div[^>]*>\s*<span[^>]*>\s*<span[^>]*>[^<]*</span>\s*<a[^>]*>(?<" + ProfileName + @">[^<]*)</a>\s*</span>\s*</div>\s*<div[^>]*>\s*<span[^>]*>\s*<span[^>]*>[^<]*</span>\s*<span[^>]*>(?<" + Views + @">[^<]*)</span>\s*</span>[^<]*<span[^>]*>\s*<span[^>]*>[^<]*</span>(?<" + CommentsCount + @">[^<]*)</span>\s*</div>\s*<div[^>]*>\s*<span[^>]*><span[^>]*>\s*(<span[^>]*>[^<]*</span>\s*)*</span>\s*</span>\s*</div>\s*<div[^>]*>(?<" + AddedDate + @">[^<]*)</div>\s*</td>");

            return result.ToArray();
        }

        /// <summary>Returns a table of regular expressions that helps filtering a playlist information.</summary>
        protected override string[] getPlaylistSearchRegexPattern()
        {
            // There is one pattern, so each result page gets a single pass in
            // getPlaylistSearchResult.
            var result = new List<string>();

            string PlaylistUrl = "PlaylistUrl";
            string Title = "Title";
            string Publisher = "Publisher";
            string Description = "Description";
            string VideoCount = "VideoCount";

            // PlaylistUrl and Title come from the first link. Publisher is the second link's text
            // and Description is the text after the br. The repeated div groups allow any number
            // of preview thumbnails, and VideoCount is the first non-whitespace run after the
            // count image.
            result.Add(@"<div[^>]*>\s*<div[^>]*>\s*<a\s*href='(?<" + PlaylistUrl + @">[^']*)'[^>]*>(?<" + Title + @">[^<]*)</a>\s*</div>\s*<div[^>]*>\s*<span[^>]*>[^<]*</span>\s*<a[^>]*>(?<" + Publisher + @">[^<]*)</a>\s*</div>\s*<div[^>]*>\s*<span[^>]*>[^<]*</span>\s*<br/>(?<" + Description + @">[^<]*)</div>\s*<div>\s*<span[^>]*>[^<]*</span>(<br/>[^<]*)*</div>\s*</div>\s*<div[^>]*>\s*<div[^>]*>\s*<div[^>]*>\s*<a[^>]*>\s*<img[^>]*>\s*</a>\s*</div>\s*</div>\s*(<div[^>]*>\s*<div[^>]*>\s*<a[^>]*>\s*<img[^>]*>\s*</a>\s*</div>\s*</div>\s*)*</div><div[^>]*>\s*<div[^>]*>\s*<img[^>]*>\s*(?<" + VideoCount + @">[^\s]*)[^<]*</div>\s*<div[^>]*>[^<]*</div>\s*<div[^>]*>\s*<a[^>]*>[^<]*</a>\s*</div>\s*</div>\s*</div>");

            return result.ToArray();
        }

        /// <summary>Returns the query string the parser uses to make the search.</summary>
        protected override QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly)
        {
            var query = new QueryString();

            query.Address = string.Format("{0}/Videos_A-Z", this.ParserInformation.BaseAddress);
            query.Data = string.Format("lpage={1}&searchWord={0}&searchOrder=0", HttpUtility.UrlEncode(searchTerm), pageNumberOrOffset);
            return query;
        }

        protected override QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results)
        {
            var query = new QueryString();
            query.Address = string.Format("{0}/Videos_A-Z/Videos_in_Playlisten", ParserInformation.BaseAddress);
            // The format places page first and term second, giving "lpage=3&searchWord=cat" for
            // page 3 and term "cat". The address is the playlist section under BaseAddress.
            query.Data = string.Format("lpage={0}&searchWord={1}", pageNumberOrOffset.ToString(), HttpUtility.UrlEncode(searchTerm));
            return query;
        }

        /// <summary>
        /// This returns an empty list, never null, when no tag block matches. The split uses ", "
        /// with the space, so "pop, live music" gives "pop" and "live music", while "a,b" stays one
        /// tag.
        /// </summary>
        private ComparableBindingList<string> getTagList(string html)
        {
            var tagList = new ComparableBindingList<string>();
            var tagListMatch = Regex.Match(html, videoItemTagPattern);
            if (tagListMatch.Success)
            {
                var tags = tagListMatch.Groups["Tags"].Value.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var tag in tags)
                {
                    tagList.Add(prepareString(tag));
                }
            }
            return tagList;
        }

        /// <summary>
        /// A relative or malformed URL makes the Uri constructor throw, which returns false. The
        /// host must be in ParserInformation.Addresses, and "/playlist/" may appear anywhere in the
        /// string.
        /// </summary>
        public override bool IsPlaylistQueryString(string url)
        {
            try
            {
                var uri = new Uri(url);
                var isSite = ParserInformation.Addresses.Contains(uri.Host);
                var isPlaylistPath = Regex.IsMatch(url, "/playlist/");
                return isSite && isPlaylistPath;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool IsVideoQueryString(string queryString)
        {
            try
            {
                var uri = new Uri(queryString);
                return ParserInformation.Addresses.Contains(uri.Host) && Regex.IsMatch(queryString, "/watch/[\\d]*/");
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }
}
